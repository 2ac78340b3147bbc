using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MeldeRio.Windows.App.Bookmarks;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Incense;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.Core.Island;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

/// <summary>The island's running state: what it shows, what the pointer and drags are doing,
/// and what each tab and card holds between renders.</summary>
internal sealed partial class IslandWindow
{
    // ── Shape and mode ────────────────────────────────────────
    private IslandMode _mode = IslandMode.Hidden;
    private IslandView? _view;
    private IslandTab _tab;
    /// <summary>
    /// Starts as Empty rather than null, so the fill methods can read it before the first update
    /// arrives.
    /// </summary>
    private IslandSnapshot _snapshot = IslandSnapshot.Empty;
    /// <summary>
    /// These flags all start false.
    /// </summary>
    private bool _restRequested, _shellDrag, _suppressedByFullscreen, _tucked, _roomNeeded, _edgeReveal, _notch,
        _showInCapture, _pointerInside, _syncingTab, _celebrateSend, _typing, _typingPanel, _decisionsArmed,
        _singleQuestion, _viewerKeys;
    /// <summary>
    /// Defaults to DateTimeOffset.MinValue, which lies before any real time.
    /// </summary>
    private DateTimeOffset _shownUntil;
    private DateTimeOffset? _edgeSince, _toastUntil;
    /// <summary>The island's scale, as <see cref="Scale"/> sets it.</summary>
    private double _size = 1;
    private double _offsetX;
    private string? _screenName;
    private double? _pressX, _grabX;
    private (string? Screen, string Device)? _grabScreen;
    private (double W, double H, double R) _shellTarget;
    private List<QuestionInput>? _questions;
    private ToastWindow? _toast;
    private nint _keysFrom;
    private StatusPost _statusPost;
    private DispatcherTimer? _yieldTimer;
    private bool _yieldEnabled;

    // ── Pet ───────────────────────────────────────────────────
    private bool _petAway, _petBeside, _petReturning;
    private DateTimeOffset? _barSince;
    private PetCompanionWindow? _companion;

    // ── Skin and glass ────────────────────────────────────────
    private IslandSkin? _skin;
    private SkinMotion _skinMotion;
    private DispatcherTimer? _skinTimer;
    private int _skinTicks;
    /// <summary>The one brush instance that marks a card as glass.</summary>
    private readonly Brush _glassFill = new SolidColorBrush(Color.FromArgb(0x1F, 0xFF, 0xFF, 0xFF));
    /// <summary>
    /// The view and tab the glass styling was last applied for; null until it is applied.
    /// </summary>
    private (IslandView View, IslandTab Tab)? _glassFor;
    private bool _glassQueued;

    // ── Music effects, tones, lyrics, strip ───────────────────
    private MusicFx? _fx;
    private bool _fxRunning, _fxEnteredMusic, _fxCoverSet, _tonesSet, _edgeOn, _rimSettled, _stripLyrics, _stripLyricsOn;
    private TimeSpan _fxLast, _edgeQuietSince;
    private ImageSource? _fxCoverSource;
    private (Color First, Color Second)? _coverTones;
    private (Color First, Color Second) _toneFrom, _toneTo;
    private double _toneMs, _saverCheck;
    private DispatcherTimer? _toneTimer, _stripLyricsTick;
    /// <summary>
    /// Effects start with the Neon theme.
    /// </summary>
    private string _musicTheme = MusicFx.Neon;
    private int _logBeats, _logFake, _logFrames, _logReal;
    private StripPlay _stripPlay;
    private IReadOnlyList<LyricLine>? _lyrics;
    private string? _lyricsKey;
    private int _lyricIndex;

    // ── Top bar, update, bubble, batteries ────────────────────
    private TopBar? _topBar;
    private TopBarWindow? _bar;
    /// <summary>
    /// Shortcut labels start empty rather than null.
    /// </summary>
    private (string Screenshot, string Record) _barKeys = (string.Empty, string.Empty);
    private string? _updateVersion;
    private int? _updateProgress;
    private bool _updateFailed, _updateDropQueued;
    private ConnectivityBubbleWindow? _bubble;
    /// <summary>
    /// Connectivity changes wait here in arrival order.
    /// </summary>
    private readonly List<ConnectivityChange> _bubbleQueue = [];
    private BluetoothBattery? _batteryToast;

    // ── Recording ─────────────────────────────────────────────
    private RecordingPhase _recordingPhase = RecordingPhase.None;
    /// <summary>
    /// Holds the audio object the Changed handler is attached to. Replace it through SetRecording
    /// so the handler follows.
    /// </summary>
    private RecordingUi? _recording;
    /// <summary>
    /// Created the first time the setup phase is shown, then reused and cleared between uses.
    /// </summary>
    private RecordSetupPanel? _recordSetup;

    // ── Clipboard ─────────────────────────────────────────────
    private ClipboardHistory? _history;
    private ClipboardMonitor? _monitor;
    private string? _selectedFolderId;
    /// <summary>
    /// DateTimeOffset.MinValue until a list is built.
    /// </summary>
    private DateTimeOffset _listBuiltAt;
    private (IslandTab Tab, string Name)? _newFolder;
    private ClipRow? _pressedRow;
    private Point _pressPoint;
    private bool _dragging, _pasteHooked;
    private long? _dragEntryId;
    private DragGhostWindow? _dragGhost;

