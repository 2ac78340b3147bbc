using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Island;

/// <summary>Whether the Island use glass lighter than its own dark base.</summary>
internal static partial class WallpaperTone
{
    /// <summary>
    /// Everything the strip is sampled into is one eighth of the monitor in each direction;
    /// offsets, sizes and rows are all divided by this same factor.
    /// </summary>
    private const int Shrink = 8;

    // The picture's luminance can change on its own while its path and file time do not — when the
    // system's day/night wallpaper set advances. Remember the computed backdrop so that does not mean
    // a decode every second; anything that can change the result is part of the key.
    private static (object Key, Backdrop Backdrop)? _last;

    /// <summary>The surface the Island draws right against the top edge.</summary>
    public static Backdrop? TopBackdrop(Rectangle bounds, int top, int strip)
    {
        try
        {
            var wallpaper = (IDesktopWallpaper)new DesktopWallpaperClass();
            try
            {
                var monitor = MonitorAt(wallpaper, bounds);

                // What shows where the wallpaper does not cover the monitor — the gaps left by
                // Center or Fit.
                var background = ColorTranslator.FromWin32((int)wallpaper.GetBackgroundColor());

                // With no matching monitor or no readable file, path stays null and the strip is
                // only the background colour.
                var path = monitor is null ? null : wallpaper.GetWallpaper(monitor);
                path = string.IsNullOrEmpty(path) || !File.Exists(path) ? null : path;
                var fit = (WallpaperPosition)wallpaper.GetPosition();
                // The key holds every input Make reads, so a cache hit gives exactly what a
                // rebuild would; the file time stands for the picture's content, and a missing
                // path keys as default.
                var key = (path, path is null ? default : File.GetLastWriteTimeUtc(path), bounds.Size, top, strip, fit, background.ToArgb());
                // Only one entry is kept: a change to any part of the key replaces it.
                if (_last is { } last && last.Key.Equals(key)) return last.Backdrop;

                // A zero or negative strip still yields one row, so the bitmap and the mean never
                // divide by zero.
                var backdrop = Make(path, bounds.Size, top, Math.Max(1, strip), fit, background);
                _last = (key, backdrop);
                return backdrop;
            }
            finally
            {
                // Released in finally so a throwing call on the interface does not leave the COM
                // object held until finalization.
                Marshal.ReleaseComObject(wallpaper);
            }
        }
        catch (Exception exception) when (exception is COMException or IOException or UnauthorizedAccessException
                                                    or ArgumentException or OutOfMemoryException
                                                    or InvalidCastException or ExternalException)
        {
            // The COM server and the image codecs are someone else's; none of them is available on
            // every machine, and an unreadable wallpaper must not be the reason the Island is missing.
            return null;
        }
    }

