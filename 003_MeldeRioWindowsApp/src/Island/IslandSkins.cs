/*
 * Holds the catalogue of island skins as one static list, with helpers that look skins up, gate
 * them by premium status, fit a picture over an area and make a blurred copy of a picture. Each
 * catalogue entry is built inline from an id, a label lambda, numeric settings, three points,
 * colours parsed from strings by Hex, and a list of SkinFx records made by the small factory
 * methods. Find scans All. Effective wraps Find with the premium rule, and CanChoose adds one id
 * that is allowed in every case. Place and Blurred are pure static calculations that touch none of
 * the catalogue, so they can be called in any order; Blurred returns a frozen bitmap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Island;

// Free side: only the classic terraces skin. Premium side: every other skin.
internal static class IslandSkins
{
    public const string NoneId = "none";
    public const string FreeId = "terraces";

    /// <summary>
    /// Lower bound on the width Place gives a picture, in the same units as Place's w and h. It is
    /// multiplied by zoom before use, so zoom 1.5 raises the floor to 1080.
    /// </summary>
    public const double MinWidth = 720;

    // ═══════════ Structures ═══════════
    private static SkinFx Mote(double x, double y, double s, string c, double d, double dl, int layer = 1) =>
        new(SkinFxKind.Mote, x, y, s, Hex(c), d, dl, layer);
    /// <summary>
    /// The factory helpers fix the SkinFxKind and some fields so the table below stays short. Mote
    /// defaults to layer 1 but takes another layer as an optional argument. Glint is always layer
    /// 2, with the colour parsed from the string passed in.
    /// </summary>
    private static SkinFx Glint(double x, double y, double s, string c, double d, double dl) =>
        new(SkinFxKind.Glint, x, y, s, Hex(c), d, dl, 2);
    /// <summary>
    /// Cloud takes no colour argument: it is always Colors.White on layer 2.
    /// </summary>
    private static SkinFx Cloud(double x, double y, double s, double d, double dl) =>
        new(SkinFxKind.Cloud, x, y, s, Colors.White, d, dl, 2);
    /// <summary>
    /// Star defaults to layer 1, and its colour argument is optional. The default string is parsed
    /// by Hex on every call, like any passed one.
    /// </summary>
    private static SkinFx Star(double x, double y, double s, double d, double dl, string c = "#F3E8FF") =>
        new(SkinFxKind.Star, x, y, s, Hex(c), d, dl, 1);
    /// <summary>
    /// Glow fixes d to 6 and dl to 0 and defaults to layer 3. Every glow that later entries build
    /// through Fx passes the same 6 and 0 by hand.
    /// </summary>
    private static SkinFx Glow(double x, double y, double s, string c, int layer = 3) =>
        new(SkinFxKind.Glow, x, y, s, Hex(c), 6, 0, layer);

    /// <summary>
    /// General form for table entries where a shortcut's fixed values don't fit, such as a Glint on
    /// layer 1 or 3, or a Cloud with a colour other than white.
    /// </summary>
    private static SkinFx Fx(SkinFxKind kind, double x, double y, double s, string c, double d, double dl, int layer) =>
        new(kind, x, y, s, Hex(c), d, dl, layer);

    /// <summary>
    /// Parses a colour string through WPF's ColorConverter and unboxes the result to Color. A
    /// string it can't parse throws. Because All calls this while it is being built, such a string
    /// would make the class's static initialisation fail on first use.
    /// </summary>
    internal static Color Hex(string hex) => (Color)ColorConverter.ConvertFromString(hex);

    // ═══════════ Lookup ═══════════
    public static IslandSkin? Find(string id) => All.FirstOrDefault(s => s.Id == id);

    /// <summary>
    /// Applies the premium rule on top of Find. Without premium, only the id returned by
    /// pelbera.byw.adl() gets past this check; that is the id of the Terraces entry in All.
    /// </summary>
    public static IslandSkin? Effective(string id, bool premium)
    {
        // Non-premium callers asking for any other id get null here, without a lookup.
        if (!premium && id != pelbera.byw.adl())
            return null;
        // Find does a linear scan of All with ordinal string equality. It returns the first match,
        // so on duplicate ids the earlier entry wins; an id absent from All gives null, even for
        // premium callers.
        return Find(id);
    }

    /// <summary>
    /// The id from pelbera.byw.bg() is choosable whether or not the caller is premium, and whether
    /// or not All holds an entry for it. Any other id is choosable only when Effective finds a
    /// skin, so an unknown id is refused even with premium.
    /// </summary>
    public static bool CanChoose(string id, bool premium) =>
        id == pelbera.byw.bg() || Effective(id, premium) != null;

    /// <summary>
    /// Sizes a picture of the given aspect (width divided by height) to cover a w by h area. It
    /// then offsets the picture so that the anchor, given as fractions of the picture's size, sits
    /// at the area's centre as far as the edges allow. Left and Top always end in the range from
    /// (area size minus picture size) to 0, so the picture never leaves an uncovered strip on any
    /// side. Zoom only raises the width floor; it never shrinks below cover size.
    /// </summary>
    public static (double Width, double Height, double Left, double Top) Place(double aspect, double w, double h, Point anchor, double zoom = 1)
    {
        // Width is the largest of the zoomed floor, the width that fills the height (h * aspect)
        // and w. Dividing by aspect therefore gives height >= h as well as width >= w. Example:
        // w=800, h=500, aspect 2, zoom 1 gives width = max(720, 1000, 800) = 1000.
        double width = Math.Max(Math.Max(MinWidth * zoom, h * aspect), w);
        // Continuing the example: height = 1000 / 2 = 500. With anchor (0.72, 0.42), Left = min(0,
        // max(800-1000, 400-720)) = -200, which puts the right edge flush. Top = min(0,
        // max(500-500, 250-210)) = 0, because the centring offset of 40 would open a gap at the
        // top and is clamped.
        double height = width / aspect;
        return (width, height,
            Math.Min(0, Math.Max(w - width, w / 2 - anchor.X * width)),
            Math.Min(0, Math.Max(h - height, h / 2 - anchor.Y * height)));
    }

    /// <summary>
    /// Returns a small blurred copy, not a full-size one. The picture is downscaled, a separable
    /// box blur is run over a BGRA byte buffer, and the buffer is wrapped in a new bitmap. The
    /// result's pixel size is the source's times the chosen scale, so callers have to stretch it to
    /// fill an area.
    /// </summary>
    public static BitmapSource Blurred(BitmapSource picture, double radius = 24)
    {
        // The radius only chooses between two fixed settings. Below 8 gives half size and one pass
        // of box radius 1. Otherwise the picture goes to one eighth size with three passes of box
        // radius 3. Example: a 1600x800 source on the heavy path becomes 200x100.
        bool light = radius < 8;
        double scale = light ? 0.5 : 0.125;
        // The downscale itself also softens the picture. The format conversion forces Bgra32 so
        // every pixel is exactly four bytes, which Box's pixel*4 + channel indexing depends on.
        var small = new FormatConvertedBitmap(
            new TransformedBitmap(picture, new ScaleTransform(scale, scale)), PixelFormats.Bgra32, null, 0);
        int width = small.PixelWidth;
        int height = small.PixelHeight;
        // Rows are packed with no padding, so the stride is width*4 bytes. CopyPixels fills the
        // whole buffer of stride*height bytes.
        int stride = width * 4;
        byte[] pixels = new byte[stride * height];
        small.CopyPixels(pixels, stride, 0);
        // The second buffer exists because Box reads one array while writing another. Each pass
        // blurs rows from pixels into scratch and then columns from scratch back into pixels, so
        // the result is back in pixels after every pass; swapping the two calls would break that.
        byte[] scratch = new byte[pixels.Length];
        // Repeating a box blur makes its weights approach a Gaussian bell shape. Three passes of a
        // 7-sample box give a much smoother falloff than one wide box.
        int passes = light ? 1 : 3;
        int boxRadius = light ? 1 : 3;
        for (int pass = 0; pass < passes; pass++)
        {
            // Horizontal pass: n = width samples per line, height lines, neighbours 1 pixel apart,
            // and successive rows width pixels apart.
            Box(pixels, scratch, width, height, 1, width, boxRadius);
            // Vertical pass, with the roles swapped: n = height samples, width lines (the
            // columns), neighbours width pixels apart, and successive columns 1 pixel apart.
            Box(scratch, pixels, height, width, width, 1, boxRadius);
        }
        // Wraps the blurred buffer at 96 DPI with the same format and stride it was read with.
        var result = BitmapSource.Create(width, height, 96, 96, PixelFormats.Bgra32, null, pixels, stride);
        // Freezing makes the bitmap immutable, which lets WPF use it from threads other than the
        // one that created it.
        result.Freeze();
        return result;
    }

    /// <summary>
    /// One-dimensional moving average along each of lines lines, each n samples long. Sample i of a
    /// line is pixel start + i*step, and its byte is pixel*4 + channel. Positions past either end
    /// reuse the edge sample. A running sum keeps the cost per output constant whatever r is. All
    /// four channels, alpha included, are averaged independently. src and dst must be different
    /// arrays, because the sums read src entries that an in-place write would already have changed.
    /// </summary>
    private static void Box(byte[] src, byte[] dst, int n, int lines, int step, int lineStep, int r)
    {
        for (int line = 0; line < lines; line++)
        {
            // Pixel index of the line's first sample, for a row start in the horizontal pass or a
            // column top in the vertical one.
            int start = line * lineStep;
            for (int channel = 0; channel < 4; channel++)
            {
                // The sum holds at most (2r+1)*255 per channel, far inside int range.
                int sum = 0;
                // Seeds the window for i = 0 over offsets -r..r, clamped to the line. Sample 0 is
                // therefore counted r+1 times. Example with r=1 and the line [10, 20, 30, 40]: 10
                // + 10 + 20 = 40.
                for (int k = -r; k <= r; k++)
                    sum += src[(start + Math.Clamp(k, 0, n - 1) * step) * 4 + channel];
                for (int i = 0; i < n; i++)
                {
                    // Integer division truncates the average. In the example, 40 / 3 writes 13.
                    dst[(start + i * step) * 4 + channel] = (byte)(sum / (2 * r + 1));
                    // Slides the window by adding the entering sample i+r+1 and dropping the
                    // leaving sample i-r. Both are clamped the same way as the seed, so the sum
                    // always matches the clamped window of i+1. The example goes on 40+30-10 = 60
                    // (writes 20), 60+40-10 = 90 (writes 30), 90+40-20 = 110 (writes 36).
                    sum += src[(start + Math.Min(i + r + 1, n - 1) * step) * 4 + channel]
                         - src[(start + Math.Max(i - r, 0) * step) * 4 + channel];
                }
            }
        }
    }

    /// <summary>
    /// The catalogue is built once during type initialisation, in the order listed, and that order
    /// decides which entry Find returns when ids repeat. Each entry passes an id, a lambda that
    /// reads the label resource only when invoked, a number, three more numbers, three Points, a
    /// colour pair, a colour, a flag and a list of SkinFx. Only the first four entries stop there;
    /// every later entry adds four values: 0.25, then 0.6 or 0.5, then 24, then 2 or 3. In
    /// Terraces, 112 / 56 is integer division giving exactly 2 before conversion to double. In
    /// Crystal, 1800.0 / 749 is about 2.403.
    /// </summary>
    public static readonly IReadOnlyList<IslandSkin> All = [
        new(pelbera.byw.adM(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Forest, 2.34375, 0.50, 0.35, 0.40,
            new Point(0.50, 0.64), new Point(0.50, 0.50), new Point(0.62, 0.50),
            (Hex(pelbera.byw.adm()), Hex(pelbera.byw.adN())), Hex(pelbera.byw.adn()), true, [
            Mote(60.32, 66.18, 3.3, pelbera.byw.adO(), 5.1, 3.70), Mote(85.48, 59.76, 2.9, pelbera.byw.adO(), 5.1, 3.24), Mote(83.68, 60.52, 2.9, pelbera.byw.adO(), 3.7, 2.72),
            Mote(56.21, 59.62, 2.5, pelbera.byw.adO(), 3.8, 4.58), Mote(72.32, 60.94, 3.3, pelbera.byw.adO(), 3.5, 3.09), Mote(18.64, 59.52, 3.4, pelbera.byw.adO(), 3.6, 1.08),
            Mote(94.38, 88.17, 2.6, pelbera.byw.adO(), 5.1, 2.70), Mote(66.36, 68.14, 3.5, pelbera.byw.adO(), 4.6, 4.83), Mote(86.22, 70.96, 2.7, pelbera.byw.adO(), 3.5, 0.73),
            Mote(9.99, 71.04, 3.0, pelbera.byw.adO(), 3.2, 3.39), Mote(35.09, 71.3, 3.3, pelbera.byw.adO(), 4.2, 1.58), Mote(48.27, 83.14, 2.3, pelbera.byw.adO(), 5.2, 0.11),
            Glint(67.49, 69.52, 10.2, pelbera.byw.ado(), 3.3, 1.10), Glint(55.50, 56.15, 10.6, pelbera.byw.ado(), 2.5, 2.87), Glint(28.76, 68.09, 21.2, pelbera.byw.ado(), 3.5, 1.03),
            Glint(39.84, 64.40, 19.3, pelbera.byw.ado(), 2.4, 2.25), Glint(70.81, 69.76, 10.4, pelbera.byw.ado(), 3.5, 0.27), Glint(38.85, 65.77, 21.0, pelbera.byw.ado(), 2.7, 2.77),
            Glint(53.16, 61.00, 13.8, pelbera.byw.ado(), 2.4, 0.23), Glint(25.42, 67.03, 22.0, pelbera.byw.ado(), 2.4, 0.15), Glint(84.07, 64.54, 14.9, pelbera.byw.ado(), 2.5, 1.78),
            Glint(72.84, 63.29, 15.1, pelbera.byw.ado(), 2.3, 2.75)]),

        new(pelbera.byw.adl(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Terraces, 112 / 56, 0.50, 0.35, 0.40,
            new Point(0.72, 0.42), new Point(0.55, 0.50), new Point(0.45, 0.50),
            (Hex(pelbera.byw.adP()), Hex(pelbera.byw.adp())), Hex(pelbera.byw.adQ()), false, [
            Mote(10.75, 41.94, 3.4, pelbera.byw.adq(), 3.50, 3.66), Mote(87.78, 43.17, 3.3, pelbera.byw.adq(), 3.40, 2.17), Mote(20.54, 45.10, 2.6, pelbera.byw.adq(), 4.10, 5.00),
            Mote(79.59, 46.28, 2.8, pelbera.byw.adq(), 4.20, 3.65), Mote(48.24, 40.12, 2.8, pelbera.byw.adq(), 3.50, 1.89), Mote(93.95, 87.59, 3.1, pelbera.byw.adq(), 4.20, 1.69),
            Mote(13.02, 46.34, 3.3, pelbera.byw.adq(), 4.90, 1.81), Mote(75.74, 76.49, 3.2, pelbera.byw.adq(), 4.50, 3.80), Mote(37.71, 72.27, 2.6, pelbera.byw.adq(), 4.20, 3.85),
            Mote(67.18, 47.63, 3.5, pelbera.byw.adq(), 4.50, 2.90),
            Cloud(10.93, 46.56, 105, 23, 4.6), Cloud(75.33, 47.77, 138, 21, 6.4), Cloud(69.03, 49.94, 111, 25, 8.7), Cloud(65.07, 51.71, 147, 22, 5.3),
            Glow(41.5, 36, 120, pelbera.byw.adR())]),

        new(pelbera.byw.adr(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Desert, 3.0, 0.40, 0.30, 0.40,
            new Point(0.50, 0.70), new Point(0.55, 0.55), new Point(0.72, 0.50),
            (Hex(pelbera.byw.adS()), Hex(pelbera.byw.ads())), Hex(pelbera.byw.adT()), false, [
            Mote(21.96, 73.03, 3.5, pelbera.byw.adt(), 4.2, 3.46), Mote(68.45, 72.07, 2.4, pelbera.byw.adt(), 4.8, 2.90), Mote(63.91, 69.29, 3.1, pelbera.byw.adt(), 4.7, 3.18),
            Mote(68.51, 65.75, 2.4, pelbera.byw.adt(), 4.1, 3.25), Mote(26.40, 71.67, 3.1, pelbera.byw.adt(), 3.3, 2.36), Mote(25.36, 33.52, 2.4, pelbera.byw.adt(), 3.8, 0.91),
            Mote(22.40, 32.32, 2.9, pelbera.byw.adt(), 4.0, 3.06), Mote(58.11, 45.46, 3.5, pelbera.byw.adt(), 3.2, 2.03), Mote(30.07, 56.65, 2.4, pelbera.byw.adt(), 4.9, 1.87),
            Mote(8.25, 69.88, 2.3, pelbera.byw.adt(), 4.3, 1.70),
            Glint(63.57, 81.17, 19.8, pelbera.byw.adU(), 2.8, 2.44), Glint(68.17, 69.39, 11.7, pelbera.byw.adU(), 3.0, 1.69), Glint(91.79, 81.36, 17.3, pelbera.byw.adU(), 2.7, 2.68),
            Glint(20.07, 64.16, 16.8, pelbera.byw.adU(), 3.1, 0.42), Glint(67.21, 79.83, 14.5, pelbera.byw.adU(), 2.8, 0.68), Glint(41.86, 81.45, 14.6, pelbera.byw.adU(), 3.5, 2.74),
            Glint(64.69, 67.20, 21.8, pelbera.byw.adU(), 2.9, 1.25), Glint(43.94, 81.69, 15.9, pelbera.byw.adU(), 2.6, 1.43), Glint(29.14, 74.43, 15.3, pelbera.byw.adU(), 2.6, 2.35),
            Glow(25.5, 40, 110, pelbera.byw.adS())]),

        new(pelbera.byw.adu(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Crystal, 1800.0 / 749, 0.35, 0.30, 0.45,
            new Point(0.50, 0.80), new Point(0.55, 0.50), new Point(0.70, 0.50),
            (Hex(pelbera.byw.adV()), Hex(pelbera.byw.adv())), Hex(pelbera.byw.adW()), true, [
            Star(38.50, 8.00, 18, 3.80, 0.04, pelbera.byw.adw()), Star(47.00, 6.00, 12, 3.30, 0.82, pelbera.byw.adw()), Star(88.00, 10.00, 14, 3.90, 2.35, pelbera.byw.adw()),
            Star(7.00, 42.00, 12, 2.90, 0.80, pelbera.byw.adw()), Star(12.00, 60.00, 16, 2.80, 2.97, pelbera.byw.adw()), Star(73.00, 30.00, 14, 3.00, 1.82, pelbera.byw.adw()),
            Star(62.00, 78.00, 12, 3.30, 1.93, pelbera.byw.adw()), Star(33.00, 82.00, 10, 3.40, 2.23, pelbera.byw.adw()), Star(85.00, 84.00, 12, 2.80, 2.28, pelbera.byw.adw()),
            Mote(33.26, 80.30, 2.7, pelbera.byw.adX(), 3.8, 2.65, 2), Mote(47.00, 78.75, 3.2, pelbera.byw.adX(), 4.4, 0.18, 2), Mote(29.20, 79.60, 3.5, pelbera.byw.adX(), 5.0, 2.73, 2),
            Mote(9.22, 82.51, 2.8, pelbera.byw.adX(), 4.4, 3.54, 2), Mote(61.90, 53.73, 3.5, pelbera.byw.adX(), 4.0, 1.96, 2), Mote(81.67, 33.75, 2.6, pelbera.byw.adX(), 4.9, 0.33, 2),
            Mote(80.27, 68.62, 2.8, pelbera.byw.adX(), 3.8, 3.90, 2), Mote(86.96, 29.99, 2.9, pelbera.byw.adX(), 4.3, 2.49, 2)]),

        new(pelbera.byw.adx(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Moon, 1.7768, 0.55, 0.39, 0.45,
            new Point(0.68, 0.22), new Point(0.68, 0.553), new Point(0.68, 0.50),
            (Hex(pelbera.byw.adY()), Hex(pelbera.byw.ady())), Hex(pelbera.byw.adZ()), false, [
            Star(6.00, 10.00, 12, 3.50, 0.79, pelbera.byw.ady()), Star(33.00, 6.00, 14, 3.40, 0.76, pelbera.byw.ady()), Star(41.00, 20.00, 10, 3.70, 1.55, pelbera.byw.ady()),
            Star(12.00, 30.00, 10, 2.80, 0.70, pelbera.byw.ady()), Star(29.00, 27.00, 12, 3.10, 2.21, pelbera.byw.ady()),
            Mote(9.71, 62.10, 3.1, pelbera.byw.adz(), 3.4, 3.34), Mote(5.92, 35.62, 3.0, pelbera.byw.adz(), 3.7, 4.38), Mote(22.66, 44.55, 3.3, pelbera.byw.adz(), 3.3, 3.63),
            Mote(4.31, 36.79, 3.5, pelbera.byw.adz(), 4.6, 1.12), Mote(6.99, 73.77, 3.1, pelbera.byw.adz(), 4.8, 0.70), Mote(28.87, 45.94, 2.5, pelbera.byw.adz(), 3.9, 3.07),
            Mote(16.99, 47.36, 2.4, pelbera.byw.adz(), 4.9, 3.24), Mote(36.59, 49.50, 3.4, pelbera.byw.adz(), 4.2, 2.96),
            Glow(22, 13, 90, pelbera.byw.aEA(), 2)], 0.25, 0.6, 24, 2),

        new(pelbera.byw.aEa(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Sky, 1.7768, 0.40, 0.30, 0.45,
            new Point(0.71, 0.23), new Point(0.71, 0.583), new Point(0.71, 0.50),
            (Hex(pelbera.byw.aEB()), Hex(pelbera.byw.aEb())), Hex(pelbera.byw.aEC()), true, [
            Cloud(55.86, 76.80, 114, 19, 0.3), Cloud(26.19, 62.79, 143, 22, 7.6), Cloud(10.04, 71.40, 143, 23, 4.3),
            Cloud(47.25, 63.99, 99, 19, 3.7),
            Mote(20.51, 78.42, 2.4, pelbera.byw.aEc(), 3.7, 1.39), Mote(9.75, 45.79, 2.5, pelbera.byw.aEc(), 4.2, 0.16), Mote(46.38, 50.29, 3.5, pelbera.byw.aEc(), 4.6, 3.37),
            Mote(24.64, 82.00, 2.4, pelbera.byw.aEc(), 4.5, 1.46), Mote(34.37, 70.11, 2.4, pelbera.byw.aEc(), 3.6, 0.12), Mote(13.06, 34.30, 2.8, pelbera.byw.aEc(), 5.1, 1.82),
            Mote(16.97, 55.74, 2.6, pelbera.byw.aEc(), 4.7, 3.59), Mote(9.84, 43.23, 3.1, pelbera.byw.aEc(), 5.1, 3.23), Mote(22.67, 83.65, 2.2, pelbera.byw.aEc(), 3.3, 3.90),
            Glint(27.38, 48.63, 16.6, pelbera.byw.aED(), 3.6, 1.56), Glint(26.30, 49.31, 10.9, pelbera.byw.aED(), 3.5, 1.47), Glint(36.84, 48.75, 12.9, pelbera.byw.aED(), 2.3, 1.19),
            Glint(21.08, 51.58, 14.9, pelbera.byw.aED(), 2.6, 0.15), Glint(20.68, 61.60, 12.2, pelbera.byw.aED(), 2.9, 1.21), Glint(29.56, 49.18, 13.8, pelbera.byw.aED(), 2.4, 1.63)], 0.25, 0.6, 24, 2),

        new(pelbera.byw.aEd(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Dawn, 1.7768, 0.40, 0.30, 0.45,
            new Point(0.735, 0.210), new Point(0.735, 0.543), new Point(0.735, 0.50),
            (Hex(pelbera.byw.aEE()), Hex(pelbera.byw.adS())), Hex(pelbera.byw.aEe()), false, [
            Mote(46.22, 49.91, 3.4, pelbera.byw.aEF(), 3.6, 0.09), Mote(27.90, 44.33, 3.0, pelbera.byw.aEF(), 4.0, 3.13), Mote(36.83, 65.65, 2.6, pelbera.byw.aEF(), 4.1, 4.13),
            Mote(12.75, 25.78, 2.6, pelbera.byw.aEF(), 3.4, 3.86), Mote(41.33, 35.64, 2.4, pelbera.byw.aEF(), 3.4, 1.22), Mote(6.05, 41.43, 3.0, pelbera.byw.aEF(), 3.7, 0.31),
            Mote(35.63, 22.40, 2.5, pelbera.byw.aEF(), 3.8, 1.87), Mote(6.73, 41.03, 2.6, pelbera.byw.aEF(), 4.7, 2.78), Mote(45.01, 52.70, 3.3, pelbera.byw.aEF(), 4.3, 2.21),
            Mote(41.21, 52.77, 3.5, pelbera.byw.aEF(), 4.7, 3.51),
            Cloud(31.42, 66.24, 113, 19, 0.7), Cloud(23.55, 55.25, 131, 20, 0.6), Cloud(71.10, 61.14, 92, 18, 1.3),
            Glow(48, 45, 110, pelbera.byw.adS())], 0.25, 0.6, 24, 2),

        new(pelbera.byw.aEf(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Elf, 1.7768, 0.40, 0.30, 0.45,
            new Point(0.71, 0.210), new Point(0.71, 0.553), new Point(0.71, 0.50),
            (Hex(pelbera.byw.aEG()), Hex(pelbera.byw.aEg())), Hex(pelbera.byw.aEH()), false, [
            Mote(19.14, 80.89, 3.5, pelbera.byw.aEh(), 4.4, 1.16), Mote(22.59, 48.56, 2.7, pelbera.byw.aEh(), 3.2, 2.92), Mote(41.69, 72.24, 2.3, pelbera.byw.aEh(), 4.3, 0.86),
            Mote(36.05, 54.00, 3.5, pelbera.byw.aEh(), 4.8, 0.59), Mote(17.22, 84.47, 2.8, pelbera.byw.aEh(), 4.1, 2.21), Mote(38.84, 85.86, 2.9, pelbera.byw.aEh(), 5.1, 2.98),
            Mote(6.97, 77.93, 2.8, pelbera.byw.aEh(), 3.3, 4.89), Mote(3.58, 62.50, 2.9, pelbera.byw.aEh(), 5.0, 1.96), Mote(12.35, 43.01, 2.5, pelbera.byw.aEh(), 4.3, 1.78),
            Mote(38.05, 40.70, 2.7, pelbera.byw.aEh(), 3.7, 4.91), Mote(42.33, 80.24, 3.1, pelbera.byw.aEh(), 4.0, 0.72), Mote(41.92, 56.86, 2.3, pelbera.byw.aEh(), 3.5, 0.49),
            Glint(28.68, 94.80, 12.4, pelbera.byw.aEI(), 3.3, 0.97), Glint(27.54, 94.36, 17.5, pelbera.byw.aEI(), 3.3, 1.13), Glint(5.33, 90.14, 17.0, pelbera.byw.aEI(), 2.5, 1.17),
            Glint(15.47, 84.32, 13.7, pelbera.byw.aEI(), 2.7, 1.43), Glint(28.21, 88.79, 21.8, pelbera.byw.aEI(), 3.3, 2.77), Glint(27.86, 92.04, 16.4, pelbera.byw.aEI(), 3.3, 1.09),
            Glint(24.59, 92.15, 16.3, pelbera.byw.aEI(), 2.6, 0.23), Glint(7.88, 88.27, 17.0, pelbera.byw.aEI(), 3.3, 2.14),
            Glow(21, 36, 120, pelbera.byw.aEi(), 2)], 0.25, 0.6, 24, 2),

        new(pelbera.byw.aEJ(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Livery, 1.7768, 0.40, 0.25, 0.45,
            new Point(0.42, 0.50), new Point(0.48, 0.50), new Point(0.50, 0.50),
            (Hex(pelbera.byw.aEj()), Hex(pelbera.byw.aEK())), Hex(pelbera.byw.aEk()), true, [
            Fx(SkinFxKind.Glint, 19, 50, 26, pelbera.byw.aED(), 2.4, 0.38, 1),
            Fx(SkinFxKind.Glint, 45, 50, 30, pelbera.byw.aED(), 3.5, 2.02, 1),
            Fx(SkinFxKind.Glint, 40, 69, 60, pelbera.byw.aEL(), 2.4, 2.07, 2),
            Fx(SkinFxKind.Glint, 30, 46, 40, pelbera.byw.aEL(), 3.6, 1.64, 2)], 0.25, 0.5, 24, 3),

        new(pelbera.byw.aEl(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_NeonKin, 1.7768, 0.45, 0.20, 0.45,
            new Point(0.50, 0.43), new Point(0.50, 0.48), new Point(0.50, 0.50),
            (Hex(pelbera.byw.aEM()), Hex(pelbera.byw.aEm())), Hex(pelbera.byw.aEN()), false, [
            Fx(SkinFxKind.Star, 50, 46, 26, pelbera.byw.adR(), 3.0, 1.37, 1),
            Fx(SkinFxKind.Mote, 45.57, 40.17, 3.0, pelbera.byw.aEn(), 4.4, 2.63, 2),
            Fx(SkinFxKind.Mote, 55.20, 45.21, 2.9, pelbera.byw.aEn(), 4.7, 1.06, 2),
            Fx(SkinFxKind.Mote, 47.02, 43.52, 2.2, pelbera.byw.aEn(), 4.3, 1.30, 2),
            Fx(SkinFxKind.Mote, 49.03, 41.57, 2.9, pelbera.byw.aEn(), 3.8, 2.29, 2),
            Fx(SkinFxKind.Mote, 51.00, 50.85, 2.4, pelbera.byw.aEn(), 4.9, 2.51, 2),
            Fx(SkinFxKind.Mote, 50.38, 46.28, 1.9, pelbera.byw.aEn(), 4.0, 0.92, 2),
            Fx(SkinFxKind.Mote, 44.05, 49.59, 2.1, pelbera.byw.aEn(), 4.1, 3.63, 2),
            Fx(SkinFxKind.Mote, 50.68, 43.91, 2.5, pelbera.byw.aEn(), 4.2, 3.92, 2),
            Fx(SkinFxKind.Glow, 50, 46, 46, pelbera.byw.aEO(), 6, 0, 3)], 0.25, 0.6, 24, 3),

        new(pelbera.byw.aEo(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Visor, 1.7768, 0.50, 0.25, 0.45,
            new Point(0.50, 0.49), new Point(0.50, 0.50), new Point(0.50, 0.50),
            (Hex(pelbera.byw.aEP()), Hex(pelbera.byw.aEp())), Hex(pelbera.byw.aEQ()), true, [
            Fx(SkinFxKind.Glint, 50, 49, 70, pelbera.byw.aEq(), 2.3, 1.40, 1),
            Fx(SkinFxKind.Glint, 36, 48, 30, pelbera.byw.aEq(), 2.5, 0.69, 1),
            Fx(SkinFxKind.Glint, 64, 48, 30, pelbera.byw.aEq(), 3.3, 1.27, 1),
            Fx(SkinFxKind.Glint, 78, 28, 40, pelbera.byw.aEp(), 3.0, 1.90, 2),
            Fx(SkinFxKind.Glint, 22, 62, 40, pelbera.byw.aEp(), 3.5, 1.11, 2),
            Fx(SkinFxKind.Glint, 42, 76, 50, pelbera.byw.aEp(), 3.1, 1.26, 2)], 0.25, 0.6, 24, 3),

        new(pelbera.byw.aER(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Knight, 1.7768, 0.35, 0.20, 0.45,
            new Point(0.50, 0.36), new Point(0.50, 0.45), new Point(0.50, 0.50),
            (Hex(pelbera.byw.aEr()), Hex(pelbera.byw.aES())), Hex(pelbera.byw.aEs()), true, [
            Fx(SkinFxKind.Glint, 50, 17, 16, pelbera.byw.aET(), 2.7, 0.38, 1),
            Fx(SkinFxKind.Glint, 44.5, 35, 12, pelbera.byw.aET(), 3.1, 0.18, 1),
            Fx(SkinFxKind.Glint, 55.5, 35, 12, pelbera.byw.aET(), 3.0, 0.91, 1),
            Fx(SkinFxKind.Glint, 61, 22, 10, pelbera.byw.aET(), 2.3, 1.27, 1)], 0.25, 0.6, 24, 3),

        new(pelbera.byw.aEt(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Candy, 1.7768, 0.50, 0.25, 0.45,
            new Point(0.50, 0.47), new Point(0.50, 0.45), new Point(0.50, 0.50),
            (Hex(pelbera.byw.aEU()), Hex(pelbera.byw.aEu())), Hex(pelbera.byw.aEV()), false, [
            Fx(SkinFxKind.Mote, 20.4, 48.67, 2.2, pelbera.byw.aEv(), 3.4, 2.12, 1), Fx(SkinFxKind.Mote, 70.92, 42.48, 2.3, pelbera.byw.aEv(), 4.3, 4.74, 1), Fx(SkinFxKind.Mote, 54.93, 47.93, 3.2, pelbera.byw.aEv(), 3.3, 4.29, 1),
            Fx(SkinFxKind.Mote, 36.53, 42.89, 2.2, pelbera.byw.aEv(), 3.8, 4.08, 1), Fx(SkinFxKind.Mote, 29.57, 51.63, 2.8, pelbera.byw.aEv(), 3.9, 2.74, 1), Fx(SkinFxKind.Mote, 22.02, 41.19, 2.3, pelbera.byw.aEv(), 4.4, 2.14, 1),
            Fx(SkinFxKind.Mote, 38.11, 51.71, 2.6, pelbera.byw.aEv(), 3.7, 3.97, 1), Fx(SkinFxKind.Mote, 62.74, 44.88, 2.7, pelbera.byw.aEv(), 4.1, 4.38, 1), Fx(SkinFxKind.Mote, 64.68, 45.76, 3.2, pelbera.byw.aEv(), 3.4, 2.09, 1),
            Fx(SkinFxKind.Mote, 66.46, 43.04, 2.6, pelbera.byw.aEv(), 3.3, 3.34, 1),
            Fx(SkinFxKind.Star, 8, 12, 9, pelbera.byw.aEW(), 3.5, 1.43, 2), Fx(SkinFxKind.Star, 18, 82, 8, pelbera.byw.aEW(), 3.7, 0.78, 2), Fx(SkinFxKind.Star, 88, 15, 10, pelbera.byw.aEW(), 3.4, 1.49, 2),
            Fx(SkinFxKind.Star, 72, 84, 8, pelbera.byw.aEW(), 3.3, 1.14, 2), Fx(SkinFxKind.Star, 30, 14, 8, pelbera.byw.aEW(), 3.6, 2.36, 2), Fx(SkinFxKind.Star, 93, 62, 9, pelbera.byw.aEW(), 3.2, 1.66, 2),
            Fx(SkinFxKind.Star, 6, 64, 8, pelbera.byw.aEW(), 2.7, 1.75, 2), Fx(SkinFxKind.Star, 60, 9, 8, pelbera.byw.aEW(), 3.4, 2.48, 2),
            Fx(SkinFxKind.Glow, 50, 48, 34, pelbera.byw.aEw(), 6, 0, 3)], 0.25, 0.5, 24, 3),

        new(pelbera.byw.aEX(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Wedge, 1.7768, 0.40, 0.20, 0.45,
            new Point(0.46, 0.50), new Point(0.50, 0.50), new Point(0.50, 0.50),
            (Hex(pelbera.byw.aEx()), Hex(pelbera.byw.aEY())), Hex(pelbera.byw.aEy()), true, [
            Fx(SkinFxKind.Glint, 31, 52, 40, pelbera.byw.aEZ(), 3.4, 0.71, 1),
            Fx(SkinFxKind.Glint, 40, 52, 30, pelbera.byw.aEZ(), 2.7, 1.67, 1),
            Fx(SkinFxKind.Glow, 50, 64, 120, pelbera.byw.aEx(), 6, 0, 2)], 0.25, 0.5, 24, 3),

        new(pelbera.byw.aEz(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Sentinel, 1.7768, 0.20, 0.20, 0.45,
            new Point(0.50, 0.42), new Point(0.50, 0.45), new Point(0.50, 0.50),
            (Hex(pelbera.byw.aeA()), Hex(pelbera.byw.aea())), Hex(pelbera.byw.aeB()), false, [
            Fx(SkinFxKind.Glow, 42, 42, 16, pelbera.byw.aeA(), 6, 0, 1),
            Fx(SkinFxKind.Glow, 58, 42, 16, pelbera.byw.aeA(), 6, 0, 1),
            Fx(SkinFxKind.Glint, 37, 53, 14, pelbera.byw.aeb(), 2.2, 1.15, 2),
            Fx(SkinFxKind.Glint, 63, 53, 14, pelbera.byw.aeb(), 2.4, 0.29, 2)], 0.25, 0.6, 24, 3),

        new(pelbera.byw.aeC(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Grasp, 1.7768, 0.20, 0.20, 0.45,
            new Point(0.50, 0.56), new Point(0.50, 0.50), new Point(0.50, 0.50),
            (Hex(pelbera.byw.aec()), Hex(pelbera.byw.aeD())), Hex(pelbera.byw.aed()), false, [
            Fx(SkinFxKind.Glow, 50, 57, 20, pelbera.byw.aeE(), 6, 0, 1),
            Fx(SkinFxKind.Glow, 47, 22, 9, pelbera.byw.aec(), 6, 0, 2),
            Fx(SkinFxKind.Glow, 53, 22, 9, pelbera.byw.aec(), 6, 0, 2),
            Fx(SkinFxKind.Mote, 50.49, 69.64, 2.6, pelbera.byw.aee(), 4.2, 2.39, 3), Fx(SkinFxKind.Mote, 67.66, 69.96, 3.1, pelbera.byw.aee(), 4.9, 1.30, 3), Fx(SkinFxKind.Mote, 52.38, 82.16, 3.0, pelbera.byw.aee(), 3.4, 0.61, 3),
            Fx(SkinFxKind.Mote, 47.68, 38.63, 2.4, pelbera.byw.aee(), 3.3, 3.35, 3), Fx(SkinFxKind.Mote, 61.36, 79.85, 2.3, pelbera.byw.aee(), 4.5, 3.30, 3), Fx(SkinFxKind.Mote, 35.72, 79.14, 3.2, pelbera.byw.aee(), 3.6, 4.76, 3),
            Fx(SkinFxKind.Mote, 45.93, 59.36, 3.2, pelbera.byw.aee(), 4.7, 0.81, 3), Fx(SkinFxKind.Mote, 47.26, 60.78, 2.5, pelbera.byw.aee(), 3.6, 1.59, 3)], 0.25, 0.6, 24, 3),

        new(pelbera.byw.aeF(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Storm, 1.7768, 0.40, 0.20, 0.45,
            new Point(0.53, 0.32), new Point(0.52, 0.45), new Point(0.50, 0.50),
            (Hex(pelbera.byw.aef()), Hex(pelbera.byw.aeG())), Hex(pelbera.byw.aeg()), false, [
            Fx(SkinFxKind.Glint, 60, 21, 30, pelbera.byw.aeH(), 3.2, 0.05, 1),
            Fx(SkinFxKind.Glint, 70, 15, 30, pelbera.byw.aeH(), 3.0, 1.10, 1),
            Fx(SkinFxKind.Glint, 76, 7, 24, pelbera.byw.aeH(), 2.2, 0.83, 1),
            Fx(SkinFxKind.Star, 82, 58, 14, pelbera.byw.aeh(), 3.3, 1.28, 2), Fx(SkinFxKind.Star, 70, 63, 12, pelbera.byw.aeh(), 2.7, 2.46, 2),
            Fx(SkinFxKind.Star, 30, 17, 12, pelbera.byw.aeh(), 3.5, 2.43, 2), Fx(SkinFxKind.Star, 86, 24, 12, pelbera.byw.aeh(), 2.7, 0.66, 2),
            Fx(SkinFxKind.Cloud, 25, 15, 140, pelbera.byw.aEZ(), 18, 6.2, 3), Fx(SkinFxKind.Cloud, 75, 42, 150, pelbera.byw.aEZ(), 20, 1.0, 3)], 0.25, 0.6, 24, 3),

        new(pelbera.byw.aeI(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Awakening, 1.7768, 0.55, 0.35, 0.45,
            new Point(0.50, 0.30), new Point(0.50, 0.42), new Point(0.50, 0.50),
            (Hex(pelbera.byw.aei()), Hex(pelbera.byw.aeJ())), Hex(pelbera.byw.aej()), false, [
            Fx(SkinFxKind.Mote, 35.89, 66.88, 2.0, pelbera.byw.aei(), 3.6, 1.95, 1), Fx(SkinFxKind.Mote, 61.89, 33.87, 2.4, pelbera.byw.aei(), 4.2, 4.42, 1), Fx(SkinFxKind.Mote, 60.22, 71.47, 2.2, pelbera.byw.aei(), 3.9, 1.79, 1),
            Fx(SkinFxKind.Mote, 62.29, 75.97, 2.1, pelbera.byw.aei(), 3.5, 1.16, 1), Fx(SkinFxKind.Mote, 41.47, 53.28, 2.5, pelbera.byw.aei(), 3.7, 0.02, 1), Fx(SkinFxKind.Mote, 47.41, 47.72, 2.5, pelbera.byw.aei(), 4.9, 3.45, 1),
            Fx(SkinFxKind.Mote, 50.50, 59.64, 2.6, pelbera.byw.aei(), 3.3, 4.50, 1), Fx(SkinFxKind.Mote, 58.96, 71.98, 2.8, pelbera.byw.aei(), 3.9, 1.99, 1), Fx(SkinFxKind.Mote, 37.31, 60.45, 2.0, pelbera.byw.aei(), 3.3, 1.04, 1),
            Fx(SkinFxKind.Mote, 39.19, 46.32, 2.0, pelbera.byw.aei(), 3.2, 0.76, 1),
            Fx(SkinFxKind.Glow, 50, 20, 60, pelbera.byw.aeK(), 6, 0, 2),
            Fx(SkinFxKind.Cloud, 34, 78, 130, pelbera.byw.aEZ(), 19, 2.9, 3), Fx(SkinFxKind.Cloud, 66, 80, 140, pelbera.byw.aEZ(), 18, 7.0, 3)], 0.25, 0.6, 24, 3),

        new(pelbera.byw.aek(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Warden, 1.7768, 0.20, 0.20, 0.45,
            new Point(0.50, 0.26), new Point(0.50, 0.40), new Point(0.50, 0.52),
            (Hex(pelbera.byw.aeL()), Hex(pelbera.byw.ael())), Hex(pelbera.byw.aeM()), false, [
            Fx(SkinFxKind.Glow, 50, 25.5, 14, pelbera.byw.aem(), 6, 0, 1),
            Fx(SkinFxKind.Glint, 50.5, 56, 12, pelbera.byw.aeL(), 3.1, 0.37, 2),
            Fx(SkinFxKind.Glint, 50.5, 74, 12, pelbera.byw.aeL(), 2.6, 0.87, 2),
            Fx(SkinFxKind.Glint, 50.5, 88, 10, pelbera.byw.aeL(), 2.7, 0.31, 2),
            Fx(SkinFxKind.Mote, 54.34, 95.96, 2.2, pelbera.byw.aeN(), 4.1, 0.43, 3),
            Fx(SkinFxKind.Mote, 46.12, 92.06, 2.0, pelbera.byw.aeN(), 4.7, 0.81, 3),
            Fx(SkinFxKind.Mote, 45.25, 95.71, 2.3, pelbera.byw.aeN(), 3.5, 2.72, 3),
            Fx(SkinFxKind.Mote, 45.30, 93.17, 2.8, pelbera.byw.aeN(), 4.8, 3.48, 3),
            Fx(SkinFxKind.Mote, 47.87, 92.20, 1.9, pelbera.byw.aeN(), 4.6, 2.66, 3),
            Fx(SkinFxKind.Mote, 53.57, 91.98, 1.9, pelbera.byw.aeN(), 4.7, 4.92, 3)], 0.25, 0.6, 24, 3),

        new(pelbera.byw.aen(), () => MeldeRio.Windows.App.Resources.Strings.IslandSkin_Ronin, 1.7768, 0.20, 0.20, 0.45,
            new Point(0.50, 0.33), new Point(0.50, 0.38), new Point(0.50, 0.50),
            (Hex(pelbera.byw.aeO()), Hex(pelbera.byw.aeo())), Hex(pelbera.byw.aeP()), false, [
            Fx(SkinFxKind.Glow, 47.4, 33.0, 9, pelbera.byw.aeO(), 6, 0, 1),
            Fx(SkinFxKind.Glow, 53.0, 33.0, 9, pelbera.byw.aeO(), 6, 0, 1),
            Fx(SkinFxKind.Mote, 76.80, 60.30, 3.2, pelbera.byw.aep(), 4.5, 1.13, 2),
            Fx(SkinFxKind.Mote, 51.34, 37.78, 2.3, pelbera.byw.aep(), 3.3, 1.40, 2),
            Fx(SkinFxKind.Mote, 31.70, 54.63, 3.4, pelbera.byw.aep(), 4.0, 4.69, 2),
            Fx(SkinFxKind.Mote, 87.09, 67.75, 2.7, pelbera.byw.aep(), 3.6, 1.13, 2),
            Fx(SkinFxKind.Mote, 26.95, 30.22, 3.0, pelbera.byw.aep(), 4.8, 4.20, 2),
            Fx(SkinFxKind.Mote, 48.44, 52.65, 3.2, pelbera.byw.aep(), 3.4, 3.30, 2),
            Fx(SkinFxKind.Mote, 81.14, 59.12, 3.1, pelbera.byw.aep(), 4.1, 0.89, 2),
            Fx(SkinFxKind.Mote, 71.97, 36.63, 3.2, pelbera.byw.aep(), 4.9, 1.98, 2),
            Fx(SkinFxKind.Glint, 36, 10, 18, pelbera.byw.aeQ(), 2.8, 2.37, 3),
            Fx(SkinFxKind.Glint, 64, 10, 18, pelbera.byw.aeQ(), 3.2, 0.43, 3)], 0.25, 0.6, 24, 3)];
}
