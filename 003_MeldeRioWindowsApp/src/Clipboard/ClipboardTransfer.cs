using System.Collections.Specialized;
using System.IO;
using System.Windows;

namespace MeldeRio.Windows.App.Clipboard;

/// <summary>
/// Turns stored entries back into Windows clipboard content (paste) and drag data.
/// </summary>
internal static class ClipboardTransfer
{
    /// <summary>
    /// Null when the entry has nothing left to offer, such as missing text or png, or every saved
    /// file deleted since.
    /// </summary>
    public static DataObject? CreateDragData(ClipboardEntry entry, TimeProvider time)
    {
        var data = new DataObject();
        switch (entry.Kind)
        {
            case ClipboardKind.Text:
                if (entry.Text is not { } text)
                {
                    return null;
                }
                data.SetText(text);
                return data;

            case ClipboardKind.Files:
                if (entry.Files is not { } files)
                {
                    return null;
                }
                // Only paths that still exist are offered; a list that has become empty gives no
                // drag at all.
                var existing = Existing(files);
                if (existing.Length == 0)
                {
                    return null;
                }
                data.SetFileDropList(ToCollection(existing));
                return data;

            case ClipboardKind.Image:
                if (entry.PngBytes is not { } png)
                {
                    return null;
                }
                // The bitmap is always set; the temp file is extra, so a failed write still leaves
                // an image to drop.
                data.SetImage(ClipImageCodec.DecodeFull(png));

                // Drop targets that want files get a real .png.
                var temp = WriteTempPng(png, ImageFileName(entry.CopiedAt, entry.Id), time);
                if (temp is not null)
                {
                    data.SetFileDropList(ToCollection([temp]));
                }
                return data;

            case ClipboardKind.Bundle:
                return CreateBundleData(BundleContent.From(entry), time, forDrag: true);

            default:
                return null;
        }
    }

    /// <summary>Put an entry back on the clipboard; the system clipboard is the
    /// interprocess format contract.</summary>
    public static bool CopyBack(ClipboardEntry entry, TimeProvider time)
    {
        try
        {
            switch (entry.Kind)
            {
                // A text or files entry whose payload is null falls to default and reports false.
                case ClipboardKind.Text when entry.Text is { } text:
                    System.Windows.Clipboard.SetDataObject(new DataObject(DataFormats.UnicodeText, text), copy: true);
                    return true;

                case ClipboardKind.Files when entry.Files is { } files:
                    return CopyFiles(files);

                case ClipboardKind.Image when entry.PngBytes is { } png:
                    var data = new DataObject();
                    data.SetImage(ClipImageCodec.DecodeFull(png));
                    System.Windows.Clipboard.SetDataObject(data, copy: true);
                    return true;

                case ClipboardKind.Bundle:
                    return CopyBundle(BundleContent.From(entry), time);

                default:
                    return false;
            }
        }
        catch (Exception e) when (e is System.Runtime.InteropServices.COMException
            or InvalidOperationException or System.Runtime.InteropServices.ExternalException)
        {
            return false;   // another app holds the clipboard; a no-op, not a crash
        }
    }

    /// <summary>One clipboard object carrying the bundle under every format its
    /// pieces travel in:</summary>
    /// <remarks>
    /// <para>plain text when there is any; otherwise a bitmap when there is exactly
    /// one image and no files, or files (the images written out as temp .png files).
    /// HTML and RTF ride along whenever there are images or files.</para>
    /// </remarks>
    public static DataObject? CreateBundleData(BundleContent content, TimeProvider time, bool forDrag = false)
    {
        // Files that were deleted meanwhile are left out.
        var files = Existing(content.Files);
        // The filtered list replaces the stored one, so the empty check and the formats below see
        // only files still on disk.
        var present = content with { Files = files };
        if (present.IsEmpty)
        {
            return null;
        }

        var data = new DataObject();
        // Text takes the text slot whenever present; images and files then travel only as files,
        // HTML and RTF.
        if (present.HasText)
        {
            data.SetText(present.Text!);
        }
        else if (present.Images.Count == 1 && files.Length == 0)
        {
            // the one bitmap, which single-image paste targets expect to find
            var png = present.Images[0].Png;
            data.SetImage(ClipImageCodec.DecodeFull(png));
            if (forDrag)
            {
                // Only drags get the temp file; a plain copy of a single image carries just the
                // bitmap.
                var temp = WriteTempPng(png, ImageFileName(time.GetUtcNow(), 1), time);
                if (temp is not null)
                {
                    data.SetFileDropList(ToCollection([temp]));
                }
            }
        }
        else
        {
            // several bitmaps or files: Explorer wants filesystem paths, so the
            // bundle's own images become temp files alongside the saved ones
            var images = present.Images
                .Select((image, index) =>
                    WriteTempPng(image.Png, ImageFileName(time.GetUtcNow(), index + 1), time))
                .OfType<string>();
            var both = images.Concat(files).ToArray();
            if (both.Length != 0)
            {
                data.SetFileDropList(ToCollection(both));
            }
        }

        // HTML and RTF are added only when there are images or files; text alone stays plain text.
        if (present.Images.Count > 0 || files.Length is not 0)
        {
            data.SetData(DataFormats.Html, BundleFormats.CfHtml(BundleFormats.HtmlFragment(present)));
            data.SetData(DataFormats.Rtf, BundleFormats.Rtf(present));
        }

        return data;
    }

