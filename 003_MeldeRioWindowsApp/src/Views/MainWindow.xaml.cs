using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.Core.Lan;

namespace MeldeRio.Windows.App.Views;

internal sealed partial class MainWindow : Window
{
    private bool _avatarPickerOpen;
    private bool _cropWired;

    // Bluetooth low energy battery monitor.
    private MeldeRio.Windows.App.Island.BluetoothBatteryMonitor _batteryMonitor;

    // Mirrors the saved switch, so re-rendering never has to read the flag back.
    private bool _batteriesOn;

    // Mirrors the saved layout switch, so re-rendering never has to read the flag back.
    private bool _batteryStrip;

    // Mirrors the saved bar switch, so re-rendering never has to read the flag back.
    private bool _batteryBarOff;

    // Mirrors the panel theme, so re-rendering never has to read the colour back.
    private bool _batteryDark;

    // Mirrors the saved hide list, so re-rendering never has to read the flags back.
    private HashSet<string> _batteryHidden;
    /// <summary>
    /// Upper bound on attached pictures, kept internal so other code in the assembly can enforce
    /// the same limit.
    /// </summary>
    internal const int MaxFeedbackPictures = 3;

    private readonly List<FeedbackPicture> _feedbackPictures = [];
    private FeedbackPhase _feedbackPhase = FeedbackPhase.Composing;

    // The picture currently going up, for its progress ring.
    private FeedbackPicture _feedbackUploading;
    private bool? _feedbackSent;
    private bool _feedbackDailyLimit;
    private string _feedbackNotice;
    private bool _feedbackFullWarning;
    private DispatcherTimer _feedbackNoticeTimer;
    private DispatcherTimer _feedbackFullTimer;
    private FriendsController _friends;
    private FriendsState _friendsState;
    private string _inviteFace;

    // The row whose delete is awaiting a second press.
    private string _confirmRemove;
    private bool _redeeming;
    private bool _inviting;
    /// <summary>
    /// Height of a skin pill, in WPF device independent units.
    /// </summary>
    private const double SkinPillHeight = 26;
    private readonly List<SkinTile> _skinTiles = [];
    private readonly List<(TextBlock Label, Func<string> Get)> _skinGroupTitles = [];
    private const string MeUrl = "https://me.app.example";

    private bool _meQr;
    /// <summary>
    /// Height of the island preview inside a theme tile, in device independent units.
    /// </summary>
    private const double TileIslandHeight = 38;
    private readonly List<ThemeTile> _themeTiles = [];
    private bool _musicThemesOff;
    private readonly StackPanel _skinChoiceDots;
    private readonly TextBlock _skinChoiceText;
    private readonly TextBlock _coverChoiceText;
    private readonly Border _coverChoiceArt;
    /// <summary>
    /// The monitor map is drawn inside 360 by 104 with 10 of padding on each side, leaving 340 by
    /// 84 for the screens.
    /// </summary>
    private const double MapWidth = 360, MapHeight = 104, MapPad = 10;

    /// <summary>
    /// Keyed by a string identifier, so a display seen again replaces its earlier geometry instead
    /// of adding a duplicate.
    /// </summary>
    private readonly Dictionary<string, Display> _seenDisplays = [];
    private readonly HashSet<string> _newDisplays = [];
    private readonly HashSet<string> _newDisplaysToPop = [];
    private readonly List<Window> _identifyWindows = [];
    private HashSet<string> _liveDevices;
    private DispatcherTimer _identifyTimer, _screenNoteTimer, _newDisplayTimer;
    private string _islandScreen, _hereDevice, _screenNote;
    private string _mapDrawn;
    private bool _barPlaced;

    /// <summary>
    /// Asks GetDpiForMonitor for the effective DPI, the one that reflects the user's scaling
    /// setting.
    /// </summary>
    private const int MdtEffectiveDpi = 0;
    private delegate bool MonitorEnumProc(nint monitor, nint dc, nint rect, nint data);

    /// <summary>
    /// One connected monitor: its device name and number, its bounds as Windows Forms reports them,
    /// its real pixels and scale, and whether it is the main one.
    /// </summary>
    private sealed record Display(string Device, int Number, System.Drawing.Rectangle Bounds,
        System.Drawing.Rectangle Pixels, int Scale, bool Main);

    private WaterGarden _garden;
    private Action _openGarden;
    private bool _fillingWater;
    private readonly GardenField _mini;
    private Action _openGround;

    private readonly IMainWindowCommands _commands;
    /// <summary>
    /// Ticks once a second; it is only created here, so starting and stopping it is left to the
    /// window's logic.
    /// </summary>
    private readonly DispatcherTimer _countdown = new() { Interval = TimeSpan.FromSeconds(1) };
    private IReadOnlyList<ClipboardFolder> _renderedFolders;
    private IPairingCode _renderedQr;
    private MainWindowState _state;
    private bool _allowClose;
    private bool _darkTitleBar;
    private UpdateState _update;

    // Null until the first check answers.
    private AccountState _account;

    // Set while ApplyState runs, so toggles can tell a programmatic assignment from an
    // interactive change.
    private bool _rendering;

    // The last per folder counts the shell was handed.
    private IReadOnlyDictionary<string, int> _renderedCounts;

    // A user requested quit deferred while an export runs, so the window stays up.
    private bool _pdfClosePending;

    // Set once the user has answered that prompt, so the OS close that follows passes through.
    private bool _pdfCloseApproved;

    // True once the user skipped an update.
    private bool _updateLater;

    // The segmented controls this window currently owns, with the thumb each one is measured against.
    private readonly Dictionary<UniformGrid, Border> _segmentThumbs = [];

    // The index each segmented control is moving to.
    private readonly Dictionary<UniformGrid, double> _segmentTargets = [];

    // The identity the taskbar currently carries.
    private TaskbarIdentity.Look? _taskbarLook;
    private bool _taskbarSet;

    // Each pet tile's PREMIUM badge, kept beside the skin it follows.
    private readonly Dictionary<string, (FrameworkElement Border, Image Icon, PremiumBadge Kind)> _petPremium = [];

    private MainWindowState _recordingState;

    // Whether the selected mic device exists.
    private bool _hasMicrophone;

    private bool _islandTopBar;

    /// <summary>
    /// Returns the thread's previous DPI awareness context, or zero on failure, so the caller can
    /// put the old context back once its monitor work is done.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SetThreadDpiAwarenessContext")]
    private static extern nint SetThreadDpiAwarenessContext(nint context);

    /// <summary>
    /// The marshalled callback is only valid while this call runs; the delegate passed in must stay
    /// referenced until it returns.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "EnumDisplayMonitors")]
    private static extern bool EnumDisplayMonitors(nint dc, nint clip, MonitorEnumProc callback, nint data);

    /// <summary>
    /// The W entry point with CharSet.Unicode matches the wide device name in MonitorInfoEx, whose
    /// size field has to be filled in before the call.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetMonitorInfoW", CharSet = CharSet.Unicode)]
    private static extern bool GetMonitorInfo(nint monitor, ref MonitorInfoEx info);

    /// <summary>
    /// Returns an HRESULT where zero means success; the DPI values are only meaningful then. 96 is
    /// 100% scaling, so 144 means 150%.
    /// </summary>
    [DllImport("shcore.dll", EntryPoint = "GetDpiForMonitor")]
    private static extern int GetDpiForMonitor(nint monitor, int type, out uint dpiX, out uint dpiY);
}
