namespace MeldeRio.Windows.App.Clipboard;

/// <summary>What a clipboard entry holds.</summary>
internal enum ClipboardKind
{
    Text,
    Image,
    Files,

    /// <summary>Text, images and files saved together; every restored saved entry is one.</summary>
    Bundle,
}
