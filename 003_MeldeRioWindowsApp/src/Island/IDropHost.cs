namespace MeldeRio.Windows.App.Island;

/// <summary>The island as seen by a card that drops out of it (<see cref="DropCard"/>).</summary>
internal interface IDropHost
{
    /// <summary>Where detail cards hang from, in device pixels: the bottom centre of the island's shell.</summary>
    DropAnchor DetailAnchor();

    /// <summary>A card was pulled away and snapped back into place.</summary>
    void DetailSnapped();

    /// <summary>A card flowed back into the island.</summary>
    void DetailMerged();

    /// <summary>A card opened: the island stops folding while it shows.</summary>
    void DetailOpened();

    /// <summary>A card closed: the island folds unless the pointer or a drag still holds it.</summary>
    void DetailClosed();
}