    /// <summary>
    /// A blurred, saturated copy of the wallpaper strip the Island sits on, with the strip's mean
    /// luminance as scored before the blur.
    /// </summary>
    /// <remarks>
    /// Built here rather than handed over: WPF objects may only be frozen by the thread that made
    /// them, and this runs on the tick timer's thread while the pane reads them at render.
    /// </remarks>
    private static Backdrop Make(string? path, Size monitor, int top, int strip, WallpaperPosition fit, Color background)
    {
        // Wide enough that the blur leaves no seam at the horizontal ends.
        var width = Math.Max(1, monitor.Width / Shrink);
        // Rounded up so a strip shorter than Shrink still gets a row: a strip of 20 gives ceil(20
        // / 8) = 3 rows.
        var rows = Math.Max(1, (int)Math.Ceiling(strip / (double)Shrink));

        // A wallpaper is a terrible tenant for the Island's UI. What gets used is one scaled-down
        // strip, blurred far enough that no detail survives, with its saturation pushed — so a red
        // wall reads red and a blue one reads blue, just a kind of glass rather than the picture.
        // The extra rows give the blur room below the strip so its bottom edge is not clamped.
        var extra = 4;
        // Format32bppArgb makes every pixel one int in the array below, in the 0xAARRGGBB layout
        // the bit shifts read.
        using var bitmap = new Bitmap(width, rows + extra, PixelFormat.Format32bppArgb);
        using (var g = Graphics.FromImage(bitmap))
        {
            // Cleared first so the parts the picture does not cover show the desktop's background
            // colour.
            g.Clear(background);
            if (path is not null)
            {
                // Fit, the whole picture laid out the way the desktop lays it out: whatever does not
                // cover the monitor is left exposed.
                using var stream = File.OpenRead(path);
                using var image = Image.FromStream(stream, false, false);
                // The strip is a small fraction of the picture's height: high-quality bilinear
                // averages what it shrinks instead of picking single pixels out of it.
                g.InterpolationMode = InterpolationMode.HighQualityBilinear;
                var drawn = PictureRect(image.Size, monitor, fit);
                // The vertical offset subtracts top so the strip's first row is the monitor row at
                // top; with a picture drawn at Y = 0 and top = 16, the picture starts 2 rows above
                // the bitmap.
                var area = new RectangleF(drawn.X / Shrink, (drawn.Y - top) / Shrink, drawn.Width / Shrink, drawn.Height / Shrink);
                // For Tile the step is one picture width, so copies repeat to the right edge; for
                // every other fit the step is float.MaxValue, so the loop draws once.
                for (var x = area.X; x < width; x += fit == WallpaperPosition.Tile ? Math.Max(1, area.Width) : float.MaxValue)
                    g.DrawImage(image, new RectangleF(x, area.Y, area.Width, area.Height));
            }
        }

        var half = new int[width * (rows + extra)];
        var data = bitmap.LockBits(new Rectangle(0, 0, width, rows + extra), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        Marshal.Copy(data.Scan0, half, 0, half.Length);
        bitmap.UnlockBits(data);
        double luminanceSum = 0;
        // Only the strip's own rows are scored; the extra rows below are there for the blur alone.
        for (var pixel = 0; pixel < width * rows; pixel++)
        {
            var packed = half[pixel];
            // Luminance here runs on the unblurred pixels, so the mean is the strip as drawn.
            luminanceSum += Luminance((packed >> 16) & 0xff, (packed >> 8) & 0xff, packed & 0xff);
        }

        // Twice — a 5×5 box once is square against the pane's edges.
        Blur(half, width, rows + extra); Blur(half, width, rows + extra);

        // Saturation keeps the picture's colour once the blur has removed its structure, so the
        // same code tints a blue wall blue and a red one red.
        var pixels = new byte[width * rows * 4];
        // Written as B, G, R, A to match Bgra32; alpha is always 255 so the backdrop is opaque.
        for (var pixel = 0; pixel < width * rows; pixel++)
        {
            var (red, green, blue) = Saturate((half[pixel] >> 16) & 0xff, (half[pixel] >> 8) & 0xff, half[pixel] & 0xff, 1.8);
            pixels[pixel * 4] = blue;
            pixels[pixel * 4 + 1] = green;
            pixels[pixel * 4 + 2] = red;
            pixels[pixel * 4 + 3] = 255;
        }
        var source = BitmapSource.Create(width, rows, 96, 96, System.Windows.Media.PixelFormats.Bgra32, null, pixels, width * 4);
        // Frozen on the thread that created it, which is what lets the render thread read it.
        source.Freeze();
        // Mean over width × rows, in 0 to 1; LightGlass compares it against its two thresholds.
        return new Backdrop(source, luminanceSum / (width * rows));
    }

    /// <summary>How a wallpaper lays out on a monitor's desktop.</summary>
    internal enum WallpaperPosition
    {
        /// <summary>
        /// The order matches the integer the shell returns from GetPosition, which is cast straight
        /// into this enum.
        /// </summary>
        Center, Tile, Stretch, Fit, Fill, Span
    }

    /// <summary>Where the picture lands on a monitor — for Fit, the whole of it.</summary>
    /// <remarks>Pure function.</remarks>
    internal static RectangleF PictureRect(SizeF picture, SizeF monitor, WallpaperPosition fit)
    {
        // One factor on both axes keeps the picture's aspect ratio; only Stretch scales the axes
        // separately.
        static (float X, float Y) Same(float k) => (k, k);
        var (x, y) = fit switch
        {
            WallpaperPosition.Stretch => (monitor.Width / picture.Width, monitor.Height / picture.Height),

            // Less than the screen leaves bars — what Windows does when the chosen image is not
            // the desktop's shape.
            WallpaperPosition.Fit => Same(Math.Min(monitor.Width / picture.Width, monitor.Height / picture.Height)),
            WallpaperPosition.Center or WallpaperPosition.Tile => Same(1),
            _ => Same(Math.Max(monitor.Width / picture.Width, monitor.Height / picture.Height)),
        };
        var width = picture.Width * x;
        var height = picture.Height * y;
        // Tiles start at the top-left corner; every other fit is centred, so an oversized picture
        // gets negative offsets.
        return fit == WallpaperPosition.Tile
            ? new RectangleF(0, 0, width, height)
            : new RectangleF((monitor.Width - width) / 2, (monitor.Height - height) / 2, width, height);
    }

    /// <summary>Scale away from grey by <paramref name="amount"/> — 1 leaves it, 0 is grey.</summary>
    internal static (byte Red, byte Green, byte Blue) Saturate(int r, int g, int b, double amount)
    {
        // Same weights as Luminance, so the grey the colour is pushed away from is its own
        // brightness.
        var grey = 0.2126 * r + 0.7152 * g + 0.0722 * b;
        // Amounts above 1 can overshoot the byte range and are clamped; at 1.8, a channel of 200
        // over a grey of 100 gives 280, stored as 255.
        static byte Push(int c, double grey, double amount) => (byte)Math.Clamp(Math.Round(grey + (c - grey) * amount), 0, 255);
        return (Push(r, grey, amount), Push(g, grey, amount), Push(b, grey, amount));
    }

    /// <summary>What each pixel becomes from the average of the ones around it.</summary>
    /// <remarks>Box blur repeated ends up Gaussian; width and height take the same kernel so a corner
    /// is not blurred further than an edge.</remarks>
    internal static void Blur(int[] pixels, int width, int height, int radius = 2)
    {
        var source = new int[pixels.Length];
        for (var pass = 0; pass < 2; pass++)
        {
            var horizontal = pass == 0;
            // Each pass reads a copy of the previous pass's output, so samples never mix values
            // already blurred in the same pass.
            Array.Copy(pixels, source, pixels.Length);
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    int red = 0, green = 0, blue = 0, count = 0;
                    for (var step = -radius; step <= radius; step++)
                    {
                        // Clamped sampling repeats the edge pixel, so count is always 2 × radius +
                        // 1 and edges are not darkened.
                        var sampleX = horizontal ? Math.Clamp(x + step, 0, width - 1) : x;
                        var sampleY = horizontal ? y : Math.Clamp(y + step, 0, height - 1);
                        var packed = source[sampleY * width + sampleX];
                        red += (packed >> 16) & 0xff;
                        green += (packed >> 8) & 0xff;
                        blue += packed & 0xff;
                        count++;
                    }
                    // Integer division truncates, so each pass can lower a channel by up to one.
                    pixels[y * width + x] = unchecked((int)0xff00_0000) | (red / count << 16) | (green / count << 8) | (blue / count);
                }
            }
        }
    }

    /// <summary>Relative luminance, 0 to 1, so every caller agrees about what counts as light.</summary>
    internal static double Luminance(Color color) => Luminance(color.R, color.G, color.B);

    private static double Luminance(double r, double g, double b)
        => (0.2126 * r + 0.7152 * g + 0.0722 * b) / 255;

    /// <summary>Whether a glass over a wallpaper reads as light, with a gap between the two thresholds so it does not flicker.</summary>
    /// <remarks>Pure function.</remarks>
    internal static bool LightGlass(double luminance, bool wasLight) => wasLight ? luminance > 0.50 : luminance > 0.60;

    /// <summary>The monitor the Island is drawn on — by name, not by number: DXGI and WorkingArea both number monitors, and no rule relates the two.</summary>
    private static string? MonitorAt(IDesktopWallpaper wallpaper, Rectangle bounds)
    {
        // Monitors are matched by exact rectangle; a bounds that differs by any pixel finds none.
        var count = wallpaper.GetMonitorDevicePathCount();
        for (uint i = 0; i < count; i++)
        {
            var path = wallpaper.GetMonitorDevicePathAt(i);
            var rect = wallpaper.GetMonitorRECT(path);
            if (rect.Left == bounds.Left && rect.Top == bounds.Top && rect.Right == bounds.Right && rect.Bottom == bounds.Bottom)
                return path;
        }

        // With a single monitor it is the one the Island is on even when the rectangles differ.
        return count == 1 ? wallpaper.GetMonitorDevicePathAt(0) : null;
    }

    // IDesktopWallpaper from the shell, declared in vtable order up to GetPosition; the returned RECT
    // is the method's out parameter.

    [StructLayout(LayoutKind.Sequential)]
    private struct Rect32 { public int Left, Top, Right, Bottom; }

    /// <summary>
    /// The methods must stay in this order and signature: calls go by vtable slot, so reordering or
    /// omitting one calls the wrong method.
    /// </summary>
    [ComImport, Guid("B92B56A9-8B55-4E14-9A89-0199BBB6F93B"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    private interface IDesktopWallpaper
    {
        void SetWallpaper([MarshalAs(UnmanagedType.LPWStr)] string monitorId, [MarshalAs(UnmanagedType.LPWStr)] string wallpaper);
        [return: MarshalAs(UnmanagedType.LPWStr)] string GetWallpaper([MarshalAs(UnmanagedType.LPWStr)] string monitorId);
        [return: MarshalAs(UnmanagedType.LPWStr)] string GetMonitorDevicePathAt(uint monitorIndex);
        uint GetMonitorDevicePathCount();
        Rect32 GetMonitorRECT([MarshalAs(UnmanagedType.LPWStr)] string monitorId);
        void SetBackgroundColor(uint color);
        uint GetBackgroundColor();
        void SetPosition(int position);
        int GetPosition();
    }
}
