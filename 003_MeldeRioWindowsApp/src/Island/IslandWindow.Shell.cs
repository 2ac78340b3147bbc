using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.Core.Island;

namespace MeldeRio.Windows.App.Island;

/// <summary>The shell's own behaviour: hover, click and drag release, yielding to other windows,
/// fullscreen suppression, the half-second tick and the keyboard.</summary>
internal sealed partial class IslandWindow
{
    private LanOfferWindow? _offerCard;

    public event Action? PremiumRequested;
    public event Action? FriendsSettingsRequested;
    public event Action? AccountRequested;
    public event Action? InviteRequested;
    public event Action? StatusesSeen;
    public event Action<string>? StatusRequested;
    public event Action<string, string>? StickerSendRequested;
    public event Action<bool>? FriendsWatched;
    public event Action<string>? PhoneFileSendRequested;
    public event Action? BatterySettingsRequested;

    // ── Yield: tuck out of the way of the foreground window ──

    /// <summary>Whether the island tucks away while the foreground window needs the top of the screen.</summary>
    public bool YieldEnabled
    {
        get => _yieldEnabled;
        set
        {
            if (_yieldEnabled == value) return;
            _yieldEnabled = value;
            ApplyYield();
        }
    }

    /// <summary>Yielding runs only where the island floats: a notch or the top-bar strip keep it in place.</summary>
    private bool Yielding => _yieldEnabled && !_notch && !Strip;

    private bool Shown => DateTimeOffset.UtcNow < _shownUntil;

    private void StartYielding()
    {
        if (!Yielding) return;
        _yieldTimer ??= Timer(TimeSpan.FromMilliseconds(150), CheckYield);
        _yieldTimer.Start();
    }

    private void StopYielding() => _yieldTimer?.Stop();

    /// <summary>Starts or stops the yield check after a setting changed; a stopped check gives the room back.</summary>
    private void ApplyYield()
    {
        if (Yielding && _tick.IsEnabled)
        {
            StartYielding();
            return;
        }
        StopYielding();
        var changed = _roomNeeded || _shellDrag;
        _roomNeeded = _shellDrag = false;
        if (changed || _tucked) Render();
    }

    /// <summary>Only the resting pills tuck; a prompt, a card or a drag keeps the island on screen.
    /// A working agent's pill stays, since it is the news.</summary>
    private static bool Tucks(IslandMode mode, bool roomNeeded, bool shown, bool agentWorking) =>
        roomNeeded && !shown && (mode is IslandMode.Bar or IslandMode.Music
            || mode == IslandMode.Sessions && !agentWorking);

    /// <summary>The foreground window covers part of the pill.</summary>
    private static bool NeedsRoom(Rect foreground, Rect pill)
    {
        var overlap = Rect.Intersect(foreground, pill);
        return !overlap.IsEmpty && overlap.Width > 0 && overlap.Height > 0;
    }

    private static bool InTopBand(Point cursor, Rect screen, double bottom) =>
        cursor.X >= screen.Left && cursor.X < screen.Right && cursor.Y >= screen.Top && cursor.Y <= bottom;

    /// <summary>The pill's rectangle in device pixels; empty while the shell is not on screen.</summary>
    private Rect PillSpot()
    {
        if (PresentationSource.FromVisual(Shell) is null || Shell.ActualWidth <= 0) return Rect.Empty;
        return new Rect(Shell.PointToScreen(new Point(0, 0)), Shell.PointToScreen(new Point(Shell.ActualWidth, Shell.ActualHeight)));
    }

    private bool AgentWorking => _snapshot.Sessions.Any(s => s.State == AgentSessionState.Working);

    /// <summary>The pointer is over the island or over one of the cards it opened.</summary>
    private bool PointerOnIsland =>
        Shell.IsMouseOver || HoverZone.IsMouseOver
        || OtherCardOpen && OverlayNative.TryGetCursor(out var cursor) && OverlayNative.IsOwnWindowAt(cursor);

    // ── Hover, click and drag release ──

    private void OnShellMouseEnter(object sender, MouseEventArgs e)
    {
        _collapseTimer.Stop();
        if (!_hovering) _hoverDwell.Start();
    }

    private void OnShellMouseLeave(object sender, MouseEventArgs e)
    {
        _hoverDwell.Stop();
        if (_hovering) CollapseUnlessHeld();
    }

    /// <summary>A press that never became a drag is a click: it asks the pill to rest or to open.</summary>
    private void OnShellLeftUp(object sender, MouseButtonEventArgs e)
    {
        var click = _pressX is not null && _grabX is null;
        if (Mouse.Captured is not null && ReferenceEquals(Mouse.Captured, Shell)) Shell.ReleaseMouseCapture();
        EndMove();
        // Only a click on a resting pill itself counts; its buttons (pot, water, recording) answer their own.
        if (!click || _view is not { } view || !IsCompact(view) || e.Handled || IsInsideButton(e.OriginalSource as DependencyObject, Shell)) return;
        _restRequested = !_restRequested;
        if (!_restRequested)
        {
            _hovering = true;
            _collapseTimer.Stop();
        }
        Render();
    }

