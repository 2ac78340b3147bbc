namespace MeldeRio.Windows.App.Screenshot;

/// <summary>What part of the capture selection a point grabs: nothing, the body, or one of the eight handles.</summary>
internal enum SelectionHandle
{
    None,
    Inside,
    TopLeft,
    Top,
    TopRight,
    Right,
    BottomRight,
    Bottom,
    BottomLeft,
    Left,
}
