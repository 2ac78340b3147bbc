/*
 * Converts single pictures between JPEG and PNG, or recompresses them, by decoding to BGRA pixels
 * and encoding again. DecodeAsync checks the extension and reads through the Windows imaging
 * decoder. It can shrink the picture, follows the EXIF orientation and converts colours to sRGB.
 * WriteAsync creates the output file and hands the pixels to the shared PictureEncoding.
 * ConvertAsync keeps the native size at quality 0.9, while CompressAsync takes quality and longest
 * side from Rule and picks the format from the output extension. Decode failures pass through
 * Translate, which turns the errors it recognises into OfficeException kinds.
 */
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using System.IO;
using Windows.Graphics.Imaging;
using Windows.Storage.Streams;

namespace MeldeRio.Windows.Office.Pictures;

public sealed record ConvertPictureOptions
{
    public PictureFormat Format { get; init; } = PictureFormat.Jpg;
}

public sealed record CompressPictureOptions
{
    public PdfCompressionLevel Level { get; init; } = PdfCompressionLevel.Medium;
    public string Suffix { get; init; } = "-compressed";
}

public static class PictureFiles
{
    // The picture compression rule: JPEG quality and longest side per level.
    public static (int Quality, int LongSide) Rule(PdfCompressionLevel level) => level switch
    {
        PdfCompressionLevel.Light => (85, 0),
        PdfCompressionLevel.Medium => (75, 2560),
        PdfCompressionLevel.Strong => (60, 1600),
        _ => throw new OfficeException(OfficeErrorKind.Unsupported),
    };

    // Longest side downscaled to at most the target; 0 keeps native resolution.
    public static (int Width, int Height) Scaled(int width, int height, int longSide)
    {
        // Only shrinks, never enlarges: 4000x3000 with 2560 gives ratio 0.64 and 2560x1920, while
        // 1000x800 keeps ratio 1.
        var ratio = longSide <= 0 ? 1.0 : Math.Min(1, (double)longSide / Math.Max(width, height));
        // Rounding could make a very thin side 0, so each side is kept at 1 or more.
        return ((int)Math.Max(1, Math.Round(width * ratio)), (int)Math.Max(1, Math.Round(height * ratio)));
    }

    // "Already in the target format" skip rule.
    public static bool IsAlready(string path, PictureFormat format)
    {
        var extension = Path.GetExtension(path).ToLowerInvariant();
        // Any target other than Png counts as JPEG, and both .jpg and .jpeg match it; the
        // comparison ignores case.
        return format == PictureFormat.Png ? extension == ".png" : extension is ".jpg" or ".jpeg";
    }

    public static string ConvertedName(string input, PictureFormat format) =>
        Path.GetFileNameWithoutExtension(input) + (format == PictureFormat.Jpg ? ".jpg" : ".png");

    public static string CompressedName(string input, string suffix)
    {
        var extension = Path.GetExtension(input).ToLowerInvariant();
        // "Photo.JPEG" becomes "Photo-compressed.jpeg", while "scan.tif" becomes
        // "scan-compressed.jpg" because only JPEG and PNG extensions are kept.
        return Path.GetFileNameWithoutExtension(input) + suffix + (extension is ".jpg" or ".jpeg" or ".png" ? extension : ".jpg");
    }

    public static async Task ConvertAsync(string input, string output, PictureFormat format,
        CancellationToken token = default, Action<double>? progress = null)
    {
        if (!Enum.IsDefined(format))
            throw new OfficeException(OfficeErrorKind.Unsupported, input);
        var decoded = await DecodeAsync(input, longSide: 0, token).ConfigureAwait(false);
        // Half the work is counted once decoding ends; no final 1 is reported here.
        progress?.Invoke(0.5);
        await WriteAsync(output, decoded, format == PictureFormat.Jpg, quality: 0.9f, token).ConfigureAwait(false);
    }

    // The caller decides whether to keep the original.
    public static async Task<CompressResult> CompressAsync(string input, string output, PdfCompressionLevel level,
        CancellationToken token = default, Action<double>? progress = null)
    {
        var (quality, longSide) = Rule(level);
        var decoded = await DecodeAsync(input, longSide, token).ConfigureAwait(false);
        progress?.Invoke(0.5);
        // Any output that does not end in .png, in any case, is written as JPEG; Medium's 75
        // becomes quality 0.75.
        await WriteAsync(output, decoded,
            jpeg: !Path.GetExtension(output).Equals(".png", StringComparison.OrdinalIgnoreCase),
            quality: quality / 100f, token).ConfigureAwait(false);
        // Both sizes are read after the write, so the caller can compare them and decide which
        // file to keep.
        return new CompressResult(new FileInfo(input).Length, new FileInfo(output).Length, false, false);
    }