    /// <summary>Ends a press or a drag: a dragged island slides to where it is dropped (snapping to the
    /// centre), remembers its screen and offset, and says which screen it chose.</summary>
    private void EndMove()
    {
        _pressX = null;
        if (_grabX is null) return;
        _grabX = null;
        var centered = CenteredLeft();
        var target = ClampLeft(DropLeft(Left, centered, _notch));
        _offsetX = target - centered;
        if (Motion.Enabled)
        {
            var slide = Motion.FromTo(Left, target, 260, Motion.EaseOut);
            slide.FillBehavior = FillBehavior.Stop;
            slide.Completed += (_, _) => Left = target;
            BeginAnimation(SlideLeftProperty, slide);
        }
        else
        {
            Left = target;
        }
        _screenName = IslandScreen.DeviceName;
        if (_grabScreen is { } from && from.Device != _screenName) UpdateTopBar();
        _grabScreen = null;
        ScreenChosen?.Invoke(_screenName);
    }

    // ── Fullscreen, tick, keyboard ──

    /// <summary>Hides the island while the foreground window fills the island's screen.</summary>
    private void CheckFullscreen()
    {
        var full = false;
        var foreground = OverlayNative.Foreground();
        // TryGetForegroundFrame already turns down no window, this app's own windows and Explorer's
        // shell windows (by class).
        if (foreground != GetShellWindow() && foreground != GetDesktopWindow()
            && OverlayNative.TryGetForegroundFrame(out var frame))
        {
            var screen = IslandScreen.Bounds;
            full = frame.Left <= screen.Left && frame.Top <= screen.Top
                && frame.Right >= screen.Right && frame.Bottom >= screen.Bottom;
        }
        if (full == _suppressedByFullscreen) return;
        _suppressedByFullscreen = full;
        Render();
    }

    /// <summary>Every half second: garden, clipboard ages, queued offers, reminders, the recording and countdown times,
    /// the hub countdowns and the notch progress; an expired toast or sent pill re-renders.</summary>
    private void OnTick()
    {
        TickGarden();
        RefreshClipboardClock();
        CheckLanOffers();
        CheckReminders();
        UpdateRecordingTexts();
        FillHubCountdowns();
        UpdateNotchProgress();
        var now = DateTimeOffset.UtcNow;
        var expired = _view == IslandView.Toast && !ToastShowing
            || _view == IslandView.Sent && _sent is { } sent && now >= sent.Until;
        if (expired && _view == IslandView.Sent) _sent = null;
        if (expired || _mode != IslandMode.Hidden && DecideNow() != _mode) Render();
    }

    /// <summary>Escape steps back out of whatever is open, then folds the island; the garden's seed
    /// picker takes the arrows and Enter.</summary>
    private void OnIslandKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Escape)
        {
            if (GardenEscape() || IncenseEscape() || ViewerEscape() || CommentsEscape())
            {
                e.Handled = true;
                return;
            }
            if (_view == IslandView.Note) CloseNote();
            HideIsland(IslandOutcome.None);
            e.Handled = true;
            return;
        }
        if (e.Key is System.Windows.Input.Key.Left or System.Windows.Input.Key.Right or System.Windows.Input.Key.Enter && GardenKey(e.Key))
            e.Handled = true;
    }

    /// <summary>Folds the expanded island back to its pill after an action taken in it.</summary>
    private void HideIsland(IslandOutcome outcome)
    {
        _hoverDwell.Stop();
        _collapseTimer.Stop();
        _hovering = false;
        _restRequested = false;
        Render();
    }

    private void RequestPremium()
    {
        HideIsland(IslandOutcome.None);
        PremiumRequested?.Invoke();
    }

    /// <summary>Views with text boxes make the overlay take the keyboard; the rest never steal focus.</summary>
    private void SetTypingPanel(bool on)
    {
        if (_typingPanel == on) return;
        _typingPanel = on;
        var handle = new WindowInteropHelper(this).Handle;
        if (handle == 0) return;
        OverlayNative.SetActivatable(handle, on || _bmFocus);
        if (on) Activate();
    }

    /// <summary>Arms or disarms the prompt buttons; the question's send waits for every answer.</summary>
    private void SetDecisionButtonsEnabled(bool on)
    {
        _decisionsArmed = on;
        AllowButton.IsEnabled = DenyButton.IsEnabled = AskButton.IsEnabled = QuestionAskButton.IsEnabled = on;
        QuestionSendButton.IsEnabled = on && QuestionsAnswered();
    }

    /// <summary>Friends' live statuses the Now tab shows: those set by friends who are online.</summary>
    private IReadOnlyCollection<MeldeRio.Windows.Core.Share.FriendInfo> LiveStatuses =>
        _friends is { SignedIn: true } friends
            ? friends.List.Where(f => !string.IsNullOrEmpty(f.Status)).ToList()
            : [];

    /// <summary>Opening the island onto the friends' statuses counts as seeing them.</summary>
    private void OpeningForStatuses(IslandMode mode)
    {
        if (mode == IslandMode.Expanded && _mode != IslandMode.Expanded && LiveStatuses.Count > 0)
            StatusesSeen?.Invoke();
    }

    private void OpenBluetoothSettings()
    {
        try
        {
            Process.Start(new ProcessStartInfo("ms-settings:bluetooth") { UseShellExecute = true });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            Log?.Warn("bluetooth settings", ex);
        }
    }

    [DllImport("user32.dll")]
    private static extern nint GetShellWindow();

    [DllImport("user32.dll")]
    private static extern nint GetDesktopWindow();

    [DllImport("user32.dll")]
    private static extern nint MonitorFromPoint(NativePoint pt, int flags);

    [DllImport("shcore.dll")]
    private static extern int GetDpiForMonitor(nint monitor, int type, out uint dpiX, out uint dpiY);
}
