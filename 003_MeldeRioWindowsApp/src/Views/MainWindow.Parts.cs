/*
 * Creates every control of the settings window in field initializers: the chrome, a sidebar of
 * navigation radio buttons and one panel of controls per page. InitializeComponent then wires them
 * together. Field initializers run before any constructor body, so each control exists by the time
 * InitializeComponent sets Root as the window content, subscribes the On… handlers and calls
 * PlaceParts. Many controls share a handler: all navigation buttons, both Me actions, both invite
 * buttons, and the avatar-edit, refresh, sign-out and premium buttons of the free and premium
 * account panels. Those handlers therefore run for more than one sender.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Screenshot;
using Button = System.Windows.Controls.Button;
using CheckBox = System.Windows.Controls.CheckBox;
using Image = System.Windows.Controls.Image;
using Label = System.Windows.Controls.Label;
using RadioButton = System.Windows.Controls.RadioButton;
using TextBox = System.Windows.Controls.TextBox;

namespace MeldeRio.Windows.App.Views;

internal sealed partial class MainWindow : Window
{
    // Window chrome and sidebar
    internal Grid Root = new();
    /// <summary>
    /// Added as the first entry of Root.ColumnDefinitions in InitializeComponent, so it is column 0
    /// of the root grid unless columns are later inserted ahead of it. Like every field here it is
    /// internal and not readonly. Assigning a new instance after InitializeComponent would leave
    /// that instance out of the grid and unwired, because all wiring was done to the original
    /// object.
    /// </summary>
    internal ColumnDefinition NavigationColumn = new();
    internal Button MinimizeButton = new();
    internal Button MaximizeButton = new();
    /// <summary>
    /// Each caption button gets its own Click handler. CloseButton goes to OnCloseWindow, while the
    /// sidebar ExitButton goes to a different handler, OnExit, so closing the window and exiting
    /// are two separately wired actions.
    /// </summary>
    internal Button CloseButton = new();
    internal Image TitleLogo = new();
    internal DockPanel Sidebar = new();
    internal StackPanel SidebarFooter = new();
    internal Button ExitButton = new();
    internal TextBlock CloseHint = new();
    internal DockPanel SidebarHeader = new();
    internal Image SidebarLogo = new();
    internal StackPanel SidebarBrand = new();
    internal TextBlock PlanText = new();
    internal StackPanel StatusRow = new();
    internal Ellipse StatusDot = new();
    internal TextBlock StatusText = new();
    /// <summary>
    /// InitializeComponent sets NavSelectionShift as this control's RenderTransform. Changing the
    /// shift's X or Y therefore moves the selection marker at render time without triggering a new
    /// layout pass.
    /// </summary>
    internal ContentControl NavSelection = new();
    /// <summary>
    /// This same instance is held by NavSelection as its render transform. Replacing the field
    /// later would leave NavSelection still using the old transform, so code that moves the marker
    /// through this field would have no visible effect.
    /// </summary>
    internal TranslateTransform NavSelectionShift = new();
    internal StackPanel NavItems = new();
    /// <summary>
    /// Every Nav radio button, from NavTools to NavAbout, subscribes only Checked to OnNavChecked.
    /// The handler therefore runs for the page being chosen, not for the one being left, and it
    /// must read the sender to know which page was picked. Setting IsChecked to true in code also
    /// raises Checked and runs it.
    /// </summary>
    internal RadioButton NavTools = new();
    /// <summary>
    /// A plain TextBlock placed among the navigation items. It receives no handler, so OnNavChecked
    /// is never raised by it.
    /// </summary>
    internal TextBlock NavSettingsLabel = new();
    internal RadioButton NavPairing = new();
    internal RadioButton NavGeneral = new();
    internal RadioButton NavIsland = new();
    internal RadioButton NavPets = new();
    internal RadioButton NavWater = new();
    internal RadioButton NavFriends = new();
    internal RadioButton NavScreenshot = new();
    internal RadioButton NavRecording = new();
    internal RadioButton NavFolders = new();
    internal RadioButton NavAgents = new();
    internal RadioButton NavAccount = new();
    internal RadioButton NavPrivacy = new();
    internal RadioButton NavAbout = new();
    internal ScrollViewer ContentScroll = new();
    internal Border MessageBanner = new();
    internal TextBlock MessageText = new();

    // Pairing page
    internal StackPanel PagePairing = new();
    internal TextBlock PairingHeading = new();
    internal StackPanel UnpairedPanel = new();
    internal TextBlock UnpairedTitle = new();
    internal TextBlock UnpairedBody = new();
    internal Button ShowQrButton = new();
    internal StackPanel PairingPanel = new();
    internal TextBlock PairingTitle = new();
    internal TextBlock PairingInstructions = new();
    internal Image QrImage = new();
    internal TextBlock PairingCountdown = new();
    internal Button CancelPairingButton = new();
    internal StackPanel PairedPanel = new();
    internal TextBlock PairedTitle = new();
    internal TextBlock PairedBody = new();
    internal Button RepairButton = new();
    internal Button UnpairButton = new();

    // General page
    internal StackPanel PageGeneral = new();
    internal TextBlock GeneralHeading = new();
    internal TextBlock GeneralSubtitle = new();
    internal Border MeCard = new();
    internal DockPanel MeFull = new();
    /// <summary>
    /// MeAction and MeCompactAction both raise OnMeAction, so the full and compact layouts of the
    /// card lead to one shared action. The handler can distinguish them only through its sender
    /// argument.
    /// </summary>
    internal Button MeAction = new();
    internal TextBlock MeTitle = new();
    internal TextBlock MeNew = new();
    internal TextBlock MeDesc = new();
    internal Border MeWarn = new();
    internal TextBlock MeWarnText = new();
    internal DockPanel MeCompact = new();
    internal Button MeCompactAction = new();
    internal TextBlock MeCompactTitle = new();
    internal TextBlock MeInUse = new();
    internal Border MeQr = new();
    internal Image MeQrImage = new();
    internal TextBlock MeQrTitle = new();
    internal TextBlock MeQrStep1 = new();
    internal TextBlock MeQrStep2 = new();
    internal TextBlock MeQrStep3 = new();
    internal TextBlock MeQrFoot = new();
    internal Border ThemeThumb = new();
    internal UniformGrid ThemeOptions = new();
    /// <summary>
    /// The three theme radios wire only Checked to OnThemeChanged. When radios in one group uncheck
    /// each other, a click produces a single call for the new choice and none for the old one.
    /// </summary>
    internal RadioButton ThemeSystem = new();
    internal RadioButton ThemeLight = new();
    internal RadioButton ThemeDark = new();
    internal TextBlock ThemeLabel = new();
    internal Border LanguageThumb = new();
    internal UniformGrid LanguageOptions = new();
    /// <summary>
    /// As with the theme radios, only Checked reaches OnLanguageChanged. Any code that sets
    /// IsChecked to true, for example when showing saved values, calls the handler just as a click
    /// does.
    /// </summary>
    internal RadioButton LanguageSystem = new();
    internal RadioButton LanguageEnglish = new();
    internal RadioButton LanguageVietnamese = new();
    internal TextBlock LanguageLabel = new();
    internal TextBlock FeaturesVersion = new();
    internal TextBlock FeaturesGroup = new();
    internal ItemsControl FeaturesList = new();
    internal TextBlock StartupGroup = new();
    /// <summary>
    /// Each check box on this page wires both Checked and Unchecked to a single handler. That
    /// handler sees both transitions and has to read IsChecked to learn the new state, rather than
    /// assuming which event fired.
    /// </summary>
    internal CheckBox AutostartCheck = new();
    internal TextBlock AutostartTitle = new();
    internal TextBlock AutostartText = new();
    internal CheckBox NotificationsCheck = new();
    internal TextBlock NotificationsTitle = new();
    internal TextBlock NotificationsText = new();
    internal TextBlock ReportsGroup = new();
    internal CheckBox CrashReportingCheck = new();
    internal TextBlock CrashReportingTitle = new();
    internal TextBlock CrashReportingText = new();
    internal CheckBox UsageTrackingCheck = new();
    internal TextBlock UsageTrackingTitle = new();
    internal TextBlock UsageTrackingText = new();

    // Island page
    internal StackPanel PageIsland = new();
    internal TextBlock IslandHeading = new();
    internal TextBlock IslandSubtitle = new();
    internal ScaleTransform PreviewScale = new();
    internal StackPanel PreviewEq = new();
    internal Border IslandThemeThumb = new();
    internal UniformGrid IslandThemeOptions = new();
    internal RadioButton IslandThemeDark = new();
    internal RadioButton IslandThemeLight = new();
    internal TextBlock IslandThemeLabel = new();
    internal Border IslandShapeThumb = new();
    internal UniformGrid IslandShapeOptions = new();
    internal RadioButton IslandShapePill = new();
    internal RadioButton IslandShapeNotch = new();
    internal TextBlock IslandShapeLabel = new();
    internal DockPanel IslandTopBarRow = new();
    internal CheckBox IslandTopBarCheck = new();
    internal TextBlock IslandTopBarTitle = new();
    internal TextBlock IslandTopBarText = new();
    internal StackPanel IslandSizeControls = new();
    /// <summary>
    /// ValueChanged fires on every change of Value, including each step while the thumb is dragged
    /// and any Value set from code. OnIslandSizeChanged can therefore run many times during one
    /// drag. Resetting the size goes through IslandSizeReset and its own handler,
    /// OnIslandSizeReset.
    /// </summary>
    internal Slider IslandSizeSlider = new();
    internal TextBlock IslandSizeValue = new();
    internal Button IslandSizeReset = new();
    internal TextBlock IslandSizeDefault = new();
    internal TextBlock IslandSizeTitle = new();
    internal TextBlock IslandSizeText = new();
    internal CheckBox IslandCaptureCheck = new();
    internal TextBlock IslandCaptureTitle = new();
    internal TextBlock IslandCaptureText = new();
    internal ContentControl BatteryCard = new();
    internal CheckBox BatteryCheck = new();
    internal TextBlock BatteryTitle = new();
    internal TextBlock BatteryText = new();
    internal Border BatteryPillNote = new();
    /// <summary>
    /// Wired to OnBatteryUseNotch, a handler separate from BatteryCheck's OnBatteryToggle. Clicking
    /// it does not raise the check box's Checked or Unchecked events unless that handler changes
    /// IsChecked.
    /// </summary>
    internal Button BatteryUseNotch = new();
    internal TextBlock BatteryPillText = new();
    internal StackPanel BatteryList = new();
    internal DockPanel ScreenRow = new();
    /// <summary>
    /// Wired to OnScreenFieldClick. The neighbouring ScreenIdentify button uses its own handler,
    /// OnScreenIdentify, so choosing a screen and identifying screens are separate actions.
    /// </summary>
    internal Button ScreenField = new();
    internal Border ScreenGoneTag = new();
    internal TextBlock ScreenGoneTagText = new();
    internal TextBlock ScreenLabel = new();
    internal TextBlock ScreenTitle = new();
    internal TextBlock ScreenText = new();
    internal DockPanel ScreenMapRow = new();
    internal Canvas ScreenMap = new();
    internal Border ScreenIslandBar = new();
    internal Button ScreenIdentify = new();
    internal TextBlock ScreenIdentifyText = new();
    internal TextBlock ScreenMapNote = new();
    internal DockPanel ScreenNote = new();
    internal Viewbox ScreenNoteOk = new();
    internal Viewbox ScreenNoteWarn = new();
    internal TextBlock ScreenNoteText = new();
    internal DockPanel IslandYieldRow = new();
    internal CheckBox IslandYieldCheck = new();
    internal TextBlock IslandYieldTitle = new();
    internal TextBlock IslandYieldText = new();
    internal CheckBox MusicCheck = new();
    internal TextBlock MusicTitle = new();
    internal TextBlock MusicText = new();
    internal CheckBox ClipboardCheck = new();
    internal TextBlock ClipboardTitle = new();
    internal TextBlock ClipboardText = new();
    internal CheckBox QuickPasteCheck = new();
    internal TextBlock QuickPasteTitle = new();
    internal TextBlock QuickPasteText = new();
    internal CheckBox LanReceiveCheck = new();
    internal TextBlock LanReceiveTitle = new();
    internal TextBlock LanReceiveText = new();
    internal ContentControl IslandSkinCard = new();
    internal TextBlock IslandSkinTitle = new();
    internal TextBlock IslandSkinText = new();
    internal Border IslandSkinFreeNote = new();
    /// <summary>
    /// Goes to OnIslandSkinGetPremium, which is not the OnPremium handler shared by the Account
    /// page buttons nor the OnFriendsPremium handler of the Friends page.
    /// </summary>
    internal Button IslandSkinGetPremium = new();
    internal TextBlock IslandSkinFreeText = new();
    internal StackPanel IslandSkinPanel = new();
    internal ContentControl MusicThemeCard = new();
    internal TextBlock MusicThemeTitle = new();
    internal TextBlock MusicThemeText = new();
    internal Border ThemeColorsRow = new();
    internal StackPanel ThemeColorsChoice = new();
    /// <summary>
    /// ThemeColorsSkin and ThemeColorsCover wire only Checked to OnThemeColorsChecked, so the
    /// handler runs once for the option being selected.
    /// </summary>
    internal RadioButton ThemeColorsSkin = new();
    internal RadioButton ThemeColorsCover = new();
    internal TextBlock ThemeColorsTitle = new();
    internal TextBlock ThemeColorsHelp = new();
    internal TextBlock MusicThemeNote = new();
    internal TextBlock MusicThemeEdgeNote = new();
    internal TextBlock MusicThemeNotchNote = new();
    internal UniformGrid MusicThemePanel = new();
    internal DockPanel TopBarLyricsRow = new();
    internal CheckBox TopBarLyricsCheck = new();
    internal TextBlock TopBarLyricsTitle = new();
    internal TextBlock TopBarLyricsText = new();
    internal CheckBox IncenseCheck = new();
    internal TextBlock IncenseTitle = new();
    internal TextBlock IncenseText = new();
    /// <summary>
    /// InitializeComponent fills this TextBlock's Inlines with IncenseNeedsText first and then a
    /// Hyperlink wrapping IncenseSignInLink. The order of those two Add calls is the reading order
    /// of the sentence.
    /// </summary>
    internal TextBlock IncenseNeedsAccount = new();
    internal Run IncenseNeedsText = new();
    /// <summary>
    /// Wrapped in a Hyperlink whose Click goes to OnFriendsToAccount, the same handler as
    /// FriendsToAccountButton. The Hyperlink lives only as a local in InitializeComponent, so this
    /// Run is the only handle left for changing the link text.
    /// </summary>
    internal Run IncenseSignInLink = new();
    internal TextBlock IncenseOnNote = new();

    // Pets page
    internal StackPanel PagePets = new();
    internal TextBlock PetsHeading = new();
    internal TextBlock PetsSubtitle = new();
    internal TextBlock PetLockHint = new();
    internal TextBlock PetSkinLabel = new();
    internal WrapPanel PetSkinPanel = new();
    /// <summary>
    /// The three pet check boxes follow the same pattern as the General page: Checked and Unchecked
    /// both go to one handler per box, and that handler reads IsChecked.
    /// </summary>
    internal CheckBox PetCheck = new();
    internal TextBlock PetTitle = new();
    internal TextBlock PetText = new();
    internal CheckBox PetRoamCheck = new();
    internal TextBlock PetRoamTitle = new();
    internal TextBlock PetRoamText = new();
    internal CheckBox PetMusicCheck = new();
    internal TextBlock PetMusicTitle = new();
    internal TextBlock PetMusicText = new();

    // Water page
    internal StackPanel PageWater = new();
    internal TextBlock WaterHeading = new();
    internal TextBlock WaterSubtitle = new();
    internal ContentControl WaterSetupCard = new();
    internal Image WaterSeed = new();
    internal TextBlock WaterSetupTitle = new();
    internal TextBlock WaterSetupBody = new();
    internal Button WaterSetupButton = new();
    internal TextBlock WaterSetupFoot = new();
    internal StackPanel WaterOn = new();
    internal CheckBox WaterEnabledCheck = new();
    internal TextBlock WaterEnabledTitle = new();
    internal TextBlock WaterEnabledText = new();
    internal CheckBox WaterRemindersCheck = new();
    internal TextBlock WaterRemindersTitle = new();
    internal TextBlock WaterRemindersText = new();
    internal CheckBox WaterShareCheck = new();
    /// <summary>
    /// Goes to OnWaterShareSignIn, its own handler, rather than to the OnFriendsToAccount handler
    /// used by the Friends button and the incense link.
    /// </summary>
    internal Button WaterShareSignIn = new();
    internal TextBlock WaterShareTitle = new();
    internal TextBlock WaterShareText = new();
    internal StackPanel WaterDetails = new();
    internal TextBlock WaterDayGroup = new();
    /// <summary>
    /// Commits through OnWaterGoalCommit on LostKeyboardFocus, and no TextChanged handler is wired,
    /// so nothing here runs for each keystroke. KeyDown goes to OnWaterFieldKey, which
    /// WaterWeightBox and WaterCustomCupBox share.
    /// </summary>
    internal TextBox WaterGoalBox = new();
    /// <summary>
    /// Unlike the goal and cup boxes, this box also wires TextChanged to OnWaterWeightChanged. A
    /// handler therefore runs on every edit, and also whenever code sets Text, in addition to the
    /// OnWaterWeightCommit call on focus loss.
    /// </summary>
    internal TextBox WaterWeightBox = new();
    internal Button WaterUseButton = new();
    internal TextBlock WaterGoalTitle = new();
    internal TextBlock WaterGoalText = new();
    /// <summary>
    /// Its custom amount is committed through OnWaterCupCommit on LostKeyboardFocus. This is
    /// separate from the radio buttons below, so picking WaterCupCustom and typing a size raise
    /// different events.
    /// </summary>
    internal TextBox WaterCustomCupBox = new();
    internal Border WaterCupThumb = new();
    internal UniformGrid WaterCupOptions = new();
    /// <summary>
    /// All five cup radios, WaterCupCustom included, send only Checked to OnWaterCupChanged, so the
    /// handler has to identify the chosen size from its sender.
    /// </summary>
    internal RadioButton WaterCup200 = new();
    internal RadioButton WaterCup250 = new();
    internal RadioButton WaterCup330 = new();
    internal RadioButton WaterCup500 = new();
    internal RadioButton WaterCupCustom = new();
    internal TextBlock WaterCupTitle = new();
    internal TextBlock WaterCupText = new();
    /// <summary>
    /// Wired to OnWaterDayStartClick. WaterNewGardenButton and WaterGroundButton each have their
    /// own handlers, OnWaterNewGarden and OnWaterGround.
    /// </summary>
    internal Button WaterDayStartButton = new();
    internal TextBlock WaterDayStartTitle = new();
    internal TextBlock WaterDayStartText = new();
    internal TextBlock WaterGardenGroup = new();
    internal Grid WaterMiniGarden = new();
    internal Button WaterNewGardenButton = new();
    internal TextBlock WaterPagesTitle = new();
    internal TextBlock WaterPagesText = new();
    internal Button WaterGroundButton = new();

    // Friends page
    internal StackPanel PageFriends = new();
    internal TextBlock FriendsHeading = new();
    internal TextBlock FriendsSubtitle = new();
    internal ContentControl FriendsSignedOut = new();
    /// <summary>
    /// Its Click handler, OnFriendsToAccount, is shared with the Hyperlink in the Island page's
    /// incense note, so both paths end in the same code.
    /// </summary>
    internal Button FriendsToAccountButton = new();
    internal TextBlock FriendsSignInTitle = new();
    internal TextBlock FriendsSignInBody = new();
    internal StackPanel FriendsOn = new();
    internal Border FriendsOfflineBar = new();
    internal Button FriendsRetryButton = new();
    internal TextBlock FriendsOfflineText = new();
    internal Grid FriendsCodeCards = new();
    internal TextBlock FriendsCodeTitle = new();
    internal TextBlock FriendsCodeText = new();
    internal Button FriendsCopyCodeButton = new();
    internal TextBlock FriendsCodeCopied = new();
    internal TextBlock FriendsCodeHint = new();
    /// <summary>
    /// Only FriendsRotateDo is wired to OnFriendsRotate. FriendsRotateButton is wired to
    /// OnFriendsAskRotate, and FriendsRotateCancel to OnFriendsRotateCancel.
    /// </summary>
    internal Border FriendsRotateConfirm = new();
    internal TextBlock FriendsRotateQuestion = new();
    internal Button FriendsRotateCancel = new();
    internal Button FriendsRotateDo = new();
    internal DockPanel FriendsRotateIdle = new();
    internal Button FriendsRotateButton = new();
    internal TextBlock FriendsRotated = new();
    internal TextBlock FriendsEnterTitle = new();
    internal Button FriendsAddButton = new();
    /// <summary>
    /// No event is wired to this Path. The same holds for the other spinner Paths in the window,
    /// which sit beside their buttons without handlers of their own.
    /// </summary>
    internal System.Windows.Shapes.Path FriendsAddSpinner = new();
    internal TextBlock FriendsAddText = new();
    /// <summary>
    /// TextChanged goes to OnFriendsCodeTyped, and KeyDown goes to OnFriendsCodeKey. KeyDown
    /// bubbles, so any key the TextBox marks handled itself never reaches OnFriendsCodeKey.
    /// FeedbackBox uses PreviewKeyDown instead, which tunnels and sees keys before the box does.
    /// </summary>
    internal TextBox FriendsCodeBox = new();
    internal Border FriendsRedeemResult = new();
    internal Button FriendsRedeemPremium = new();
    internal TextBlock FriendsRedeemText = new();
    internal TextBlock FriendsEnterHint = new();
    internal ContentControl FriendsInviteCard = new();
    /// <summary>
    /// FriendsInviteButton and FriendsEmptyInvite, the latter shown in the empty-list area, both
    /// raise OnFriendsInvite.
    /// </summary>
    internal Button FriendsInviteButton = new();
    internal System.Windows.Shapes.Path FriendsInviteSpinner = new();
    internal TextBlock FriendsInviteText = new();
    internal TextBlock FriendsInviteTitle = new();
    internal TextBlock FriendsInviteBody = new();
    internal WrapPanel FriendsStickerPicker = new();
    internal Border FriendsInviteResult = new();
    internal TextBlock FriendsInviteLink = new();
    internal TextBlock FriendsInviteResultText = new();
    internal TextBlock FriendsCount = new();
    internal TextBlock FriendsListTitle = new();
    internal StackPanel FriendsEmpty = new();
    internal Image FriendsEmptyPet = new();
    internal TextBlock FriendsEmptyTitle = new();
    internal TextBlock FriendsEmptyBody = new();
    internal Button FriendsEmptyInvite = new();
    internal StackPanel FriendsList = new();
    /// <summary>
    /// Both friends display check boxes wire Checked and Unchecked to a single handler each, so
    /// those handlers read IsChecked for the new value.
    /// </summary>
    internal CheckBox FriendsShowInviteCheck = new();
    internal TextBlock FriendsShowInviteTitle = new();
    internal TextBlock FriendsShowInviteText = new();
    internal CheckBox FriendsShowActiveCheck = new();
    internal TextBlock FriendsShowActiveTitle = new();
    internal Ellipse FriendsShowActiveSwatch = new();
    internal TextBlock FriendsShowActiveText = new();

    // Screenshot page
    internal StackPanel PageScreenshot = new();
    internal TextBlock ScreenshotHeading = new();
    internal TextBlock ScreenshotSubtitle = new();
    internal CheckBox ScreenshotCheck = new();
    internal TextBlock ScreenshotTitle = new();
    internal TextBlock ScreenshotText = new();
    /// <summary>
    /// A ShortcutPicker with no event subscribed in InitializeComponent. The shortcut actions come
    /// from ChangeShortcutButton through OnChangeShortcut and from ResetShortcutButton through
    /// OnResetShortcut.
    /// </summary>
    internal ShortcutPicker ShortcutButton = new();
    internal Button ChangeShortcutButton = new();
    internal Button ResetShortcutButton = new();
    internal TextBlock HotkeyLabel = new();
    internal TextBlock HotkeyHint = new();
    internal Button TakeScreenshotButton = new();

    // Recording page
    internal StackPanel PageRecording = new();
    internal TextBlock RecordingHeading = new();
    internal TextBlock RecordingSubtitle = new();
    internal CheckBox RecordingCheck = new();
    internal TextBlock RecordingTitle = new();
    internal TextBlock RecordingText = new();
    internal CheckBox RecCursorCheck = new();
    internal TextBlock RecCursorTitle = new();
    internal TextBlock RecCursorText = new();
    internal CheckBox RecHighlightCheck = new();
    internal TextBlock RecHighlightTitle = new();
    internal TextBlock RecHighlightText = new();
    /// <summary>
    /// Like ShortcutButton, this picker gets no events of its own. The recording shortcut is
    /// changed through ChangeRecShortcutButton and reset through ResetRecShortcutButton.
    /// </summary>
    internal ShortcutPicker RecShortcutButton = new();
    internal Button ChangeRecShortcutButton = new();
    internal Button ResetRecShortcutButton = new();
    internal TextBlock RecShortcutLabel = new();
    internal Border RecAreaThumb = new();
    internal UniformGrid RecAreaOptions = new();
    /// <summary>
    /// The area radios and the fps radios wire only Checked, to OnRecAreaChanged and
    /// OnRecFpsChanged, so each of those handlers runs once for the option being selected.
    /// </summary>
    internal RadioButton RecAreaScreen = new();
    internal RadioButton RecAreaRegion = new();
    internal TextBlock RecAreaLabel = new();
    internal Border RecFpsThumb = new();
    internal UniformGrid RecFpsOptions = new();
    internal RadioButton RecFps24 = new();
    internal RadioButton RecFps30 = new();
    internal RadioButton RecFps60 = new();
    internal TextBlock RecFpsLabel = new();
    /// <summary>
    /// Choosing and opening the folder are separate handlers, OnRecChooseFolder and
    /// OnRecOpenFolder. RecFolderPath is a TextBlock with no handler.
    /// </summary>
    internal Button RecChooseFolderButton = new();
    internal Button RecOpenFolderButton = new();
    internal TextBlock RecFolderLabel = new();
    internal TextBlock RecFolderPath = new();
    internal TextBlock RecAudioTitle = new();
    internal TextBlock RecAudioText = new();
    /// <summary>
    /// The check box toggles through OnRecSystemChanged, while RecSystemSource has its own Click
    /// handler, OnRecSystemSource. The microphone pair is wired the same way, with OnRecMicChanged
    /// and OnRecMicSource.
    /// </summary>
    internal CheckBox RecSystemCheck = new();
    internal Button RecSystemSource = new();
    internal TextBlock RecSystemSourceText = new();
    internal TextBlock RecSystemTitle = new();
    internal TextBlock RecSystemText = new();
    internal CheckBox RecMicCheck = new();
    internal Button RecMicSource = new();
    internal TextBlock RecMicSourceText = new();
    internal TextBlock RecMicTitle = new();
    internal TextBlock RecMicText = new();
    internal Button StartRecordingButton = new();
    internal TextBlock StartRecordingText = new();

    // Folders page
    internal StackPanel PageFolders = new();
    internal TextBlock FoldersHeading = new();
    internal TextBlock FoldersIntro = new();
    /// <summary>
    /// Adding a folder has two wired entry points: this button's OnAddFolder and OnNewFolderKeyDown
    /// on NewFolderBox.
    /// </summary>
    internal Button AddFolderButton = new();
    /// <summary>
    /// TextChanged goes to OnNewFolderTextChanged. NewFolderPlaceholder is a separate TextBlock
    /// with no binding or handler set in InitializeComponent.
    /// </summary>
    internal TextBox NewFolderBox = new();
    internal TextBlock NewFolderPlaceholder = new();
    internal TextBlock FoldersEmpty = new();
    internal ItemsControl FolderItems = new();

    // Agents page
    internal StackPanel PageAgents = new();
    internal TextBlock AgentsHeading = new();
    internal TextBlock AgentsSubtitle = new();
    /// <summary>
    /// Wired both ways to OnIslandChanged, a handler distinct from those of the Island page's own
    /// controls.
    /// </summary>
    internal CheckBox IslandCheck = new();
    internal TextBlock ClaudeTitle = new();
    internal TextBlock IslandText = new();
    internal CheckBox CodexCheck = new();
    internal TextBlock CodexTitle = new();
    internal TextBlock CodexText = new();
    internal Border CodexTrustStrip = new();
    /// <summary>
    /// Wired to OnCodexTrust, separately from CodexCheck, whose Checked and Unchecked events go to
    /// OnCodexChanged.
    /// </summary>
    internal Button CodexTrustButton = new();
    internal TextBlock CodexTrustText = new();

    // Account page
    internal StackPanel PageAccount = new();
    internal TextBlock AccountHeading = new();
    internal TextBlock AccountSubtitle = new();
    internal Grid AccountCards = new();
    internal ContentControl SignedOutPanel = new();
    internal Image SignInLogo = new();
    internal TextBlock SignedOutTitle = new();
    internal TextBlock SignedOutBody = new();
    /// <summary>
    /// Starting and cancelling sign-in are separate handlers, OnSignIn and OnCancelSignIn.
    /// </summary>
    internal Button SignInButton = new();
    internal System.Windows.Shapes.Path SignInSpinner = new();
    internal TextBlock SignInText = new();
    internal Button CancelSignInButton = new();
    internal TextBlock SignedOutError = new();
    internal ContentControl FreePanel = new();
    internal AvatarView FreeAvatar = new();
    /// <summary>
    /// FreeAvatarEdit and PremiumAvatarEdit both raise OnAvatarEdit, so the avatar edit flow is
    /// shared by the free and premium panels.
    /// </summary>
    internal Button FreeAvatarEdit = new();
    /// <summary>
    /// The refresh and sign-out buttons of the free and premium panels share OnRefreshAccount and
    /// OnSignOut, so each action has one handler whichever panel is shown.
    /// </summary>
    internal Button FreeRefreshButton = new();
    internal System.Windows.Shapes.Path FreeRefreshSpinner = new();
    internal TextBlock FreeRefreshText = new();
    internal Button FreeSignOutButton = new();
    internal TextBlock FreeEmail = new();
    internal TextBlock FreePlan = new();
    internal ContentControl FreeAvatarHost = new();
    /// <summary>
    /// GetPremiumButton and ManageButton both go to OnPremium.
    /// </summary>
    internal Button GetPremiumButton = new();
    internal TextBlock PremiumOfferTitle = new();
    internal TextBlock PremiumOfferBody = new();
    internal ContentControl PremiumPanel = new();
    internal AvatarView PremiumAvatar = new();
    internal Button PremiumAvatarEdit = new();
    internal TextBlock PremiumLabel = new();
    internal TextBlock PremiumEmail = new();
    internal TextBlock PremiumEmailLine = new();
    internal TextBlock PremiumRenews = new();
    internal Button ManageButton = new();
    internal Button PremiumRefreshButton = new();
    internal System.Windows.Shapes.Path PremiumRefreshSpinner = new();
    internal TextBlock PremiumRefreshText = new();
    internal Button PremiumSignOutButton = new();
    internal ContentControl PremiumAvatarHost = new();
    internal TextBlock AccountError = new();
    internal TextBlock AccountIphoneNote = new();

    // Privacy page
    internal StackPanel PagePrivacy = new();
    internal TextBlock PrivacyHeading = new();
    internal TextBlock PrivacyIntro = new();
    internal TextBlock PrivacyClipboardTitle = new();
    internal TextBlock PrivacyClipboardBody = new();
    internal TextBlock PrivacyLocalTitle = new();
    internal TextBlock PrivacyLocalBody = new();
    internal TextBlock PrivacyAgentsTitle = new();
    internal TextBlock PrivacyAgentsBody = new();
    internal TextBlock PrivacyNetworkTitle = new();
    internal TextBlock PrivacyNetworkBody = new();
    internal TextBlock PrivacyFeedbackTitle = new();
    internal TextBlock PrivacyFeedbackBody = new();
    internal Button OpenDataButton = new();

    // About page
    internal StackPanel PageAbout = new();
    internal TextBlock AboutHeading = new();
    internal Image AboutLogo = new();
    internal TextBlock AboutTagline = new();
    internal Button UpdateLaterButton = new();
    /// <summary>
    /// Wired to OnUpdateAction, while UpdateLaterButton goes to OnUpdateLater. UpdateSpinner and
    /// UpdateButtonText have no events of their own.
    /// </summary>
    internal Button CheckUpdateButton = new();
    internal System.Windows.Shapes.Path UpdateSpinner = new();
    internal TextBlock UpdateButtonText = new();
    internal StackPanel UpdateTexts = new();
    internal TextBlock UpdateStatus = new();
    internal TextBlock UpdateNote = new();
    internal Grid UpdateBar = new();
    internal Border UpdateBarFill = new();
    internal TextBlock FeedbackHeading = new();
    internal TextBlock FeedbackHint = new();
    internal Label FeedbackLabel = new();
    /// <summary>
    /// TextChanged goes to OnFeedbackTextChanged, and PreviewKeyDown goes to OnFeedbackKeyDown. The
    /// preview event tunnels, so the handler sees a key before the TextBox acts on it and can mark
    /// it handled to stop the box from processing it.
    /// </summary>
    internal TextBox FeedbackBox = new();
    internal TextBlock FeedbackPlaceholder = new();
    internal StackPanel FeedbackThumbs = new();
    internal Button FeedbackAddButton = new();
    internal TextBlock FeedbackAddText = new();
    internal TextBlock FeedbackPictureNote = new();
    /// <summary>
    /// Sending goes to OnSendFeedback, and attaching a picture goes through FeedbackAddButton to
    /// OnAddFeedbackPicture.
    /// </summary>
    internal Button FeedbackSendButton = new();
    internal System.Windows.Shapes.Path FeedbackSpinner = new();
    internal TextBlock FeedbackSendText = new();
    internal TextBlock FeedbackStatus = new();
    internal TextBlock AboutCopyright = new();
    /// <summary>
    /// InitializeComponent wraps each of these three Runs in its own Hyperlink, whose Click goes to
    /// OnOpenWebsite, OnOpenReleases or OnReplayIntro. The Hyperlinks are held only as locals, so
    /// these Run fields are the way to change the link text.
    /// </summary>
    internal Run WebsiteLink = new();
    internal Run ReleasesLink = new();
    internal Run ReplayIntroLink = new();

    internal ContentControl ToolsContent = new();
    /// <summary>
    /// Constructed together with the window, as every field is, so the dialog object exists before
    /// any avatar edit button is clicked. InitializeComponent subscribes no handler to it.
    /// </summary>
    internal AvatarCropDialog AvatarCrop = new();

    /// <summary>
    /// Wires the window by hand: each field above already holds a live control, so this method
    /// sets the root content, attaches transforms, subscribes handlers and, through PlaceParts,
    /// puts every part in its place. It must run before anything reads or shows these controls;
    /// otherwise clicks and toggles do nothing and the window shows no content. Each handler is
    /// subscribed once here, so calling this a second time would make every event fire its handler
    /// twice.
    /// </summary>
    private void InitializeComponent()
    {
        Content = Root;
        Root.ColumnDefinitions.Add(NavigationColumn);
        NavSelection.RenderTransform = NavSelectionShift;

        // Window chrome and sidebar
        MinimizeButton.Click += OnMinimize;
        MaximizeButton.Click += OnMaximize;
        CloseButton.Click += OnCloseWindow;
        ExitButton.Click += OnExit;
        NavTools.Checked += OnNavChecked;
        NavPairing.Checked += OnNavChecked;
        NavGeneral.Checked += OnNavChecked;
        NavIsland.Checked += OnNavChecked;
        NavPets.Checked += OnNavChecked;
        NavWater.Checked += OnNavChecked;
        NavFriends.Checked += OnNavChecked;
        NavScreenshot.Checked += OnNavChecked;
        NavRecording.Checked += OnNavChecked;
        NavFolders.Checked += OnNavChecked;
        NavAgents.Checked += OnNavChecked;
        NavAccount.Checked += OnNavChecked;
        NavPrivacy.Checked += OnNavChecked;
        NavAbout.Checked += OnNavChecked;

        // Pairing page
        ShowQrButton.Click += OnShowQr;
        CancelPairingButton.Click += OnCancelPairing;
        RepairButton.Click += OnRepair;
        UnpairButton.Click += OnUnpair;

        // General page
        MeAction.Click += OnMeAction;
        MeCompactAction.Click += OnMeAction;
        ThemeSystem.Checked += OnThemeChanged;
        ThemeLight.Checked += OnThemeChanged;
        ThemeDark.Checked += OnThemeChanged;
        LanguageSystem.Checked += OnLanguageChanged;
        LanguageEnglish.Checked += OnLanguageChanged;
        LanguageVietnamese.Checked += OnLanguageChanged;
        AutostartCheck.Checked += OnAutostartChanged;
        AutostartCheck.Unchecked += OnAutostartChanged;
        NotificationsCheck.Checked += OnNotificationsChanged;
        NotificationsCheck.Unchecked += OnNotificationsChanged;
        CrashReportingCheck.Checked += OnCrashReportingChanged;
        CrashReportingCheck.Unchecked += OnCrashReportingChanged;
        UsageTrackingCheck.Checked += OnUsageTrackingChanged;
        UsageTrackingCheck.Unchecked += OnUsageTrackingChanged;

        // Island page
        IslandThemeDark.Checked += OnIslandThemeChanged;
        IslandThemeLight.Checked += OnIslandThemeChanged;
        IslandShapePill.Checked += OnIslandShapeChanged;
        IslandShapeNotch.Checked += OnIslandShapeChanged;
        IslandTopBarCheck.Checked += OnIslandTopBarChanged;
        IslandTopBarCheck.Unchecked += OnIslandTopBarChanged;
        IslandSizeSlider.ValueChanged += OnIslandSizeChanged;
        IslandSizeReset.Click += OnIslandSizeReset;
        IslandCaptureCheck.Checked += OnIslandInCaptureChanged;
        IslandCaptureCheck.Unchecked += OnIslandInCaptureChanged;
        BatteryCheck.Checked += OnBatteryToggle;
        BatteryCheck.Unchecked += OnBatteryToggle;
        BatteryUseNotch.Click += OnBatteryUseNotch;
        ScreenField.Click += OnScreenFieldClick;
        ScreenIdentify.Click += OnScreenIdentify;
        IslandYieldCheck.Checked += OnIslandYieldChanged;
        IslandYieldCheck.Unchecked += OnIslandYieldChanged;
        MusicCheck.Checked += OnMusicChanged;
        MusicCheck.Unchecked += OnMusicChanged;
        ClipboardCheck.Checked += OnClipboardChanged;
        ClipboardCheck.Unchecked += OnClipboardChanged;
        QuickPasteCheck.Checked += OnQuickPasteChanged;
        QuickPasteCheck.Unchecked += OnQuickPasteChanged;
        LanReceiveCheck.Checked += OnLanReceiveChanged;
        LanReceiveCheck.Unchecked += OnLanReceiveChanged;
        IslandSkinGetPremium.Click += OnIslandSkinGetPremium;
        ThemeColorsSkin.Checked += OnThemeColorsChecked;
        ThemeColorsCover.Checked += OnThemeColorsChecked;
        TopBarLyricsCheck.Checked += OnTopBarLyricsChanged;
        TopBarLyricsCheck.Unchecked += OnTopBarLyricsChanged;
        IncenseCheck.Checked += OnIncenseChanged;
        IncenseCheck.Unchecked += OnIncenseChanged;
        var incenseSignIn = new Hyperlink(IncenseSignInLink);
        incenseSignIn.Click += OnFriendsToAccount;
        IncenseNeedsAccount.Inlines.Add(IncenseNeedsText);
        IncenseNeedsAccount.Inlines.Add(incenseSignIn);

        // Pets page
        PetCheck.Checked += OnPetChanged;
        PetCheck.Unchecked += OnPetChanged;
        PetRoamCheck.Checked += OnPetRoamChanged;
        PetRoamCheck.Unchecked += OnPetRoamChanged;
        PetMusicCheck.Checked += OnPetMusicChanged;
        PetMusicCheck.Unchecked += OnPetMusicChanged;

        // Water page
        WaterSetupButton.Click += OnWaterSetup;
        WaterEnabledCheck.Checked += OnWaterEnabledChanged;
        WaterEnabledCheck.Unchecked += OnWaterEnabledChanged;
        WaterRemindersCheck.Checked += OnWaterRemindersChanged;
        WaterRemindersCheck.Unchecked += OnWaterRemindersChanged;
        WaterShareCheck.Checked += OnWaterShareChanged;
        WaterShareCheck.Unchecked += OnWaterShareChanged;
        WaterShareSignIn.Click += OnWaterShareSignIn;
        WaterGoalBox.LostKeyboardFocus += OnWaterGoalCommit;
        WaterGoalBox.KeyDown += OnWaterFieldKey;
        WaterWeightBox.TextChanged += OnWaterWeightChanged;
        WaterWeightBox.LostKeyboardFocus += OnWaterWeightCommit;
        WaterWeightBox.KeyDown += OnWaterFieldKey;
        WaterUseButton.Click += OnWaterUseSuggestion;
        WaterCustomCupBox.LostKeyboardFocus += OnWaterCupCommit;
        WaterCustomCupBox.KeyDown += OnWaterFieldKey;
        WaterCup200.Checked += OnWaterCupChanged;
        WaterCup250.Checked += OnWaterCupChanged;
        WaterCup330.Checked += OnWaterCupChanged;
        WaterCup500.Checked += OnWaterCupChanged;
        WaterCupCustom.Checked += OnWaterCupChanged;
        WaterDayStartButton.Click += OnWaterDayStartClick;
        WaterNewGardenButton.Click += OnWaterNewGarden;
        WaterGroundButton.Click += OnWaterGround;

        // Friends page
        FriendsToAccountButton.Click += OnFriendsToAccount;
        FriendsRetryButton.Click += OnFriendsRetry;
        FriendsCopyCodeButton.Click += OnFriendsCopyCode;
        FriendsRotateCancel.Click += OnFriendsRotateCancel;
        FriendsRotateDo.Click += OnFriendsRotate;
        FriendsRotateButton.Click += OnFriendsAskRotate;
        FriendsAddButton.Click += OnFriendsAdd;
        FriendsCodeBox.TextChanged += OnFriendsCodeTyped;
        FriendsCodeBox.KeyDown += OnFriendsCodeKey;
        FriendsRedeemPremium.Click += OnFriendsPremium;
        FriendsInviteButton.Click += OnFriendsInvite;
        FriendsEmptyInvite.Click += OnFriendsInvite;
        FriendsShowInviteCheck.Checked += OnFriendsShowInvite;
        FriendsShowInviteCheck.Unchecked += OnFriendsShowInvite;
        FriendsShowActiveCheck.Checked += OnFriendsShowActive;
        FriendsShowActiveCheck.Unchecked += OnFriendsShowActive;

        // Screenshot page
        ScreenshotCheck.Checked += OnScreenshotChanged;
        ScreenshotCheck.Unchecked += OnScreenshotChanged;
        ChangeShortcutButton.Click += OnChangeShortcut;
        ResetShortcutButton.Click += OnResetShortcut;
        TakeScreenshotButton.Click += OnTakeScreenshot;

        // Recording page
        RecordingCheck.Checked += OnRecordingChanged;
        RecordingCheck.Unchecked += OnRecordingChanged;
        RecCursorCheck.Checked += OnRecCursorChanged;
        RecCursorCheck.Unchecked += OnRecCursorChanged;
        RecHighlightCheck.Checked += OnRecHighlightChanged;
        RecHighlightCheck.Unchecked += OnRecHighlightChanged;
        ChangeRecShortcutButton.Click += OnChangeRecShortcut;
        ResetRecShortcutButton.Click += OnResetRecShortcut;
        RecAreaScreen.Checked += OnRecAreaChanged;
        RecAreaRegion.Checked += OnRecAreaChanged;
        RecFps24.Checked += OnRecFpsChanged;
        RecFps30.Checked += OnRecFpsChanged;
        RecFps60.Checked += OnRecFpsChanged;
        RecChooseFolderButton.Click += OnRecChooseFolder;
        RecOpenFolderButton.Click += OnRecOpenFolder;
        RecSystemCheck.Checked += OnRecSystemChanged;
        RecSystemCheck.Unchecked += OnRecSystemChanged;
        RecSystemSource.Click += OnRecSystemSource;
        RecMicCheck.Checked += OnRecMicChanged;
        RecMicCheck.Unchecked += OnRecMicChanged;
        RecMicSource.Click += OnRecMicSource;
        StartRecordingButton.Click += OnStartRecording;

        // Folders page
        AddFolderButton.Click += OnAddFolder;
        NewFolderBox.KeyDown += OnNewFolderKeyDown;
        NewFolderBox.TextChanged += OnNewFolderTextChanged;

        // Agents page
        IslandCheck.Checked += OnIslandChanged;
        IslandCheck.Unchecked += OnIslandChanged;
        CodexCheck.Checked += OnCodexChanged;
        CodexCheck.Unchecked += OnCodexChanged;
        CodexTrustButton.Click += OnCodexTrust;

        // Account page
        SignInButton.Click += OnSignIn;
        CancelSignInButton.Click += OnCancelSignIn;
        FreeAvatarEdit.Click += OnAvatarEdit;
        FreeRefreshButton.Click += OnRefreshAccount;
        FreeSignOutButton.Click += OnSignOut;
        GetPremiumButton.Click += OnPremium;
        PremiumAvatarEdit.Click += OnAvatarEdit;
        ManageButton.Click += OnPremium;
        PremiumRefreshButton.Click += OnRefreshAccount;
        PremiumSignOutButton.Click += OnSignOut;

        // Privacy page
        OpenDataButton.Click += OnOpenDataFolder;

        // About page
        UpdateLaterButton.Click += OnUpdateLater;
        CheckUpdateButton.Click += OnUpdateAction;
        FeedbackBox.TextChanged += OnFeedbackTextChanged;
        FeedbackBox.PreviewKeyDown += OnFeedbackKeyDown;
        FeedbackAddButton.Click += OnAddFeedbackPicture;
        FeedbackSendButton.Click += OnSendFeedback;
        var websiteLink = new Hyperlink(WebsiteLink);
        websiteLink.Click += OnOpenWebsite;
        var releasesLink = new Hyperlink(ReleasesLink);
        releasesLink.Click += OnOpenReleases;
        var replayIntroLink = new Hyperlink(ReplayIntroLink);
        replayIntroLink.Click += OnReplayIntro;

        PlaceParts();
    }
}