    // ── Notes ─────────────────────────────────────────────────
    private NoteBook? _notes;
    /// <summary>
    /// Starts dirty so the first render builds the notes list.
    /// </summary>
    private bool _notesDirty = true;
    private string? _notesFolderId, _notesListFolderId;
    /// <summary>
    /// Keys compare ordinally, by exact characters.
    /// </summary>
    private readonly Dictionary<string, (DateTimeOffset At, string Text)> _previews = new(StringComparer.Ordinal);
    private ReminderWindow? _reminderCard;

    // ── Bookmarks and drop strips ─────────────────────────────
    private BookmarkBook? _bookmarks;
    private bool _bookmarksShown, _bmTarget, _bmFocus, _bmDialog;
    private BmTarget? _bmHot;
    private FrameworkElement? _bmHotElement;
    private BmCard? _bmPressed;
    private Point _bmPressPoint, _dragLast;
    private DropStrip _stripShown;
    private int _stripScroll;
    private ScrollViewer? _scrolling;
    private DispatcherTimer? _stripTimer;
    private (DropStrip Strip, long Since, bool HeadingDown) _crossing;

    // ── Drag and drop, uploads, sent pills ────────────────────
    private bool _uploadHover, _draggingText, _dragCloud, _dragLan, _dragBookmark, _dragFriend, _dragPersonal,
        _dragEdit, _cloudOverLimit, _lanOverLimit, _videoPremiumOnly, _lanTarget, _friendTarget, _personalTarget,
        _toolsTarget, _editTarget, _lanStrip, _toolsFolding, _fitFive, _uploadFinished, _sendVideo, _zipping,
        _sendingStory;
    private string? _dragText, _dragEditName, _heifFile, _sendFile, _sendTitle;
    private int _dragEvents, _dragEventsAtLeave, _sendPercent;
    private DispatcherTimer? _dragWatch, _heifTimer;
    private CancellationTokenSource? _dragMeasure;
    private PersonalCard _personalHot;
    private MeldeRio.Windows.App.Office.ToolsDrag? _toolsDrag;
    private Border? _toolsMenuBox;
    private Grid? _toolsMenuHost;
    private DateTimeOffset? _toolsNoticeUntil, _sentWarnUntil, _sentErrorUntil, _sentWideUntil;
    private double _sentWidth;
    private (int Done, int Total)? _uploadProgress;
    private (string Title, string Size, DateTimeOffset Until)? _sent;
    private UploadResultWindow? _uploads;
    private FileShareWindow? _files;
    private ShareClient? _share;
    private Uri? _shareOrigin;
    private LanFileService? _lan;

    // ── LAN pick ──────────────────────────────────────────────
    private List<string>? _lanFiles;
    private string? _lanText, _lanSentTitle, _lanZipping;
    /// <summary>
    /// Chosen entries compare ordinally, so names differing only in case count as two entries.
    /// </summary>
    private readonly HashSet<string> _lanChosen = new(StringComparer.Ordinal);
    private Dictionary<string, (LanPeer Peer, string Status, bool Tone)>? _lanSends;
    private bool _lanAutoSend;
    private DispatcherTimer? _lanDoneTimer;
    private int _lanSkipped, _lanFolderFailed, _lanZipPercent;
    private CancellationTokenSource? _lanZipCancel;
    private List<string>? _lanZips;

    // ── Friend pick, hub, phone ───────────────────────────────
    private string? _friendFile, _friendText, _friendPicked;
    private HubPanel? _hub;
    private PhonePanel? _phone;

    // ── Usage strip ───────────────────────────────────────────
    private AgentUsage? _claudeUsage, _codexUsage;
    private bool _claudeReading, _codexReading;
    private DateTimeOffset _claudeReadAt, _codexReadAt;
    private string? _usageShownKey;

    // ── Friends, viewer, comments, openers ────────────────────
    private FriendsState? _friends;
    private string? _viewing;
    private DateTimeOffset? _viewingAt;
    private bool _viewingVideo, _videoPlaying, _videoEnded, _commentsOpen, _commentsShown, _commentsAfterConnect,
        _composerOn, _openersOpen, _openersShown, _openersRetrying;
    private byte[]? _viewerPhoto;
    private int _viewToken, _commentsAsk, _commentsNew, _openersNew;
    private string? _videoFile, _lostDraft;
    private DispatcherTimer? _videoTimer;
    private CommentsLoad _commentsLoad;
    private ScrollViewer? _commentsScroller, _openersScroller;
    /// <summary>
    /// ObservableCollection lets bound lists follow additions and removals without resetting
    /// ItemsSource.
    /// </summary>
    private readonly ObservableCollection<CommentRow> _commentRows = new();
    private readonly ObservableCollection<OpenerRow> _openerRows = new();
    private readonly List<PendingComment> _pending = [];
    /// <summary>
    /// Ids of deleted comments.
    /// </summary>
    private readonly HashSet<long> _deleted = [];
    /// <summary>
    /// Drafts are keyed ordinally.
    /// </summary>
    private readonly Dictionary<string, string> _drafts = new(StringComparer.Ordinal);
    private IReadOnlyList<StoryComment>? _theirComments;
    private Undoable? _undo;
    private DateOnly? _commentLimitDay;
    private DateTimeOffset? _slowUntil;

