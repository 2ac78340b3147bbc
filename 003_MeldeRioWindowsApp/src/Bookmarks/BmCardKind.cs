namespace MeldeRio.Windows.App.Bookmarks;

/// <summary>What a card on the Bookmarks page is: the add tile, a slot locked by the plan, or a bookmark.</summary>
internal enum BmCardKind
{
    Add,
    Locked,
    Item,
}
