/*
 * Captures the desktop as frozen WPF bitmaps, each tagged with the rectangle it covers in the
 * app's own coordinates. Displays pairs each monitor's rectangle as the thread normally sees it
 * (Bounds) with its per-monitor-DPI rectangle (Real). CaptureAreas turns those pairs into capture
 * areas, and CaptureScreens blits them while overlays are cloaked. ToReal reuses the same pairs to
 * map an app rectangle onto real pixels.
 */
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Resources;
using Point = System.Drawing.Point;
using WinMedia = System.Windows.Media;
using WinMediaImaging = System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// Captures the desktop before the frozen screenshot window opens.
/// </summary>
internal static class ScreenCapture
{
    /// <summary>Every live overlay is cloaked for the capture.</summary>
    public static IReadOnlyList<ScreenSnapshot> CaptureScreens()
    {
        var areas = CaptureAreas(
            Displays(),
            new Rectangle(
                NativeMethods.GetSystemMetrics(76), // SM_XVIRTUALSCREEN
                NativeMethods.GetSystemMetrics(77), // SM_YVIRTUALSCREEN
                NativeMethods.GetSystemMetrics(78), // SM_CXVIRTUALSCREEN
                NativeMethods.GetSystemMetrics(79)), // SM_CYVIRTUALSCREEN
            System.Windows.Forms.Cursor.Position);

        // This check runs before cloaking, so a bad size throws without leaving any overlay
        // hidden.
        if (areas.Any(static area => area.App.Width <= 0 || area.App.Height <= 0 || area.Real.Width <= 0 || area.Real.Height <= 0))
        {
            throw new InvalidOperationException(Strings.Shot_CaptureFailed);
        }

        var hidden = OverlayNative.CloakOverlays();
        var previousAwareness = NativeMethods.SetThreadDpiAwarenessContext(NativeMethods.DpiAwarenessPerMonitorV2);
        try
        {
            // ToList runs every capture inside the try; a lazy sequence would blit only after the
            // finally had restored awareness and uncloaked the overlays.
            return areas.Select(Capture).ToList();
        }
        finally
        {
            NativeMethods.SetThreadDpiAwarenessContext(previousAwareness);
            OverlayNative.Uncloak(hidden);
        }
    }

    private static ScreenSnapshot Capture(CaptureArea area)
    {
        // Pixels come from the Real rectangle, but the snapshot is labelled with the App
        // rectangle.
        var (x, y, width, height) = (area.Real.X, area.Real.Y, area.Real.Width, area.Real.Height);
        using var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
        using (var graphics = Graphics.FromImage(bitmap))
        {
            var screenDc = NativeMethods.GetDC(IntPtr.Zero);
            var targetDc = graphics.GetHdc();
            try
            {
                // SRCCOPY | CAPTUREBLT
                if (!NativeMethods.BitBlt(targetDc, 0, 0, width, height, screenDc,
                        x, y, 0x40CC0020))
                {
                    throw new System.ComponentModel.Win32Exception();
                }
            }
            finally
            {
                graphics.ReleaseHdc(targetDc);
                NativeMethods.ReleaseDC(IntPtr.Zero, screenDc);
            }
        }

        var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
        try
        {
            // The ARGB bitmap memory is read as Bgr32, which ignores alpha. The buffer is stride
            // times height, e.g. a width of 1920 gives a 7680-byte stride and 8,294,400 bytes for
            // 1080 rows.
            var source = WinMediaImaging.BitmapSource.Create(width, height,
                96,
                96,
                WinMedia.PixelFormats.Bgr32,
                null,
                data.Scan0,
                Math.Abs(data.Stride) * height,
                Math.Abs(data.Stride));
            source.Freeze();

            return new ScreenSnapshot(source, new Int32Rect(area.App.X, area.App.Y,
                area.App.Width, area.App.Height));
        }
        finally
        {
            bitmap.UnlockBits(data);
        }
    }

