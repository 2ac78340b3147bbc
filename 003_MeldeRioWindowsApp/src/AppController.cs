using System.Diagnostics;
using System.Text.Json;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MeldeRio.Windows.App.Bookmarks;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Lan;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Office;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Screenshot;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Companion;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Handoff;
using MeldeRio.Windows.Core.Island;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;
using MeldeRio.Windows.Core.Storage;
using Microsoft.Win32;
using Velopack;

namespace MeldeRio.Windows.App;

/// <summary>
/// The hub: loads the settings, makes every long-lived service once, connects their events, and
/// carries the main window's commands out. Everything here runs on the UI thread; what arrives
/// from elsewhere is posted to it first.
/// </summary>
internal sealed class AppController : IMainWindowCommands
{
    /// <summary>The folder the Office tools stage and recover their work in, under the data folder.</summary>
    private const string OfficeFolderName = "office";

    /// <summary>The what's-new feed: a JSON list of releases beside the program.</summary>
    private const string WhatsNewFile = "whatsnew.json";

    /// <summary>
    /// Captured at construction, so the controller must be built on the UI thread.
    /// </summary>
    private readonly Dispatcher _dispatcher = Dispatcher.CurrentDispatcher;
    private readonly ICompanionLog _log;
    private readonly CrashReporting _crash;
    private readonly AutostartManager _autostart = AutostartManager.ForCurrentUser();
    /// <summary>
    /// One client for the share and friends calls. Exit disposes it after every service has
    /// stopped.
    /// </summary>
    private readonly HttpClient _http = new();
    private readonly Uri? _shareOrigin;
    private readonly ShareClient? _share;
    private readonly FriendsClient? _friendsClient;
    private readonly FriendsController? _friends;
    private readonly WaterGarden _garden;
    private readonly IslandController _island;
    private readonly ScreenshotService _screenshots;
    private readonly RecordingController _recording;
    private readonly DnssdAdvertiser _advertiser;
    private readonly LanCompanion _companion;
    private readonly MainWindow _window;
    private AccountState _account;
    private BitmapSource? _coverArt;
    private string _message = string.Empty;
    /// <summary>
    /// Keeps a second Exit from starting while the first waits on the window.
    /// </summary>
    private bool _exiting;
    private bool _pairingBusy;

