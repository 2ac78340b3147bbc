namespace MeldeRio.Windows.App.Recording;

/// <summary>What a recording covers: the primary screen or a region picked on the frozen desktop.</summary>
internal enum RecordingArea
{
    Screen,
    Region,
}
