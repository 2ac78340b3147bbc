using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// Mosaic and the mosaic brush both hide what is behind them by showing it pixelated:
/// each image blurred, right where it is. Cell colours are jittered a little — the look
/// Snipaste and ShareX give, rather than a mechanical grid a reader's eye counts back.
/// </summary>
internal static class Mosaic
{
    /// <summary>Cell size across the patch, in device-independent units.</summary>
    public const double CellDip = 10;

    /// <summary>How wide the brush's stroke is, in cells.</summary>
    public const double BrushWidthFactor = 6;

    /// <summary>How far a cell's colour may wander, per channel.</summary>
    public const int Noise = 12;

    /// <summary>Cell size, in image pixels, for an image captured at this scale.</summary>
    public static int Cell(double pixelsPerDip) =>
        Math.Max(4, (int)Math.Round(CellDip * pixelsPerDip));

    /// <summary>
    /// Fills <paramref name="placedDip"/> — the special's bounds, in the layer's DIP
    /// space — with the patch, stretched across it. Frozen before anyone holds it.
    /// </summary>
    public static Brush Paint(BitmapSource pixelated, Rect placedDip)
    {
        var brush = new ImageBrush(pixelated)
        {
            ViewportUnits = BrushMappingMode.Absolute,
            Viewport = placedDip,
            Stretch = Stretch.Fill,
        };
        brush.Freeze();
        return brush;
    }

    /// <summary>
    /// The bitmap Mosaic hides behind: the same area, each cell the average of its
    /// pixels with a little noise over it. BGRA standard is converted first — Pbgra32's
    /// channels are premultiplied and would not survive the averaging a second time —
    /// and the converted bytes are handed to the ImageBrush as-is.
    /// </summary>
    public static BitmapSource Pixelate(BitmapSource image, int cell)
    {
        // Bgr32 is kept as is since it has no alpha to premultiply; every other format is turned
        // into straight-alpha Bgra32.
        var format = image.Format == PixelFormats.Bgr32 ? PixelFormats.Bgr32 : PixelFormats.Bgra32;
        var source = image.Format == format
            ? image
            : new FormatConvertedBitmap(image, format, null, 0);
        var width = source.PixelWidth;
        var height = source.PixelHeight;
        // Both formats are 4 bytes per pixel, so the row stride is width times 4 with no padding.
        var stride = width * 4;
        var pixels = new byte[stride * height];
        source.CopyPixels(pixels, stride, 0);
        Span<int> sums = stackalloc int[4];
        // Edge cells are clipped to the image, so the last row and column of cells may be smaller
        // than cell.
        for (var cy = 0; cy < height; cy += cell)
        {
            var ey = Math.Min(cy + cell, height);
            for (var cx = 0; cx < width; cx += cell)
            {
                var ex = Math.Min(cx + cell, width);
                sums.Clear();
                for (var y = cy; y < ey; y++)
                {
                    for (var i = (y * stride) + (cx * 4); i < (y * stride) + (ex * 4); i += 4)
                    {
                        sums[0] += pixels[i];
                        sums[1] += pixels[i + 1];
                        sums[2] += pixels[i + 2];
                        sums[3] += pixels[i + 3];
                    }
                }
                // The pixel count of this possibly clipped cell; for a cell of 10 that is 100, or
                // 10 × 3 = 30 in a three-row strip at the bottom.
                var n = (ey - cy) * (ex - cx);
                // The average shifts by -Noise to +Noise inclusive, clamped to 0–255; with Noise
                // 12 an average of 250 can go as high as 255.
                byte Chan(int v) => (byte)Math.Clamp(v / n + Random.Shared.Next(-Noise, Noise + 1), 0, 255);
                // Alpha is averaged without noise, so transparency is preserved exactly.
                var (b, g, r, a) = (Chan(sums[0]), Chan(sums[1]), Chan(sums[2]), (byte)(sums[3] / n));
                for (var y = cy; y < ey; y++)
                {
                    for (var i = (y * stride) + (cx * 4); i < (y * stride) + (ex * 4); i += 4)
                    {
                        pixels[i] = b;
                        pixels[i + 1] = g;
                        pixels[i + 2] = r;
                        pixels[i + 3] = a;
                    }
                }
            }
        }
        // Created at 96 DPI, so one pixel maps to one unit and the brush's viewport controls the
        // size.
        var result = BitmapSource.Create(width, height, 96, 96, format, null, pixels, stride);
        result.Freeze();
        return result;
    }
}