    public AppController(ICompanionLog log, string lanHostName, LocalFiles storage, AppSettings settings,
        CrashReporting crashReporting, IClipboardWriter clipboard)
    {
        _log = log;
        Storage = storage;
        Settings = settings;
        _crash = crashReporting;
        Registry = new ServiceRegistry(AttachUpdate);

        // Language and theme come before any window exists, so every window opens in them.
        LanguageManager.Apply(settings.Language);
        ApplyTheme(settings.Theme);
        try
        {
            // The flag is set only after the default is applied. If applying throws, it is tried
            // again on the next run.
            _autostart.ApplyDefaultOnFirstRun(!settings.AutostartDefaultApplied);
            settings.AutostartDefaultApplied = true;
        }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            log.Warn("autostart default not applied", ex);
        }
        settings.ApplyNotchDefault();
        settings.ApplyTopBarDefault();
        // This runs on every start, not only the first.
        try { PdfFileAssociation.ForCurrentUser().Register(); }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            log.Warn("PDF association not registered", ex);
        }

        // The share site and its Firebase key are build settings; without them the account,
        // friends and links are off.
        if (AppInfo.ReadSetting("ShareOrigin", "SHARE_ORIGIN") is { } origin
            && Uri.TryCreate(origin.EndsWith('/') ? origin : origin + "/", UriKind.Absolute, out var shareOrigin)
            && AppInfo.ReadSetting("FirebaseApiKey", "FIREBASE_API_KEY") is { } apiKey)
        {
            _shareOrigin = shareOrigin;
            _share = new ShareClient(_http, shareOrigin, apiKey, storage, TimeProvider.System);
            _friendsClient = new FriendsClient(_share, shareOrigin, TimeProvider.System);
        }

        _garden = new WaterGarden(storage.PathFor(WaterGarden.FileName), log);
        _island = new IslandController(IslandController.CreateInstallers(),
            new ClipboardBundleStore(storage.PathFor(ClipboardBundleStore.DirectoryName), log),
            new NoteBook(storage.PathFor(NoteBook.FileName), log),
            new BookmarkBook(storage.PathFor(BookmarkBook.FileName), log),
            _garden, log, _dispatcher);
        if (_share is not null && _friendsClient is not null)
        {
            _friends = new FriendsController(_share, _friendsClient, log,
                name => FileTransfer.FreePath(FileTransfer.DownloadsFolder(), name), _garden);
            _friends.Changed += _island.SetFriends;
            // Muted friends are kept across runs in the settings.
            foreach (var uid in settings.MutedFriends) _friends.SetMuted(uid, true);
            _friends.Changed += state =>
            {
                // The file is saved only when the muted set actually changed.
                if (state.Muted is not { } muted || muted.SetEquals(Settings.MutedFriends)) return;
                Settings.MutedFriends = [.. muted];
                Save();
            };
            // So is whether the user has commented once.
            _friends.CommentedOnce = settings.CommentedOnce;
            _friends.Changed += state =>
            {
                if (state.CommentedOnce == Settings.CommentedOnce) return;
                Settings.CommentedOnce = state.CommentedOnce;
                Save();
            };
            _friends.Received += OnFriendsMessage;
            _friends.FileOffered += _island.ReceiveFileOffer;
            FreeToolUses.Configure(_share.GetToolUsesAsync, _share.UseToolAsync);
        }

        _screenshots = new ScreenshotService(log, () => Settings.ScreenshotFolder ?? string.Empty,
            folder => { Settings.ScreenshotFolder = folder; Save(); },
            (title, detail) => Notify(ToastKind.Screenshot, title, detail), _share)
        {
            // These read _window later, when they run. It is still null while this constructor
            // runs.
            RecipientsSource = _island.CaptureRecipients,
            SendFile = _island.SendCapture,
            SignedInSource = () => _island.CaptureSignedIn,
            SignInRequested = () => _window?.ShowAccountPage(),
        };
        _recording = new RecordingController(log, CurrentRecordingSettings, SaveRecordingSettings,
            (title, detail) => Notify(ToastKind.Recording, title, detail), ui => _island.SetRecording(ui));
        // The main window's Start button waits while a recording is set up or runs.
        _recording.Changed += PushState;

        _advertiser = new DnssdAdvertiser(log);
        _companion = new LanCompanion(new LanOptions(Environment.MachineName, lanHostName),
            new DpapiDeviceKeyStore(storage, log), new DpapiLanPairingStore(storage, log),
            new FileDedupeStateStore(storage, log, LocalFiles.LanDedupeFileName),
            clipboard, new LanAddressProvider(), _advertiser, log);
        // Companion events come from other threads and are posted to the dispatcher.
        _companion.SnapshotChanged += _ => _dispatcher.BeginInvoke(PushState);
        _companion.HandoffApplied += text => _dispatcher.BeginInvoke(() =>
            Notify(ToastKind.Copied, Strings.Toast_FromIphoneTitle, text));
        _companion.HandoffFailed += () => _dispatcher.BeginInvoke(() =>
            Notify(ToastKind.Copied, Strings.Toast_FailedTitle, Strings.Toast_FailedBody));
        // A phone that comes ready is handed this PC's registered premium key, when there is one.
        _companion.PhoneReady += phone =>
        {
            // The send is not awaited here, and the handler runs on whichever thread raises
            // PhoneReady.
            if (Settings.PremiumToken is { } token) _ = _companion.SendPremiumAsync(token, CancellationToken.None);
        };
        _companion.PairRevoked += () => _dispatcher.BeginInvoke(() =>
            Notify(ToastKind.Copied, Strings.Toast_RevokedTitle, Strings.Toast_RevokedBody));

        ConfigureIsland();
        PdfSharing = new PdfSharing(_island.CaptureRecipients, () => _island.CaptureSignedIn,
            () => _window?.ShowAccountPage(), _island.SendCapture, path => _island.ShareFile(path));

        _account = AccountProfile.Restore(settings.AccountProfile, _share?.SignedInEmail(), false);
        // ShowAccount and PushState do nothing until this point, as both check _window for null.
        _window = new MainWindow(this);
        _window.AttachGarden(_garden, _island.ShowGarden, _island.ShowGardenGround);
        _window.AttachBatteries(_island.Batteries);
        _window.SetAccountAvailable(_share is not null);
        if (_friends is not null) _window.SetFriends(_friends);
        ShowAccount();
        // Saves the defaults applied above.
        Save();
        PushState();
    }

    /// <summary>The version of this build, as the About page shows it.</summary>
    public static string AppVersion => AppInfo.VersionText;

    public AppSettings Settings { get; }

    public LocalFiles Storage { get; }

    public ServiceRegistry Registry { get; }

    public Action<string, string> NotifyTools => (title, detail) => Notify(ToastKind.Copied, title, detail);

    public Action<string> ReportOfficeEvent => code => { _log.Info(code); _crash.RecordUsage(code); };

    public string OfficeDataFolder => Directory.CreateDirectory(Storage.PathFor(OfficeFolderName)).FullName;

    public PdfSharing PdfSharing { get; }

    /// <summary>Starts what runs in the background, once the PDFs of the launch are queued.</summary>
    public void Start()
    {
        _island.Start();
        if (Settings.ClipboardIslandEnabled) _island.EnableClipboard();
        if (Settings.ClaudeIslandEnabled) Report(_island.EnableAgent(AgentIds.Claude));
        if (Settings.CodexIslandEnabled) Report(_island.EnableAgent(AgentIds.Codex));
        if (Settings.MusicIslandEnabled) _ = _island.EnableMusicAsync();
        // A shortcut that cannot be registered only shows a banner, and the setting stays on.
        if (!_screenshots.Apply(Settings.ScreenshotEnabled, Settings.ScreenshotShortcut)) Report(Strings.Screenshot_HotkeyFailed);
        if (!_recording.Apply(Settings.RecordingEnabled, Settings.RecordingShortcut)) Report(Strings.Rec_HotkeyFailed);
        // Started without waiting. Start returns before the companion is ready.
        if (AppInfo.PhoneEnabled) _ = StartCompanionAsync();
        if (_share is not null) _ = RefreshAccountAsync();
        if (Registry.Update is { } update) _ = update.CheckAsync();
        PushState();
    }

    /// <summary>Brings the main window forward; the first run shows the tour over it.</summary>
    public void ShowWindow()
    {
        // Posts itself to the UI thread when called from elsewhere.
        if (!_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(ShowWindow);
            return;
        }
        _window.BringToFront();
        // The taskbar look needs the native window, which exists only once it has been shown.
        _window.SetAppIcon(_account.Premium, IsDark);
        // The first run shows the tour and skips what's new. The version is recorded either way,
        // so the next update compares against this one.
        if (!Settings.IntroSeen)
        {
            Settings.IntroSeen = true;
            ReplayIntro();
        }
        else if (Settings.LastSeenVersion is { } seen && seen != AppVersion) ShowWhatsNew(seen);
        Settings.LastSeenVersion = AppVersion;
        Save();
    }

    /// <summary>Opens a PDF in the Tools page's viewer; may be called from any thread.</summary>
    public void OpenPdf(string path)
    {
        if (!_dispatcher.CheckAccess())
        {
            _dispatcher.BeginInvoke(() => OpenPdf(path));
            return;
        }
        _window.OpenTools(ToolIds.Split, [path], false);
    }

    public void ReplayIntro()
    {
        var intro = OnboardingWindow.Intro(IsDark);
        intro.CenterOn(Settings.IslandScreen);
        intro.Show();
    }

    /// <summary>After an update, the releases since the version last seen, newest first.</summary>
    private void ShowWhatsNew(string lastSeen)
    {
        // If either version cannot be parsed, nothing is shown.
        if (!SemanticVersion.TryParse(lastSeen, out var seen) || !SemanticVersion.TryParse(AppVersion, out var current)) return;
        var releases = ReadWhatsNew()
            .Select(release => (release, version: SemanticVersion.TryParse(release.Version, out var v) ? v : null))
            .Where(r => r.version is not null && r.version > seen && r.version <= current)
            .OrderByDescending(r => r.version)
            .Select(r => r.release)
            .ToList();
        if (releases.Count == 0) return;
        var window = OnboardingWindow.WhatsNew(new OnboardingStep.WhatsNew(releases, lastSeen), IsDark);
        window.CenterOn(Settings.IslandScreen);
        window.Show();
    }

    /// <summary>The what's-new feed shipped beside the program; none when it is missing or unreadable.</summary>
    private IReadOnlyList<WhatsNewRelease> ReadWhatsNew()
    {
        var path = Path.Combine(AppContext.BaseDirectory, WhatsNewFile);
        try
        {
            // A missing file or a JSON null gives an empty list.
            return File.Exists(path) ? JsonSerializer.Deserialize<List<WhatsNewRelease>>(File.ReadAllBytes(path)) ?? [] : [];
        }
        catch (Exception ex) when (ex is JsonException or IOException or UnauthorizedAccessException)
        {
            _log.Warn("what's new feed unreadable", ex);
            return [];
        }
    }

    // -- the island ----------------------------------------------------

    private void ConfigureIsland()
    {
        var island = _island;
        island.SetNotch(Settings.IslandNotch);
        island.SetLight(Settings.IslandLight);
        // An unset top bar counts as on.
        island.SetTopBar(Settings.IslandTopBar ?? true);
        island.SetScale(Settings.IslandScale);
        island.SetYield(Settings.IslandYield);
        island.SetShowInCapture(Settings.IslandInCapture);
        island.SetPetEnabled(Settings.PetEnabled);
        island.SetPetRoam(Settings.PetRoamEnabled);
        island.SetPetMusic(Settings.PetMusicEnabled);
        island.SetMusicTheme(Settings.MusicTheme);
        island.SetMusicColors(Settings.MusicThemeColors);
        island.SetSkin(Settings.IslandSkin);
        island.SetLanReceive(Settings.LanReceiveEnabled);
        island.SetQuickPaste(Settings.QuickPasteEnabled);
        island.SetStripLyrics(Settings.TopBarLyrics);
        SelectPet();
        // The pet is chosen again whenever the plan changes.
        Plan.Changed += SelectPet;
        // An empty screen name keeps the island where it is.
        if (!string.IsNullOrEmpty(Settings.IslandScreen)) island.SetScreen(Settings.IslandScreen);
        island.SetClipboardFolders(Settings.ClipboardFolders);
        island.SetBatterySettings(Settings.DeviceBatteries, Settings.BatteryHidden);
        island.SetBarShortcuts(Settings.ScreenshotShortcut.Label, Settings.RecordingShortcut.Label);
        island.SetScreenshotButton(Settings.ScreenshotEnabled);
        island.SetRecordButton(Settings.RecordingEnabled);
        island.SetShare(_share);
        if (_shareOrigin is not null) island.SetIncense(Settings.IncenseEnabled, _shareOrigin);
        if (_friends is not null)
        {
            island.Photos = _friends;
            island.SetFriends(_friends.State);
        }
        island.PictureEditor = _screenshots.Edit;

        island.SettingsRequested += ShowWindow;
        island.AccountRequested += () => _window.ShowAccountPage();
        island.FriendsSettingsRequested += () => _window.ShowFriendsPage();
        island.PremiumRequested += OpenPremium;
        island.BatterySettingsRequested += ShowWindow;
        island.ToolsRequested += (tool, files, start) =>
        {
            _window.OpenTools(tool, files, start);
            // The request is always reported as handled.
            return true;
        };
        island.ToolsWindowRequested += () => _window.OpenTools();
        island.ScreenshotRequested += () => _screenshots.Capture();
        island.RecordRequested += _recording.Toggle;
        island.RecordingStopRequested += () => _ = _recording.StopAsync();
        island.RecordingPauseToggled += _recording.TogglePause;
        island.CountdownCancelled += _recording.CancelCountdown;
        island.ScreenChosen += screen =>
        {
            Settings.IslandScreen = screen;
            Save();
            _window.ShowScreenDragged(screen);
            PushState();
        };
        island.ArtworkChanged += art =>
        {
            _coverArt = art;
            // Kept as "#first,#second", the form MusicColors.Load reads for the settings preview.
            Settings.MusicThemeCoverTones = CoverColors.From(art, MusicFxPalette.Dark) is { } tones ? $"{tones.First},{tones.Second}" : null;
            Save();
            PushState();
        };
        island.FolderCreateRequested += name => ShowFolderError(TryAddFolder(name));
        island.FolderRenameRequested += (id, name) => ShowFolderError(TryRenameFolder(id, name));
        island.FolderDeleteRequested += DeleteClipboardFolder;
        island.StickerSendRequested += (to, face) => Friends(friends => friends.SendStickerAsync(to, Settings.PetId, face));
        island.StatusRequested += text => Friends(friends => friends.SetStatusAsync(text));
        island.NudgeRequested += uid => Friends(friends => friends.NudgeAsync(uid, Settings.PetId));
        island.GardenVisitRequested += uid => Friends(friends => friends.VisitAsync(uid));
        island.InviteRequested += () => Friends(InviteAsync);
        island.FriendsWatched += on => _friends?.SetWatching("island", on);
        island.StatusesSeen += () => _friends?.MarkStatusesSeen();
        // Friends returns early without _friends, and _friends exists only together with
        // _friendsClient, so the ! holds here.
        island.FriendFileSendRequested += (to, code) => Friends(_ => _friendsClient!.SendFileAsync(to, code));
        island.PhoneFileSendRequested += code => Friends(_ => _friendsClient!.SendToPhoneAsync(code));
    }

    /// <summary>A friends' message the state has taken in, passed to the island part that shows it.</summary>
    private void OnFriendsMessage(FriendsMessage message)
    {
        switch (message)
        {
            case StickerReceived sticker:
                _island.ShowSticker(Sender(sticker.From), sticker.Sticker.Pet, sticker.Sticker.Face);
                break;
            case NudgeReceived nudge:
                _island.ReceiveNudge(Sender(nudge.From), nudge.Pet);
                break;
            case FriendsHello hello:
                // What came while offline shows as live stickers and nudges do: one card per sender,
                // with the newest sticker and the number sent.
                foreach (var (from, stickers) in hello.Pending)
                    if (stickers.MaxBy(s => s.At) is { } last) _island.ShowSticker(Sender(from), last.Pet, last.Face, stickers.Count);
                // An older hello may carry no nudges.
                foreach (var nudge in hello.Nudges ?? [])
                    _island.ReceiveNudge(Sender(nudge.From), nudge.Pet);
                break;
            case GardenVisit visit:
                _island.ShowVisit(visit);
                break;
            case NudgeResult:
                _island.OnNudgeAnswer(message);
                break;
            case CommentsLoaded or CommentAdded or CommentRemoved or CommentRefused:
                _island.OnComments(message);
                break;
            case PhotoCodeProgress progress:
                _island.OnPhotoCode(progress);
                break;
            case PhoneInboxReady inbox:
                _island.ReceivePhoneInbox(inbox.Id);
                break;
            case FriendRemoved removed:
                _island.DropStickers(removed.Uid);
                break;
            default:
                _island.OnFriendsAnswer(message);
                break;
        }
    }

    private StickerSender Sender(string uid)
    {
        // An unknown sender shows with an empty name, avatar and status.
        var friend = _friends?.State.List.FirstOrDefault(f => f.Uid == uid);
        return new StickerSender(uid, friend?.Name ?? string.Empty, friend?.Avatar ?? string.Empty, friend?.Status ?? string.Empty);
    }

    private async Task InviteAsync(FriendsController friends)
    {
        var invite = await friends.InviteAsync(null).ConfigureAwait(true);
        _island.ShowInviteResult(ClipboardRetry.TrySet(invite.Url.ToString()));
    }

    /// <summary>Runs a friends call when the share site is set up; a failure is logged, not thrown.</summary>
    private async void Friends(Func<FriendsController, Task> call)
    {
        if (_friends is null) return;
        // Exceptions outside these types are not caught here.
        try { await call(_friends).ConfigureAwait(true); }
        catch (Exception ex) when (ex is HttpRequestException or FriendsException or ShareException
            or InvalidOperationException or TaskCanceledException)
        {
            _log.Warn("friends call failed", ex);
        }
    }

    // -- updates, account, pairing -----------------------------------

    private void AttachUpdate(UpdateController update)
    {
        update.Changed += state =>
        {
            _window.ShowUpdate(state);
            // A dismissed update is hidden from the island, but the window still shows its state.
            var offered = update.Dismissed ? null : update.AvailableVersion;
            _island.SetUpdate(offered, state.Progress, state.Result?.Outcome == UpdateOutcome.InstallFailed);
            // The toast appears only when an update is offered, nothing is being installed, and
            // the island did not announce it itself.
            if (offered is not null && !state.Busy && !_island.AnnounceUpdate())
                Notify(ToastKind.Copied, Strings.Toast_UpdateTitle, Strings.Toast_UpdateBody);
        };
        _island.UpdateRequested += () => _ = update.InstallAsync();
        _island.UpdateDismissed += () =>
        {
            update.Dismiss();
            _island.SetUpdate(null);
        };
        _window.ShowUpdate(update.State);
    }

    public Task InstallUpdateAsync() => Registry.Update?.InstallAsync() ?? Task.CompletedTask;

    public Task CheckForUpdatesAsync() => Registry.Update?.CheckAsync() ?? Task.CompletedTask;

    public async Task RefreshAccountAsync()
    {
        if (_share is null) return;
        _account = _account with { Busy = true, Error = null };
        ShowAccount();
        try
        {
            // This PC is asked for by the garden's device id, the identity it keeps for this desk.
            var status = await _share.GetAccountAsync(_garden.Data.Device, CancellationToken.None).ConfigureAwait(true);
            _account = status.SignedIn
                ? new AccountState(status.Email, status.Premium, status.PeriodEnd, Avatar: status.Avatar, Name: status.Name, Uid: status.Uid)
                : new AccountState();
            // Premium counts only while signed in.
            Plan.IsPremium = status.SignedIn && status.Premium;
            // The device token is kept as the premium key only while the server says premium.
            Settings.PremiumToken = Plan.IsPremium ? status.DeviceToken : null;
            // The new profile is merged with the one already saved.
            Settings.AccountProfile = AccountProfile.From(_account, Settings.AccountProfile);
            Save();
            _friends?.SetAccount(status);
            if (status.Avatar is { } avatar) _island.SetLanAvatar(avatar);
        }
        catch (Exception ex) when (ex is HttpRequestException or ShareException or TaskCanceledException)
        {
            _log.Warn("account refresh failed", ex);
            // On failure the last known account stays, with an error. The plan and the premium key
            // are not changed.
            _account = _account with { Busy = false, Error = Strings.Account_RefreshFailed };
        }
        ShowAccount();
        PushState();
    }

    /// <summary>
    /// Google sign-in needs a browser sign-in service this build does not have (a plain
    /// stand-in): the attempt ends as failed and nothing is signed in.
    /// </summary>
    public Task SignInAsync()
    {
        _account = _account with { SigningIn = false, Error = Strings.Account_SignInFailed };
        ShowAccount();
        return Task.CompletedTask;
    }

    public void CancelSignIn()
    {
        _account = _account with { SigningIn = false };
        ShowAccount();
    }

    public async Task SignOutAsync()
    {
        // If signing out on the server throws, the local account is kept.
        if (_share is not null) await _share.SignOutAsync().ConfigureAwait(true);
        _account = new AccountState();
        Plan.IsPremium = false;
        Settings.PremiumToken = null;
        Settings.AccountProfile = null;
        Save();
        _friends?.SetAccount(null);
        ShowAccount();
        PushState();
    }

    private void ShowAccount()
    {
        _window?.ShowAccount(_account);
        _window?.SetAppIcon(_account.Premium, IsDark);
    }

    public Task<AvatarUpload> UploadAvatarAsync(byte[] png)
        => _friends?.UploadAvatarAsync(png) ?? Task.FromResult(AvatarUpload.Refused);

    public Task<bool> SendFeedbackAsync(string message, IReadOnlyList<Uri> pictures)
        => _crash.SendFeedbackAsync(message, pictures);

    /// <summary>Uploads a feedback picture and gives its link; a failure throws ShareException.</summary>
    public async Task<Uri> UploadFeedbackPictureAsync(string path)
    {
        if (_share is null) throw new ShareException(Strings.Share_Error_NotSignedIn);
        try
        {
            var bytes = await File.ReadAllBytesAsync(path).ConfigureAwait(true);
            // Any extension other than .jpg or .jpeg is sent as PNG.
            var type = Path.GetExtension(path).ToLowerInvariant() is ".jpg" or ".jpeg" ? "image/jpeg" : "image/png";
            return await _share.UploadAsync(bytes, type).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or HttpRequestException)
        {
            _log.Warn("feedback picture upload failed", ex);
            throw new ShareException(ex.Message, null, ex);
        }
    }

    private async Task StartCompanionAsync()
    {
        // Without a LAN the app runs on without the companion. Other exceptions are not caught
        // here.
        try { await _companion.InitializeAsync(CancellationToken.None).ConfigureAwait(true); }
        catch (LanUnavailableException ex) { _log.Warn("phone companion unavailable", ex); }
        PushState();
    }

    public Task StartPairingAsync() => PairingAsync(async () =>
    {
        try { await _companion.StartPairingAsync(CancellationToken.None).ConfigureAwait(true); }
        catch (LanUnavailableException) { _message = Strings.Pairing_LanUnavailable; }
    });

    public Task CancelPairingAsync() => PairingAsync(() => _companion.CancelPairingAsync(CancellationToken.None));

    public Task UnpairAsync() => PairingAsync(() => _companion.UnpairAsync(CancellationToken.None));

    /// <summary>The pairing buttons stay off while one of their commands runs.</summary>
    private async Task PairingAsync(Func<Task> command)
    {
        _pairingBusy = true;
        PushState();
        try { await command().ConfigureAwait(true); }
        finally
        {
            _pairingBusy = false;
            PushState();
        }
    }

    // -- general page ----------------------------------------------------

    public void SetAutostart(bool enabled)
    {
        try { _autostart.SetEnabled(enabled); }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException)
        {
            _log.Warn("autostart not changed", ex);
        }
        PushState();
    }

    public void SetNotifications(bool enabled) => Change(() => Settings.NotificationsEnabled = enabled);

    public void SetCrashReporting(bool enabled)
    {
        _crash.SetEnabled(enabled);
        Change(() => Settings.CrashReportingEnabled = enabled);
    }

    public void SetUsageTracking(bool enabled)
    {
        _crash.SetUsageEnabled(enabled);
        Change(() => Settings.UsageTrackingEnabled = enabled);
    }

    public void SetTheme(ThemePreference theme)
    {
        Change(() => Settings.Theme = theme);
        ApplyTheme(theme);
        _window.SetAppIcon(_account.Premium, IsDark);
    }

    public void SetLanguage(LanguagePreference language)
    {
        LanguageManager.Apply(language);
        _island.Localize();
        Change(() => Settings.Language = language);
    }

    private bool IsDark => ThemeManager.IsDark(Settings.Theme);

    /// <summary>The first merged dictionary of App.xaml is the theme; Light and Dark hold the same keys.</summary>
    private void ApplyTheme(ThemePreference theme)
    {
        if (Application.Current is not { } application || application.Resources.MergedDictionaries.Count == 0) return;
        // Index 0 is replaced, and the other merged dictionaries stay.
        application.Resources.MergedDictionaries[0] = ThemeManager.Theme(ThemeManager.IsDark(theme));
    }

    // -- agents, music, pets, incense ------------------------------------

    public Task SetMusicIslandAsync(bool enabled)
    {
        // The setting is saved before enabling or disabling has finished.
        Change(() => Settings.MusicIslandEnabled = enabled);
        return enabled ? _island.EnableMusicAsync() : _island.DisableMusicAsync();
    }

    public Task SetClaudeIslandAsync(bool enabled) => SetAgentAsync(AgentIds.Claude, enabled, on => Settings.ClaudeIslandEnabled = on);

    public Task SetCodexIslandAsync(bool enabled) => SetAgentAsync(AgentIds.Codex, enabled, on => Settings.CodexIslandEnabled = on);

    /// <summary>Turning an agent on installs its hooks; a failure leaves it off and says why.</summary>
    private async Task SetAgentAsync(string agent, bool enabled, Action<bool> remember)
    {
        var error = enabled ? _island.EnableAgent(agent) : await _island.DisableAgentAsync(agent, removeHooks: true).ConfigureAwait(true);
        // A failed enable leaves the setting as it was. A disable always stores off, even when
        // removing the hooks failed.
        if (error is null || !enabled) remember(enabled && error is null);
        _message = error ?? string.Empty;
        Save();
        PushState();
    }

    public void OpenCodexHooksSettings()
    {
        var path = IslandController.CreateInstallers()[AgentIds.Codex].Target.SettingsPath;
        // Opens the settings file if it exists, else its folder.
        Launch(File.Exists(path) ? path : Path.GetDirectoryName(path)!);
    }

    public void SetIncenseEnabled(bool enabled)
    {
        if (_shareOrigin is not null) _island.SetIncense(enabled, _shareOrigin);
        Change(() => Settings.IncenseEnabled = enabled);
    }

    public void SetPetEnabled(bool enabled)
    {
        _island.SetPetEnabled(enabled);
        Change(() => Settings.PetEnabled = enabled);
    }

    public void SetPetRoamEnabled(bool enabled)
    {
        _island.SetPetRoam(enabled);
        Change(() => Settings.PetRoamEnabled = enabled);
    }

    public void SetPetMusicEnabled(bool enabled)
    {
        _island.SetPetMusic(enabled);
        Change(() => Settings.PetMusicEnabled = enabled);
    }

    public void SetPetSkin(string id)
    {
        Change(() => Settings.PetId = id);
        SelectPet();
    }

    /// <summary>The island and invite cards show the chosen pet while the plan has it, else the free one.</summary>
    private void SelectPet()
    {
        // A pet the plan does not include falls back to the free one.
        var pet = Plan.HasPet(Settings.PetId) ? Settings.PetId : PetFaces.DefaultPet;
        PetFaces.Select(pet);
        if (_friends is not null) _friends.InvitePet = pet;
    }

    // -- island page -----------------------------------------------------

    public void SetClipboardIsland(bool enabled)
    {
        if (enabled) _island.EnableClipboard(); else _island.DisableClipboard();
        Change(() => Settings.ClipboardIslandEnabled = enabled);
    }

    public void SetQuickPasteEnabled(bool enabled)
    {
        _island.SetQuickPaste(enabled);
        Change(() => Settings.QuickPasteEnabled = enabled);
    }

    public void SetLanReceiveEnabled(bool enabled)
    {
        _island.SetLanReceive(enabled);
        Change(() => Settings.LanReceiveEnabled = enabled);
    }

    public void SetIslandTopBar(bool enabled)
    {
        _island.SetTopBar(enabled);
        Change(() => Settings.IslandTopBar = enabled);
    }

    public void SetIslandYield(bool enabled)
    {
        _island.SetYield(enabled);
        Change(() => Settings.IslandYield = enabled);
    }

    public void SetIslandInCapture(bool enabled)
    {
        _island.SetShowInCapture(enabled);
        Change(() => Settings.IslandInCapture = enabled);
    }

    public void SetIslandLight(bool light)
    {
        _island.SetLight(light);
        Change(() => Settings.IslandLight = light);
    }

    public void SetIslandNotch(bool notch)
    {
        _island.SetNotch(notch);
        Change(() => Settings.IslandNotch = notch);
    }

    public void SetIslandScale(int percent)
    {
        _island.SetScale(percent);
        Change(() => Settings.IslandScale = percent);
    }

    public void SetIslandScreen(string? device)
    {
        _island.SetScreen(device ?? string.Empty);
        Change(() => Settings.IslandScreen = device);
    }

    public void SetIslandSkin(string id)
    {
        _island.SetSkin(id);
        Change(() => Settings.IslandSkin = id);
    }

    public void SetMusicTheme(string id)
    {
        _island.SetMusicTheme(id);
        Change(() => Settings.MusicTheme = id);
    }

    public void SetMusicThemeColors(string choice)
    {
        _island.SetMusicColors(choice);
        Change(() => Settings.MusicThemeColors = choice);
    }

    public void SetTopBarLyrics(bool enabled)
    {
        _island.SetStripLyrics(enabled);
        Change(() => Settings.TopBarLyrics = enabled);
    }

    public void SetDeviceBatteries(bool enabled)
    {
        Change(() => Settings.DeviceBatteries = enabled);
        _island.SetBatterySettings(enabled, Settings.BatteryHidden);
    }

    public void SetBatteryHidden(string id, bool hidden)
    {
        Change(() =>
        {
            Settings.BatteryHidden.Remove(id);
            // Removing first keeps at most one entry per id.
            if (hidden) Settings.BatteryHidden.Add(id);
        });
        _island.SetBatterySettings(Settings.DeviceBatteries, Settings.BatteryHidden);
    }

    // -- screenshots and recording ----------------------------------------

    public void SetScreenshotEnabled(bool enabled)
    {
        Settings.ScreenshotEnabled = enabled;
        // The choice is kept even when the hotkey fails; only the banner says so. The empty Change
        // saves and pushes the state.
        _message = _screenshots.Apply(enabled, Settings.ScreenshotShortcut) ? string.Empty : Strings.Screenshot_HotkeyFailed;
        _island.SetScreenshotButton(enabled);
        Change(() => { });
    }

    public void SetScreenshotShortcut(HotkeySpec shortcut)
    {
        Settings.ScreenshotShortcut = shortcut;
        _message = _screenshots.Apply(Settings.ScreenshotEnabled, shortcut) ? string.Empty : Strings.Screenshot_HotkeyFailed;
        _island.SetBarShortcuts(shortcut.Label, Settings.RecordingShortcut.Label);
        Change(() => { });
    }

    public void CaptureScreenshot() => _screenshots.Capture();

    public void SetRecordingEnabled(bool enabled)
    {
        Settings.RecordingEnabled = enabled;
        _message = _recording.Apply(enabled, Settings.RecordingShortcut) ? string.Empty : Strings.Rec_HotkeyFailed;
        _island.SetRecordButton(enabled);
        Change(() => { });
    }

    public void SetRecordingShortcut(HotkeySpec shortcut)
    {
        Settings.RecordingShortcut = shortcut;
        _message = _recording.Apply(Settings.RecordingEnabled, shortcut) ? string.Empty : Strings.Rec_HotkeyFailed;
        _island.SetBarShortcuts(Settings.ScreenshotShortcut.Label, shortcut.Label);
        Change(() => { });
    }

    public void SetRecordingArea(RecordingArea area) => Change(() => Settings.RecordingArea = area);

    public void SetRecordingFps(int fps) => Change(() => Settings.RecordingFps = fps);

    public void SetRecordingCursor(bool enabled) => Change(() => Settings.RecordingCursor = enabled);

    public void SetRecordingCursorHighlight(bool enabled) => Change(() => Settings.RecordingCursorHighlight = enabled);

    public void SetRecordingSystemAudio(bool enabled, string? deviceId) => Change(() =>
    {
        Settings.RecordingSystemAudio = enabled;
        if (deviceId is not null) Settings.RecordingSpeakerDevice = deviceId;
    });

    public void SetRecordingMicrophone(bool enabled, string? deviceId) => Change(() =>
    {
        Settings.RecordingMicrophone = enabled;
        if (deviceId is not null) Settings.RecordingMicrophoneDevice = deviceId;
    });

    public void ChooseRecordingFolder()
    {
        var dialog = new OpenFolderDialog { Title = Strings.Rec_FolderPickTitle, InitialDirectory = RecordingFolder };
        // Only an OK in the dialog changes the folder.
        if (dialog.ShowDialog(_window) == true) Change(() => Settings.RecordingFolder = dialog.FolderName);
    }

    public void OpenRecordingFolder() => Launch(Directory.CreateDirectory(RecordingFolder).FullName);

    public void StartRecording() => _recording.Toggle();

    private string RecordingFolder => Settings.RecordingFolder ?? RecordingController.DefaultFolder;

    private RecordingSettings CurrentRecordingSettings() => new(Settings.RecordingArea, Settings.RecordingFps,
        Settings.RecordingCursor, RecordingFolder, Settings.RecordingMicrophone, Settings.RecordingMicrophoneDevice,
        Settings.RecordingSystemAudio, Settings.RecordingSpeakerDevice, Settings.RecordingCursorHighlight);

    private void SaveRecordingSettings(RecordingSettings recording) => Change(() =>
    {
        Settings.RecordingArea = recording.Area;
        Settings.RecordingFps = recording.FramesPerSecond;
        Settings.RecordingCursor = recording.IncludeCursor;
        Settings.RecordingFolder = recording.Folder;
        Settings.RecordingMicrophone = recording.Microphone;
        Settings.RecordingMicrophoneDevice = recording.MicrophoneDevice;
        Settings.RecordingSystemAudio = recording.SystemAudio;
        Settings.RecordingSpeakerDevice = recording.SpeakerDevice;
        Settings.RecordingCursorHighlight = recording.HighlightCursor;
    });

    // -- clipboard folders --------------------------------------------------

    public void AddClipboardFolder(string name) => Report(TryAddFolder(name));

    public void RenameClipboardFolder(string id, string name) => Report(TryRenameFolder(id, name));

    public void DeleteClipboardFolder(string id)
    {
        // An unknown id changes nothing and saves nothing.
        if (Settings.ClipboardFolders.RemoveAll(folder => folder.Id == id) == 0) return;
        FoldersChanged();
    }

    /// <summary>Adds a folder at once (the window counts the folders right after); the error, or null.</summary>
    private string? TryAddFolder(string name)
    {
        // Trimmed before the checks, so a name of only spaces counts as empty.
        name = name.Trim();
        if (FolderNameError(name, null) is { } error) return error;
        Settings.ClipboardFolders.Add(new ClipboardFolder(Guid.NewGuid().ToString("N"), name));
        FoldersChanged();
        return null;
    }

    private string? TryRenameFolder(string id, string name)
    {
        name = name.Trim();
        var index = Settings.ClipboardFolders.FindIndex(folder => folder.Id == id);
        // An unknown id is ignored, with no error.
        if (index < 0) return null;
        if (FolderNameError(name, id) is { } error) return error;
        Settings.ClipboardFolders[index] = Settings.ClipboardFolders[index] with { Name = name };
        FoldersChanged();
        return null;
    }

    private void ShowFolderError(string? error)
    {
        if (error is not null) _island.ShowFolderError(error);
    }

    private string? FolderNameError(string name, string? id) =>
        name.Length == 0 ? Strings.Folders_ErrorEmpty
        : Settings.ClipboardFolders.Any(folder => folder.Id != id && string.Equals(folder.Name, name, StringComparison.CurrentCultureIgnoreCase))
            ? Strings.Folders_ErrorDuplicate : null;

    private void FoldersChanged()
    {
        _island.SetClipboardFolders(Settings.ClipboardFolders);
        _message = string.Empty;
        Save();
        PushState();
    }

    // -- premium, exit, shared helpers ---------------------------------------

    private void OpenPremium()
    {
        if (_share is not null) _window.ShowAccountPage();
        else Launch(AppInfo.PremiumUrl);
    }

    /// <summary>
    /// Lets the window close for real, stops every service and ends the app. Cancel on the
    /// question about an unsaved PDF keeps the app and the edits.
    /// </summary>
    public async void Exit()
    {
        if (_exiting) return;
        _exiting = true;
        Save();
        // False means the user cancelled. _exiting is reset so Exit can be asked again.
        if (!await _window.CloseForExitAsync().ConfigureAwait(true))
        {
            _exiting = false;
            return;
        }
        // Services are stopped one after another. Shutdown comes only after the last has finished.
        await _island.DisposeAsync().ConfigureAwait(true);
        if (_friends is not null) await _friends.DisposeAsync().ConfigureAwait(true);
        await _recording.DisposeAsync().ConfigureAwait(true);
        _screenshots.Dispose();
        await _companion.DisposeAsync().ConfigureAwait(true);
        await _advertiser.DisposeAsync().ConfigureAwait(true);
        _http.Dispose();
        Application.Current.Shutdown();
    }

    private void Notify(ToastKind kind, string title, string detail)
    {
        // With notifications off, every toast is dropped, including update toasts.
        if (Settings.NotificationsEnabled) _island.ShowToast(kind, title, detail);
    }

    /// <summary>Shows an error on the main window's banner; null clears nothing.</summary>
    private void Report(string? error)
    {
        if (error is null) return;
        _message = error;
        PushState();
    }

    private void Change(Action change)
    {
        change();
        Save();
        PushState();
    }

    private void Save()
    {
        // A failed save is logged, and the settings stay in memory.
        try { Settings.Save(Storage); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.Warn("settings not saved", ex);
        }
    }

    private void Launch(string target)
    {
        // Shell execute opens files, folders and web addresses with their default handler.
        try { Process.Start(new ProcessStartInfo(target) { UseShellExecute = true }); }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            _log.Warn("could not open " + target, ex);
        }
    }

    /// <summary>Hands the window everything it shows, from the settings and the services.</summary>
    private void PushState()
    {
        // Null only while the constructor has not yet made the window.
        if (_window is null) return;
        var folders = Settings.ClipboardFolders.ToList();
        bool autostart;
        try { autostart = _autostart.IsEnabled(); }
        catch (Exception ex) when (ex is UnauthorizedAccessException or System.Security.SecurityException or IOException) { autostart = false; }
        _window.ApplyState(new MainWindowState(
            _companion.Snapshot, _message, autostart, Settings.NotificationsEnabled,
            Settings.MusicIslandEnabled, Settings.ClaudeIslandEnabled, Settings.CodexIslandEnabled, Settings.PetEnabled,
            Settings.ClipboardIslandEnabled, Settings.Theme, Settings.Language, folders,
            Settings.ScreenshotEnabled, Settings.ScreenshotShortcut, Settings.RecordingEnabled, Settings.RecordingShortcut,
            Settings.RecordingArea, Settings.RecordingFps, Settings.RecordingCursor, RecordingFolder, _pairingBusy,
            PetRoam: Settings.PetRoamEnabled, PetMusic: Settings.PetMusicEnabled, PetId: Settings.PetId,
            CrashReporting: _crash.PreferenceEnabled, UsageTracking: _crash.UsageEnabled,
            QuickPaste: Settings.QuickPasteEnabled, LanReceive: Settings.LanReceiveEnabled,
            FolderCounts: folders.ToDictionary(folder => folder.Id, folder => _island.FolderItemCount(folder.Id)),
            IslandLight: Settings.IslandLight, IslandNotch: Settings.IslandNotch, IslandScale: Settings.IslandScale,
            RecordingMicrophone: Settings.RecordingMicrophone, RecordingMicrophoneDevice: Settings.RecordingMicrophoneDevice,
            RecordingSystemAudio: Settings.RecordingSystemAudio, RecordingSpeakerDevice: Settings.RecordingSpeakerDevice,
            RecordingCursorHighlight: Settings.RecordingCursorHighlight, IslandYield: Settings.IslandYield,
            Incense: Settings.IncenseEnabled, IncenseSignedIn: _account.Email is not null,
            IslandInCapture: Settings.IslandInCapture, MusicTheme: Settings.MusicTheme, IslandScreen: Settings.IslandScreen,
            IslandSkin: Settings.IslandSkin, TopBarLyrics: Settings.TopBarLyrics, MusicThemeColors: Settings.MusicThemeColors,
            MusicThemeCoverTones: Settings.MusicThemeCoverTones, CoverArt: _coverArt,
            DeviceBatteries: Settings.DeviceBatteries, BatteryHidden: Settings.BatteryHidden,
            IslandTopBar: Settings.IslandTopBar ?? true, RecordingBusy: _recording.IsBusy));
    }
}
