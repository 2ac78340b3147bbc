using System.Windows;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Clipboard;

/// <summary>
/// Interprets the Windows clipboard for clip. Reads WPF's <see cref="IDataObject"/>
/// on its STA thread.
/// </summary>
internal static partial class ClipboardReader
{
    public const int MaxTextLength = 1_000_000;    // oversized text neither enters nor is retained

    public const int MaxFiles = 50;    // paths into the store; more is a project copy, not something to hoard

    public const long MaxImagePixels = 25_000_000; // ~100 MB decoded; refuse a decompression bomb before it lands

    private const string CanIncludeInHistoryFormat = "CanIncludeInClipboardHistory";

    private static readonly string[] ExcludeFormats =
    [
        "ExcludeClipboardContentFromMonitorProcessing", ClipboardFormats.Exclude,
    ];

    /// <summary>
    /// True when the source marks the content as not to keep: either exclude format is present, or
    /// the history-permission format is present and reads as zero.
    /// </summary>
    public static bool IsExcludedBySource(IDataObject data)
    {
        try
        {
            if (ExcludeFormats.Any(format => data.GetDataPresent(format)))
            {
                return true;
            }
            return data.GetDataPresent(CanIncludeInHistoryFormat)
                && ReadDword(data.GetData(CanIncludeInHistoryFormat)) == 0;
        }
        catch (Exception e) when (e is System.Runtime.InteropServices.COMException
            or InvalidOperationException or System.Runtime.InteropServices.ExternalException)
        {
            return false;   // could not tell — err toward saving
        }
    }

    /// <summary>The clipboard's current content, or null when it is something clip does
    /// not save (excluded by its source, empty or too big).</summary>
    public static ClipboardCapture? Read(IDataObject data)
    {
        if (IsExcludedBySource(data))
        {
            // The whole bundle is what the source asked not to keep, not just one form of it.
            return null;
        }

        // File lists win over text and text over bitmap, so content offered in several forms is
        // saved once, as its richest form.
        if (data.GetDataPresent(DataFormats.FileDrop)
            && data.GetData(DataFormats.FileDrop) is string[] paths
            && paths.Length > 0)
        {
            // Only the first MaxFiles paths are kept; a longer list is truncated, not refused.
            return new ClipboardCapture(
                ClipboardKind.Files, null, [.. paths.Take(MaxFiles)], null);
        }

        if (data.GetDataPresent(DataFormats.UnicodeText)
            && data.GetData(DataFormats.UnicodeText) is string text)
        {
            // Too big or whitespace-only: neither is saved.
            return !String.IsNullOrWhiteSpace(text) && text.Length <= MaxTextLength
                ? new ClipboardCapture(ClipboardKind.Text, text, null, null)
                : null;
        }

        // Both sides are cast to long before multiplying, so a large width times height cannot
        // overflow int; zero-sized bitmaps are refused.
        if (data.GetDataPresent(DataFormats.Bitmap)
            && data.GetData(DataFormats.Bitmap) is BitmapSource bitmap
            && bitmap.PixelWidth > 0 && bitmap.PixelHeight > 0
            && (long)bitmap.PixelWidth * bitmap.PixelHeight <= MaxImagePixels)
        {
            return new ClipboardCapture(ClipboardKind.Image, null, null, bitmap);
        }

        // Nothing usable, including an empty file list, counts as nothing to save.
        return null;
    }
}
