namespace MeldeRio.Windows.App.Clipboard;

/// <summary>The mouse button of a hooked press.</summary>
internal enum PressButton
{
    Left,
    Middle,
}
