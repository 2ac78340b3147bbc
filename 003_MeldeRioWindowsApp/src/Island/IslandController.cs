using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Media;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Island;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

/// <summary>Wires the island together: lifecycle, tracker, pipe server and watcher.
/// Agents (Claude, Codex) are enabled individually; the pipe server runs while any
/// is enabled. New agents only need their installer added to
/// <see cref="CreateInstallers"/>.</summary>
internal sealed class IslandController : IAsyncDisposable
{
    // GA_ROOTOWNER: follows the owner chain up to the real top-level window.
    // GetParent stops at owned windows, which fails silently for Electron apps
    // like Codex where the handle from the hook descends from the window we
    // must activate — the window never comes forward and Codex just beeps.
    private const uint GaRootOwner = 3;

    [DllImport("user32.dll")] private static extern nint GetForegroundWindow();
    [DllImport("user32.dll")] private static extern nint GetAncestor(nint window, uint flags);

    public void ShowToast(ToastKind kind, string title, string detail)
        => _window?.ShowToast(kind, title, detail);

    public void ShowInviteResult(bool copied) => _window?.ShowInviteResult(copied);

    public void ShowSticker(StickerSender from, string pet, string face, int count = 1)
        => _window?.ShowSticker(from, pet, face, count);

    public void ReceiveNudge(StickerSender from, string pet) => _window?.ReceiveNudge(from, pet);

    public void ShowVisit(GardenVisit visit) => _window?.ShowVisit(visit);

    public event Action<string>? GardenVisitRequested;

    /// <summary>Asks whoever owns the cloud connection to nudge a friend.</summary>
    public event Action<string>? NudgeRequested;

    public void OnNudgeAnswer(FriendsMessage message) => _window?.OnNudgeAnswer(message);

    public void OnComments(FriendsMessage message) => _window?.OnComments(message);

    public void SetAway(bool away) => _window?.SetAway(away);

    public void DropStickers(string uid) => _window?.DropStickers(uid);

    public void SetFriends(FriendsState state)
    {
        _friendsState = state;
        _window?.SetFriends(state);
    }

    public IPhotoStatuses? Photos
    {
        get => _photos;
        set
        {
            _photos = value;
            if (_window is not null) { _window.Photos = value; }
        }
    }

    /// <summary>Forwards a code-share ticket or status to the island so its
    /// screenshot shelf can drop it into the right sender thread.</summary>
    public void OnPhotoCode(PhotoCodeProgress progress) => _window?.OnPhotoCode(progress);

    public void OnFriendsAnswer(FriendsMessage message) => _window?.OnFriendsAnswer(message);

    /// <summary>A sticker flicked at a friend, or at everyone ("" for all), and
    /// which face to use. The application signs it in and sends it.</summary>
    public event Action<string, string>? StickerSendRequested;

    public event Action<string>? StatusRequested;

    public event Action? FriendsSettingsRequested;

    public event Action? AccountRequested;

    public event Action? InviteRequested;

    public event Action<bool>? FriendsWatched;

    /// <summary>Every new status has been seen: the buddy's cue is done.</summary>
    public event Action? StatusesSeen;

    /// <summary>A friend is to be sent this file, specifically: the shelf
    /// opens on their sender thread.</summary>
    public event Action<string, string>? FriendFileSendRequested;

    /// <summary>Your own phone is to be sent this file: ReceivePhoneInbox has
    /// already signed the transfer up as to us.</summary>
    public event Action<string>? PhoneFileSendRequested;

    public void SetLanAvatar(string avatar)
    {
        _lanAvatar = avatar;
        if (_lanFiles is not null) { _lanFiles.Avatar = avatar; }
    }

    public void ReceiveFileOffer(MeldeRio.Windows.Core.Lan.LanFileOffer offer)
        => _window?.ReceiveLanOffer(offer);

    public IReadOnlyList<MeldeRio.Windows.App.Screenshot.CaptureRecipient> CaptureRecipients()
        => _window?.CaptureRecipients() ?? Array.Empty<MeldeRio.Windows.App.Screenshot.CaptureRecipient>();

    /// <summary>
    /// Defaults to true when there is no window, so callers are not told to sign in only because
    /// the island has not opened yet.
    /// </summary>
    public bool CaptureSignedIn => _window?.CaptureSignedIn ?? true;

    /// <summary>Opens the application's picture editor with the picture, and
    /// passes the result on; the unedited picture is left as it was. Set by the
    /// application; called on the UI thread.</summary>
    public Action<System.Windows.Media.Imaging.BitmapSource,
        Action<System.Windows.Media.Imaging.BitmapSource>>? PictureEditor { get; set; }

    public void SendCapture(string path,
        IReadOnlyList<MeldeRio.Windows.App.Screenshot.CaptureRecipient> to)
    {
        // With no window there is nowhere to send the capture, so its temporary folder is removed
        // instead of being left in place.
        if (_window is not null) { _window.SendCapture(path, to); return; }
        IslandWindow.DeleteCaptureFolder(path);
    }

    public bool ShareFile(string path)
    {
        // If there is no window or it refuses the file, the capture folder is deleted here, since
        // nothing else will clean it up.
        if (_window?.ShareFile(path) == true) { return true; }
        IslandWindow.DeleteCaptureFolder(path);
        return false;
    }

    internal IslandWindow? Window => _window;

