/*
 * Holds, as internal fields created eagerly with new(), every element of the island window: the
 * collapsed pill views, the drop zones, the pickers and prompts, the expanded tabs and the
 * overlays. InitializeComponent then attaches each part's events to its handler. Field
 * initializers run before any constructor body, so every part exists, still without a parent, by
 * the time the wiring starts. InitializeComponent attaches all handlers first and calls PlaceParts
 * only as its last step. Many handlers serve several parts, so a handler cannot assume which
 * element raised it. Calling InitializeComponent a second time would attach each handler again and
 * make it run twice per event.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Views;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The Dynamic Island: the named parts of its collapsed pill views, the drop zones, the
/// expanded tab surface and its panels, and the events each part raises.
/// </summary>
internal sealed partial class IslandWindow : System.Windows.Window,
    MeldeRio.Windows.App.Notes.INoteHost, IDropHost, IReceivedHost
{
    // ── Stage and shell ───────────────────────────────────────
    internal Grid Stage = new();
    /// <summary>
    /// A new ScaleTransform starts at ScaleX and ScaleY of 1, so this transform leaves its target
    /// at full size until code changes it.
    /// </summary>
    internal ScaleTransform PresenceScale = new();
    /// <summary>
    /// Separate from PresenceScale, with its own ScaleX and ScaleY, so changing one transform never
    /// resets the other.
    /// </summary>
    internal ScaleTransform SizeScale = new();
    /// <summary>
    /// Its MouseEnter and MouseLeave call the same handlers as Shell's. Those handlers therefore
    /// see events from both elements, and crossing from one to the other raises a leave on one and
    /// an enter on the other.
    /// </summary>
    internal Border HoverZone = new();
    internal Path EarLeft = new();
    internal Path EarRight = new();
    /// <summary>
    /// No event is attached to the shadow caster; it only carries the ShellShadow effect's look.
    /// </summary>
    internal Border ShellShadowCaster = new();
    /// <summary>
    /// A new DropShadowEffect uses the library defaults for colour, depth, direction and blur until
    /// they are set.
    /// </summary>
    internal DropShadowEffect ShellShadow = new();
    internal Canvas MusicFxOuter = new();
    internal Canvas EdgeFxOuter = new();
    /// <summary>
    /// Drag events are taken through their Preview (tunnelling) forms, so Shell's handlers run
    /// before any element inside it sees the same drag or drop. The press uses MouseLeftButtonDown
    /// and the release uses PreviewMouseLeftButtonUp. LostMouseCapture is handled too, so the code
    /// learns when capture is taken away, not only when the button is released.
    /// </summary>
    internal Border Shell = new();
    /// <summary>
    /// Another identity ScaleTransform at 1 by 1, independent of PresenceScale and SizeScale.
    /// </summary>
    internal ScaleTransform GulpScale = new();
    /// <summary>
    /// As a Canvas it neither stretches nor arranges its children. Each child keeps the size it
    /// asks for, at its Canvas.Left and Canvas.Top, or at 0 where none is set.
    /// </summary>
    internal Canvas ContentHost = new();
    /// <summary>
    /// No handler is attached here; the bar view only displays.
    /// </summary>
    internal Grid BarView = new();

    // ── Collapsed views ───────────────────────────────────────
    internal DockPanel RestView = new();
    /// <summary>
    /// PetView is a custom element, and no event is attached to it here.
    /// </summary>
    internal PetView RestPet = new();
    internal Canvas SleepZs = new();
    /// <summary>
    /// RestPot, WorkingPot and MusicPot all call OnPotClick. That one handler serves three views
    /// and must read the sender if it needs to know which one fired.
    /// </summary>
    internal Button RestPot = new();
    internal TextBlock RestClock = new();

    internal DockPanel WorkingView = new();
    internal AgentLogo WorkingMono = new();
    internal Button WorkingPot = new();
    internal PetView CompactPet = new();
    internal TextBlock WorkingCount = new();
    /// <summary>
    /// Display text only; the working view attaches no events apart from WorkingPot's click.
    /// </summary>
    internal TextBlock WorkingText = new();

    internal DockPanel NeedsView = new();
    internal AgentLogo NeedsMono = new();
    /// <summary>
    /// No handler here. The needs view's halo, badge and texts are display parts.
    /// </summary>
    internal Ellipse NeedsHalo = new();
    internal Grid NeedsBadge = new();
    internal TextBlock NeedsCount = new();
    internal TextBlock NeedsText = new();

    internal DockPanel DoneView = new();
    internal Grid DoneTick = new();
    internal Path DoneTickPath = new();
    internal PetView DonePet = new();
    internal TextBlock DoneDetail = new();
    /// <summary>
    /// The done view attaches no events in InitializeComponent.
    /// </summary>
    internal TextBlock DoneText = new();

    internal Grid MusicView = new();
    internal Border MusicFxInnerHost = new();
    internal Border MiniArt = new();
    internal Button MusicPot = new();
    internal Border Equalizer = new();
    internal TextBlock MiniPaused = new();
    internal AgentLogo MusicAgent = new();
    internal TextBlock MiniTitle = new();
    internal TextBlock MiniArtist = new();
    /// <summary>
    /// The mini progress bar and its fill have no handlers, so they only show progress and cannot
    /// be used to seek.
    /// </summary>
    internal Border MiniProgress = new();
    internal Border MiniProgressFill = new();

    internal DockPanel ToastView = new();
    internal Grid ToastIcon = new();
    internal Ellipse ToastDisc = new();
    internal Path ToastGlyph = new();
    internal ContentControl ToastGauge = new();
    internal TextBlock ToastTitle = new();
    /// <summary>
    /// The toast view and its parts attach no events here.
    /// </summary>
    internal TextBlock ToastDetail = new();

    internal DockPanel StickerView = new();
    internal AvatarView StickerAvatar = new();
    internal StackPanel StickerWaiting = new();
    internal Border StickerCount = new();
    internal TextBlock StickerCountText = new();
    internal TextBlock StickerName = new();
    /// <summary>
    /// The sticker view attaches no handlers in InitializeComponent.
    /// </summary>
    internal TextBlock StickerLine = new();

    /// <summary>
    /// The whole water view answers a left-button release with OnWaterClick. The drank, later and
    /// undo buttons have their own Click handlers besides that.
    /// </summary>
    internal DockPanel WaterView = new();
    /// <summary>
    /// An Image has no Click event, and no mouse handler is attached to it here.
    /// </summary>
    internal Image WaterPot = new();
    internal AgentLogo WaterAgent = new();
    internal Button WaterDrankButton = new();
    internal Button WaterLaterButton = new();
    internal Button WaterUndoButton = new();
    internal TextBlock WaterUndoText = new();
    internal TextBlock WaterText = new();

    /// <summary>
    /// A click anywhere in the countdown view calls OnCountdownClick on the button release, not on
    /// the press.
    /// </summary>
    internal Grid CountdownView = new();
    internal Ellipse CountdownArc = new();
    internal TextBlock CountdownNumber = new();

    internal DockPanel RecordingView = new();
    internal Ellipse RecDot = new();
    /// <summary>
    /// Stop, pause, system-sound mute and microphone mute each have their own handler. The Path
    /// glyph fields beside them carry no events.
    /// </summary>
    internal Button RecStopButton = new();
    internal Button RecPauseButton = new();
    internal Path RecPauseGlyph = new();
    internal Button RecSysButton = new();
    internal Path RecSysGlyph = new();
    internal Button RecMicButton = new();
    internal Path RecMicGlyph = new();
    /// <summary>
    /// The recording time text has no handler and only displays.
    /// </summary>
    internal TextBlock RecTime = new();

    internal DockPanel SendingView = new();
    internal Ellipse SendThumb = new();
    internal Ellipse SendRing = new();
    internal TextBlock SendPercent = new();
    /// <summary>
    /// The sending view attaches no events here. Its ring, thumb and percent text only display.
    /// </summary>
    internal TextBlock SendTitle = new();

    internal DockPanel SentView = new();
    internal Grid SentTick = new();
    internal Border ToolsNoticeArt = new();
    internal Ellipse SentDot = new();
    internal Ellipse SentThumb = new();
    internal Grid SentThumbTick = new();
    internal Path SentUndoGlyph = new();
    internal TextBlock SentBang = new();
    internal Path SentTickPath = new();
    /// <summary>
    /// Undo and retry in the sent view call OnStoryUndo and OnStoryRetry.
    /// </summary>
    internal Button SentUndo = new();
    internal TextBlock SentUndoText = new();
    internal Ellipse SentUndoRing = new();
    internal TextBlock SentUndoCount = new();
    internal Button SentRetry = new();
    internal TextBlock SentTitle = new();
    /// <summary>
    /// The sent view's tick, dot, thumb and text parts have no handlers of their own here.
    /// </summary>
    internal TextBlock SentSize = new();

    /// <summary>
    /// Entering and leaving both call OnHeifHover, so that handler must tell an enter from a leave
    /// itself.
    /// </summary>
    internal DockPanel EditHeifView = new();
    internal Grid HeifIcon = new();
    internal Button HeifClose = new();
    /// <summary>
    /// HeifClose and HeifStore have separate handlers, OnHeifClose and OnHeifStore.
    /// </summary>
    internal Button HeifStore = new();
    internal TextBlock HeifStoreText = new();
    internal TextBlock HeifTitle = new();
    internal TextBlock HeifDetail = new();

    // ── Drop zones ────────────────────────────────────────────
    internal DockPanel DropView = new();
    /// <summary>
    /// The drop view's header, size, link and too-long texts attach no events.
    /// </summary>
    internal TextBlock DropSize = new();
    internal TextBlock DropHeader = new();
    internal Viewbox DropLinkIcon = new();
    internal TextBlock DropLinkHost = new();
    internal Border TextTooLongBanner = new();
    internal TextBlock TextTooLongText = new();
    /// <summary>
    /// Shares OnStripWheel and OnZonesScrolled with ToolsCardsScroll. BookmarkStripScroll and
    /// NowFriendsScroll share only the wheel handler, so their scroll changes reach no handler
    /// here. The wheel is taken in the Preview phase, before the ScrollViewer's own wheel
    /// scrolling.
    /// </summary>
    internal ScrollViewer ZonesScroll = new();
    internal Grid Zones = new();
    /// <summary>
    /// A new ColumnDefinition has a Width of one star, so columns left at their default share their
    /// grid's space evenly.
    /// </summary>
    internal ColumnDefinition CloudColumn = new();
    internal ColumnDefinition LanColumn = new();
    internal ColumnDefinition FriendColumn = new();
    internal ColumnDefinition PersonalColumn = new();
    internal ColumnDefinition ToolsColumn = new();
    internal ColumnDefinition EditColumn = new();
    internal ColumnDefinition BookmarkColumn = new();

    /// <summary>
    /// Of the drop zone grids, only BookmarkZone gets a handler in InitializeComponent. The cloud,
    /// LAN, friend, personal, tools and edit zones attach none here.
    /// </summary>
    internal Grid CloudZone = new();
    internal Border CloudFill = new();
    internal Rectangle CloudFrame = new();
    internal Border CloudLockedFill = new();
    internal PremiumBadge CloudPremiumLogo = new();
    internal Path CloudIcon = new();
    internal TextBlock UploadTitle = new();
    internal TextBlock UploadHint = new();
    internal Border CloudUpgrade = new();
    internal TextBlock CloudUpgradeText = new();

    internal Grid LanZone = new();
    internal Border LanFill = new();
    internal Rectangle LanFrame = new();
    internal Border LanLockedFill = new();
    internal PremiumBadge LanPremiumLogo = new();
    internal Grid LanIcon = new();
    internal Ellipse LanRadar = new();
    internal TextBlock LanTitle = new();
    internal TextBlock LanHint = new();
    internal Border LanUpgrade = new();
    internal TextBlock LanUpgradeText = new();

    internal Grid FriendZone = new();
    internal Border FriendFill = new();
    internal Rectangle FriendFrame = new();
    internal Border FriendLockedFill = new();
    internal Path FriendIcon = new();
    internal TextBlock FriendTitle = new();
    internal TextBlock FriendHint = new();

    internal Grid PersonalZone = new();
    internal Border PersonalFill = new();
    internal Rectangle PersonalFrame = new();
    internal Border PersonalLockedFill = new();
    internal StackPanel PersonalContent = new();
    internal Path PersonalIcon = new();
    internal TextBlock PersonalTitle = new();
    internal TextBlock PersonalHint = new();
    internal Border PersonalSignIn = new();
    internal Path PersonalSignInGlyph = new();
    internal TextBlock PersonalSignInText = new();

    internal Grid ToolsZone = new();
    internal Border ToolsFill = new();
    internal Rectangle ToolsFrame = new();
    internal Border ToolsLockedFill = new();
    internal StackPanel ToolsContent = new();
    internal Path ToolsIcon = new();
    internal TextBlock ToolsTitle = new();
    internal TextBlock ToolsHint = new();

    /// <summary>
    /// Answers a left-button release with OnBookmarkZoneClick. It holds two content stacks, open
    /// and locked, each with its own title and hint texts.
    /// </summary>
    internal Grid BookmarkZone = new();
    internal Border BookmarkFill = new();
    internal Rectangle BookmarkFrame = new();
    internal Border BookmarkLockedFill = new();
    internal StackPanel BookmarkOpenContent = new();
    internal Path BookmarkIcon = new();
    internal TextBlock BookmarkTitle = new();
    internal TextBlock BookmarkHint = new();
    internal StackPanel BookmarkLockedContent = new();
    internal TextBlock BookmarkFullTitle = new();
    internal TextBlock BookmarkFullHint = new();
    internal TextBlock BookmarkUpgrade = new();

    internal Grid EditZone = new();
    internal Border EditFill = new();
    internal Rectangle EditFrame = new();
    internal Grid EditPop = new();
    internal Path EditIcon = new();
    internal TextBlock EditTitle = new();
    internal TextBlock EditHint = new();

    internal DockPanel BookmarkStrip = new();
    internal TextBlock BookmarkScrollHint = new();
    internal TextBlock BookmarkDropLabel = new();
    /// <summary>
    /// Shares both the wheel and scroll-changed handlers with ZonesScroll.
    /// </summary>
    internal ScrollViewer ToolsCardsScroll = new();
    internal Grid ToolsCards = new();
    internal Grid PersonalCards = new();
    internal Border PersonalPhoneCard = new();
    internal Border PersonalPhoneArt = new();
    internal Path PersonalPhoneGlyph = new();
    internal TextBlock PersonalPhoneTitle = new();
    internal TextBlock PersonalPhoneSub = new();
    internal Border PersonalStoryCard = new();
    internal Grid PersonalStoryArt = new();
    internal Ellipse PersonalStoryThumb = new();
    internal Border PersonalStoryPlay = new();
    internal TextBlock PersonalStoryDuration = new();
    internal TextBlock PersonalStoryTitle = new();
    internal TextBlock PersonalStorySub = new();
    internal Border PersonalStoryGold = new();
    internal TextBlock PersonalStoryGoldText = new();
    /// <summary>
    /// Only the wheel handler is attached here, with no ScrollChanged handler.
    /// </summary>
    internal ScrollViewer BookmarkStripScroll = new();
    internal ItemsControl BookmarkTargets = new();

    // ── Pickers and prompts ───────────────────────────────────
    internal DockPanel FriendPickView = new();
    internal TextBlock FriendPickTitle = new();
    internal TextBlock FriendPickFile = new();
    internal Button FriendPickCancel = new();
    /// <summary>
    /// Cancel and send in the friend picker call OnFriendPickCancel and OnFriendPickSend.
    /// </summary>
    internal Button FriendPickSend = new();
    internal StackPanel FriendPickRows = new();

    internal DockPanel PickView = new();
    internal TextBlock PickTitle = new();
    internal TextBlock PickFiles = new();
    /// <summary>
    /// The LAN picker wires select-all, cancel and send. The peer list and empty text carry no
    /// events.
    /// </summary>
    internal Button PickAllButton = new();
    internal Button LanCancelButton = new();
    internal Button LanSendButton = new();
    internal DockPanel LanNoteRow = new();
    internal TextBlock LanNote = new();
    internal ItemsControl LanPeerList = new();
    internal TextBlock LanEmpty = new();

    internal DockPanel PermissionView = new();
    internal AgentLogo PermissionMono = new();
    internal TextBlock QueueText = new();
    internal TextBlock PermissionTitle = new();
    internal TextBlock PermissionHost = new();
    /// <summary>
    /// Ask, deny and allow each have a handler. The question view reuses two of them.
    /// </summary>
    internal Button AskButton = new();
    internal Button DenyButton = new();
    internal Button AllowButton = new();
    internal Border PermissionBody = new();
    internal TextBlock PermissionCommand = new();

    internal DockPanel QuestionView = new();
    internal AgentLogo QuestionMono = new();
    internal TextBlock QuestionQueue = new();
    internal TextBlock QuestionTitle = new();
    internal TextBlock QuestionHost = new();
    /// <summary>
    /// The question view reuses the permission handlers: QuestionSendButton calls OnAllow and
    /// QuestionAskButton calls OnAsk. A change to either handler therefore changes both views.
    /// </summary>
    internal Button QuestionSendButton = new();
    internal Button QuestionAskButton = new();
    internal Grid OtherAnswerHost = new();
    internal StackPanel QuestionPanel = new();

    /// <summary>
    /// The note, hub, record-setup and phone views are ContentControls with no events attached
    /// here.
    /// </summary>
    internal ContentControl NoteView = new();
    internal ContentControl HubView = new();
    internal ContentControl RecordSetupView = new();
    internal ContentControl PhoneView = new();

    // ── Expanded surface ──────────────────────────────────────
    internal DockPanel ExpandedView = new();
    internal DockPanel TabBar = new();
    /// <summary>
    /// Each quick action button in the tab bar, from receive to settings, has its own Click
    /// handler.
    /// </summary>
    internal Button ReceiveButton = new();
    internal Button ScreenshotButton = new();
    internal Button RecordButton = new();
    internal Button PhoneButton = new();
    /// <summary>
    /// ToolsBarButton gets no Click handler in InitializeComponent. Only the popup's Closed event
    /// is wired.
    /// </summary>
    internal ToolsBarButton ToolsButton = new();
    /// <summary>
    /// Closed is raised whenever the popup stops showing, whatever closed it. OnToolsMenuClosed
    /// therefore runs for a dismissal as well as for a deliberate close.
    /// </summary>
    internal Popup ToolsMenuPopup = new();
    internal Border QuickSeparator = new();
    internal Button SettingsButton = new();
    internal Border TabChips = new();
    internal StackPanel TabButtons = new();
    /// <summary>
    /// All seven tab RadioButtons call OnTabChecked on Checked only, and no Unchecked handler is
    /// attached. The handler learns which tab turned on, and setting an already checked tab to
    /// checked again raises nothing.
    /// </summary>
    internal RadioButton NowTab = new();
    internal RadioButton ClipboardTab = new();
    internal RadioButton NotesTab = new();
    internal RadioButton BookmarksTab = new();
    internal RadioButton FriendsTab = new();
    internal RadioButton GardenTab = new();
    /// <summary>
    /// No drag or click events are attached to this garden tab drop grid here.
    /// </summary>
    internal Grid GardenTabDrop = new();
    internal RadioButton IncenseTab = new();
    internal Border UpdateCard = new();
    internal StackPanel UpdateActions = new();
    /// <summary>
    /// The update card's later and now buttons call OnUpdateLater and OnUpdateNow.
    /// </summary>
    internal Button UpdateLaterButton = new();
    internal Button UpdateNowButton = new();
    internal TextBlock UpdateTitle = new();
    internal Grid TabPanels = new();

    // ── Now tab ───────────────────────────────────────────────
    internal Grid NowPanel = new();
    /// <summary>
    /// Starts at one star like any new ColumnDefinition.
    /// </summary>
    internal ColumnDefinition PlayerColumn = new();
    internal DockPanel NowFriends = new();
    internal TextBlock NowFriendsLabel = new();
    /// <summary>
    /// Gets only the shared OnStripWheel handler.
    /// </summary>
    internal ScrollViewer NowFriendsScroll = new();
    internal StackPanel NowFriendsChips = new();
    internal ItemsControl UsageStrip = new();
    internal Border MusicCard = new();
    internal Border CardArt = new();
    internal Path CardArtFallback = new();
    internal PetView CardPet = new();
    internal TextBlock CardTitle = new();
    internal TextBlock CardArtist = new();
    internal Border ProgressFill = new();
    internal TextBlock DurationText = new();
    internal TextBlock ElapsedText = new();
    internal Button PreviousButton = new();
    /// <summary>
    /// Previous, play-pause and next each call their own handler.
    /// </summary>
    internal Button PlayPauseButton = new();
    internal Button NextButton = new();
    internal DockPanel SessionsSection = new();
    internal TextBlock SessionsHeader = new();
    internal TextBlock HintText = new();
    internal ItemsControl SessionList = new();
    internal DockPanel LyricsSection = new();
    internal TextBlock LyricsHeader = new();
    internal Grid LyricsViewport = new();
    internal StackPanel LyricsList = new();
    /// <summary>
    /// A new TranslateTransform has X and Y of 0, so the lyrics list sits unshifted until an offset
    /// is set.
    /// </summary>
    internal TranslateTransform LyricsShift = new();
    internal TextBlock LyricsStatus = new();
    internal StackPanel NowEmpty = new();
    internal PetView ExpandedPet = new();
    internal TextBlock PetCaption = new();

    // ── Clipboard and notes tabs ──────────────────────────────
    internal Grid ClipboardPanel = new();
    /// <summary>
    /// FolderColumn is a custom element, and no event is attached to it in this method.
    /// </summary>
    internal FolderColumn ClipFolders = new();
    internal TextBlock ClipFeedback = new();
    /// <summary>
    /// Pause and clear in the clipboard tab call OnClipPause and OnClipClear. The feedback, hint
    /// and empty texts have no handlers.
    /// </summary>
    internal Button ClipPauseButton = new();
    internal Button ClipClearButton = new();
    internal TextBlock ClipHint = new();
    internal ScrollViewer ClipScroll = new();
    internal ItemsControl ClipList = new();
    internal TextBlock ClipEmpty = new();
    internal Grid NotesPanel = new();
    internal FolderColumn NoteFolders = new();
    /// <summary>
    /// The notes tab's list and folder column have no events wired here.
    /// </summary>
    internal ItemsControl NoteList = new();

    // ── Friends tab ───────────────────────────────────────────
    internal Grid FriendsPanel = new();
    /// <summary>
    /// FriendsPanel takes the left press in the Preview phase, so OnFriendsPanelPress runs before
    /// any control inside the panel handles that press.
    /// </summary>
    internal StackPanel FriendsIslandEmpty = new();
    internal Image FriendsIslandEmptyPet = new();
    internal TextBlock FriendsIslandEmptyTitle = new();
    internal TextBlock FriendsIslandEmptyBody = new();
    /// <summary>
    /// The empty-state action calls OnFriendsIslandSettings.
    /// </summary>
    internal Button FriendsIslandEmptyAction = new();
    internal Border FriendsEmptyNote = new();
    internal TextBlock FriendsEmptyNoteText = new();
    internal Grid FriendsIslandList = new();
    internal Border FriendsStatusField = new();
    internal AvatarView FriendsMeAvatar = new();
    internal Button FriendsMePhoto = new();
    internal Border FriendsMePlay = new();
    internal Border FriendsMeOpeners = new();
    internal TextBlock FriendsMeOpenersText = new();
    internal Button FriendsPhotoButton = new();
    internal Button FriendsClearStatus = new();
    /// <summary>
    /// The hint calls OnFriendsPost while the pill calls OnFriendsPostRetry, so the two post
    /// controls lead to different handlers.
    /// </summary>
    internal Button FriendsPostHint = new();
    internal TextBlock FriendsPostHintText = new();
    internal Button FriendsPostPill = new();
    internal ContentControl FriendsPostSpinner = new();
    internal Path FriendsPostIcon = new();
    internal TextBlock FriendsPostText = new();
    /// <summary>
    /// KeyDown here is the bubbling event, raised after the TextBox has had its turn, so keys the
    /// TextBox marks handled never reach OnFriendsStatusKey. TextChanged runs on every edit.
    /// Gaining and losing keyboard focus both call OnFriendsStatusFocus.
    /// </summary>
    internal TextBox FriendsStatusBox = new();
    internal Button FriendsIslandInvite = new();
    internal TextBlock FriendsIslandCap = new();
    internal StackPanel FriendsIslandRows = new();

    /// <summary>
    /// DragEnter and DragOver both call OnPhotoDragOver, so entering and moving over the pane run
    /// the same code. These are bubbling drag events, unlike Shell's Preview ones.
    /// </summary>
    internal DockPanel FriendsPhotoPane = new();
    internal Button PhotoPaneClose = new();
    internal TextBlock PhotoPaneTitle = new();
    internal TextBlock PhotoPaneBody = new();
    internal Border PhotoBanner = new();
    internal Button PhotoBannerAction = new();
    internal TextBlock PhotoBannerText = new();
    internal Grid PhotoPick = new();
    internal Button PhotoChoosePc = new();
    internal TextBlock PhotoChooseText = new();
    internal TextBlock PhotoDropText = new();
    internal Border PhotoVideoPill = new();
    internal TextBlock PhotoVideoPillText = new();
    internal Border PhotoQrBox = new();
    /// <summary>
    /// The QR image and its overlay have no handlers. Only PhotoNewCode in the QR part reacts.
    /// </summary>
    internal Image PhotoQrImage = new();
    internal Border PhotoQrOverlay = new();
    internal TextBlock PhotoQrOverlayText = new();
    internal Border PhotoNoCode = new();
    internal TextBlock PhotoNoCodeText = new();
    internal TextBlock PhotoQrTitle = new();
    internal TextBlock PhotoQrBody = new();
    internal Border PhotoTimer = new();
    internal Path PhotoTimerIcon = new();
    internal TextBlock PhotoTimerText = new();
    internal Border PhotoQrBar = new();
    internal Border PhotoQrBarFill = new();
    /// <summary>
    /// Asks for a new code through OnPhotoNewCode.
    /// </summary>
    internal Button PhotoNewCode = new();
    internal Grid PhotoPreview = new();
    internal Border PhotoPreviewImage = new();
    internal Border PhotoPreviewPlay = new();
    internal Border PhotoPreviewLength = new();
    internal TextBlock PhotoPreviewLengthText = new();
    internal TextBlock PhotoFileName = new();
    internal TextBlock PhotoSizeLine = new();
    internal TextBlock PhotoClearNote = new();
    internal StackPanel PhotoBusy = new();
    internal TextBlock PhotoBusyText = new();
    internal Border PhotoBusyFill = new();
    internal StackPanel PhotoIdle = new();
    internal Button PhotoAnother = new();
    /// <summary>
    /// PhotoAnother and PhotoPostButton call OnPhotoAnother and OnPhotoPost.
    /// </summary>
    internal Button PhotoPostButton = new();

    internal DockPanel FriendsStickerSide = new();
    internal AvatarView FriendsSelAvatar = new();
    internal Ellipse FriendsSelDot = new();
    /// <summary>
    /// Sending a file and opening the garden from the selected friend each have their own handler.
    /// </summary>
    internal Button FriendsSendFileButton = new();
    internal Grid FriendsGardenHost = new();
    internal Button FriendsGardenButton = new();
    internal TextBlock FriendsGardenText = new();
    internal Grid FriendsGardenDrop = new();
    /// <summary>
    /// Click opens the photo through OnFriendsViewPhoto. Entering and leaving both call
    /// OnMediaThumbHover, which must tell the two apart.
    /// </summary>
    internal Button FriendsViewPhoto = new();
    internal Border FriendsViewPhotoImage = new();
    internal Path FriendsViewPhotoIcon = new();
    internal Grid FriendsViewPhotoPlay = new();
    internal Border FriendsViewPhotoLength = new();
    internal TextBlock FriendsViewPhotoLengthText = new();
    internal TextBlock FriendsSelName = new();
    internal TextBlock FriendsSelStatus = new();
    internal Border FriendsIslandBanner = new();
    internal TextBlock FriendsIslandBannerText = new();
    internal Border FriendsSentNote = new();
    internal TextBlock FriendsSentText = new();
    internal TextBlock FriendsTrayLabel = new();
    /// <summary>
    /// A UniformGrid gives every child an equal cell.
    /// </summary>
    internal UniformGrid FriendsTray = new();

    // ── Bookmarks tab ─────────────────────────────────────────
    internal Grid BookmarksPanel = new();
    internal FolderColumn BmFolders = new();
    internal Border BmSearch = new();
    internal Button BmSearchButton = new();
    /// <summary>
    /// Wires TextChanged, KeyDown and LostKeyboardFocus but no GotKeyboardFocus, so the code hears
    /// when search focus leaves but not when it arrives.
    /// </summary>
    internal TextBox BmSearchInput = new();
    /// <summary>
    /// A Run is text content, not a control, and shows only inside a TextBlock or paragraph that
    /// holds it among its inlines.
    /// </summary>
    internal Run BmTitle = new();
    internal Run BmSub = new();
    /// <summary>
    /// DragEnter and DragOver share OnBmGridDragOver, and Drop calls OnBmGridDrop.
    /// </summary>
    internal ScrollViewer BmScroll = new();
    internal ItemsControl BmGrid = new();
    internal TextBlock BmEmpty = new();

    // ── Photo viewer ──────────────────────────────────────────
    internal DockPanel PhotoViewer = new();
    /// <summary>
    /// PhotoViewerClose and PhotoGoneClose both call OnPhotoViewerClose, so the viewer and its gone
    /// state close through the same handler.
    /// </summary>
    internal Button PhotoViewerClose = new();
    internal Button PhotoViewerRemove = new();
    internal Button PhotoCommentsButton = new();
    internal StackPanel PhotoCommentsStack = new();
    internal TextBlock PhotoCommentsLabel = new();
    internal AvatarView PhotoViewerAvatar = new();
    internal TextBlock PhotoViewerTitle = new();
    internal TextBlock PhotoViewerMeta = new();
    internal Grid PhotoViewerFoot = new();
    internal StackPanel PhotoViewerLeft = new();
    internal Grid PhotoOpeners = new();
    internal Button PhotoOpenersButton = new();
    internal StackPanel PhotoOpenersStack = new();
    internal TextBlock PhotoOpenersLabel = new();
    internal Path PhotoOpenersChevron = new();
    /// <summary>
    /// A new RotateTransform has an angle of 0, so the chevron starts unturned.
    /// </summary>
    internal RotateTransform PhotoOpenersChevronTurn = new();
    internal TextBlock PhotoOpenersNone = new();
    internal StackPanel PhotoOpenersLoading = new();
    internal TextBlock PhotoOpenersLoadingText = new();
    internal StackPanel PhotoOpenersOffline = new();
    internal TextBlock PhotoOpenersOfflineText = new();
    /// <summary>
    /// Shares OnOpenersRetry with PhotoOpenersTryAgain, so both retry controls run the same reload
    /// code.
    /// </summary>
    internal Button PhotoOpenersRetry = new();
    internal TextBlock PhotoOpenersRetryText = new();
    internal StackPanel PhotoViewerLockLine = new();
    internal TextBlock PhotoViewerCaption = new();
    internal Border PhotoOpenersPanel = new();
    /// <summary>
    /// Starts at offset 0, like PhotoCommentsSlide.
    /// </summary>
    internal TranslateTransform PhotoOpenersSlide = new();
    internal Button PhotoOpenersClose = new();
    internal TextBlock PhotoOpenersTitle = new();
    internal TextBlock PhotoOpenersCount = new();
    internal StackPanel PhotoOpenersRowsLoading = new();
    internal StackPanel PhotoOpenersMessage = new();
    internal TextBlock PhotoOpenersMessageTitle = new();
    internal TextBlock PhotoOpenersMessageBody = new();
    internal Button PhotoOpenersTryAgain = new();
    /// <summary>
    /// Loaded can be raised more than once if the list leaves the visual tree and returns, so
    /// OnOpenersListLoaded may run repeatedly.
    /// </summary>
    internal ListBox PhotoOpenersList = new();
    /// <summary>
    /// The openers panel jumps with OnOpenersToTop, while CommentsNew uses OnCommentsToEnd.
    /// </summary>
    internal Button PhotoOpenersNew = new();
    internal TextBlock PhotoOpenersNewText = new();
    internal Border PhotoCommentsPanel = new();
    internal TranslateTransform PhotoCommentsSlide = new();
    internal Border CommentLimit = new();
    internal TextBlock CommentLimitTitle = new();
    internal TextBlock CommentLimitBody = new();
    internal StackPanel CommentComposer = new();
    internal Border CommentBox = new();
    internal Button CommentSend = new();
    internal TextBlock CommentHint = new();
    /// <summary>
    /// PreviewKeyDown tunnels, so OnCommentKeyDown sees each key before the TextBox handles it and
    /// can act on keys the box would otherwise consume. Gaining and losing focus share
    /// OnCommentFocus.
    /// </summary>
    internal TextBox CommentInput = new();
    internal DockPanel CommentFootRow = new();
    internal TextBlock CommentCount = new();
    internal TextBlock CommentNotice = new();
    internal StackPanel CommentsLoading = new();
    internal TextBlock CommentsLoadingText = new();
    internal StackPanel CommentsMessage = new();
    internal TextBlock CommentsMessageTitle = new();
    internal TextBlock CommentsMessageBody = new();
    internal Button CommentsRetry = new();
    /// <summary>
    /// Has both a Loaded handler and a PreviewKeyDown handler. Keys reach OnCommentsListKey before
    /// the ListBox's own key handling.
    /// </summary>
    internal ListBox CommentsList = new();
    internal Border CommentUndo = new();
    /// <summary>
    /// Comment undo calls OnCommentUndo.
    /// </summary>
    internal Button CommentUndoButton = new();
    internal TextBlock CommentUndoText = new();
    internal Button CommentsNew = new();
    internal TextBlock CommentsNewText = new();
    internal TextBlock PhotoViewerLoading = new();
    internal Button PhotoViewerZoom = new();
    internal Image PhotoViewerImage = new();
    /// <summary>
    /// A left release anywhere in the video box calls OnVideoClick. The bar below has its own
    /// release handler, OnVideoBarClick.
    /// </summary>
    internal Grid PhotoViewerVideoBox = new();
    /// <summary>
    /// Opening, reaching the end and failing each have their own handler on the media element.
    /// </summary>
    internal MediaElement PhotoViewerVideo = new();
    internal Border PhotoVideoBig = new();
    internal Path PhotoVideoBigIcon = new();
    internal Border PhotoVideoBar = new();
    internal Button PhotoVideoPlay = new();
    internal Path PhotoVideoPlayIcon = new();
    internal TextBlock PhotoVideoTime = new();
    /// <summary>
    /// Play and mute in the video bar call OnVideoPlayButton and OnVideoMute.
    /// </summary>
    internal Button PhotoVideoMute = new();
    internal Path PhotoVideoMuteIcon = new();
    internal Border PhotoVideoTrack = new();
    internal Border PhotoVideoTrackFill = new();
    internal StackPanel PhotoViewerGone = new();
    internal Path PhotoGoneIcon = new();
    internal TextBlock PhotoGoneTitle = new();
    internal TextBlock PhotoGoneBody = new();
    internal TextBlock CommentLost = new();
    /// <summary>
    /// Copies lost comment text through OnCommentLostCopy.
    /// </summary>
    internal Button CommentLostCopy = new();
    internal Button PhotoGoneClose = new();

    // ── Incense and garden tabs ───────────────────────────────
    internal Grid IncensePanel = new();
    /// <summary>
    /// IncensePanel's press is taken in the Preview phase, like the friends and bookmarks panels.
    /// </summary>
    internal Grid GardenPanel = new();
    internal Border GardenFieldBox = new();
    internal Grid GardenFieldHost = new();
    internal Border GardenPager = new();
    /// <summary>
    /// Paging the garden uses OnGardenPrev and OnGardenNext.
    /// </summary>
    internal Button GardenPrev = new();
    internal TextBlock GardenPageText = new();
    internal Button GardenNext = new();
    internal Grid VisitSign = new();
    internal AvatarView VisitSignAvatar = new();
    internal TextBlock VisitSignText = new();
    internal Border VisitMessage = new();
    internal Path VisitMessageIcon = new();
    internal TextBlock VisitMessageText = new();
    internal Border GardenSnapshotFlash = new();
    internal Border GardenSnapshotTip = new();
    internal TextBlock GardenSnapshotTipText = new();
    /// <summary>
    /// Click calls OnGardenSnapshot. Entering and leaving both call OnSnapshotHover.
    /// </summary>
    internal Button GardenSnapshotButton = new();
    /// <summary>
    /// Identity scale at 1 by 1 until changed.
    /// </summary>
    internal ScaleTransform GardenSnapshotScale = new();
    internal Path GardenSnapshotIcon = new();
    /// <summary>
    /// Click calls OnGroundButton, and entering and leaving both call OnGroundHover.
    /// </summary>
    internal Button GardenGroundButton = new();
    internal Path GardenGroundIcon = new();
    internal Border GardenGroundPop = new();
    internal TextBlock GardenGroundTitle = new();
    internal TextBlock GardenGroundSub = new();
    internal UniformGrid GardenGroundCards = new();
    internal Grid GardenPicker = new();
    /// <summary>
    /// GardenPickClose and GardenPickCancel both call OnPickCancel.
    /// </summary>
    internal Button GardenPickClose = new();
    internal TextBlock GardenPickTitle = new();
    internal TextBlock GardenPickSub = new();
    internal UniformGrid GardenTiles = new();
    internal Border GardenSnapshotPill = new();
    internal Path GardenSnapshotPillIcon = new();
    internal TextBlock GardenSnapshotPillText = new();
    /// <summary>
    /// Saving a snapshot calls OnSnapshotSave.
    /// </summary>
    internal Button GardenSnapshotSave = new();

    internal DockPanel GardenVisitSide = new();
    internal AvatarView VisitAvatar = new();
    internal TextBlock VisitTitle = new();
    internal TextBlock VisitLine = new();
    /// <summary>
    /// Back, remind and retry in the visit side call their own handlers. VisitRemindedButton has
    /// none here.
    /// </summary>
    internal Button VisitBackButton = new();
    internal TextBlock VisitBackText = new();
    internal Border VisitSkeleton = new();
    internal Border VisitCard = new();
    internal Border VisitChip = new();
    internal Path VisitChipIcon = new();
    internal TextBlock VisitChipText = new();
    internal TextBlock VisitSentence = new();
    internal TextBlock VisitGrowing = new();
    internal TextBlock VisitSub = new();
    internal Button VisitRemindButton = new();
    internal TextBlock VisitRemindText = new();
    internal Border VisitSentNote = new();
    internal Path VisitSentIcon = new();
    internal TextBlock VisitSentText = new();
    internal StackPanel VisitReminded = new();
    internal Button VisitRemindedButton = new();
    internal TextBlock VisitRemindedText = new();
    internal TextBlock VisitAgainText = new();
    internal Button VisitRetryButton = new();

    internal Border GardenSetup = new();
    internal TextBlock GardenSetupStep = new();
    internal TextBlock GardenSetupTitle = new();
    internal TextBlock GardenSetupBody = new();
    internal TextBlock GardenGoalLabel = new();
    /// <summary>
    /// The weight and goal boxes have TextChanged handlers, which run on every text change,
    /// including text set from code. The custom cup box has none. All three route
    /// PreviewMouseLeftButtonDown to OnGardenFieldPress, which runs before the TextBox handles the
    /// press.
    /// </summary>
    internal TextBox GardenWeightBox = new();
    internal TextBox GardenGoalBox = new();
    internal TextBlock GardenHint = new();
    internal TextBox GardenCustomCupBox = new();
    internal TextBlock GardenCupLabel = new();
    internal UniformGrid GardenCupOptions = new();
    /// <summary>
    /// Starting the garden calls OnGardenStart.
    /// </summary>
    internal Button GardenStartButton = new();

    internal StackPanel GardenToday = new();
    internal TextBlock GardenMl = new();
    internal TextBlock GardenGoalText = new();
    internal Border GardenBar = new();
    internal Border GardenPace = new();
    internal Border GardenChip = new();
    internal Path GardenChipIcon = new();
    internal TextBlock GardenChipText = new();
    internal TextBlock GardenTreeLine = new();
    /// <summary>
    /// Drink, cups and undo on the today view call OnGardenDrink, OnGardenCupsOpen and
    /// OnGardenUndo.
    /// </summary>
    internal Button GardenDrinkButton = new();
    internal Path GardenDrinkIcon = new();
    internal TextBlock GardenDrinkText = new();
    internal TextBlock GardenDrinkCup = new();
    internal Button GardenCupsButton = new();
    internal TextBlock GardenCupsText = new();
    internal Border GardenUndoStrip = new();
    internal Button GardenUndoButton = new();
    internal TextBlock GardenUndoText = new();
    internal TextBlock GardenUndoLeft = new();
    internal TextBlock GardenUndoCup = new();

    internal StackPanel GardenPick = new();
    internal TextBlock GardenPickStep = new();
    internal TextBlock GardenPickName = new();
    internal TextBlock GardenPickLine = new();
    internal TextBlock GardenPickKeys = new();
    /// <summary>
    /// Planting calls OnPlant, and cancelling the pick shares OnPickCancel.
    /// </summary>
    internal Button GardenPlantButton = new();
    internal TextBlock GardenPlantText = new();
    internal Button GardenPickCancel = new();
    internal TextBlock GardenPickCancelText = new();

    internal Border GardenCups = new();
    /// <summary>
    /// Leaving the cups list calls OnGardenCupsBack.
    /// </summary>
    internal Button GardenCupsBack = new();
    internal TextBlock GardenCupsTitle = new();
    internal TextBlock GardenDayEnds = new();
    internal StackPanel GardenCupList = new();

    // ── Overlays ──────────────────────────────────────────────
    internal Canvas EdgeFxTop = new();
    internal Canvas MusicFxTop = new();
    internal Canvas Confetti = new();
    internal StackPanel StatusBadge = new();
    /// <summary>
    /// StickerStage is a custom element with no events wired in InitializeComponent.
    /// </summary>
    internal StickerStage StickerPets = new();
    internal Ellipse UpdateDot = new();

    /// <summary>
    /// Connects every named part to the handler that answers it.
    /// </summary>
    private void InitializeComponent()
    {
        HoverZone.MouseEnter += OnShellMouseEnter;
        HoverZone.MouseLeave += OnShellMouseLeave;

        Shell.PreviewDragEnter += OnShellDragEnter;
        Shell.PreviewDragOver += OnShellDragOver;
        Shell.PreviewDragLeave += OnShellDragLeave;
        Shell.PreviewDrop += OnShellDrop;
        Shell.MouseEnter += OnShellMouseEnter;
        Shell.MouseLeave += OnShellMouseLeave;
        Shell.MouseLeftButtonDown += OnShellLeftDown;
        Shell.PreviewMouseLeftButtonUp += OnShellLeftUp;
        Shell.MouseMove += OnShellMouseMove;
        Shell.LostMouseCapture += OnShellLostCapture;

        RestPot.Click += OnPotClick;
        WorkingPot.Click += OnPotClick;
        MusicPot.Click += OnPotClick;

        WaterView.MouseLeftButtonUp += OnWaterClick;
        WaterDrankButton.Click += OnWaterDrank;
        WaterLaterButton.Click += OnWaterLater;
        WaterUndoButton.Click += OnWaterUndo;

        CountdownView.MouseLeftButtonUp += OnCountdownClick;

        RecStopButton.Click += OnRecStop;
        RecPauseButton.Click += OnRecPause;
        RecSysButton.Click += OnRecSysMute;
        RecMicButton.Click += OnRecMicMute;

        SentUndo.Click += OnStoryUndo;
        SentRetry.Click += OnStoryRetry;

        EditHeifView.MouseEnter += OnHeifHover;
        EditHeifView.MouseLeave += OnHeifHover;
        HeifClose.Click += OnHeifClose;
        HeifStore.Click += OnHeifStore;

        ZonesScroll.PreviewMouseWheel += OnStripWheel;
        ZonesScroll.ScrollChanged += OnZonesScrolled;
        BookmarkZone.MouseLeftButtonUp += OnBookmarkZoneClick;
        ToolsCardsScroll.PreviewMouseWheel += OnStripWheel;
        ToolsCardsScroll.ScrollChanged += OnZonesScrolled;
        BookmarkStripScroll.PreviewMouseWheel += OnStripWheel;

        FriendPickCancel.Click += OnFriendPickCancel;
        FriendPickSend.Click += OnFriendPickSend;
        PickAllButton.Click += OnPickAll;
        LanCancelButton.Click += OnLanCancel;
        LanSendButton.Click += OnLanSend;

        AskButton.Click += OnAsk;
        DenyButton.Click += OnDeny;
        AllowButton.Click += OnAllow;
        QuestionSendButton.Click += OnAllow;
        QuestionAskButton.Click += OnAsk;

        ReceiveButton.Click += OnReceiveClick;
        ScreenshotButton.Click += OnScreenshotClick;
        RecordButton.Click += OnRecordClick;
        PhoneButton.Click += OnPhoneClick;
        ToolsMenuPopup.Closed += OnToolsMenuClosed;
        SettingsButton.Click += OnSettingsClick;

        NowTab.Checked += OnTabChecked;
        ClipboardTab.Checked += OnTabChecked;
        NotesTab.Checked += OnTabChecked;
        BookmarksTab.Checked += OnTabChecked;
        FriendsTab.Checked += OnTabChecked;
        GardenTab.Checked += OnTabChecked;
        IncenseTab.Checked += OnTabChecked;

        UpdateLaterButton.Click += OnUpdateLater;
        UpdateNowButton.Click += OnUpdateNow;

        NowFriendsScroll.PreviewMouseWheel += OnStripWheel;
        PreviousButton.Click += OnPrevious;
        PlayPauseButton.Click += OnPlayPause;
        NextButton.Click += OnNext;

        ClipPauseButton.Click += OnClipPause;
        ClipClearButton.Click += OnClipClear;

        FriendsPanel.PreviewMouseLeftButtonDown += OnFriendsPanelPress;
        FriendsIslandEmptyAction.Click += OnFriendsIslandSettings;
        FriendsMePhoto.Click += OnFriendsMePhoto;
        FriendsPhotoButton.Click += OnFriendsPhotoButton;
        FriendsClearStatus.Click += OnFriendsClearStatus;
        FriendsPostHint.Click += OnFriendsPost;
        FriendsPostPill.Click += OnFriendsPostRetry;
        FriendsStatusBox.KeyDown += OnFriendsStatusKey;
        FriendsStatusBox.TextChanged += OnFriendsStatusTyped;
        FriendsStatusBox.GotKeyboardFocus += OnFriendsStatusFocus;
        FriendsStatusBox.LostKeyboardFocus += OnFriendsStatusFocus;
        FriendsIslandInvite.Click += OnFriendsIslandInvite;

        FriendsPhotoPane.DragEnter += OnPhotoDragOver;
        FriendsPhotoPane.DragOver += OnPhotoDragOver;
        FriendsPhotoPane.Drop += OnPhotoDrop;
        PhotoPaneClose.Click += OnPhotoPaneClose;
        PhotoBannerAction.Click += OnPhotoGetPremium;
        PhotoChoosePc.Click += OnPhotoChoosePc;
        PhotoNewCode.Click += OnPhotoNewCode;
        PhotoAnother.Click += OnPhotoAnother;
        PhotoPostButton.Click += OnPhotoPost;

        FriendsSendFileButton.Click += OnFriendsSendFile;
        FriendsGardenButton.Click += OnFriendsGarden;
        FriendsViewPhoto.Click += OnFriendsViewPhoto;
        FriendsViewPhoto.MouseEnter += OnMediaThumbHover;
        FriendsViewPhoto.MouseLeave += OnMediaThumbHover;

        BookmarksPanel.PreviewMouseLeftButtonDown += OnBookmarksPanelPress;
        BmSearchButton.Click += OnBmSearchClick;
        BmSearchInput.TextChanged += OnBmSearchText;
        BmSearchInput.KeyDown += OnBmSearchKey;
        BmSearchInput.LostKeyboardFocus += OnBmSearchBlur;
        BmScroll.DragEnter += OnBmGridDragOver;
        BmScroll.DragOver += OnBmGridDragOver;
        BmScroll.Drop += OnBmGridDrop;

        PhotoViewerClose.Click += OnPhotoViewerClose;
        PhotoViewerRemove.Click += OnPhotoViewerRemove;
        PhotoCommentsButton.Click += OnCommentsToggle;
        PhotoOpenersButton.Click += OnOpenersToggle;
        PhotoOpenersRetry.Click += OnOpenersRetry;
        PhotoOpenersClose.Click += OnOpenersClose;
        PhotoOpenersTryAgain.Click += OnOpenersRetry;
        PhotoOpenersList.Loaded += OnOpenersListLoaded;
        PhotoOpenersNew.Click += OnOpenersToTop;

        CommentSend.Click += OnCommentSend;
        CommentInput.TextChanged += OnCommentTextChanged;
        CommentInput.PreviewKeyDown += OnCommentKeyDown;
        CommentInput.GotKeyboardFocus += OnCommentFocus;
        CommentInput.LostKeyboardFocus += OnCommentFocus;
        CommentsRetry.Click += OnCommentsRetry;
        CommentsList.Loaded += OnCommentsListLoaded;
        CommentsList.PreviewKeyDown += OnCommentsListKey;
        CommentUndoButton.Click += OnCommentUndo;
        CommentsNew.Click += OnCommentsToEnd;

        PhotoViewerZoom.Click += OnPhotoZoom;
        PhotoViewerVideoBox.MouseLeftButtonUp += OnVideoClick;
        PhotoViewerVideo.MediaOpened += OnVideoOpened;
        PhotoViewerVideo.MediaEnded += OnVideoEnded;
        PhotoViewerVideo.MediaFailed += OnVideoFailed;
        PhotoVideoBar.MouseLeftButtonUp += OnVideoBarClick;
        PhotoVideoPlay.Click += OnVideoPlayButton;
        PhotoVideoMute.Click += OnVideoMute;
        CommentLostCopy.Click += OnCommentLostCopy;
        PhotoGoneClose.Click += OnPhotoViewerClose;

        IncensePanel.PreviewMouseLeftButtonDown += OnIncensePress;

        GardenPrev.Click += OnGardenPrev;
        GardenNext.Click += OnGardenNext;
        GardenSnapshotButton.Click += OnGardenSnapshot;
        GardenSnapshotButton.MouseEnter += OnSnapshotHover;
        GardenSnapshotButton.MouseLeave += OnSnapshotHover;
        GardenGroundButton.Click += OnGroundButton;
        GardenGroundButton.MouseEnter += OnGroundHover;
        GardenGroundButton.MouseLeave += OnGroundHover;
        GardenPickClose.Click += OnPickCancel;
        GardenSnapshotSave.Click += OnSnapshotSave;

        VisitBackButton.Click += OnVisitBack;
        VisitRemindButton.Click += OnVisitRemind;
        VisitRetryButton.Click += OnVisitRetry;

        GardenWeightBox.PreviewMouseLeftButtonDown += OnGardenFieldPress;
        GardenWeightBox.TextChanged += OnGardenWeightChanged;
        GardenGoalBox.PreviewMouseLeftButtonDown += OnGardenFieldPress;
        GardenGoalBox.TextChanged += OnGardenGoalChanged;
        GardenCustomCupBox.PreviewMouseLeftButtonDown += OnGardenFieldPress;
        GardenStartButton.Click += OnGardenStart;

        GardenDrinkButton.Click += OnGardenDrink;
        GardenCupsButton.Click += OnGardenCupsOpen;
        GardenUndoButton.Click += OnGardenUndo;
        GardenPlantButton.Click += OnPlant;
        GardenPickCancel.Click += OnPickCancel;
        GardenCupsBack.Click += OnGardenCupsBack;

        PlaceParts();
    }
}