    // ── Photo pane and stories ────────────────────────────────
    private bool _photoPane, _photoLimit, _qrVideo, _myPhotoAsked, _myVideoAsked;
    private Picked? _picked;
    private string? _photoBusy;
    private PhotoTrouble _photoTrouble;
    private int _photoProgress;
    private PhotoCode? _photoCode;
    private QrState _qr;
    private int _qrProgress;
    private DispatcherTimer? _qrTimer, _undoTimer, _inviteTimer, _sentTimer, _postTimer;
    private byte[]? _myPhoto;
    private ImageSource? _myVideoFrame, _storySentThumb;
    private StorySent _storySent;
    private int _undoLeft;
    private (string Path, bool Video, ImageSource? Thumb)? _storyRetry;
    private (string Text, bool Copied)? _inviteNote;
    private (string To, string Text, string Kind)? _sentNote;

    // ── Stickers ──────────────────────────────────────────────
    private DispatcherTimer? _stickerTimer;
    private bool _away;

    // ── Garden ────────────────────────────────────────────────
    private WaterGarden? _garden;
    /// <summary>
    /// One field object for the window's lifetime.
    /// </summary>
    private readonly GardenField _field = new();
    private bool _gardenShown, _gardenCupsOpen, _groundOpen, _picking, _pickSetup, _goalTyped, _fillingSetup,
        _gardenDark, _gardenShotCopied, _visitFailed, _visitNudging;
    private int? _gardenPage;
    private DispatcherTimer? _gardenFrames, _gardenShotTimer;
    private DateTimeOffset _framesStart, _islandBusyAt, _gardenTicked, _waterSince, _waterUntil, _visitAsked;
    private (int Page, int Plot, DateTimeOffset Since, bool Bloom, bool Settle)? _planted;
    private (int Page, int Plot, DateTimeOffset At)? _sparkle;
    private (Cup Last, DateTimeOffset Deadline)? _tabUndo;
    private DateTimeOffset? _wateringSince, _reminderBefore;
    private Cup? _waterCup;
    private WaterPill _water;
    private string? _waterAgent;
    private GardenReport _waterReport;
    /// <summary>
    /// Keys compare ordinally.
    /// </summary>
    private readonly Dictionary<string, DateTimeOffset> _workingSince = new(StringComparer.Ordinal);
    private (bool Active, bool Thirsty, int Stage, bool Waiting) _potFrame;
    private readonly List<Button> _seedTiles = [], _groundCards = [];
    /// <summary>
    /// Starts on the garden policy's default species.
    /// </summary>
    private string _pick = GardenPolicy.DefaultSpecies;
    private GardenVisit? _visit;
    private (string Uid, string Name, string? Avatar)? _visitTarget;
    private (string Kind, DateTimeOffset Until)? _visitNote;
    private GardenSnapshot? _visitDrawn;
    private (byte[] Png, string Name)? _gardenShot;

    // ── Incense ───────────────────────────────────────────────
    private bool _incEnabled, _incBusy, _incShowing, _incListFailed, _rmLoading, _rmOffline, _rmMenu;
    /// <summary>No demo room list in this build: the list always comes from the server.</summary>
    private const bool _incDemo = false;
    private IncenseScreen _incScreen;
    private List<IncenseRoomRow>? _incRooms;
    private int _incEpoch;
    /// <summary>
    /// The skew starts at zero, and the burn time defaults to 30 minutes.
    /// </summary>
    private TimeSpan _incSkew, _incBurn = TimeSpan.FromMinutes(30);
    private string? _incLanguage, _incError, _rmKickAsk, _rmDraft;
    private (string Title, string Sub)? _incBanner;
    private (string Code, string Name, bool Copied)? _incCreated;
    private (string Title, string Sub, bool Admin)? _incJoinFailure;
    private IncenseRoomSocket? _rmSocket;
    private IncenseStage? _rmStage;
    private DispatcherTimer? _rmClock, _rmShotTimer;
    private IncensePane _rmPane;
    private string? _rmConfirmDelete;
    private (byte[] Png, string FileName, bool Copied)? _rmShot;
    private int _rmUnseen;
    private DateTimeOffset? _rmLitUntil;
    private TextBox? _rmBox;
    private TextBlock? _rmCount, _rmWishEmpty;
    private Grid? _rmColumn, _rmComposer, _rmHead, _rmOverlay;
    private ScrollViewer? _rmPeopleScroll, _rmWishScroll;
    private Button? _rmPill, _rmSnapButton;
    private StackPanel? _rmWishList;
    private Border? _rmSnapFlash, _rmSnapPill;
    private Path? _rmSnapIcon;
}
