using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Island;

/// <summary>The two leading colours of an album cover, for the music effects.</summary>
internal static class CoverColors
{
    private const int Sample = 24;
    private const int Bins = 24;

    /// <summary>
    /// The cover's strongest hue and the strongest one at least 60° away
    /// from it, brightened or deepened to suit <paramref name="palette"/>. Null for no cover or a
    /// cover without colour.
    /// </summary>
    public static (Color First, Color Second)? From(ImageSource? cover, MusicFxPalette palette)
    {
        if (cover is not BitmapSource bitmap || bitmap.PixelWidth == 0 || bitmap.PixelHeight == 0) return null;
        var small = new FormatConvertedBitmap(
            new TransformedBitmap(bitmap, new ScaleTransform((double)Sample / bitmap.PixelWidth, (double)Sample / bitmap.PixelHeight)),
            PixelFormats.Bgra32, null, 0);
        int stride = small.PixelWidth * 4;
        var pixels = new byte[stride * small.PixelHeight];
        small.CopyPixels(pixels, stride, 0);

        // Each pixel votes for its hue with its saturation times brightness, so greys count for nothing.
        var weight = new double[Bins];
        var sum = new (double H, double S, double V, double W)[Bins];
        for (int i = 0; i < pixels.Length; i += 4)
        {
            var (h, s, v) = Hsv(pixels[i + 2], pixels[i + 1], pixels[i]);
            double w = s * v * (pixels[i + 3] / 255.0);
            if (w < 0.05) continue;
            int bin = (int)(h / 360 * Bins) % Bins;
            weight[bin] += w;
            sum[bin] = (sum[bin].H + h * w, sum[bin].S + s * w, sum[bin].V + v * w, sum[bin].W + w);
        }
        int first = Array.IndexOf(weight, weight.Max());
        if (weight[first] <= 0) return null;
        int second = -1;
        for (int b = 0; b < Bins; b++)
        {
            int apart = Math.Min(Math.Abs(b - first), Bins - Math.Abs(b - first));
            if (apart * 360 / Bins >= 60 && weight[b] > 0 && (second < 0 || weight[b] > weight[second])) second = b;
        }
        Color a = Tone(sum[first], palette);
        // A single-hue cover pairs its colour with a lighter (or deeper) shade of itself.
        Color c = second >= 0 ? Tone(sum[second], palette) : Shift(a, palette.Light ? -0.25 : 0.35);
        return (a, c);
    }

    private static Color Tone((double H, double S, double V, double W) bin, MusicFxPalette palette)
    {
        double h = bin.H / bin.W, s = bin.S / bin.W, v = bin.V / bin.W;
        // Effects must show on the island: dark islands get bright colours, light ones deep colours.
        s = Math.Clamp(s, 0.45, 0.9);
        v = palette.Light ? Math.Clamp(v, 0.45, 0.7) : Math.Clamp(v, 0.8, 1);
        return FromHsv(h, s, v);
    }

    private static Color Shift(Color c, double by)
    {
        var (h, s, v) = Hsv(c.R, c.G, c.B);
        return FromHsv(h, Math.Clamp(s - by * 0.5, 0, 1), Math.Clamp(v + by, 0, 1));
    }

    private static (double H, double S, double V) Hsv(byte r, byte g, byte b)
    {
        double rf = r / 255.0, gf = g / 255.0, bf = b / 255.0;
        double max = Math.Max(rf, Math.Max(gf, bf)), min = Math.Min(rf, Math.Min(gf, bf)), d = max - min;
        double h = d == 0 ? 0 : max == rf ? 60 * (((gf - bf) / d + 6) % 6) : max == gf ? 60 * ((bf - rf) / d + 2) : 60 * ((rf - gf) / d + 4);
        return (h, max == 0 ? 0 : d / max, max);
    }

    private static Color FromHsv(double h, double s, double v)
    {
        double c = v * s, x = c * (1 - Math.Abs(h / 60 % 2 - 1)), m = v - c;
        var (r, g, b) = (int)(h / 60) switch
        {
            0 => (c, x, 0d), 1 => (x, c, 0d), 2 => (0d, c, x), 3 => (0d, x, c), 4 => (x, 0d, c), _ => (c, 0d, x),
        };
        return Color.FromRgb((byte)Math.Round((r + m) * 255), (byte)Math.Round((g + m) * 255), (byte)Math.Round((b + m) * 255));
    }
}