    private static async Task<Decoded> DecodeAsync(string path, int longSide, CancellationToken token)
    {
        var extension = Path.GetExtension(path).ToLowerInvariant();
        // A case-insensitive list of extensions; anything else is rejected before the file is
        // opened.
        if (extension is not (".jpg" or ".png" or ".bmp" or ".tif" or ".gif" or ".jpeg" or ".tiff" or ".webp" or ".heic"))
            throw new OfficeException(OfficeErrorKind.Unsupported, path);
        try
        {
            using var file = File.OpenRead(path);
            using var random = file.AsRandomAccessStream();
            var decoder = await BitmapDecoder.CreateAsync(random).AsTask(token).ConfigureAwait(false);
            // Scaling uses the stored, unrotated size, so the transform asks for
            // stored-orientation dimensions.
            var (scaledWidth, scaledHeight) = Scaled((int)decoder.PixelWidth, (int)decoder.PixelHeight, longSide);
            var transform = new BitmapTransform
            {
                ScaledWidth = (uint)scaledWidth,
                ScaledHeight = (uint)scaledHeight,
                InterpolationMode = BitmapInterpolationMode.Fant,
            };
            var pixels = await decoder.GetPixelDataAsync(BitmapPixelFormat.Bgra8,
                BitmapAlphaMode.Straight, transform,
                ExifOrientationMode.RespectExifOrientation, ColorManagementMode.ColorManageToSRgb).AsTask(token).ConfigureAwait(false);
            // A respected EXIF rotation of 90 or 270 degrees swaps width and height.
            var oriented = decoder.OrientedPixelWidth != decoder.PixelWidth;
            // A stored 4000x3000 photo with a 90-degree EXIF tag at Medium scales to 2560x1920,
            // and the returned picture is 1920x2560.
            var (width, height) = oriented
                ? (transform.ScaledHeight, transform.ScaledWidth)
                : (transform.ScaledWidth, transform.ScaledHeight);
            // The DPI pair is swapped along with the sides, and 96 stands in when the decoder
            // reports 0.
            var (dpiX, dpiY) = oriented ? (decoder.DpiY, decoder.DpiX) : (decoder.DpiX, decoder.DpiY);
            return new Decoded(pixels.DetachPixelData(), (int)width, (int)height,
                dpiX > 0 ? dpiX : 96, dpiY > 0 ? dpiY : 96);
        }
        catch (Exception error) when (Translate(error, path) is { } translated)
        {
            // The filter runs Translate first, so errors it returns null for are never caught here
            // and propagate unchanged.
            throw translated;
        }
    }

    private static async Task WriteAsync(string output, Decoded picture, bool jpeg, float quality, CancellationToken token)
    {
        // CreateNew fails when the output already exists, so the input or an earlier result is not
        // overwritten.
        var destination = File.Open(output, FileMode.CreateNew);
        // PNG output keeps straight alpha, while JPEG output is flattened onto white by the
        // encoder.
        await using (destination.ConfigureAwait(false))
            await PictureEncoding.EncodeAsync(destination, picture.Bgra, picture.Width, picture.Height,
                picture.DpiX, picture.DpiY, jpeg, preserveAlpha: !jpeg, token, quality).ConfigureAwait(false);
    }

    // Format the user has only reachable once the Windows Store codec is installed, so a
    // recognizable extension whose codec component is missing reports that, not "damaged file".
    internal static OfficeException? Translate(Exception error, string path)
    {
        // For .webp and .heic these two HRESULTs are reported as a missing codec; one of them is
        // also in the damaged list below, so other extensions get Damaged for it.
        if (Path.GetExtension(path).ToLowerInvariant() is ".webp" or ".heic" &&
            error.HResult is unchecked((int)0x88982F50) or unchecked((int)0x88982F8B))
        {
            return new OfficeException(OfficeErrorKind.EngineMissing, path, error, "Install HEIF/WebP Image Extensions to read this picture.");
        }
        // Returning null means the error is not one this method maps, which lets the caller's
        // filter pass it on.
        return error is InvalidDataException or EndOfStreamException
            || error.HResult is unchecked((int)0x88982F07) or unchecked((int)0x88982F50)
                or unchecked((int)0x88982F60) or unchecked((int)0x88982F61)
            ? new OfficeException(OfficeErrorKind.Damaged, path, error)
            : null;
    }

    /// <summary>
    /// Bgra holds 4 bytes per pixel in display orientation; DpiX and DpiY are already swapped to
    /// match.
    /// </summary>
    private sealed record Decoded(byte[] Bgra, int Width, int Height, double DpiX, double DpiY);
}
