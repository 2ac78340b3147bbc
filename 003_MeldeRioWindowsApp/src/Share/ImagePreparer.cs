/*
 * Turns an image file or bitmap into bytes small enough to upload, or reports why it can't.
 * FromFile caps the file size and reads the whole file. PNG, JPEG, GIF, WebP or AVIF data within
 * the byte limit is passed through as is. Anything else is decoded to its first frame, turned
 * upright from its orientation tag, and handed to Compress, which tries PNG, then JPEG, then a
 * downscaled JPEG. Open reuses the reading, decoding and rotation to build a frozen copy for
 * display, and FromBitmap sends a decoded bitmap straight to Compress. The read and decode errors
 * these methods catch become a failure value or null result instead of an exception.
 */
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Infrastructure;

namespace MeldeRio.Windows.App.Share;

internal static class ImagePreparer
{
    /// <summary>
    /// Longest side, in pixels, that a downscaled JPEG is shrunk to when full-size encodings don't
    /// fit.
    /// </summary>
    public const int MaxLongSide = 3840;
    private const int JpegQuality = 85;
    /// <summary>
    /// Decoded frames above this width times height are rejected before any rotation or encoding.
    /// </summary>
    private const long MaxPixels = 200_000_000;
    /// <summary>
    /// Files longer than this are refused by length alone, so they are never read into memory.
    /// </summary>
    private const long MaxFileBytes = 256L * 1024 * 1024;

