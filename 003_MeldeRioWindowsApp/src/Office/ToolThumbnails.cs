/*
 * Builds small previews off the UI thread for image files and rendered PDF pages. For images, one
 * stream is read twice: first for the EXIF orientation and pixel size, then for a reduced decode
 * that is flipped or turned by a matrix. Read failures become an OfficeException. Rendered PDF
 * pages go into a small cache keyed by path, password and page; one semaphore guards both fetching
 * and clearing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;

namespace MeldeRio.Windows.App.Office;

/// <summary>Miniatur eines Bildes samt Abmessungen, Alphakanal und Dateigröße.</summary>
internal sealed record PictureInfo(BitmapSource Thumbnail, int Width, int Height, bool Alpha, long Bytes);

/// <summary>Dateibasierte Miniaturen für Bilder, GDI-frei.</summary>
internal static class ToolThumbnails {
    /// <summary>Miniatur (höchstens ~200px) eines Bildes unter Beachtung der EXIF-Ausrichtung und der zusätzlichen Drehung.</summary>
    internal static async Task<BitmapSource> PictureAsync(string path, int rotation) =>
        (await PictureInfoAsync(path, rotation)).Thumbnail;

    /// <summary>Wie <see cref="PictureAsync"/> plus Bitmap-Metadaten (<c>PictureInfo</c>; Dimensionen, Alphakanal, Dateigröße); blockiert nie den UI-Thread.</summary>
    internal static Task<PictureInfo> PictureInfoAsync(string path, int rotation = 0) => Task.Run(() =>
    {
        try
        {
            using FileStream file = File.OpenRead(path);
            // This frame is used only for metadata, pixel size and pixel format; the actual
            // thumbnail comes from the second decode below.
            BitmapFrame frame = BitmapFrame.Create(file, BitmapCreateOptions.DelayCreation, BitmapCacheOption.OnLoad);
            int exifOrientation = 1;
            if (frame.Metadata is BitmapMetadata meta)
                foreach (string key in new[]{ "/app1/ifd/exif/{ushort=274}", "System.Photo.Orientation" })
                    if (meta.ContainsQuery(key) && meta.GetQuery(key) is ushort value) { exifOrientation = value; break; }
            // Reading the frame has moved the stream, so rewind it before BitmapImage reads the
            // same stream from the start.
            file.Position = 0;
            // Anzeige auf ~200px begrenzt dekodieren statt der vollen Auflösung (GDI-frei).
            BitmapImage image = new();
            image.BeginInit();
            image.CacheOption = BitmapCacheOption.OnLoad;
            // Scale the longer side down to 200 and never enlarge: 4000x3000 gives 0.05 and a
            // 200x150 decode, while 100x50 keeps scale 1.
            double scale = Math.Min(1, 200.0 / Math.Max(frame.PixelWidth, frame.PixelHeight));
            // The Max(1, …) guard stops a very thin image from rounding to zero: 10000x10 gives
            // scale 0.02, so the height would be 0.2 and becomes 1.
            image.DecodePixelWidth = Math.Max(1, (int)Math.Round(frame.PixelWidth * scale));
            image.DecodePixelHeight = Math.Max(1, (int)Math.Round(frame.PixelHeight * scale));
            image.StreamSource = file;
            image.EndInit();
            // EXIF orientation values 1 to 8 map to a flip or turn; any other value, including the
            // default of 1, leaves the image unchanged.
            Matrix m = exifOrientation switch
            {
                2 => new Matrix(-1, 0, 0, 1, 0, 0),   // horizontal flipped
                3 => new Matrix(-1, 0, 0, -1, 0, 0),  // rotated 180°
                4 => new Matrix(1, 0, 0, -1, 0, 0),   // vertically flipped
                5 => new Matrix(0, 1, 1, 0, 0, 0),    // transposed
                6 => new Matrix(0, 1, -1, 0, 0, 0),   // rotated 90° CW
                7 => new Matrix(0, -1, -1, 0, 0, 0),  // transverse
                8 => new Matrix(0, -1, 1, 0, 0, 0),   // rotated 90° CCW
                _ => Matrix.Identity
            };
            // Rotate adds the caller's extra rotation, in degrees, after the EXIF correction.
            m.Rotate(rotation);
            TransformedBitmap thumbnail = new(image, new MatrixTransform(m));
            // Freezing lets a bitmap built on a pool thread be used from the UI thread.
            thumbnail.Freeze();
            // Orientations 5 to 8 swap the axes, so the reported size is swapped too; the extra
            // rotation does not change it.
            bool turned = exifOrientation >= 5 && exifOrientation <= 8;
            bool alpha = frame.Format == PixelFormats.Bgra32 || frame.Format == PixelFormats.Pbgra32 ||
                         frame.Format == PixelFormats.Rgba64 || frame.Format == PixelFormats.Prgba64 ||
                         frame.Format == PixelFormats.Rgba128Float || frame.Format == PixelFormats.Prgba128Float;
            return new PictureInfo(thumbnail, turned ? frame.PixelHeight : frame.PixelWidth,
                turned ? frame.PixelWidth : frame.PixelHeight, alpha, file.Length);
        }
        catch (Exception ex) when (ex is NotSupportedException || ex is COMException or FileFormatException or ArgumentException)
        {
            // Only .tif or .tiff files failing with these particular exceptions or HResults count
            // as unsupported. Any other caught failure is reported as damaged, and uncaught
            // exception types pass through unchanged.
            bool unsupported = Path.GetExtension(path).ToLowerInvariant() is ".tif" or ".tiff" &&
                (ex is NotSupportedException || ex.HResult == unchecked((int)0x88982F50) || ex.HResult == unchecked((int)0x88982F8B) ||
                 ex.InnerException?.HResult is unchecked((int)0x88982F50) or unchecked((int)0x88982F8B));
            throw new OfficeException(unsupported ? OfficeErrorKind.Unsupported : OfficeErrorKind.Damaged, path, ex);
        }
    });
}

/// <summary>Kleiner Cache gerenderter PDF-Seiten, höchstens 40 Einträge (älteste zuerst verdrängt), thread-sicher.</summary>
internal sealed class PdfThumbnailCache
{
    internal const int Capacity = 40;

    private readonly SemaphoreSlim _gate = new(1);
    private readonly Dictionary<(string Path, string Password, int Page), BitmapSource> _cache = new();
    private readonly Queue<(string Path, string Password, int Page)> _order = new();

    internal async Task<BitmapSource> GetAsync(string path, string password, int page, CancellationToken token)
    {
        // The gate is held for the whole render, so concurrent requests run one after another and
        // a repeated key is rendered only once.
        await _gate.WaitAsync(token);
        try
        {
            (string, string, int) key = (path, password, page);
            // A cache hit does not change the eviction order, so eviction is first-in, first-out
            // rather than least recently used.
            if (_cache.TryGetValue(key, out BitmapSource? hit)) return hit;

            BitmapSource bitmap = await Task.Run(() =>
            {
                token.ThrowIfCancellationRequested();
                using PdfiumDocument doc = PdfiumDocument.Open(path, password);
                SizeF pdfSize = doc.PageSize(page);
                // The scale is inversely proportional to the page's longer side.
                RenderedPage rendered = doc.Render(page, 11520f / Math.Max(pdfSize.Width, pdfSize.Height), true, default);
                BitmapSource source = BitmapSource.Create(rendered.Width, rendered.Height, 96, 96, PixelFormats.Bgra32, null, rendered.Bgra, rendered.Stride);
                source.Freeze();
                return source;
            }, token);
            // If the request is cancelled after rendering, the bitmap is thrown away instead of
            // being cached.
            token.ThrowIfCancellationRequested();

            // Removing the oldest key before adding keeps the count at 40 or fewer; _order and
            // _cache always hold the same keys.
            if (_cache.Count == Capacity) _cache.Remove(_order.Dequeue());
            _cache.Add(key, bitmap);
            _order.Enqueue(key);
            return bitmap;
        }
        finally { _gate.Release(); }
    }

    internal async Task ClearAsync()
    {
        // ClearAsync takes no token, so it waits until any render in progress has finished.
        await _gate.WaitAsync();
        try { _cache.Clear(); _order.Clear(); }
        finally { _gate.Release(); }
    }
}
