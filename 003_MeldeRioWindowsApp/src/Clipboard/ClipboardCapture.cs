using System.Collections.Generic;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Clipboard;

/// <summary>What the tray menu needs from the current clipboard.</summary>
internal sealed record ClipboardCapture(
    ClipboardKind Kind,
    string? Text,
    IReadOnlyList<string>? Files,
    BitmapSource? Bitmap);