    /// <summary>
    /// Matched against the path's extension only and ignoring case. File contents are checked
    /// separately by WebType.
    /// </summary>
    private static readonly HashSet<string> Extensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".jpg", ".jpeg", ".jpe", ".png", ".bmp", ".dib", ".gif",
        ".tif", ".tiff", ".heic", ".heif", ".webp",
    };

    public static bool LooksLikeImage(string path) => Extensions.Contains(Path.GetExtension(path));

    public static (PreparedImage? Image, UploadFailure Failure) FromFile(string path)
        => FromFile(path, Plan.ImageBytes, MaxLongSide);

    /// <summary>
    /// The limits are parameters so they can be set by callers inside the assembly. The public
    /// overload uses Plan.ImageBytes and MaxLongSide.
    /// </summary>
    internal static (PreparedImage? Image, UploadFailure Failure) FromFile(
        string path, int maxBytes, int maxLongSide)
    {
        byte[] data;
        try
        {
            if (new FileInfo(path).Length > MaxFileBytes) return (null, UploadFailure.TooLarge);
            data = File.ReadAllBytes(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException or ArgumentException or NotSupportedException)
        {
            return (null, UploadFailure.Unreadable);
        }

        var web = WebType(data);
        // A web-ready type within the limit is returned with its original bytes, with no decoding
        // or re-encoding.
        if (web is not null && data.Length <= maxBytes) return (new PreparedImage(data, web), UploadFailure.None);
        // An oversized GIF is rejected outright instead of falling through to decoding and
        // re-encoding.
        if (web == ImageContentTypes.Gif) return (null, UploadFailure.TooLarge);

        try
        {
            var stream = new MemoryStream(data);
            var frame = BitmapDecoder.Create(stream,
                BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
            if ((long)frame.PixelWidth * frame.PixelHeight > MaxPixels)
                return (null, UploadFailure.TooLarge);

            var upright = Upright(frame);
            // Lossless PNG is tried only for sources that are neither a web type nor HEIF, such as
            // BMP or TIFF. Oversized web images and HEIF go straight to JPEG.
            return Compress(upright, trustSource: web is null && !IsHeif(data),
                maxBytes: maxBytes, maxLongSide: maxLongSide);
        }
        catch (OutOfMemoryException)
        {
            // Running out of memory while decoding or encoding is treated as the image being too
            // large.
            return (null, UploadFailure.TooLarge);
        }
        catch (Exception ex) when (ex is NotSupportedException or FileFormatException
            or InvalidOperationException or ArgumentException or IOException or System.Runtime.InteropServices.COMException)
        {
            return (null, UploadFailure.Unreadable);
        }
    }

    /// <summary>
    /// On success the Heif flag is always false. It can only be true when decoding failed and the
    /// bytes carry a HEIF brand.
    /// </summary>
    public static (BitmapSource? Image, bool Heif) Open(string path)
    {
        byte[] data;
        try
        {
            if (new FileInfo(path).Length > MaxFileBytes) return (null, false);
            data = File.ReadAllBytes(path);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or System.Security.SecurityException or ArgumentException or NotSupportedException)
        {
            return (null, false);
        }

        try
        {
            var frame = BitmapDecoder.Create(new MemoryStream(data),
                BitmapCreateOptions.None, BitmapCacheOption.OnLoad).Frames[0];
            if ((long)frame.PixelWidth * frame.PixelHeight > MaxPixels) return (null, false);
            var upright = Upright(frame);
            // Bytes per row are rounded up to whole bytes, e.g. width 10 at 24 bits per pixel
            // gives (240 + 7) / 8 = 30.
            var stride = (upright.PixelWidth * upright.Format.BitsPerPixel + 7) / 8;
            var pixels = new byte[(long)stride * upright.PixelHeight];
            upright.CopyPixels(pixels, stride, 0);
            // The pixels are copied into a new bitmap at 96 DPI, then frozen, so the result holds
            // no link to the decoder or stream.
            var copy = BitmapSource.Create(upright.PixelWidth, upright.PixelHeight,
                96, 96, upright.Format, upright.Palette, pixels, stride);
            copy.Freeze();
            return (copy, false);
        }
        catch (OutOfMemoryException)
        {
            return (null, false);
        }
        catch (Exception ex) when (ex is NotSupportedException or FileFormatException
            or InvalidOperationException or ArgumentException or IOException or System.Runtime.InteropServices.COMException)
        {
            return (null, IsHeif(data));
        }
    }

    public static (PreparedImage? Image, UploadFailure Failure) FromBitmap(BitmapSource image)
    {
        try
        {
            return Compress(image, trustSource: true, maxBytes: Plan.ImageBytes, maxLongSide: MaxLongSide);
        }
        catch (OutOfMemoryException)
        {
            return (null, UploadFailure.TooLarge);
        }
    }

    /// <summary>
    /// Tries encodings in order and returns the first that fits maxBytes. If none fits, the result
    /// is TooLarge.
    /// </summary>
    private static (PreparedImage? Image, UploadFailure Failure) Compress(
        BitmapSource image, bool trustSource, int maxBytes, int maxLongSide)
    {
        if (trustSource)
        {
            var lossless = Fits(Encode(new PngBitmapEncoder(), image), maxBytes);
            if (lossless is not null) return (new PreparedImage(lossless, ImageContentTypes.Png), UploadFailure.None);
        }

        // Transparent pixels are blended onto white first, because the flattened image is what
        // gets encoded as JPEG.
        var flat = HasAlpha(image.Format) ? OnWhite(image) : image;
        var jpeg = Fits(Jpeg(flat), maxBytes);
        if (jpeg is not null) return (new PreparedImage(jpeg, ImageContentTypes.Jpeg), UploadFailure.None);

        var longSide = Math.Max(flat.PixelWidth, flat.PixelHeight);
        // Downscaling happens only when the long side exceeds the limit. For example, 5000x2000
        // with a limit of 3840 scales by 0.768 to 3840x1536.
        if (longSide > maxLongSide)
        {
            var scale = (double)maxLongSide / longSide;
            var smaller = Fits(Jpeg(new TransformedBitmap(
                flat, new ScaleTransform(scale, scale))), maxBytes);
            if (smaller is not null) return (new PreparedImage(smaller, ImageContentTypes.Jpeg), UploadFailure.None);
        }
        return (null, UploadFailure.TooLarge);
    }

    private static byte[] Jpeg(BitmapSource image) => Encode(
        new JpegBitmapEncoder { QualityLevel = JpegQuality }, image);

    /// <summary>
    /// Encodes a single frame into a fresh in-memory stream. Each call needs its own encoder
    /// instance.
    /// </summary>
    private static byte[] Encode(BitmapEncoder encoder, BitmapSource image)
    {
        encoder.Frames.Add(BitmapFrame.Create(image));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }

    /// <summary>
    /// Recognises types by leading signature bytes, not by extension, and returns null for anything
    /// else.
    /// </summary>
    internal static string? WebType(ReadOnlySpan<byte> b)
    {
        if (b.StartsWith(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 })) return ImageContentTypes.Png;
        if (b.StartsWith(new byte[] { 255, 216, 255 })) return ImageContentTypes.Jpeg;
        if (b.StartsWith("GIF87a"u8) || b.StartsWith("GIF89a"u8)) return ImageContentTypes.Gif;
        // WebP needs at least 12 bytes, with RIFF at the start and WEBP at offset 8.
        if (b.Length >= 12 && b.StartsWith("RIFF"u8) && b.Slice(8, 4).SequenceEqual("WEBP"u8))
            return ImageContentTypes.Webp;
        var brand = Brand(b);
        return brand is "avif" or "avis" ? ImageContentTypes.Avif : null;
    }

    /// <summary>
    /// Reads the four-character brand at offset 8 when the box type at offset 4 is ftyp. Data
    /// shorter than 12 bytes has no brand.
    /// </summary>
    private static string? Brand(ReadOnlySpan<byte> b) =>
        b.Length >= 12 && b.Slice(4, 4).SequenceEqual("ftyp"u8)
            ? System.Text.Encoding.ASCII.GetString(b.Slice(8, 4)) : null;

    private static bool IsHeif(ReadOnlySpan<byte> b) =>
        Brand(b) is "heic" or "heix" or "hevc" or "hevx" or "mif1" or "msf1";

    /// <summary>
    /// Reads the EXIF orientation tag, 274. Only values 3, 6 and 8 rotate the frame. Mirrored
    /// values, a missing tag or a failed query all leave it unrotated.
    /// </summary>
    private static BitmapSource Upright(BitmapFrame frame)
    {
        int orientation;
        try
        {
            orientation = frame.Metadata is BitmapMetadata meta
                && meta.GetQuery("/app1/ifd/{ushort=274}") is ushort flip ? flip : 1;
        }
        catch (Exception ex) when (ex is NotSupportedException or InvalidOperationException
            or ArgumentException or System.Runtime.InteropServices.COMException)
        {
            orientation = 1;
        }

        var turns = orientation switch { 3 => 180, 6 => 90, 8 => 270, _ => 0 };
        return turns == 0 ? frame : new TransformedBitmap(frame, new RotateTransform(turns));
    }

    private static bool HasAlpha(PixelFormat format) =>
        format == PixelFormats.Bgra32 || format == PixelFormats.Pbgra32 ||
        format == PixelFormats.Rgba64 || format == PixelFormats.Prgba64 ||
        format == PixelFormats.Rgba128Float || format == PixelFormats.Prgba128Float;

    private static BitmapSource OnWhite(BitmapSource image)
    {
        // The image is converted to Bgra32 so each pixel is four bytes, with alpha at offset 3.
        var converted = new FormatConvertedBitmap(image, PixelFormats.Bgra32, null, 0);
        var stride = converted.PixelWidth * 4;
        var pixels = new byte[stride * converted.PixelHeight];
        converted.CopyPixels(pixels, stride, 0);
        for (var i = 0; i < pixels.Length; i += 4)
        {
            var alpha = pixels[i + 3];
            for (var c = 0; c < 3; c++)
                pixels[i + c] = (byte)((pixels[i + c] * alpha + 255 * (255 - alpha)) / 255);
            pixels[i + 3] = 255;
        }
        // The buffer keeps its 4-byte stride but is read as Bgr32, so the alpha byte, now 255, is
        // ignored.
        var flat = BitmapSource.Create(converted.PixelWidth, converted.PixelHeight,
            96, 96, PixelFormats.Bgr32, null, pixels, stride);
        flat.Freeze();
        return flat;
    }

    private static byte[]? Fits(byte[] bytes, int maxBytes) =>
        bytes.Length <= maxBytes ? bytes : null;
}