    /// <summary>Fires on a genuinely new cover. The island keeps its own storage
    /// so closing it does not take it; the application also keeps one so opening
    /// the island later has something to show before anything is played.</summary>
    public event Action<System.Windows.Media.Imaging.BitmapSource>? ArtworkChanged;

    /// <summary>Remembers which screen the bar is on; fires when the user moves
    /// it so the application can keep the choice across runs.</summary>
    public event Action<string>? ScreenChosen;

    public void SetScreen(string screen)
    {
        _screen = screen;
        if (_window is not null) { _window.ScreenName = screen; }
    }

    public MeldeRio.Windows.App.Garden.WaterGarden Garden { get; }

    public int FolderItemCount(string folderId)
        => _history.CountIn(folderId) + _notes.CountIn(folderId);

    private readonly AgentSessionTracker _tracker = new(TimeProvider.System);
    private readonly HashSet<string> _activeAgents = new(StringComparer.Ordinal);
    private readonly ClipboardHistory _history = new();
    private Task _persist = Task.CompletedTask;
    private readonly LowBatteryAlerts _lowBattery = new();
    private bool _batteriesOn = true;
    private HashSet<string> _batteryHidden = new(StringComparer.Ordinal);
    private IReadOnlyList<BluetoothBattery> _shownBatteries = Array.Empty<BluetoothBattery>();
    private bool _lanReceive = true;
    private bool _quickPasteEnabled = true;
    private bool _petEnabled = true;
    private string _musicTheme = OptionsFile.DefaultMusicTheme;
    private string _skin = OptionsFile.DefaultSkin;
    private string _musicColors = OptionsFile.DefaultMusicColors;
    private double _scale = IslandWindow.ScaleFor(Infrastructure.AppSettings.DefaultIslandScale);
    private bool _petRoamEnabled = true;
    private bool _petMusicEnabled = true;
    private bool _screenshotButton = true;
    private bool _recordButton = true;
    private bool _stripLyrics = true;
    private bool _topBar = true;

