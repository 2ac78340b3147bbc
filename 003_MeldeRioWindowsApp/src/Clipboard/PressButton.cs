namespace MeldeRio.Windows.App.Clipboard;

/// <summary>The mouse buttons a long press can be made with.</summary>
internal enum PressButton
{
    Left,
    Middle,
}
