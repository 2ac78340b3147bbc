/*
 * Runs the top strip shown when notch mode and the top bar are both on. UpdateTopBar reserves a
 * screen band of monitor-scaled height through TopBar, or releases it, then moves the island to
 * the band's top and calls UpdateBar. UpdateBar shows the TopBarWindow inside the reserved area,
 * keeps it below the island, centres it on the island and pushes a TopBarItems snapshot of the
 * island's state. If any precondition fails, it dismisses the bar and stops strip music. CreateBar
 * routes the bar's clicks back to the island's own events and handlers. The update state stored by
 * SetUpdate feeds both the bar and the island.
 */
using System.Drawing;
using System.Windows.Threading;
using System.Xml.Linq;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using WinForms = System.Windows.Forms;
using WM = System.Windows.Media;

using R = pelbera.byw;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    private bool Strip => HasStrip(_notch, _topBarEnabled);

    internal static bool HasStrip(bool notch, bool topBar) => notch && topBar;

    public bool TopBarEnabled
    {
        get => _topBarEnabled;
        set
        {
            // An unchanged value returns early, so the band is not reserved again and the yield is
            // not reapplied.
            if (_topBarEnabled == value) return;
            _topBarEnabled = value;
            UpdateTopBar();
            ApplyYield();
        }
    }

    /// <summary>
    /// The strip is 37 DIPs tall, converted to pixels and rounded up. Subtracting 0.001 keeps exact
    /// products from gaining a pixel through float error: scale 1.5 gives ceil(55.499)=56, and
    /// scale 2 gives ceil(73.999)=74.
    /// </summary>
    internal static int TopBarPixels(double monitorScale) => (int)Math.Ceiling(37 * monitorScale - 0.001);

    public void SetBarShortcuts(string screenshot, string record)
    {
        _barKeys = (screenshot, record);
        UpdateBar();
    }

    private void UpdateTopBar()
    {
        // The band is released when the strip is off, the window is closing, or the window is not
        // yet loaded. Otherwise it is (re)reserved on the current screen.
        if (!Strip || _closing || !IsLoaded)
        {
            _topBar?.Release();
        }
        else
        {
            if (_topBar is null)
            {
                _topBar = new TopBar();
                // The handler is attached once, when the TopBar is created. It repositions the
                // island unless a drag is in progress (`_grabX` set).
                _topBar.Changed += () =>
                {
                    if (_grabX is null) Top = RowTop;
                    UpdateBar();
                };
            }
            var screen = IslandScreen;
            _topBar.Reserve(screen.Bounds, TopBarPixels(MonitorScale(screen)));
        }
        if (IsLoaded && _grabX is null) Top = RowTop;
        UpdateBar();
    }

    /// <summary>
    /// The reserved band's top is used only when the band lies on the island's screen. Otherwise
    /// the work area top is used.
    /// </summary>
    private double RowTop => _topBar?.Reserved is { } area && IslandScreen.Bounds.Contains(area.Location)
        ? Dips(area).Top
        : WorkArea.Top;

    private void UpdateBar()
    {
        // Any failed precondition dismisses the bar, stops the lyrics timer and resets the strip
        // play state, so nothing keeps ticking while hidden.
        if (_topBar?.Reserved is not { } area || !Strip || _closing || !IsVisible || _mode == IslandMode.Hidden)
        {
            _bar?.Dismiss();
            _stripLyricsTick?.Stop();
            _stripPlay = StripPlay.Stopped;
            return;
        }
        // The bar window is created lazily and reused across updates.
        _bar ??= CreateBar();
        _bar.ShowInCapture = _showInCapture;
        _bar.Present(area, WinForms.Screen.FromRectangle(area).Bounds);
        // The bar is kept in z-order beneath the island window's handle.
        _bar.KeepUnder(new System.Windows.Interop.WindowInteropHelper(this).Handle);
        CenterBar();
        // Garden values are passed only for an active garden and default to 0 otherwise.
        var garden = _garden is { Active: true } g ? g : null;
        _bar.SetItems(new TopBarItems(
            ClipboardActive, _screenshotButton, _recordButton, NotesActive,
            _share is not null, _recordingPhase is RecordingPhase.Recording,
            _offers.Count, HubOpen,
            garden is not null, garden?.Data.Today.Ml ?? 0, garden?.Settings.GoalMl ?? 0, garden?.Settings.CupMl ?? 0,
            _barKeys.Screenshot, _barKeys.Record,
            TryFindResource(R.aCZ()) is System.Windows.Media.SolidColorBrush chrome
                && WallpaperTone.Luminance(System.Drawing.Color.FromArgb(chrome.Color.R, chrome.Color.G, chrome.Color.B)) > .5,
            _garden is not { } plant
                ? StripGarden.Hidden
                : plant.Active ? StripGarden.On
                : plant.Data is { SetUp: false } ? StripGarden.New : StripGarden.Off,
            _updateVersion, _updateProgress, _updateFailed,
            _share is not null && OpenInbox is not null, _batteries));
        UpdateStripMusic(_bar);
    }

    private void CenterBar()
    {
        // Centring is skipped unless the bar exists and the reserved band lies on the island's
        // screen.
        if (_bar is null || _topBar?.Reserved is not { } area || !IslandScreen.Bounds.Contains(area.Location)) return;
        var scale = WM.VisualTreeHelper.GetDpi(this).DpiScaleX;
        // The island's centre is converted to device pixels, made relative to the band's left
        // edge, then converted back. For example, Left 100 and Width 400 at scale 1.5 with area.X
        // 0 gives 450 px, which is 300 DIPs.
        _bar.SetCenter(((Left + Width / 2) * scale - area.X) / scale);
    }

    private TopBarWindow CreateBar()
    {
        var bar = new TopBarWindow();
        bar.ClipboardClicked += () => { _tab = IslandTab.Clipboard; OpenFromBar(); };
        bar.ScreenshotClicked += () => ScreenshotRequested?.Invoke();
        // The record button toggles: it raises a stop request while recording and a start request
        // otherwise.
        bar.RecordClicked += () => (_recordingPhase is RecordingPhase.Recording
            ? RecordingStopRequested : RecordRequested)?.Invoke();
        bar.ToolsClicked += id => ToolsRequested?.Invoke(id, null, false);
        bar.NoteClicked += () => OpenNote();
        // The strip buttons reuse the island's own click handlers with fresh RoutedEventArgs.
        bar.HubClicked += () => OnReceiveClick(this, new System.Windows.RoutedEventArgs());
        bar.PhoneClicked += () => OnPhoneClick(this, new System.Windows.RoutedEventArgs());
        bar.WaterClicked += () => OnPotClick(this, new System.Windows.RoutedEventArgs());
        bar.SettingsClicked += () => SettingsRequested?.Invoke();
        bar.GardenClicked += state =>
        {
            // Only the New and Off states act. A click while On does nothing.
            if (state == StripGarden.New) ShowGarden();
            else if (state == StripGarden.Off) TurnGardenOn();
        };
        bar.UpdateClicked += () => UpdateRequested?.Invoke();
        bar.UpdateLater += () => UpdateDismissed?.Invoke();
        bar.BluetoothSettingsClicked += OpenBluetoothSettings;
        bar.ChooseBatteriesClicked += () => BatterySettingsRequested?.Invoke();
        bar.LyricsClicked += () => { _tab = IslandTab.Now; OpenFromBar(); };
        // White is used for both cover colours when no effects object exists.
        bar.SetMusicTheme(Strip ? MusicThemes.Effective(_musicTheme) : R.bg(),
            _fx?.Cover ?? (System.Windows.Media.Colors.White, System.Windows.Media.Colors.White));
        return bar;
    }

    private void OpenFromBar()
    {
        // Opens the island as if hovered and restarts the collapse timer at 3 seconds, so it folds
        // back unless something holds it.
        _hoverDwell.Stop();
        _restRequested = false;
        _hovering = true;
        Render();
        _collapseTimer.Stop();
        _collapseTimer.Interval = TimeSpan.FromSeconds(3);
        _collapseTimer.Start();
    }

    /// <summary>
    /// Both references are nulled, so the next UpdateTopBar creates and reserves afresh.
    /// </summary>
    private void CloseBar()
    {
        _bar?.Close();
        _bar = null;
        _topBar?.Dispose();
        _topBar = null;
    }

    private static double MonitorScale(WinForms.Screen screen)
    {
        // The DPI is read at the screen's centre point. Flag 2 picks the nearest monitor, and DPI
        // type 0 is the effective DPI.
        var point = new NativePoint { X = screen.Bounds.X + screen.Bounds.Width / 2, Y = screen.Bounds.Y + screen.Bounds.Height / 2 };
        // A zero return is S_OK, giving dpi/96 (144 gives 1.5). Any failure falls back to 1.
        return GetDpiForMonitor(MonitorFromPoint(point, 2), 0, out var dpi, out _) == 0 ? dpi / 96.0 : 1;
    }

    public event Action? UpdateRequested;
    public event Action? UpdateDismissed;

    public void SetUpdate(string? version, int? progress, bool failed = false)
    {
        _updateVersion = version;
        _updateProgress = progress;
        _updateFailed = failed;
        UpdateBar();
        if (_mode != IslandMode.Hidden) Render();
    }

    private void PlaceUpdateDot()
    {
        // Before the first layout ActualWidth/ActualHeight are 0, so the declared size is used
        // instead.
        var shellWidth = Shell.ActualWidth > 0 ? Shell.ActualWidth : Shell.Width;
        var shellHeight = Shell.ActualHeight > 0 ? Shell.ActualHeight : Shell.Height;
        // The dot sits 9 left of the shell's horizontal centre and is vertically centred within
        // the shell below its top margin.
        UpdateDot.RenderTransform = new System.Windows.Media.TranslateTransform(
            shellWidth / 2 - 9,
            Shell.Margin.Top + (shellHeight - UpdateDot.Height) / 2);
    }

    private void ApplyUpdateTexts()
    {
        UpdateNowButton.Content = Strings.Island_Update_Now;
        UpdateLaterButton.Content = Strings.Island_Update_Later;
    }

    private void OnUpdateNow(object sender, System.Windows.RoutedEventArgs e) => UpdateRequested?.Invoke();
    private void OnUpdateLater(object sender, System.Windows.RoutedEventArgs e) => UpdateDismissed?.Invoke();
}
