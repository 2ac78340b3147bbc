namespace MeldeRio.Windows.App.Island;

/// <summary>The strip that opens under the drop zones while a drag hovers one of them.</summary>
internal enum DropStrip
{
    None,
    Lan,
    Bookmarks,
    Personal,
    Tools,
}
