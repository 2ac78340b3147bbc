/*
 * Renders the chosen pages of a PDF to one picture file per page. ConvertAsync checks the options,
 * opens the document with the optional password and settles on a zero-based page list. It then
 * names and exports each page in turn, checking for cancellation before every page.
 * ExportPageAsync renders one page at the chosen DPI and passes the pixels to PictureEncoding, the
 * encoder that PictureFiles also uses. Progress starts at 0 and rises by one page's share after
 * each file is written.
 */
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using System.Globalization;
using System.IO;
using Windows.Graphics.Imaging;

namespace MeldeRio.Windows.Office.Pictures;

// One PNG/JPEG per page: 3-digit names when the document fits, 4-digit beyond 999 pages.
public sealed record PdfToPicturesOptions
{
    public string? Pages { get; init; }
    public PictureFormat Format { get; init; }
    /// <summary>
    /// Only 72, 150 and 300 pass the check in ConvertAsync, so any other value throws before the
    /// document is opened.
    /// </summary>
    public int Dpi { get; init; } = 150;
    public string? Password { get; init; }
}

public static class PdfToPictures
{
    public static async Task ConvertAsync(string input, Func<string, string> outputPath,
        PdfToPicturesOptions? options = null, Action<double>? progress = null, CancellationToken token = default)
    {
        options ??= new PdfToPicturesOptions();
        if (options.Dpi is not (72 or 150 or 300) || !Enum.IsDefined(options.Format))
            throw new OfficeException(OfficeErrorKind.Unsupported, input);
        token.ThrowIfCancellationRequested();
        using var document = PdfiumDocument.Open(input, options.Password);
        // A null Pages means every page; otherwise PageRanges turns the text into indices, checked
        // against the page count.
        var pages = options.Pages is null
            ? Enumerable.Range(0, document.PageCount).ToArray()
            : PageRanges.Parse(options.Pages, document.PageCount);
        // The width comes from the document's total page count, not from how many pages were
        // picked, so a 1200-page file writes page 5 as "-p0005".
        var digits = document.PageCount > 999 ? "D4" : "D3";
        progress?.Invoke(0);
        for (var k = 0; k < pages.Count; k++)
        {
            token.ThrowIfCancellationRequested();
            // For input "report.pdf", index 0 and PNG output, the name is "report-p001.png";
            // outputPath turns that bare name into the full destination.
            var name = Path.GetFileNameWithoutExtension(input) + "-p" + (pages[k] + 1).ToString(digits, CultureInfo.InvariantCulture) + (options.Format == PictureFormat.Jpg ? ".jpg" : ".png");
            await ExportPageAsync(document, pages[k], outputPath(name), options, token).ConfigureAwait(false);
            // After 3 of 4 pages this reports 0.75, and the last page reports exactly 1.
            progress?.Invoke((k + 1d) / pages.Count);
        }
        token.ThrowIfCancellationRequested();
    }

    private static async Task ExportPageAsync(PdfiumDocument document, int index, string path,
        PdfToPicturesOptions options, CancellationToken token)
    {
        var page = document.Render(index, options.Dpi, renderAnnotations: true);
        token.ThrowIfCancellationRequested();
        // CreateNew throws if the file already exists, so an earlier export is never overwritten.
        using var file = new FileStream(path, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
        // Because preserveAlpha is false, PNG pages are written with alpha ignored.
        await PictureEncoding.EncodeAsync(file, page.Bgra, page.Width, page.Height, options.Dpi, options.Dpi,
            options.Format == PictureFormat.Jpg, preserveAlpha: false, token).ConfigureAwait(false);
    }
}

// One encoder for every picture output: BGRA 8, straight alpha only where it is preserved.
internal static class PictureEncoding
{
    internal static async Task EncodeAsync(Stream destination, byte[] bgra, int width, int height,
        double dpiX, double dpiY, bool jpeg, bool preserveAlpha, CancellationToken token, float quality = 0.9f)
    {
        // Wraps the .NET stream so the WinRT BitmapEncoder can write to it.
        var random = destination.AsRandomAccessStream();
        if (jpeg)
            for (var i = 0; i < bgra.Length; i += 4)
            {
                // JPEG has no alpha channel: composite onto white first.
                byte a = bgra[i + 3];
                for (var channel = 0; channel < 3; channel++)
                {
                    // This blends each colour onto white and rounds through the +127; the caller's
                    // buffer is changed in place. With a=0 any value becomes (0+65025+127)/255 =
                    // 255, and with a=255 the value 100 stays (25500+127)/255 = 100.
                    bgra[i + channel] = (byte)((bgra[i + channel] * a + 255 * (255 - a) + 127) / 255);
                }
                bgra[i + 3] = 255;
            }
        var options = new global::Windows.Graphics.Imaging.BitmapPropertySet();
        if (jpeg)
        {
            options.Add("ImageQuality",
                new BitmapTypedValue(quality, global::Windows.Foundation.PropertyType.Single));
        }
        var encoder = await BitmapEncoder.CreateAsync(
            jpeg ? BitmapEncoder.JpegEncoderId : BitmapEncoder.PngEncoderId, random, options)
            .AsTask(token).ConfigureAwait(false);
        // Straight alpha is written only for PNG with preserveAlpha set; every other case tells
        // the encoder to ignore the fourth byte.
        encoder.SetPixelData(global::Windows.Graphics.Imaging.BitmapPixelFormat.Bgra8,
            preserveAlpha && !jpeg ? global::Windows.Graphics.Imaging.BitmapAlphaMode.Straight : global::Windows.Graphics.Imaging.BitmapAlphaMode.Ignore,
            (uint)width, (uint)height, dpiX, dpiY, bgra);
        // The encoded picture is written to the stream only when this flush completes.
        await encoder.FlushAsync().AsTask(token).ConfigureAwait(false);
    }
}
