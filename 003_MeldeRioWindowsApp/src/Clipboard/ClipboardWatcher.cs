using System.IO;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Clipboard;

/// <summary>
/// An image held as PNG bytes, with a frozen thumbnail and its pixel size.
/// </summary>
internal sealed record ClipImage(
    byte[] Png,
    System.Windows.Media.ImageSource Thumbnail,
    int PixelWidth,
    int PixelHeight);

/// <summary>Text, images and files copied together as one clipboard entry.</summary>
internal sealed record BundleContent(
    string Text,
    IReadOnlyList<ClipImage> Images,
    IReadOnlyList<string> Files)
{
    public const int MaxImages = 20;
    public const int MaxFiles = 50;

    public static readonly BundleContent Empty = new(
        string.Empty, Array.Empty<ClipImage>(), Array.Empty<string>());

    public bool HasText => !string.IsNullOrWhiteSpace(Text);
    public bool IsEmpty => !HasText && Images.Count == 0 && Files.Count == 0;

    /// <summary>Equality by content: record equality compares the image byte arrays
    /// and the lists by reference, so it cannot tell whether two entries say the same.</summary>
    public bool SameAs(BundleContent other) =>
        string.Equals(Text, other.Text, StringComparison.Ordinal)
        && Files.SequenceEqual(other.Files, StringComparer.OrdinalIgnoreCase)
        && Images.Count == other.Images.Count
        && Images.Zip(other.Images).All(pair => pair.First.Png == pair.Second.Png
            || pair.First.Png.AsSpan().SequenceEqual(pair.Second.Png));

    public static BundleContent From(ClipboardEntry entry) => entry.Kind switch
    {
        ClipboardKind.Text => new BundleContent(entry.Text ?? string.Empty, Array.Empty<ClipImage>(), Array.Empty<string>()),
        ClipboardKind.Files => new BundleContent(string.Empty, Array.Empty<ClipImage>(), entry.Files?.ToList() ?? new List<string>()),
        ClipboardKind.Image => entry.PngBytes is { } png
            ? new BundleContent(string.Empty, new[] { new ClipImage(png, entry.Thumbnail!, entry.PixelWidth, entry.PixelHeight) }, Array.Empty<string>())
            : Empty,
        ClipboardKind.Bundle => new BundleContent(entry.Text ?? string.Empty, entry.Images ?? Array.Empty<ClipImage>(), entry.Files ?? Array.Empty<string>()),
        _ => Empty
    };
}

/// <summary>
/// Converts bitmaps and picture files to PNG-backed clip images with thumbnails.
/// </summary>
internal static class ClipImageCodec
{
    public const int ThumbnailHeight = 96;
    /// <summary>Encoded images larger than this are refused.</summary>
    public const int MaxPngBytes = 12 * 1024 * 1024;

    public static ClipImage? Encode(BitmapSource bitmap)
    {
        try
        {
            // Rejects images over 25 million pixels before encoding, so a huge bitmap never gets a
            // full PNG buffer.
            if (bitmap.PixelWidth <= 0 || bitmap.PixelHeight <= 0
                || (long)bitmap.PixelWidth * bitmap.PixelHeight > 25_000_000L)
                return null;
            var encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            using var ms = new MemoryStream();
            encoder.Save(ms);
            // The size check runs on the encoded PNG, so a pixel count under the limit can still
            // be refused when it compresses poorly. Decoding the fresh bytes again builds the
            // thumbnail and pixel size from the same data the clip stores.
            return ms.Length > MaxPngBytes ? null : Decode(ms.ToArray());
        }
        catch (Exception ex) when (
            ex is NotSupportedException or InvalidOperationException or ArgumentException or OutOfMemoryException
               or System.Runtime.InteropServices.COMException or
               System.Runtime.InteropServices.ExternalException)
        {
            return null;
        }
    }

