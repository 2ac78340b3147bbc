namespace MeldeRio.Windows.App.Clipboard;

/// <summary>Clipboard format names with a meaning of their own.</summary>
internal static class ClipboardFormats
{
    /// <summary>Set by clipboard viewers and password managers on content that is not to be kept.</summary>
    public const string Exclude = "Clipboard Viewer Ignore";
}