    /// <summary>
    /// A desktop whose outputs all match their real size is captured once as the
    /// virtual screen; otherwise every output is captured on its own, the one
    /// under the pointer first.
    /// </summary>
    internal static IReadOnlyList<CaptureArea> CaptureAreas(
        IReadOnlyList<(Rectangle Bounds, Rectangle Real)> displays,
        Rectangle virtualScreen,
        Point pointer)
    {
        // Matching sizes mean app coordinates are real pixels, so the virtual screen serves as
        // both App and Real. All is true for an empty list, which also yields this single area.
        if (displays.All(d => d.Bounds.Size == d.Real.Size))
        {
            return
            [
                new CaptureArea(virtualScreen, virtualScreen),
            ];
        }

        return displays
            .OrderBy(d => d.Bounds.Contains(pointer) ? 0 : 1)
            .Select(d => new CaptureArea(d.Bounds, d.Real))
            .ToList();
    }

    /// <summary>Maps a wpf-measured window rect onto the real desktop.</summary>
    internal static Int32Rect ToReal(Int32Rect app, IReadOnlyList<(Rectangle Bounds, Rectangle Real)> displays)
    {
        // The display is picked by the rectangle's center, so a window spanning two monitors takes
        // the scale of the one holding that point.
        var center = new Point(app.X + app.Width / 2, app.Y + app.Height / 2);
        var (bounds, real) = displays.FirstOrDefault(d => d.Bounds.Contains(center));
        // If no display holds the center, the default tuple has zero width and the rectangle comes
        // back unchanged.
        if (bounds.Width <= 0)
        {
            return app;
        }

        // Scales the offset within Bounds to Real, e.g. Bounds (0,0,1536,864) and Real
        // (0,0,1920,1080) map x 768 to 960. Edges are converted separately, so rounding does not
        // accumulate in the width.
        int ToRealX(int x) => real.X + (int)Math.Round((double)(x - bounds.X) * real.Width / bounds.Width);
        int ToRealY(int y) => real.Y + (int)Math.Round((double)(y - bounds.Y) * real.Height / bounds.Height);
        var left = ToRealX(app.X);
        var top = ToRealY(app.Y);
        return new Int32Rect(left, top, ToRealX(app.X + app.Width) - left, ToRealY(app.Y + app.Height) - top);
    }

    internal static List<(Rectangle Bounds, Rectangle Real)> Displays()
    {
        var monitors = new List<(IntPtr Handle, Rectangle Bounds)>();
        var previousAwareness = NativeMethods.SetThreadDpiAwarenessContext(NativeMethods.DpiAwarenessPerMonitorV2);
        try
        {
            NativeMethods.EnumDisplayMonitors(IntPtr.Zero, IntPtr.Zero,
                (monitor, _, _, _) =>
                {
                    // Taken under per-monitor awareness, this is the Real rectangle despite its
                    // name. Monitors whose info fails are skipped, and returning true keeps the
                    // enumeration going.
                    if (MonitorRect(monitor) is { } bounds)
                    {
                        monitors.Add((monitor, bounds));
                    }

                    return true;
                }, IntPtr.Zero);
        }
        finally
        {
            NativeMethods.SetThreadDpiAwarenessContext(previousAwareness);
        }

        // With awareness restored, each handle is queried again for the rectangle the thread
        // normally sees, which becomes Bounds. A failed query gives an empty rectangle that the
        // filter drops.
        return monitors
            .Select(m => (MonitorRect(m.Handle) ?? default, m.Bounds))
            .Where(d => !d.Item1.IsEmpty)
            .ToList();
    }

    internal static Rectangle? MonitorRect(IntPtr monitor)
    {
        // Size must hold the struct size before GetMonitorInfo fills it; a failed call returns
        // null.
        var info = new NativeMethods.MonitorInfo { Size = Marshal.SizeOf<NativeMethods.MonitorInfo>() };
        return NativeMethods.GetMonitorInfo(monitor, ref info)
            ? Rectangle.FromLTRB(info.Left, info.Top, info.Right, info.Bottom)
            : null;
    }
}
