/*
 * Lets the user choose which monitor the island sits on and shows a numbered badge on each
 * connected monitor so the user can tell them apart. Menu items call PickScreen, which hands the
 * choice to the command layer and raises a timed note; identification opens one overlay window per
 * display and closes them together, either after a timeout or on a click. Display numbers come
 * from the digits that end the device name, with scale and pixel size read through Win32 under
 * per-monitor DPI awareness. Each timed step runs through a one-shot dispatcher timer, and each
 * state change ends with RenderScreens.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Windows.Media.Animation;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Infrastructure;
using Forms = System.Windows.Forms;

namespace MeldeRio.Windows.App.Views;

/// Screens — choosing the monitor the island lives on and identifying
/// every connected monitor by its number.
internal sealed partial class MainWindow
{
    /// One menu item for a screen: checked where the island lives now,
    /// disabled when the screen cannot be picked.
    private MenuItem ScreenItem(string? device, string name, string sub, bool enabled)
    {
        var subline = new TextBlock { Text = sub, FontSize = 12, Margin = new Thickness(0, 2, 0, 0) };
        subline.SetResourceReference(TextBlock.ForegroundProperty, "CB.SpTertiary");
        var item = new MenuItem
        {
            Header = new StackPanel
            {
                Margin = new Thickness(0, 8, 0, 8),
                Children = { new TextBlock { Text = name, FontSize = 13.5, FontWeight = FontWeights.SemiBold }, subline },
            },
            IsChecked = device == _islandScreen,
            IsEnabled = enabled,
        };
        item.Click += (_, _) => PickScreen(device);
        return item;
    }

    /// Moves the island to the chosen screen (null follows the primary one)
    /// and shows a short note naming the numbered monitor.
    private void PickScreen(string? device)
    {
        // Picking the screen already in use does nothing, so no command is sent and no note
        // appears.
        if (device == _islandScreen)
        {
            return;
        }
        _commands.SetIslandScreen(device);
        // If PrimaryScreen is null, the first listed screen serves for the "follows" note.
        var primary = Forms.Screen.PrimaryScreen ?? Forms.Screen.AllScreens[0];
        ShowScreenNote(
            device is null
                ? Strings.Format(Strings.Screen_Follows, DisplayNumber(primary.DeviceName, 1))
                : Strings.Format(Strings.Screen_Moved, DisplayNumber(device, 0)),
            2.6);
    }

    private void ShowScreenNote(string text, double seconds)
    {
        _screenNote = text;
        // Stopping the previous timer keeps an earlier note's timeout from clearing this newer
        // note too soon.
        _screenNoteTimer?.Stop();
        _screenNoteTimer = Once(seconds, () => { _screenNote = null; RenderScreens(); });
        RenderScreens();
    }

    /// Shows a numbered badge on every live display for three seconds.
    private void OnScreenIdentify(object sender, RoutedEventArgs e)
    {
        // Any badges still on screen are closed first, so repeated clicks never stack two sets of
        // windows.
        EndIdentify();
        var displays = LiveDisplays();
        foreach (var d in displays)
        {
            // The display whose device matches _hereDevice gets a 3-pixel border on its badge.
            _identifyWindows.Add(IdentifyWindow(d, here: d.Device == _hereDevice));
        }
        _identifyTimer = Once(3.0, EndIdentify);
        RenderScreens();
    }

    private void EndIdentify()
    {
        _identifyTimer?.Stop();
        // The timer is stopped even when nothing is showing; the early return only skips the
        // re-render.
        if (_identifyWindows.Count == 0)
        {
            return;
        }
        foreach (var window in _identifyWindows)
        {
            // Each window fades out for 300 ms and closes when the fade completes, but the list is
            // cleared at once, so a new identification can start while old badges are still
            // fading.
            var fade = Motion.To(0, 300, null);
            fade.Completed += (_, _) => window.Close();
            window.BeginAnimation(OpacityProperty, fade);
        }
        _identifyWindows.Clear();
        RenderScreens();
    }

    /// A borderless, transparent, topmost window centred on one live display.
    private Window IdentifyWindow(Display d, bool here)
    {
        var badge = new Border
        {
            Width = 180,
            Height = 180,
            CornerRadius = new CornerRadius(32),
            Background = new SolidColorBrush(Color.FromArgb(235, 17, 17, 20)),
            BorderThickness = new Thickness(here ? 3 : 0),
            HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
            VerticalAlignment = System.Windows.VerticalAlignment.Center,
            Cursor = System.Windows.Input.Cursors.Hand,
            Child = new StackPanel
            {
                VerticalAlignment = System.Windows.VerticalAlignment.Center,
                Children =
                {
                    new TextBlock
                    {
                        Text = d.Number.ToString(CultureInfo.CurrentCulture),
                        FontSize = 112,
                        FontWeight = FontWeights.ExtraBold,
                        Foreground = Brushes.White,
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        LineHeight = 112,
                        LineStackingStrategy = LineStackingStrategy.BlockLineHeight,
                    },
                    new TextBlock
                    {
                        Text = Resolution(d),
                        FontSize = 15,
                        FontWeight = FontWeights.SemiBold,
                        Foreground = new SolidColorBrush(Color.FromRgb(161, 161, 170)),
                        HorizontalAlignment = System.Windows.HorizontalAlignment.Center,
                        Margin = new Thickness(0, 4, 0, 0),
                    },
                },
            },
        };
        badge.SetResourceReference(Border.BorderBrushProperty, "CB.SpBorder");
        badge.MouseLeftButtonDown += (_, _) => EndIdentify();

        var window = new Window
        {
            WindowStyle = WindowStyle.None,
            AllowsTransparency = true,
            Background = Brushes.Transparent,
            Topmost = true,
            ShowInTaskbar = false,
            ShowActivated = false,
            ResizeMode = ResizeMode.NoResize,
            FontFamily = FontFamily,
            Width = 180,
            Height = 180,
            Opacity = 0,
            Content = badge,
        };
        // Overlay styling and positioning need the native handle, which exists only once the
        // source is initialized, so both happen in this handler rather than before Show.
        window.SourceInitialized += (_, _) =>
        {
            var handle = OverlayNative.Handle(window);
            OverlayNative.MakeOverlay(handle);
            // The centre is taken from the display's Bounds; for example, bounds (1920, 0, 2560,
            // 1440) give (3200, 720).
            var centre = new Point(d.Bounds.X + (d.Bounds.Width / 2.0), d.Bounds.Y + (d.Bounds.Height / 2.0));
            OverlayNative.CenterOn(handle, centre);
        };
        window.Show();
        // The window starts at opacity 0 and fades in over 150 ms.
        window.BeginAnimation(OpacityProperty, Motion.To(1, 150, Motion.EaseOut));

        return window;
    }

    private System.Windows.Threading.DispatcherTimer Once(double seconds, Action action)
    {
        var timer = new System.Windows.Threading.DispatcherTimer(System.Windows.Threading.DispatcherPriority.Normal, Dispatcher)
        {
            Interval = TimeSpan.FromSeconds(seconds),
        };
        // The timer stops itself before running the action, so the action runs once; callers keep
        // the returned timer so they can cancel it early.
        timer.Tick += (_, _) => { timer.Stop(); action(); };
        timer.Start();
        return timer;
    }

    private static string Resolution(Display d) => $"{d.Pixels.Width}×{d.Pixels.Height}";

    private static string Label(Display d) => Strings.Format(
        Strings.Screen_Name,
        d.Number) + (d.Pixels.IsEmpty ? "" : $" · {Resolution(d)}") + (d.Main ? $" · {Strings.Screen_Main}" : "");

    private static string Sub(Display d)
    {
        // Empty parts are filtered out before joining, so a 100% non-primary display shows only
        // its resolution, while a primary one at 150% reads like "2560×1440 · 150% · main".
        var parts = new[] { Resolution(d), d.Scale != 100 ? $"{d.Scale}%" : "", d.Main ? Strings.Screen_Main : "" };
        return string.Join(" · ", parts.Where(s => s.Length > 0));
    }

    /// Every connected monitor with its real pixels and scale, numbered the
    /// way Windows numbers it (the list position is the fallback) and sorted
    /// by that number.
    private static List<Display> LiveDisplays()
    {
        var real = RealDisplays();
        var screens = System.Windows.Forms.Screen.AllScreens;
        return screens
            .Select((s, i) =>
            {
                // A screen missing from the Win32 results falls back to its Forms bounds and a
                // 100% scale.
                var (pixels, scale) = real.TryGetValue(s.DeviceName, out var v) ? v : (s.Bounds, 100);
                // The fallback number is the 1-based list position, used only when the device name
                // has no trailing digits.
                return new Display(s.DeviceName, DisplayNumber(s.DeviceName, i + 1), s.Bounds, pixels, scale, s.Primary);
            })
            .OrderBy(d => d.Number)
            .ToList();
    }

    /// One enumeration under per-monitor DPI awareness, reporting every
    /// monitor's real pixels and scale at once. Each monitor's DPI is read
    /// through GetDpiForMonitor.
    private static Dictionary<string, (System.Drawing.Rectangle Pixels, int Scale)> RealDisplays()
    {
        var displays = new Dictionary<string, (System.Drawing.Rectangle, int)>();
        // The previous context returned here is restored in finally, so the thread's DPI awareness
        // is unchanged even if enumeration throws.
        nint token = SetThreadDpiAwarenessContext(DpiAwarenessPerMonitorV2);
        try
        {
            _ = EnumDisplayMonitors(nint.Zero, nint.Zero, (monitor, _, _, _) =>
            {
                var info = new MonitorInfoEx { Size = Marshal.SizeOf<MonitorInfoEx>() };
                if (GetMonitorInfo(monitor, ref info))
                {
                    // A zero result means success; the scale is the horizontal DPI over 96, so 144
                    // dpi gives 150 and 120 dpi gives 125, and any failure counts as 100%.
                    int scale = GetDpiForMonitor(monitor, 0, out uint dpiX, out _) == 0
                        ? (int)Math.Round(dpiX * 100u / 96.0)
                        : 100;
                    var m = info.Monitor;
                    // Entries are keyed by device name, so a repeated name keeps the last monitor
                    // seen.
                    displays[info.Device] = (System.Drawing.Rectangle.FromLTRB(m.Left, m.Top, m.Right, m.Bottom), scale);
                }
                // Returning true lets the enumeration continue to the next monitor.
                return true;
            }, nint.Zero);
        }
        finally
        {
            SetThreadDpiAwarenessContext(token);
        }
        return displays;
    }

    /// The number at the end of the device name, or the fallback without one.
    internal static int DisplayNumber(string device, int fallback)
    {
        var suffix = device.Length;
        // Walks back over trailing ASCII digits: "DISPLAY12" leaves the suffix "12", while a name
        // ending in a letter leaves an empty suffix.
        while (suffix > 0 && char.IsAsciiDigit(device[suffix - 1]))
        {
            suffix--;
        }
        // NumberStyles.None accepts digits only; an empty suffix, or one too long for an int,
        // fails to parse and yields the fallback.
        return int.TryParse(device.AsSpan(suffix), NumberStyles.None, CultureInfo.InvariantCulture, out int n)
            ? n
            : fallback;
    }

    /// Scale one frame (union of every monitor) down to the map.
    internal static List<Rect> MapBoxes(IReadOnlyList<Rect> displays, Size map, double pad)
    {
        // The union frame needs at least one rectangle, since Min and Max on an empty list throw.
        double x0 = displays.Min(r => r.Left);
        double y0 = displays.Min(r => r.Top);
        double w = displays.Max(r => r.Right) - x0;
        double h = displays.Max(r => r.Bottom) - y0;
        // For example, screens 1920×1080 at (0,0) and (1920,0) on a 200×100 map with pad 10 give
        // w=3840 and h=1080, so k=min(180/3840, 80/1080)=0.046875.
        double k = Math.Min((map.Width - 2 * pad) / w, (map.Height - 2 * pad) / h);
        double ox = (map.Width - w * k) / 2;
        // Continuing the example, ox=(200−180)/2=10 and oy=(100−50.625)/2=24.6875, which centres
        // the scaled frame on the map.
        double oy = (map.Height - h * k) / 2;
        // Each box is inset by one pixel on every side, so neighbours show a gap; the first
        // example box becomes (11, 26, 88, 49) and the second starts at x=101.
        return displays.Select(r => new Rect(
            Round(ox + (r.X - x0) * k) + 1,
            Round(oy + (r.Y - y0) * k) + 1,
            Math.Max(0, Round(r.Width * k) - 2),
            Math.Max(0, Round(r.Height * k) - 2))).ToList();
    }

    /// Rounds halves away from zero so the boxes land on whole pixels.
    private static double Round(double value) => Math.Round(value, MidpointRounding.AwayFromZero);
}
