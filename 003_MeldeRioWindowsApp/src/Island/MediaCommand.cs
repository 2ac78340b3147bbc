namespace MeldeRio.Windows.App.Island;

/// <summary>A media key pressed on the island's music card.</summary>
internal enum MediaCommand
{
    PlayPause,
    Previous,
    Next,
}