    public static ClipImage? Decode(byte[] png)
    {
        try
        {
            // OnLoad reads the whole stream at once, so the MemoryStream need not outlive this
            // call.
            var frame = BitmapDecoder.Create(new MemoryStream(png), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
            // Freezing lets the frame and thumbnail be used from threads other than the one that
            // decoded them.
            if (frame.CanFreeze) frame.Freeze();
            return new ClipImage(png, Thumbnail(frame), frame.PixelWidth, frame.PixelHeight);
        }
        catch (Exception ex) when (
            ex is NotSupportedException or InvalidOperationException or ArgumentException or IOException or FileFormatException
               or OutOfMemoryException or
               System.Runtime.InteropServices.COMException)
        {
            return null;
        }
    }

    public static ClipImage? Load(string path)
    {
        try
        {
            var file = new FileInfo(path);
            // Files over 24 MiB are refused before reading, since the whole file is read into
            // memory.
            if (!file.Exists || file.Length > 24L * 1024 * 1024) return null;
            // Only the first frame is kept, so an animated GIF or multi-page TIFF becomes one
            // still picture.
            return Encode(BitmapDecoder.Create(new MemoryStream(File.ReadAllBytes(path)), BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0]);
        }
        catch (Exception ex) when (
            ex is NotSupportedException or InvalidOperationException or ArgumentException or IOException or FileFormatException
               or UnauthorizedAccessException or OutOfMemoryException or
               System.Runtime.InteropServices.COMException)
        {
            return null;
        }
    }

    /// <summary>
    /// A frozen Bgra32 copy of a clipboard bitmap. A bitmap whose alpha is zero
    /// throughout is taken as opaque and gets an alpha of 255. Returns null where
    /// the bitmap is too large or cannot be copied at all.
    /// </summary>
    public static BitmapSource? Detach(BitmapSource bitmap)
    {
        try
        {
            if ((long)bitmap.PixelWidth * bitmap.PixelHeight > 25_000_000L) return null;
            // Converting to Bgra32 fixes four bytes per pixel, which the stride and the alpha
            // offsets below rely on.
            var source = new FormatConvertedBitmap(bitmap, System.Windows.Media.PixelFormats.Bgra32, null, 0.0);
            int stride = source.PixelWidth * 4;
            // The 25 million pixel cap keeps stride times height within int range: 25,000,000 x 4
            // is 100 million bytes.
            var pixels = new byte[stride * source.PixelHeight];
            source.CopyPixels(pixels, stride, 0);

            bool transparent = true;
            // Alpha is every fourth byte starting at offset 3; the loop stops at the first nonzero
            // alpha.
            for (int offset = 3; offset < pixels.Length && transparent; offset += 4)
                transparent = pixels[offset] == 0;
            if (transparent)
            {
                // Some sources leave alpha at zero though the picture is opaque; without this the
                // copy would show fully transparent.
                for (int offset = 3; offset < pixels.Length; offset += 4) pixels[offset] = 255;
            }

            var copy = System.Windows.Media.Imaging.BitmapSource.Create(
                source.PixelWidth, source.PixelHeight, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, pixels, stride);
            // Frozen so the copy is independent of the clipboard source and usable across threads.
            copy.Freeze();
            return copy;
        }
        catch (Exception ex) when (
            ex is System.Runtime.InteropServices.COMException or InvalidOperationException or NotSupportedException
               or ArgumentException or System.Runtime.InteropServices.ExternalException or OutOfMemoryException)
        {
            return null;
        }
    }

    /// <summary>Whether the path has a common picture file extension.</summary>
    public static bool IsPictureFile(string path) =>
        Path.GetExtension(path).ToLowerInvariant() is ".png" or ".jpg" or ".jpeg" or ".gif" or ".tif" or ".tiff" or ".bmp" or ".webp";

    /// <summary>Decodes PNG bytes at full size into a frozen bitmap.</summary>
    public static BitmapSource DecodeFull(byte[] png)
    {
        var image = new BitmapImage();
        image.BeginInit();
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.StreamSource = new MemoryStream(png);
        image.EndInit();
        image.Freeze();
        return image;
    }

    /// <summary>The decoded frame scaled down to at most ThumbnailHeight pixels high, frozen.</summary>
    private static System.Windows.Media.ImageSource Thumbnail(BitmapSource bitmap)
    {
        // Min with 1 means small images are never enlarged; a 480-pixel-high image scales by 0.2
        // to 96 pixels.
        var zoom = Math.Min(1, (double)ThumbnailHeight / bitmap.PixelHeight);
        var scaled = new System.Windows.Media.Imaging.TransformedBitmap(
            bitmap, new System.Windows.Media.ScaleTransform(zoom, zoom));
        scaled.Freeze();
        return scaled;
    }
}
