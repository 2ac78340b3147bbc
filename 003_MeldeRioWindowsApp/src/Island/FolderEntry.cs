using System.Windows.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// One folder of a media picker's list: its id, name, colour and item count.
/// </summary>
internal sealed record FolderEntry(string Id, string Name, Brush Color, string Count);