    public IslandController(
        IReadOnlyDictionary<string, AgentHookInstaller> installers,
        ClipboardBundleStore bundles, NoteBook notes,
        MeldeRio.Windows.App.Bookmarks.BookmarkBook bookmarks, MeldeRio.Windows.App.Garden.WaterGarden garden,
        ICompanionLog log, Dispatcher dispatcher)
    {
        Garden = garden;
        // The garden, notes and bookmarks are loaded before any window can attach them, so the
        // first page shown is already filled in.
        garden.Load();
        _installers = installers;
        _bundles = bundles;
        _notes = notes;
        notes.Load();
        _bookmarks = bookmarks;
        bookmarks.Load();
        _log = log;
        // Every change to the saved set is written to its own file straight
        // away, so quitting later cannot lose it. Writes run one at a time in
        // the order the user made them: a copy made just before quitting must
        // not be overtaken by the delete of a different one (two writes to the
        // same file still do not overlap, but nothing stops them interleaving).
        _history.SavedChanged += entry =>
            Persist(store => store.Save(entry));
        _history.SavedRemoved += id =>
            Persist(store => store.Delete(id));
        _focuser = new SessionFocuser(log);
        _dispatcher = dispatcher;
        Batteries = new BluetoothBatteryMonitor(dispatcher, log);
        Batteries.Changed += OnBatteriesChanged;

        _foregroundTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(400), DispatcherPriority.Background,
            (_, _) => HandBackForegroundRequests(), dispatcher);
        _pruneTimer = new DispatcherTimer(TimeSpan.FromMinutes(1), DispatcherPriority.Background,
            (_, _) => _tracker.PruneNow(), dispatcher);
        // This constructor starts a timer straight away: both wait until an agent is enabled.
        _foregroundTimer.Stop();
        _pruneTimer.Stop();
        // Tracker events can arrive off the UI thread (from the pipe server), so the work is
        // marshalled to the dispatcher before the window or the foreground timer is touched.
        _tracker.Changed += _ => _dispatcher.BeginInvoke(() =>
        {
            // Checked before the window is updated, so a prompt whose terminal is already in front
            // is handed back straight away and never needs the timer's first tick.
            HandBackForegroundRequests();
            _window?.Update(_tracker.Snapshot);
        });
    }

    public bool IsMusicRunning => _media is not null;

    public bool IsClipboardRunning => _clipboard is not null;

    public event Action<string>? FolderCreateRequested;
    public event Action<string, string>? FolderRenameRequested;
    public event Action<string>? FolderDeleteRequested;

    public void ShowFolderError(string message) => _window?.ShowFolderError(message);
    public event Action? PremiumRequested;

    public void SetShare(MeldeRio.Windows.Core.Share.ShareClient? share)
    {
        _share = share;
        if (_window is not null) { _window.Share = share; }
    }

    public event Action? ScreenshotRequested;

    public event Action? SettingsRequested;
    public event Func<string, IReadOnlyList<string>, bool, bool>? ToolsRequested;
    public event Action? ToolsWindowRequested;
    public event Action? RecordRequested;
    public event Action? RecordingStopRequested;
    public event Action? RecordingPauseToggled;
    public event Action? CountdownCancelled;

    public void Localize() => _window?.Localize();

    public event Action? UpdateRequested;
    public event Action? UpdateDismissed;
    public void SetUpdate(string? version, int? progress = null, bool failed = false)
    {
        _updateVersion = version;
        _updateProgress = progress;
        _updateFailed = failed;
        _window?.SetUpdate(version, progress, failed);
    }

    /// <summary>Brings the island up (if needed) and shows the update notice;
    /// true when there is a window to show it in. Called when an update turns
    /// up after the island is already running, since nothing else would show it.</summary>
    public bool AnnounceUpdate() => _windowStarted && _window?.NotifyUpdate() == true;

    public void SetRecordButton(bool enabled)
    {
        _recordButton = enabled;
        if (_window is not null) { _window.RecordButtonEnabled = enabled; }
    }

    public void SetRecording(RecordingUi? ui)
    {
        _recording = ui;
        RefreshWindow();
        _window?.SetRecording(ui);
    }

    /// <summary>The application's folder list, for clipboard and notes page
    /// assignments, renames and deletions. The application owns the list; both
    /// trays read the same one.</summary>
    public void SetClipboardFolders(IEnumerable<MeldeRio.Windows.App.Clipboard.ClipboardFolder> folders)
    {
        // Copied into a list once, so a lazy sequence is not run twice and both trays get the same
        // folders.
        var list = folders.ToList();
        _history.SetFolders(list);
        _notes.SetFolders(list);
    }

    public void SetScreenshotButton(bool enabled)
    {
        _screenshotButton = enabled;
        if (_window is not null) { _window.ScreenshotButtonEnabled = enabled; }
    }

    public void SetBarShortcuts(string screenshot, string record)
    {
        _barKeys = (screenshot, record);
        _window?.SetBarShortcuts(screenshot, record);
    }

    public void SetStripLyrics(bool enabled)
    {
        _stripLyrics = enabled;
        if (_window is not null) { _window.StripLyricsEnabled = enabled; }
    }

    public void SetNotch(bool notch)
    {
        _notch = notch;
        if (_window is not null) { _window.Notch = notch; }
        // Whether the battery strip exists depends on the notch and top-bar settings, so changing
        // either one re-filters the batteries.
        PushBatteries();
    }

    public void SetLight(bool light)
    {
        _light = light;
        if (_window is not null) { _window.Light = light; }
    }

    public void SetScale(int percent)
    {
        _scale = IslandWindow.ScaleFor(percent);
        if (_window is not null) { _window.Scale = _scale; }
    }

    public void ShowGarden() => _window?.ShowGarden();

    public void ShowGardenGround() => _window?.ShowGardenGround();

    public void SetIncense(bool enabled, Uri shareOrigin)
    {
        _incenseEnabled = enabled;
        _shareOrigin = shareOrigin;
        if (_window is not null)
        {
            _window.ShareOrigin = shareOrigin;
            _window.IncenseEnabled = enabled;
        }
    }

    public void SetPetEnabled(bool enabled)
    {
        _petEnabled = enabled;
        if (_window is not null) { _window.PetEnabled = enabled; }
    }

    public void SetYield(bool enabled)
    {
        _yield = enabled;
        if (_window is not null) { _window.YieldEnabled = enabled; }
    }

    public void SetTopBar(bool enabled)
    {
        _topBar = enabled;
        if (_window is not null) { _window.TopBarEnabled = enabled; }
        PushBatteries();
    }

    public void SetShowInCapture(bool enabled)
    {
        _showInCapture = enabled;
        if (_window is not null) { _window.ShowInCapture = enabled; }
    }

    public void SetPetRoam(bool enabled)
    {
        _petRoamEnabled = enabled;
        if (_window is not null) { _window.PetRoamEnabled = enabled; }
    }

    public void SetMusicTheme(string id)
    {
        _musicTheme = id;
        if (_window is not null) { _window.MusicTheme = id; }
    }

    public void SetMusicColors(string source)
    {
        _musicColors = source;
        if (_window is not null) { _window.MusicColorSource = source; }
    }

    public void SetSkin(string id)
    {
        _skin = id;
        if (_window is not null) { _window.Skin = id; }
    }

    public void SetPetMusic(bool enabled)
    {
        _petMusicEnabled = enabled;
        if (_window is not null) { _window.PetMusicEnabled = enabled; }
    }

    public void SetLanReceive(bool enabled)
    {
        _lanReceive = enabled;
        if (_lanFiles is not null) { _lanFiles.Receiving = enabled; }
    }

    public void SetQuickPaste(bool enabled)
    {
        _quickPasteEnabled = enabled;
        SyncQuickPaste();
    }

    private void SyncQuickPaste()
    {
        if (_quickPasteEnabled && _clipboard is not null)
        {
            // ??= keeps one QuickPaste per running clipboard, so calling this again while it is on
            // does not create a second one.
            _quickPaste ??= new QuickPaste(_history, _clipboard, _dispatcher);
            return;
        }
        // Cleared before Dispose, so nothing reading _quickPaste during disposal can reach the
        // object being torn down.
        var quickPaste = _quickPaste;
        if (quickPaste is not null) { _quickPaste = null; quickPaste.Dispose(); }
    }

    public void EnableClipboard()
    {
        if (IsClipboardRunning) { return; }
        var monitor = new ClipboardMonitor(_dispatcher, _history, _log, TimeProvider.System);
        monitor.Start();
        // Start can fail without throwing; in that case the monitor is dropped and the controller
        // stays in the off state, so a later call can try again.
        if (!monitor.IsRunning) { return; }
        _clipboard = monitor;
        SyncQuickPaste();
        MeldeRio.Windows.App.Clipboard.ClipboardTransfer.CleanDragFiles(TimeProvider.System);
        RefreshWindow();
        _window?.AttachClipboard(_history, monitor);
        // Fire-and-forget: the load runs on the thread pool and any IO failure is logged inside
        // RestoreBundlesAsync, so nothing awaits this task.
        _ = RestoreBundlesAsync(monitor);
    }

    /// <summary>Reads the saved bundles off the UI thread and puts them back in
    /// the list, in their original order. Started after Start() so the file
    /// syncs see the persisted set as existing and do not write it back out.</summary>
    private async Task RestoreBundlesAsync(ClipboardMonitor monitor)
    {
        IReadOnlyList<ClipboardEntry> saved;
        try
        {
            // Chained after _persist so the load waits for every queued save and delete; reading
            // while one is still running could restore a half-written file or one just deleted.
            saved = await _persist.ContinueWith(
                _ => _bundles.LoadAll(),
                CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default)
                .ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.Warn("Could not restore the saved clipboard bundles.", ex);
            return;
        }
        // Toggled off while the files were being read: do not revive them.
        if (ReferenceEquals(_clipboard, monitor)) { _history.Restore(saved); }
    }

    /// <summary>Queues one write after every earlier one, so the files always
    /// end up matching the in-memory set rather than whichever write the OS
    /// scheduled last.</summary>
    private void Persist(Action<ClipboardBundleStore> work)
        => _persist = _persist.ContinueWith(_ =>
        {
            try
            {
                work(_bundles);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                or System.Security.Cryptography.CryptographicException)
            {
                // AV scanners and cloud-sync folders hold files open; the
                // decrypt of a half-written file is the usual third cause.
                _log.Warn("Could not save a clipboard history bundle.", ex);
                // Runs on the thread pool, so the failure notice is posted to the UI thread before
                // touching the window.
                _dispatcher.BeginInvoke(() => _window?.NotifyBundleSaveFailed());
            }
        }, CancellationToken.None, TaskContinuationOptions.None, TaskScheduler.Default);

    public void DisableClipboard()
    {
        // The field is cleared first, so IsClipboardRunning is already false and a restore still
        // in flight sees a different monitor and throws its result away.
        var monitor = _clipboard;
        if (monitor is null) { return; }
        _clipboard = null;
        SyncQuickPaste();
        _window?.DetachClipboard();
        monitor.Dispose();
        // Clears only the in-memory list; the saved bundle files stay on disk, so they can be
        // loaded again when the clipboard is turned back on.
        _history.Clear();
        MeldeRio.Windows.App.Clipboard.ClipboardTransfer.CleanDragFiles(TimeProvider.System);
        RefreshWindow();
        _log.Info("Clipboard history disabled (privacy opt-out).");
    }

    /// <summary>True when that agent's island hooks are enabled (its session
    /// are shown on the island).</summary>
    public bool IsAgentRunning(string agent) => _activeAgents.Contains(agent);

    public static IReadOnlyDictionary<string, AgentHookInstaller> CreateInstallers()
    {
        string hookScript = Path.Combine(AppContext.BaseDirectory, "Win", "melderio-island-hook.ps1");
        return new Dictionary<string, AgentHookInstaller>
        {
            [AgentIds.Claude] = new(HookTarget.Claude(), hookScript, TimeProvider.System),
            [AgentIds.Codex] = new(HookTarget.Codex(), hookScript, TimeProvider.System),
        };
    }

    /// <summary>Enables an agent's island (hooks and pipe server). Returns an
    /// error message for the user, or null on success.</summary>
    public string? EnableAgent(string agent)
    {
        if (_activeAgents.Contains(agent)) { return null; }
        // Indexing throws KeyNotFoundException for an agent not in CreateInstallers; callers must
        // pass one of its keys.
        var installer = _installers[agent];
        try
        {
            // Install runs only when the hook is missing, so enabling an agent that is already
            // hooked does not rewrite its settings file.
            if (installer.GetState() != HookInstallState.Installed)
            {
                installer.Install();
                _log.Info($"{agent} notch hook installed.");
            }
        }
        catch (HookInstallException ex)
        {
            _log.Error($"{agent} notch hook failed to install.", ex);
            return Strings.Format(Strings.Island_Error_SettingsUnreadable, installer.Target.SettingsPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.Error($"{agent} notch hook failed to install.", ex);
            return Strings.Island_Error_Generic;
        }

        // Only one server runs however many agents are on. If it fails to start the agent is not
        // added, but a hook installed just above stays in place.
        if (_server is null)
        {
            var server = new IslandPipeServer(IslandProtocol.PipeName(), _tracker, _log);
            try { server.Start(); }
            catch (IOException ex)
            {
                _log.Error(
                "another process already serves the island pipe; sessions will not appear here until it closes", ex);
                // Start throws IOException when the pipe name is already taken, which happens when
                // another instance is running, so the user is told it is in use.
                return Strings.Island_Error_PipeInUse;
            }
            _server = server;
        }
        _activeAgents.Add(agent);
        _pruneTimer.Start();
        _log.Info($"{agent} notch enabled.");
        RefreshWindow();
        return null;
    }

    /// <summary>Disables an agent: its island stops and, when asked, its hooks are removed.</summary>
    public async Task<string?> DisableAgentAsync(string agent, bool removeHooks)
    {
        _activeAgents.Remove(agent);
        // The pipe server is shared by all agents, so it stops only when the last enabled one is
        // removed.
        if (_activeAgents.Count == 0) { await StopServerAsync().ConfigureAwait(true); }
        RefreshWindow();

        if (!removeHooks) { return null; }
        var installer = _installers[agent];
        try
        {
            installer.Uninstall();
            _log.Info($"{agent} notch hook removed.");
            return null;
        }
        catch (HookInstallException ex)
        {
            _log.Error($"{agent} notch hook failed to remove.", ex);
            return Strings.Format(Strings.Island_Error_SettingsUnreadable, installer.Target.SettingsPath);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            _log.Error($"{agent} notch hook failed to remove.", ex);
            return Strings.Island_Error_Generic;
        }
    }

    public async Task EnableMusicAsync()
    {
        if (IsMusicRunning) { return; }
        var media = new MediaSessionWatcher(_dispatcher, _log);
        media.Changed += music =>
        {
            _window?.Update(music);
            var art = music?.Artwork;
            // ReferenceEquals keeps ArtworkChanged from firing on every media update that carries
            // the same bitmap; only a new bitmap instance counts as a new cover.
            if (art is not null && !ReferenceEquals(art, _lastArt))
            {
                _lastArt = art;
                ArtworkChanged?.Invoke(art);
            }
        };
        // Set before StartAsync so IsMusicRunning is already true, and a second call made while
        // the first is still awaiting returns instead of starting another watcher.
        _media = media;
        RefreshWindow();
        await media.StartAsync().ConfigureAwait(true);
        _log.Info("music island enabled.");
    }

    public async Task DisableMusicAsync()
    {
        var media = _media;
        if (media is not null)
        {
            _media = null;
            // Disposed before the window is cleared, so no late Changed callback can put music
            // back on the island after it has been blanked.
            await media.DisposeAsync().ConfigureAwait(true);
            _window?.Update((NowPlaying?)null);
            _log.Info("music island disabled.");
        }
        RefreshWindow();
    }

    public async ValueTask DisposeAsync()
    {
        // Emptied first so the server is stopped no matter how many agents were on, without
        // calling DisableAgentAsync for each one.
        _activeAgents.Clear();
        await StopServerAsync().ConfigureAwait(true);
        await DisableMusicAsync().ConfigureAwait(true);
        // Runs before the wait below so the final writes queued by clearing the history are
        // included in what is waited for.
        DisableClipboard();
        // Let any in-flight save finish, so quitting cannot truncate a file mid-write.
        // Bounded: if the disk is wedged the application must still exit.
        try { await _persist.WaitAsync(TimeSpan.FromSeconds(5)).ConfigureAwait(true); }
        catch (TimeoutException ex)
        {
            _log.Warn("A clipboard history bundle had not finished saving when the island stopped.", ex);
        }
        _connectivity?.Dispose();
        _connectivity = null;
        Batteries.Dispose();
        if (_lanFiles is { } lan) { _lanFiles = null; await lan.DisposeAsync().ConfigureAwait(true); }
        // Every inbox watcher still running stops here, the replaced and the phone ones too.
        _inbox = null;
        foreach (var watcher in _inboxes) { await watcher.DisposeAsync().ConfigureAwait(true); }
        _inboxes.Clear();
        _window?.Close();
        _window = null;
    }

    private async Task StopServerAsync()
    {
        _foregroundTimer.Stop();
        _pruneTimer.Stop();
        // Any requests still waiting are released before the pipe closes, so hooks blocked on an
        // answer are not left hanging when the island stops.
        _tracker.ReleaseAll();
        var server = _server;
        if (server is not null)
        {
            _server = null;
            await server.DisposeAsync().ConfigureAwait(true);
            // Cleared only when a server was actually running; with no server the window's
            // snapshot is already empty.
            _window?.Update(IslandSnapshot.Empty);
            _log.Info("all island notches disabled.");
        }
    }

    private void RefreshWindow()
    {
        // The window is built and started once per controller; after that each setter pushes its
        // own change and this becomes a no-op. It is never restarted after DisposeAsync closes it.
        if (_windowStarted) { return; }
        // Every Set* method stores its value in a field even when there is no window, and
        // CreateWindow copies those fields in, so settings made before start are not lost.
        _window ??= CreateWindow();
        StartConnectivity();
        StartLanFiles();
        _window.AttachNotes(_notes);
        _window.AttachBookmarks(_bookmarks);
        _window.AttachGarden(Garden);
        if (_clipboard is { } clipboard) { _window.AttachClipboard(_history, clipboard); }
        _window.Update(_tracker.Snapshot);
        _window.Update(_media?.Current);
        // The stored recording, update, tracker and media state is replayed here because their
        // setters could only send to a window that did not exist yet.
        _window.SetRecording(_recording);
        _window.SetUpdate(_updateVersion, _updateProgress, _updateFailed);
        _window.Start();
        _windowStarted = true;
    }

    /// <summary>Shows the island straight away, without waiting for the first
    /// mouse move; a no-op once it is up.</summary>
    public void Start() => RefreshWindow();

    // Foreground-based queue advance. The moment the user brings a session's
    // terminal to the front, the matching prompt is resolved here, without
    // touching the terminal itself, so the agent gets the answer the instant
    // the request is handed back rather than after the user has clicked
    // through the terminal's own prompt. Covers every path to the screen:
    // Esc pressed inside the terminal, Alt+Tab, the taskbar, clicking an
    // island notch.
    private readonly SessionFocuser _focuser;
    private readonly Dispatcher _dispatcher;

    private void HandBackForegroundRequests()
    {
        var snapshot = _tracker.Snapshot;
        // With nothing pending the 400 ms poll has no work, so it stops itself; the tracker's
        // Changed handler calls back in here and restarts it when a new request arrives.
        if (snapshot.Pending.Count == 0)
        {
            _foregroundTimer.Stop();
            return;
        }
        // Keep polling while anything is pending: switching windows raises no event here, so the
        // foreground has to be sampled, at most about 400 ms late.
        _foregroundTimer.Start();
        // Codex prompts travel the fire-and-forget channel and are always
        // answered in the terminal; handing one back here would permanently
        // stop the real hook from prompting (see CodexStopWatcher).
        var codexSessions = snapshot.Sessions
            .Where(s => s.Agent == AgentIds.Codex)
            .Select(s => s.Id).ToHashSet();
        // Compare root owners, not raw handles: the hook's HostWindow and the foreground handle
        // can be different windows in the same owner chain, and both must be walked up by
        // GA_ROOTOWNER before they can be compared.
        long foreground = GetAncestor(GetForegroundWindow(), GaRootOwner).ToInt64();
        foreach (var request in snapshot.Pending)
        {
            // A HostWindow of 0 means the hook reported no terminal window, so there is nothing on
            // screen to match it against; Codex sessions are skipped for the reason given above.
            if (request.HostWindow == 0 || codexSessions.Contains(request.SessionId)) { continue; }
            if (GetAncestor(new IntPtr(request.HostWindow), GaRootOwner).ToInt64() != foreground) { continue; }
            _log.Info("foreground: handing pending permission back to terminal");
            // Pass hands the request back to the terminal rather than allowing or denying it, so
            // the user then answers in the terminal they just brought forward.
            _tracker.Resolve(request.RequestId, PermissionReply.Pass);
        }
    }

    private void StartConnectivity()
    {
        if (_connectivity is not null) { return; }
        var monitor = new ConnectivityMonitor(_dispatcher, _log);
        monitor.Changed += change => _window?.NotifyConnectivity(change);
        _connectivity = monitor;
        monitor.Start();
        // Bluetooth scanning starts together with the window's other monitors, so nothing is
        // scanned before the island opens.
        Batteries.Start();
    }

    // Batteries: shown in the gap either side of the notch, left and right.
    // The full monitor lives here so the settings window can ask for a fresh
    // scan while the island is running; without the island nothing scans.
    public BluetoothBatteryMonitor Batteries { get; }

    public event Action? BatterySettingsRequested;

    public void SetBatterySettings(bool on, IEnumerable<string> hidden)
    {
        _batteriesOn = on;
        _batteryHidden = new HashSet<string>(hidden, StringComparer.Ordinal);
        PushBatteries();
    }

    private void OnBatteriesChanged()
    {
        _log.Info("bluetooth: " +
            string.Join(' ', Batteries.Devices.Select(d => $"{d.Kind}={d.Percent}{(d.Connected ? "%" : "%(not connected)")}")));
        PushBatteries();
    }

    private void PushBatteries()
    {
        // Only connected, visible devices: a charge left on a keyboard no
        // longer attached should not sit on the bar until the Bluetooth
        // radio gets around to dropping it.
        var next = (_batteriesOn && IslandWindow.HasStrip(_notch, _topBar))
            ? Batteries.Devices.Where(d => d.Connected && !_batteryHidden.Contains(d.Id)).ToList()
            : new List<BluetoothBattery>();
        // SequenceEqual compares the devices one by one, so the window is only updated when what
        // is on the bar actually changes; low-battery checks still run every time.
        if (!next.SequenceEqual(_shownBatteries))
        {
            _shownBatteries = next;
            _window?.SetBatteries(next);
        }

        // Given the visible list, so hidden or disconnected devices never raise a low-battery
        // toast; LowBatteryAlerts decides which ones are due.
        foreach (var low in _lowBattery.Due(next))
        {
            _log.Info($"battery low: {low.Kind}={low.Percent}");
            _window?.ShowLowBattery(low);
        }
    }

    // LAN file transfer: a small web service the application owns and the
    // island shows offers for, so it starts here once the island window
    // exists. Code-share with the user's own phone needs none of this: that
    // path is cloud, so there is no pairing step, no port, and no service.
    private void StartLanFiles()
    {
        // Needs the window, because offers and peer changes are shown there; the ports are fixed,
        // so a second instance fails to bind and ends up in the catch below.
        if (_lanFiles is not null || _window is null) { return; }
        var service = new MeldeRio.Windows.Core.Lan.LanFileService(
            Environment.MachineName,
            name => MeldeRio.Windows.App.Share.FileTransfer.FreePath(
                MeldeRio.Windows.App.Share.FileTransfer.DownloadsFolder(), name),
            _log, 47293, 47294)
        { Receiving = _lanReceive, Avatar = _lanAvatar };
        // Service events may come from network threads, so they are posted to the dispatcher
        // before the window is touched.
        service.PeersChanged += () => _dispatcher.BeginInvoke(
            () => _window?.LanPeersChanged());
        service.OfferReceived += offer => _dispatcher.BeginInvoke(
            () => _window?.ReceiveLanOffer(offer));
        try
        {
            service.Start();
        }
        catch (Exception ex) when (ex is
            System.Net.Sockets.SocketException or
            System.Security.Cryptography.CryptographicException)
        {
            // The service could not open (port in use, or this Windows has no
            // usable LAN certificate backend): say so once on the log, leave
            // _lanFiles null so sends short-circuit, and do not tear the rest
            // of the island down with it. A toast would follow every start on
            // machines where this never works.
            _log.Warn("LAN file transfer could not start.", ex);
            // Not awaited: startup already failed and only partial resources need releasing, so
            // the island should not wait on it.
            _ = service.DisposeAsync();
            return;
        }
        _lanFiles = service;
        _window.LanFiles = service;
    }

    /// <summary>The one inbox for code-share: opened on first use. Expiry is
    /// all the distinction it draws: a ticket from a few minutes ago may
    /// still be the ticket in the user's phone, while an old one certainly
    /// is not.</summary>
    private async Task<MeldeRio.Windows.Core.Share.Inbox> OpenInboxAsync()
    {
        var existing = _inbox;
        // An inbox is reused only while it has more than a minute left. For example, one that
        // expires in 30 s is replaced, so a ticket cannot run out while the phone is still using
        // it.
        if (existing is not null
            && existing.Inbox.ExpiresAt - DateTimeOffset.UtcNow
                > TimeSpan.FromMinutes(1))
        {
            return existing.Inbox;
        }
        // Without a signed-in share client there is no way to open an inbox, so this throws
        // ShareException with the not-signed-in message instead of returning null.
        var share = _share ?? throw new MeldeRio.Windows.Core.Share.ShareException(
            MeldeRio.Windows.App.Resources.Strings.Share_Error_NotSignedIn);
        var inbox = await share.OpenInboxAsync(
            Environment.MachineName, CancellationToken.None).ConfigureAwait(true);
        var watcher = new MeldeRio.Windows.Core.Share.InboxWatcher(
            share, inbox,
            name => MeldeRio.Windows.App.Share.FileTransfer.FreePath(
                MeldeRio.Windows.App.Share.FileTransfer.DownloadsFolder(), name),
            MeldeRio.Windows.App.Resources.Strings.Inbox_SomeDevice, _log);
        watcher.OfferReceived += offer => _dispatcher.BeginInvoke(
            () => _window?.ReceiveLanOffer(offer));
        watcher.Uploading += from => _dispatcher.BeginInvoke(
            () => _window?.InboxUploading(from));
        watcher.Start();
        // Only the latest watcher is reused; when a new inbox replaces an expiring one, the old
        // watcher keeps running until its inbox lapses (or DisposeAsync), as the phone may still
        // hold its ticket.
        _inbox = watcher;
        _inboxes.Add(watcher);
        _log.Info("code-share inbox opened");
        return inbox;
    }

    /// <summary>A send-to-phone that has no inbox yet opens one here, taken
    /// only from a signed-in channel; both ends sign in with the same
    /// account, so the one that knows nothing (the phone) can be told.</summary>
    public void ReceivePhoneInbox(string id)
    {
        var share = _share;
        if (share is null) { return; }
        // The expiry is set to now, so OpenInboxAsync would never reuse this inbox. The watcher is
        // not kept in _inbox; it stops when the inbox lapses, or in DisposeAsync.
        var inbox = new MeldeRio.Windows.Core.Share.Inbox(
            id, new Uri("https://share.example/inbox"),
            DateTimeOffset.UtcNow);
        var watcher = new MeldeRio.Windows.Core.Share.InboxWatcher(
            share, inbox,
            name => MeldeRio.Windows.App.Share.FileTransfer.FreePath(
                MeldeRio.Windows.App.Share.FileTransfer.DownloadsFolder(), name),
            MeldeRio.Windows.App.Resources.Strings.Inbox_SomeDevice, _log,
            fromPhone: true);
        watcher.OfferReceived += offer => _dispatcher.BeginInvoke(
            () => _window?.ReceiveLanOffer(offer));
        watcher.Start();
        _inboxes.Add(watcher);
        _log.Info("code-share inbox opened for our own phone");
    }

    private IslandWindow CreateWindow()
    {
        var window = new IslandWindow
        {
            Notch = _notch,
            Light = _light,
            TopBarEnabled = _topBar,
            YieldEnabled = _yield,
            ShowInCapture = _showInCapture,
            Scale = _scale,
            ScreenName = _screen,
            PetEnabled = _petEnabled,
            PetRoamEnabled = _petRoamEnabled,
            PetMusicEnabled = _petMusicEnabled,
            ScreenshotButtonEnabled = _screenshotButton,
            RecordButtonEnabled = _recordButton,
            Share = _share,
            PictureEditor = (picture, edited) => PictureEditor?.Invoke(picture, edited),
            Log = _log,
            OpenInbox = OpenInboxAsync,
            ShareOrigin = _shareOrigin,
            IncenseEnabled = _incenseEnabled,
            MusicTheme = _musicTheme,
            MusicColorSource = _musicColors,
            Skin = _skin,
        };
        window.SetBarShortcuts(_barKeys.Screenshot, _barKeys.Record);
        window.StripLyricsEnabled = _stripLyrics;
        window.ScreenChosen += screen =>
        {
            // Only a real change is passed on, so choosing the same screen again does not make the
            // application save the setting.
            if (screen != _screen) { _screen = screen; ScreenChosen?.Invoke(screen); }
        };
        window.UpdateRequested += () => UpdateRequested?.Invoke();
        window.UpdateDismissed += () => UpdateDismissed?.Invoke();
        window.DecisionMade += (requestId, reply) =>
        {
            // A null reply means the terminal handled it; any decision other than Allow or Deny is
            // logged the same way.
            _log.Info(reply is null ? "island: terminal handled" :
                reply.Answers is not null ? "island: answered" :
                reply.Decision == PermissionDecision.Allow ? "island: allowed"
                    : reply.Decision == PermissionDecision.Deny ? "island: denied" : "island: terminal handled");
            // A null reply is passed on to the tracker unchanged.
            _tracker.Resolve(requestId, reply);
        };
        window.FolderCreateRequested += name => FolderCreateRequested?.Invoke(name);
        window.FolderRenameRequested += (id, name) => FolderRenameRequested?.Invoke(id, name);
        window.FolderDeleteRequested += id => FolderDeleteRequested?.Invoke(id);
        window.PremiumRequested += () => PremiumRequested?.Invoke();
        window.SetFriends(_friendsState);
        window.Photos = _photos;
        window.StickerSendRequested += (to, face) => StickerSendRequested?.Invoke(to, face);
        window.StatusRequested += text => StatusRequested?.Invoke(text);
        window.FriendsSettingsRequested += () => FriendsSettingsRequested?.Invoke();
        window.AccountRequested += () => AccountRequested?.Invoke();
        window.InviteRequested += () => InviteRequested?.Invoke();
        window.FriendsWatched += on => FriendsWatched?.Invoke(on);
        window.StatusesSeen += () => StatusesSeen?.Invoke();
        window.GardenVisitRequested += uid => GardenVisitRequested?.Invoke(uid);
        window.NudgeRequested += uid => NudgeRequested?.Invoke(uid);
        window.FriendFileSendRequested += (to, code) => FriendFileSendRequested?.Invoke(to, code);
        window.PhoneFileSendRequested += code => PhoneFileSendRequested?.Invoke(code);
        window.ScreenshotRequested += () => ScreenshotRequested?.Invoke();
        window.ToolsRequested += (id, files, start) =>
            ToolsRequested?.Invoke(id, files, start) ?? true;
        window.ToolsWindowRequested += () => ToolsWindowRequested?.Invoke();
        window.SettingsRequested += () => SettingsRequested?.Invoke();
        window.BatterySettingsRequested += () => BatterySettingsRequested?.Invoke();
        window.SetBatteries(_shownBatteries);
        window.ActivityCompleted += _log.Info;
        window.RecordRequested += () => RecordRequested?.Invoke();
        window.RecordingStopRequested += () => RecordingStopRequested?.Invoke();
        window.RecordingPauseToggled += () => RecordingPauseToggled?.Invoke();
        window.CountdownCancelled += () => CountdownCancelled?.Invoke();
        window.SessionActivated += _focuser.Focus;
        window.SessionDismissed += id => _tracker.RemoveSession(id);
        window.MediaCommandRequested += command =>
        {
            // The command tasks are not awaited; when music is off each branch yields a completed
            // task, so a button press does nothing.
            _ = command switch
            {
                MediaCommand.Previous => _media?.PreviousAsync() ?? Task.CompletedTask,
                MediaCommand.Next => _media?.NextAsync() ?? Task.CompletedTask,
                _ => _media?.TogglePlayPauseAsync() ?? Task.CompletedTask
            };
        };
        return window;
    }

    private readonly IReadOnlyDictionary<string, AgentHookInstaller> _installers;
    private readonly ClipboardBundleStore _bundles;
    private readonly ICompanionLog _log;
    private readonly DispatcherTimer _foregroundTimer;
    private readonly DispatcherTimer _pruneTimer;
    private IslandPipeServer? _server;
    private MediaSessionWatcher? _media;
    private ConnectivityMonitor? _connectivity;
    private MeldeRio.Windows.Core.Lan.LanFileService? _lanFiles;
    private MeldeRio.Windows.Core.Share.InboxWatcher? _inbox;
    private readonly List<MeldeRio.Windows.Core.Share.InboxWatcher> _inboxes = new();
    private string? _lanAvatar;
    private ClipboardMonitor? _clipboard;
    private QuickPaste? _quickPaste;
    private IslandWindow? _window;
    private FriendsState _friendsState;
    private IPhotoStatuses? _photos;
    private bool _windowStarted;
    private bool _incenseEnabled;
    private System.Windows.Media.Imaging.BitmapSource? _lastArt;
    private Uri? _shareOrigin;
    private bool _notch;
    private bool _light;
    private string? _screen;
    private RecordingUi? _recording;
    private string? _updateVersion;
    private int? _updateProgress;
    private readonly NoteBook _notes;
    private readonly MeldeRio.Windows.App.Bookmarks.BookmarkBook _bookmarks;
    private MeldeRio.Windows.Core.Share.ShareClient? _share;
    private bool _updateFailed;
    private (string Screenshot, string Record) _barKeys;
    private bool _yield;
    private bool _showInCapture;
}
