namespace MeldeRio.Windows.App.Island;

/// <summary>The edges a handle of the recording frame moves; corners combine two. None moves the whole area.</summary>
[Flags]
internal enum FrameEdges
{
    None = 0,
    Left = 1,
    Top = 2,
    Right = 4,
    Bottom = 8,
}
