/*
 * Builds the borderless island window and decides, on every state change, which of its many
 * sub-views to show and what shape the shell takes. The constructor creates the skin visuals,
 * registers each view with its size from Dims, creates the timers and hooks layout, key and
 * display events. Start and Stop run or halt the timers. Update and ShowToast store new state and
 * then call Render. Render asks IslandPresenter.Decide for a mode, maps it to a view with ViewFor,
 * swaps views, sizes the shell and morphs it. Closing sets _closing so Render stops, and OnClosed
 * tears down timers, handlers and child windows.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using Microsoft.Win32;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Media;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core;
using MeldeRio.Windows.Core.Island;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

/// <summary>The borderless shell.</summary>
internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    /// <summary>Hover has to rest ~220ms - grazing the top edge on the way past must not open it.
    /// </summary>
    private readonly DispatcherTimer _hoverDwell;

    /// <summary>
    /// When it fires it stops itself, clears both _hovering and _restRequested, and re-renders, so
    /// the island falls back to its resting shape.
    /// </summary>
    private readonly DispatcherTimer _collapseTimer;
    /// <summary>
    /// Maps each IslandView to its element. Render and the constructor index it directly, so a view
    /// with no entry here would throw KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<IslandView, FrameworkElement> _views;
    /// <summary>
    /// Fires once after ArmDelay to re-enable the decision buttons.
    /// </summary>
    private readonly DispatcherTimer _armTimer;

    private IReadOnlyList<BluetoothBattery> _batteries = [];
    private readonly Queue<BluetoothBattery> _lowBatteries = new();

    private NoteEditor? _noteEditor;

    /// <summary>
    /// Runs OnTick every 500 ms between Start and Stop.
    /// </summary>
    private readonly DispatcherTimer _tick;
    /// <summary>
    /// Clears ClipFeedback 1.6 s after it is started, then stops itself.
    /// </summary>
    private readonly DispatcherTimer _feedbackTimer;

    /// <summary>
    /// Starts true and is set true again by Localize, so the bookmark list is rebuilt with the
    /// current language.
    /// </summary>
    private bool _bookmarksDirty = true;
    private string _bmQuery = string.Empty;
    private readonly HashSet<string> _bmFresh = [];
    /// <summary>
    /// Keys are compared without regard to case, so two spellings of the same key share one entry.
    /// </summary>
    private readonly Dictionary<string, (bool Ok, string Title)> _bmMeta = new(StringComparer.OrdinalIgnoreCase);
    private readonly Dictionary<string, ImageSource> _bmPreviews = new(StringComparer.OrdinalIgnoreCase);

    private bool _petEnabled = true;
    /// <summary>
    /// Calls CheckFullscreen every 2 s at Background priority, so the check yields to input and
    /// rendering work.
    /// </summary>
    private readonly DispatcherTimer _fullscreenTimer;

    /// <summary>
    /// Set by the hover dwell timer and cleared by the collapse timer. DecideNow passes it to the
    /// presenter to choose the mode.
    /// </summary>
    private bool _hovering;

    /// <summary>
    /// Set once OnClosing has not been cancelled. From then on Render returns at once, so nothing
    /// is shown or laid out while the window closes.
    /// </summary>
    private bool _closing;

    /// <summary>
    /// Starts true so the history list is built on first use. Localize sets it again.
    /// </summary>
    private bool _historyDirty = true;

    private string? _listFolderId;
    private bool _screenshotButton = true;
    private bool _recordButton = true;
    private bool _petRoamEnabled = true;
    private bool _petMusicEnabled = true;

    private readonly Canvas _skinRoot;
    private readonly Canvas _scene;
    private readonly Image _scenePicture, _glassPicture;
    private readonly ScaleTransform _sceneScale;
    private readonly TranslateTransform _sceneShift;
    private readonly Rectangle _scrim, _head, _sweep;
    private readonly Canvas _glass;
    private readonly Rectangle _edge;

    private readonly List<(SkinFx Effect, FrameworkElement Host)> _skinFx = [];

    private readonly ImageDrawing _earPicture = new();
    private readonly SolidColorBrush _earScrim;
    private string _skinId = IslandDefaults.DefaultSkinId();
    private List<(Rect Card, double Size)> _glassCards = [];
    private readonly StickerQueue _stickers = new();

    private int _stickerVersion = -1;

    private readonly List<(Border Card, Border Shade, TextBlock Name)> _toolsCards = [];
    private string[] _toolsFiles = [];
    private int _toolsHot = -1;

    private readonly List<SentFile> _sentFiles = [];
    private readonly Dictionary<long, LinkProgress> _linking = [];
    private NowPlaying? _music;

    private string _musicColors = IslandDefaults.DefaultMusicColors();
    private DispatcherTimer? _lyricsTick;

    private readonly Stopwatch _toneClock = new();

    private readonly TranslateTransform _earLeftShift = new(), _earRightShift = new();

    /// <summary>
    /// Uses ordinal comparison, so the keys are matched exactly, case included.
    /// </summary>
    private readonly HashSet<string> _friendChosen = new(StringComparer.Ordinal);

    private readonly HashSet<string> _unread = [];

    private string _postText = string.Empty;

    private string _postFrom = string.Empty;

    private List<RadioButton> _cupChoices = [];

    private bool _gardenDirty = true;

    private DateTimeOffset _incListAt = DateTimeOffset.MinValue;

    private string _incCreateName = string.Empty;
    private string _incJoinText = string.Empty;
    private string _rmCode = string.Empty;
    private string _rmName = string.Empty;
    private string _rmAdmin = string.Empty;
    private string _rmMe = string.Empty;
    private List<IncenseStick> _rmSticks = [];
    private Dictionary<string, IncensePerson> _rmPeople = new(StringComparer.Ordinal);
    private Dictionary<long, (FrameworkElement Card, TextBlock Time)> _rmRows = [];

    private List<LanFileOffer> _offers = [];
    private string? _lanSentSize = string.Empty;

    private readonly MusicFxParts _fxParts = new();

    private EdgeFx _rim = new();

    private readonly MusicListener _listener = new();

    private string _tooLong = string.Empty;

    private string _zoomMeta = string.Empty;
    private PhotoZoomWindow? _zoom;

    private string _zoomLabel = string.Empty;
    private readonly Dictionary<string, MediaPreview> _mediaPreviews = [];

    private readonly ScaleTransform _thumbZoom = new(1, 1, 0.5, 0.5);

    private bool _topBarEnabled = true;

    public IslandWindow()
    {
        // The skin visuals are built before InitializeComponent because they are readonly fields.
        // InitSkin and InitEars later use them.
        _skinRoot = new Canvas { IsHitTestVisible = false, Visibility = Visibility.Collapsed };
        _scene = new Canvas();
        _scenePicture = new Image { Stretch = Stretch.Fill };
        _sceneScale = new ScaleTransform();
        _sceneShift = new TranslateTransform();
        _scrim = new Rectangle { Fill = Frozen(ScrimColor) };
        _head = new Rectangle { Height = 64 };
        _glass = new Canvas();
        _glassPicture = new Image { Stretch = Stretch.Fill };
        _sweep = new Rectangle();
        _edge = new Rectangle
        {
            Stroke = Frozen(255, 255, 255, 26),
            StrokeThickness = 1,
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed,
        };
        // This brush is not frozen, unlike the scrim fill above.
        _earScrim = new SolidColorBrush(ScrimColor);

        InitializeComponent();
        InitToolsEntry();
        // Copies popup colors into this window's Resources, with Application.Current's resources
        // as the source when one exists.
        ThemeManager.UsePopupColors(Resources, Application.Current?.Resources, true);

        _views = new Dictionary<IslandView, FrameworkElement>
        {
            [IslandView.Bar] = BarView,
            [IslandView.Rest] = RestView,
            [IslandView.Working] = WorkingView,
            [IslandView.Needs] = NeedsView,
            [IslandView.Done] = DoneView,
            [IslandView.Music] = MusicView,
            [IslandView.Expanded] = ExpandedView,
            [IslandView.Note] = NoteView,
            [IslandView.Permission] = PermissionView,
            [IslandView.Question] = QuestionView,
            [IslandView.RecordSetup] = RecordSetupView,
            [IslandView.Countdown] = CountdownView,
            [IslandView.Recording] = RecordingView,
            [IslandView.Hub] = HubView,
            [IslandView.Phone] = PhoneView,
            [IslandView.Drop] = DropView,
            [IslandView.Pick] = PickView,
            [IslandView.Sending] = SendingView,
            [IslandView.Sent] = SentView,
            [IslandView.Toast] = ToastView,
            [IslandView.Sticker] = StickerView,
            [IslandView.FriendPick] = FriendPickView,
            [IslandView.Water] = WaterView,
            [IslandView.EditHeif] = EditHeifView,
        };
        // Every registered view takes its width and height from Dims and starts collapsed, so only
        // the view that Render later swaps in is visible.
        foreach (var (key, view) in _views)
        {
            view.Width = Dims[key].Item1;
            view.Height = Dims[key].Item2;
            view.Visibility = Visibility.Collapsed;
        }

        InitEars();
        InitSkin();
        InitMusicFx();
        ApplyStaticTexts();
        WireFolderColumns();
        BuildSleepZs();

        // The dwell timer stops itself on firing. A hover that leaves before 220 ms presumably
        // stops it first, so only a resting hover sets _hovering and re-renders.
        _hoverDwell = Timer(TimeSpan.FromMilliseconds(220), () =>
        {
            _hoverDwell.Stop();
            _hovering = true;
            Render();
        });
        // Clearing _restRequested here also affects ViewFor: in Bar mode a cleared request can
        // allow the Bar view instead of Rest.
        _collapseTimer = Timer(CollapseDelay, () =>
        {
            _collapseTimer.Stop();
            _hovering = false;
            _restRequested = false;
            Render();
        });
        _armTimer = Timer(ArmDelay, () =>
        {
            _armTimer.Stop();
            SetDecisionButtonsEnabled(true);
        });
        // OnTick runs every 500 ms; this timer is started in Start and stopped in Stop and
        // OnClosed.
        _tick = Timer(TimeSpan.FromMilliseconds(500), OnTick);
        _feedbackTimer = Timer(TimeSpan.FromMilliseconds(1600), () =>
        {
            _feedbackTimer.Stop();
            ClipFeedback.Text = string.Empty;
        });
        // Unlike the timers above, this one is built directly so it can run at Background
        // priority. Start starts it.
        _fullscreenTimer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Background,
            (_, _) => CheckFullscreen(), Dispatcher);

        // Placement waits for Loaded because the window's size is known only after layout.
        Loaded += (_, _) =>
        {
            PlaceTopCenter();
            UpdateTopBar();
        };
        DpiChanged += (_, _) => UpdateTopBar();
        // HoverZone covers the shell plus the space above it (Shell.Margin.Top). Everything that
        // is positioned against the shell is then moved to its new size.
        Shell.SizeChanged += (_, _) =>
        {
            HoverZone.Width = Shell.ActualWidth;
            HoverZone.Height = Shell.Margin.Top + Shell.ActualHeight;
            PlaceEars();
            LayoutContent();
            RepositionCards();
            PlaceStatusBadge();
            FollowShellWithMusicFx();
            FollowShellWithRim();
            PlaceSkin();
        };
        // Cards are separate windows that follow the island, so they are repositioned whenever the
        // window moves.
        LocationChanged += (_, _) =>
        {
            RepositionCards();
            CenterBar();
        };
        PreviewKeyDown += OnIslandKeyDown;
        // This handler subscribes to a static event and re-centres the window only when the
        // changed property's name matches the watched name.
        SystemParameters.StaticPropertyChanged += (_, e) =>
        {
            if (e.PropertyName == IslandDefaults.WatchedParameterName())
                PlaceTopCenter();
        };
        // A static event that would keep this window reachable, so OnClosed unsubscribes it.
        SystemEvents.DisplaySettingsChanged += OnDisplaysChanged;
    }

    /// <summary>
    /// Each card is optional. Only the cards that currently exist are moved.
    /// </summary>
    private void RepositionCards()
    {
        _uploads?.Reposition();
        _files?.Reposition();
        _reminderCard?.Reposition();
        _offerCard?.Reposition();
    }

    /// <summary>
    /// Re-applies fixed texts and marks the history, notes and bookmark lists dirty so they rebuild
    /// in the new language. It re-renders only while the island is not hidden, because Render could
    /// otherwise show it.
    /// </summary>
    public void Localize()
    {
        ApplyStaticTexts();
        _historyDirty = true;
        _notesDirty = true;
        _bookmarksDirty = true;
        if (_mode != IslandMode.Hidden)
            Render();
    }

    /// <summary>
    /// Called from the constructor and from Localize. It also re-runs the Init*Ui methods, so those
    /// must tolerate being called more than once.
    /// </summary>
    private void ApplyStaticTexts()
    {
        DenyButton.Content = Strings.Island_Deny;
        AllowButton.Content = Strings.Island_Allow;
        QuestionSendButton.Content = Strings.Island_Question_Send;
        HintText.Text = Strings.Island_FocusHint;
        SessionsHeader.Text = Strings.Island_AiSessions;
        LyricsHeader.Text = Strings.Island_Lyrics;
        DoneText.Text = Strings.Island_State_Done;
        AutomationProperties.SetName(PreviousButton, Strings.Island_Media_Previous);
        AutomationProperties.SetName(PlayPauseButton, Strings.Island_Media_PlayPause);
        AutomationProperties.SetName(NextButton, Strings.Island_Media_Next);
        InitClipboardUi();
        InitNotesUi();
        InitHubUi();
        InitBookmarksUi();
        InitGardenUi();
        UpdateRecordingTexts();
        ApplyUpdateTexts();
    }

    public event Action<string, PermissionReply>? DecisionMade;
    public event Action<AgentSession>? SessionActivated;
    public event Action<string>? SessionDismissed;
    public event Action<MediaCommand>? MediaCommandRequested;

    /// <summary>
    /// Backed by a dependency property, so it can be animated or bound like any other property.
    /// </summary>
    private double ShellRadius
    {
        get => (double)GetValue(ShellRadiusProperty);
        set => SetValue(ShellRadiusProperty, value);
    }

    /// <summary>
    /// Starts the fullscreen check and the tick, then renders once so the first mode appears
    /// without waiting for a timer.
    /// </summary>
    public void Start()
    {
        _fullscreenTimer.Start();
        _tick.Start();
        StartYielding();
        Render();
    }

    /// <summary>
    /// Setting _mode to Hidden before Hide means the next Render treats the island as appearing and
    /// plays SpringIn again.
    /// </summary>
    public void Stop()
    {
        _fullscreenTimer.Stop();
        _tick.Stop();
        StopYielding();
        _lyricsTick?.Stop();
        StopMusicFx();
        StopPet();
        StopConnectivityBubble();
        _uploads?.Cancel();
        _files?.Cancel();
        _offerCard?.Cancel();
        _mode = IslandMode.Hidden;
        Hide();
    }

    /// <summary>
    /// justFinished compares the previous snapshot with the new one, so it must be computed before
    /// _snapshot is overwritten. The celebration runs after Render, so it starts from the new view.
    /// </summary>
    public void Update(IslandSnapshot snapshot)
    {
        bool justFinished = PetPolicy.AnyJustFinished(_snapshot, snapshot);
        _snapshot = snapshot;
        Render();
        if (justFinished)
            CelebrateDone();
    }

    public void Update(NowPlaying? music)
    {
        _music = music;
        Render();
    }

    /// <summary>
    /// Resets the state a battery toast may have changed (gauge, detail color, automation name)
    /// before filling the new toast. With duration null the toast lasts ToastFor. For example,
    /// passing 3 s makes ToastShowing true until UtcNow plus 3 s.
    /// </summary>
    public void ShowToast(ToastKind kind, string title, string? detail = null, Brush? glyph = null, TimeSpan? duration = null)
    {
        _batteryToast = null;
        ToastDisc.Visibility = ToastGlyph.Visibility = Visibility.Visible;
        ToastGauge.Visibility = Visibility.Collapsed;
        ToastDetail.ClearValue(TextBlock.ForegroundProperty);
        ToastView.ClearValue(AutomationProperties.NameProperty);
        ToastTitle.Text = title;
        ToastDetail.Text = detail ?? string.Empty;

        string icon = kind switch
        {
            ToastKind.Screenshot => IslandDefaults.ScreenshotIcon(),
            ToastKind.Recording => IslandDefaults.RecordingIcon(),
            ToastKind.Bookmark => IslandDefaults.BookmarkIcon(),
            _ => IslandDefaults.DefaultToastIcon(),
        };
        ToastGlyph.Data = Icons.Get(icon);
        if (glyph is null)
            ToastGlyph.SetResourceReference(Shape.FillProperty, IslandDefaults.ToastGlyphBrushKey());
        else
            ToastGlyph.Fill = glyph;

        _toastUntil = DateTimeOffset.UtcNow + (duration ?? ToastFor);
        // When the Toast view is already shown, Render will not swap views, so the icon is popped
        // here to mark the new toast.
        if (_view == IslandView.Toast)
            Pop(ToastIcon, 0);
        // The toast deadline is stored either way. A hidden island does not render here, so the
        // toast appears with the next Render.
        if (_mode != IslandMode.Hidden)
            Render();
    }

    /// <summary>
    /// The native handle first exists here, so the overlay styles are applied now. A ShowInCapture
    /// value set earlier is applied here as well.
    /// </summary>
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        nint handle = new WindowInteropHelper(this).Handle;
        OverlayNative.MakeOverlay(handle, false, false);
        if (_showInCapture)
            OverlayNative.SetCaptureExcluded(handle, false);
    }

    /// <summary>
    /// Before the handle exists the setter only stores the value, and OnSourceInitialized applies
    /// it later. The native call receives the inverse: true here means the window is not excluded
    /// from capture.
    /// </summary>
    public bool ShowInCapture
    {
        get => _showInCapture;
        set
        {
            _showInCapture = value;
            nint handle = new WindowInteropHelper(this).Handle;
            if (handle != IntPtr.Zero)
                OverlayNative.SetCaptureExcluded(handle, !value);
            UpdateBar();
        }
    }

    /// <summary>
    /// e.Cancel is read after the base call, so any handler that cancelled the close keeps _closing
    /// false.
    /// </summary>
    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        base.OnClosing(e);
        _closing = !e.Cancel;
    }

    /// <summary>
    /// Stops every timer, unsubscribes the static display event and closes the child windows, so
    /// none of them outlive the island.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
        _fullscreenTimer.Stop();
        _tick.Stop();
        StopYielding();
        _lyricsTick?.Stop();
        _stripLyricsTick?.Stop();
        SystemEvents.DisplaySettingsChanged -= OnDisplaysChanged;
        _dragGhost?.Close();
        _companion?.Close();
        _bubble?.Close();
        _uploads?.CloseForExit();
        _files?.CloseForExit();
        _noteEditor?.CloseForExit();
        _reminderCard?.CloseForExit();
        _offerCard?.CloseForExit();
        _gardenFrames?.Stop();
        StopMusicFx();
        CloseBar();
        base.OnClosed(e);
    }

    /// <summary>
    /// False when no toast deadline is set. Otherwise true until UtcNow passes the deadline.
    /// </summary>
    private bool ToastShowing => _toastUntil is { } until && DateTimeOffset.UtcNow < until;

    /// <summary>
    /// Collects every input the presenter weighs into one call. The mode depends only on these
    /// values and the current time.
    /// </summary>
    private IslandMode DecideNow()
    {
        return IslandPresenter.Decide(_snapshot, _music, _hovering, _suppressedByFullscreen, DateTimeOffset.UtcNow,
            ClipboardActive, _recordingPhase, _updateVersion != null, Uploading, NotesActive, NoteOpen,
            HubOpen || PhoneOpen, ToastShowing, StickerShowing,
            FriendsAvailable || GardenAvailable || IncenseAvailable, WaterShowing);
    }

    /// <summary>
    /// Re-renders the whole island: decide the mode, fill content, pick and swap the view, size the
    /// shell, then update the overlays. Every state change funnels through here.
    /// </summary>
    private void Render()
    {
        if (_closing)
            return;

        // HoldStickers runs before deciding, presumably so the sticker state is current when
        // StickerShowing is read.
        HoldStickers();
        var mode = DecideNow();
        // Hidden mode stops all motion and media before hiding, so nothing keeps animating off
        // screen.
        if (mode == IslandMode.Hidden)
        {
            _mode = mode;
            PauseVideo();
            StopMusicFx();
            MusicFxOuter.Visibility = MusicFxTop.Visibility = Visibility.Collapsed;
            SetSkinMotion(SkinMotion.Off);
            _lyricsTick?.Stop();
            StopPet();
            StopConnectivityBubble();
            Hide();
            UpdateBar();
            return;
        }

        // Computed before Show, because Show makes IsVisible true. A window that is visible but
        // was last Hidden, such as after Stop, also counts as appearing.
        bool appearing = !IsVisible || _mode == IslandMode.Hidden;
        if (!IsVisible)
        {
            Show();
            PlaceTopCenter();
        }
        if (appearing)
            SpringIn();

        FillCompact();
        FillSessions();
        FillMusic();
        FillLyrics(mode);
        // Only the first pending permission is shown. With none, null is passed.
        FillPermission(_snapshot.Pending.FirstOrDefault());
        FillPet();
        SyncClipboardTabs();
        FillUpdate(mode);
        FillUpload();
        FillUsage();
        // RefreshUsage gets true only on the render that first enters Expanded.
        if (mode == IslandMode.Expanded)
            RefreshUsage(_mode != IslandMode.Expanded);

        var view = ViewFor(mode);
        // Leaving Expanded pauses any video and closes the photo zoom.
        if (view != IslandView.Expanded)
        {
            PauseVideo();
            _zoom?.CloseOnce();
        }

        // Views are swapped only when the target changes. On the first render _view is null, so
        // there is no previous element to hide.
        if (_view != view)
        {
            FrameworkElement? previous = _view is { } shown ? _views[shown] : null;
            _view = view;
            SwapView(previous, _views[view]);
            OnViewShown(view);
        }

        if (mode != _mode)
        {
            // Runs before _mode is updated, so it can still see the old mode.
            OpeningForStatuses(mode);
            _mode = mode;
            // The pattern groups first: the window is kept on top for Expanded, Permission or
            // Question only while UserCardOpen is true.
            if (mode is IslandMode.Expanded or IslandMode.Permission or IslandMode.Question && UserCardOpen)
                OverlayNative.KeepOnTop(new WindowInteropHelper(this).Handle);
            TrackIdleSince(mode);
        }

        SetTypingPanel(view is IslandView.Note or IslandView.RecordSetup or IslandView.Hub or IslandView.Phone);
        if (view != IslandView.Expanded)
            SetViewerKeys(false);
        AutomationProperties.SetName(Shell, Strings.Format(Strings.Island_Automation, ViewName(view)));

        // ShapeDims gives the base size for the view. The branches below adjust it per view. For
        // example, Expanded with usage and friends shown adds UsageExtraHeight,
        // NowFriendsExtraHeight and 40 to the width.
        var (width, height, radius) = ShapeDims(Dims[view], _notch);
        if (view == IslandView.Note)
        {
            height += NoteExtraHeight;
        }
        else if (view == IslandView.Hub)
        {
            height += (_hub?.QrOpen ?? false) ? HubPanel.QrExtraHeight : 0;
            _hub?.SetPhone(PersonalSignedIn, PhoneReady, _friends?.PhoneName);
            height += _hub?.PhoneExtraHeight ?? 0;
            HubView.Height = height;
        }
        else if (view == IslandView.RecordSetup)
        {
            height += _recordSetup?.ExtraHeight ?? 0;
            RecordSetupView.Height = height;
        }
        else if (view == IslandView.Expanded)
        {
            height += UsageShown ? UsageExtraHeight : 0;
            height += NowFriendsShown ? NowFriendsExtraHeight : 0;
            width += FriendsAvailable || GardenAvailable || IncenseAvailable ? 40 : 0;
            ExpandedView.Height = height;
            ExpandedView.Width = width;
        }
        else if (view == IslandView.Drop && StripOpen != default)
        {
            height = DropStripHeight;
            width = DropWidth;
        }
        else if (view == IslandView.Drop && TextTooLong)
        {
            height = TooLongDropHeight;
        }
        else if (view == IslandView.Drop)
        {
            width = DropWidth;
        }
        else if (view == IslandView.Sent && SentWide is double wide)
        {
            width = wide;
            SentView.Width = width;
            if (ToolsNotice)
                (width, height, radius) = (FoldMs, 38, 19);
        }
        else if (view == IslandView.Sending)
        {
            width = _sendingStory ? FoldMs : width;
            SendingView.Width = width;
        }
        else if (view == IslandView.Sent && SentError)
        {
            width = 320;
            SentView.Width = width;
        }
        else if (view == IslandView.Sent)
        {
            SentView.Width = width;
        }
        else if (view is IslandView.Rest or IslandView.Working or IslandView.Music or IslandView.Water)
        {
            if (view == IslandView.Music)
                FitNotchMusic();
            width = CompactGardenWidth(view, width);
            _views[view].Width = width;
        }
        else if (view == IslandView.Sticker)
        {
            // The two nudge lines get a fixed 400 width. Any other sticker text keeps the base
            // width.
            width = StickerLine.Text == Strings.Garden_Nudge || StickerLine.Text == Strings.Garden_NudgeDone ? 400 : width;
            _views[view].Width = width;
        }

        // Compact views other than Bar, Countdown and the Sent tools notice get a computed compact
        // width. With a notch that width is divided by NotchCompactScale, so the content scales
        // back to its intended size.
        if (IsCompact(view) && view is not (IslandView.Bar or IslandView.Countdown)
            && (view != IslandView.Sent || !ToolsNotice))
        {
            width = CompactWidth(view, _notch, width);
            width = _notch ? width / NotchCompactScale : width;
            _views[view].Width = width;
        }
        else if (_notch && view == IslandView.Countdown)
        {
            width /= NotchCompactScale;
        }

        // Content is laid out and scaled before MorphTo, and the stage is placed after it with the
        // final height.
        LayoutContent();
        ApplyStageScale(true);
        // A notch-style compact shell drops its shadow.
        ShellShadowCaster.Visibility = _notch && IsCompact(view) ? Visibility.Collapsed : Visibility.Visible;
        MorphTo((width, height, radius));
        PlaceStage(height);
        FillStatusBadge(mode);
        UpdateProgress();
        ApplyTuck(mode);
        UpdatePetGoal();
        UpdateSkin();
        UpdateMusicFx();
        UpdateBar();
        // The tools menu belongs to Expanded and is closed on any other view.
        if (_view != IslandView.Expanded)
            CloseToolsMenu();
    }

    /// <summary>
    /// Maps a mode to the view that shows it. Bar mode shows the Bar view only when there is no
    /// notch, the pet is disabled, no rest is requested and the shell is not being dragged;
    /// otherwise it shows Rest. In Upload mode the first match wins: friend picking, LAN picking,
    /// active progress, HEIF editing, sent, then drop. Unknown modes fall back to Bar.
    /// </summary>
    private IslandView ViewFor(IslandMode mode)
    {
        return mode switch
        {
            IslandMode.Bar => !_notch && !_petEnabled && !_restRequested && !_shellDrag ? IslandView.Bar : IslandView.Rest,
            IslandMode.Sessions => IslandPresenter.SessionsPill(_snapshot, _music, DateTimeOffset.UtcNow),
            IslandMode.Music => IslandView.Music,
            IslandMode.Expanded => IslandView.Expanded,
            IslandMode.Permission => IslandView.Permission,
            IslandMode.Question => IslandView.Question,
            IslandMode.Note => IslandView.Note,
            IslandMode.Hub => PhoneOpen ? IslandView.Phone : IslandView.Hub,
            IslandMode.Toast => IslandView.Toast,
            IslandMode.Sticker => IslandView.Sticker,
            IslandMode.Water => IslandView.Water,
            IslandMode.RecordSetup => IslandView.RecordSetup,
            IslandMode.Countdown => IslandView.Countdown,
            IslandMode.Recording => IslandView.Recording,
            IslandMode.Upload => FriendPicking ? IslandView.FriendPick
                : LanPicking ? IslandView.Pick
                : _uploadProgress.HasValue ? IslandView.Sending
                : HeifShowing ? IslandView.EditHeif
                : SentShowing ? IslandView.Sent
                : IslandView.Drop,
            _ => IslandView.Bar,
        };
    }
}