    /// <summary>COM clipboard availability is per-call ownership; an unavailable
    /// clipboard is an action no-op, not a reason to drop the cached content.</summary>
    public static bool CopyBundle(BundleContent content, TimeProvider time)
    {
        try
        {
            // Built without forDrag, so a single-image bundle copied this way writes no temp file.
            var bundle = CreateBundleData(content, time);
            if (bundle is null)
            {
                return false;
            }
            System.Windows.Clipboard.SetDataObject(bundle, copy: true);
            return true;
        }
        catch (Exception e) when (e is System.Runtime.InteropServices.COMException
            or InvalidOperationException or System.Runtime.InteropServices.ExternalException)
        {
            return false;
        }
    }

    public static bool CopyFiles(IEnumerable<string> files)
    {
        var existing = Existing(files);
        if (existing.Length == 0)
        {
            return false;
        }

        try
        {
            var data = new DataObject();
            data.SetFileDropList(ToCollection(existing));
            System.Windows.Clipboard.SetDataObject(data, copy: true);
            return true;
        }
        catch (Exception e) when (e is System.Runtime.InteropServices.COMException
            or InvalidOperationException or System.Runtime.InteropServices.ExternalException)
        {
            return false;   // another app holds the clipboard; nothing to copy back
        }
    }

    private static readonly string DragDirectory = Path.Combine(Path.GetTempPath(), "clip-drag");

    // How long a dragged image stays on disk before new work reclaims it — ten minutes,
    // so a drop that comes a while after the drag starts still finds the file.
    private static readonly TimeSpan DragFileLifetime = TimeSpan.FromMinutes(10);

    /// <summary>
    /// Second-resolution time plus a number; two drags within the same second with the same number
    /// overwrite each other's file.
    /// </summary>
    private static string ImageFileName(DateTimeOffset at, long number) =>
        $"clip-{at.LocalDateTime:yyyyMMdd-HHmmss}-{number}.png";

    private static string? WriteTempPng(byte[] png, string name, TimeProvider time)
    {
        try
        {
            // Every write first reclaims files older than DragFileLifetime, so the folder stays
            // bounded without a separate timer.
            CleanDragFiles(time);
            Directory.CreateDirectory(DragDirectory);
            var path = Path.Combine(DragDirectory, name);
            File.WriteAllBytes(path, png);
            return path;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;   // drop targets that want files lose image copies; others still get DIB
        }
    }

    /// <param name="all">True deletes every file and then the folder itself.
    /// Otherwise only files untouched for a while: a drag in flight must keep its image.</param>
    public static void CleanDragFiles(TimeProvider time, bool all = false)
    {
        try
        {
            if (!Directory.Exists(DragDirectory))
            {
                return;
            }
            // Compared against last-write time in UTC, so a file rewritten by a newer drag gets a
            // fresh ten minutes.
            var cutoff = time.GetUtcNow().UtcDateTime - DragFileLifetime;
            foreach (var path in Directory.EnumerateFiles(DragDirectory))
            {
                if (all || File.GetLastWriteTimeUtc(path) < cutoff)
                {
                    TryDelete(path);
                }
            }
            // The folder is removed only once empty; a file that could not be deleted keeps it.
            if (all && !Directory.EnumerateFileSystemEntries(DragDirectory).Any())
            {
                Directory.Delete(DragDirectory);
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }

    private static string[] Existing(IEnumerable<string> paths) =>
        paths.Where(path => File.Exists(path) || Directory.Exists(path)).ToArray();

    private static StringCollection ToCollection(IEnumerable<string> paths)
    {
        var collection = new StringCollection();
        collection.AddRange(paths.ToArray());
        return collection;
    }

    private static void TryDelete(string path)
    {
        try
        {
            File.Delete(path);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }
}
