using MeldeRio.Windows.Core.Diagnostics;
using Velopack;
using Velopack.Sources;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>
/// Checks the update feed, downloads a newer release with progress and installs it through
/// Velopack (the app restarts into it). The feed's address is the build setting UpdateUrl
/// (environment UPDATE_URL); without one every check answers NotInstalled.
/// </summary>
internal sealed class UpdateController
{
    private const string DismissedFile = "update-dismissed";

    private readonly SemanticVersion _current;
    private readonly ICompanionLog _log;
    private readonly string _dismissedPath;
    private readonly UpdateManager? _manager;
    private UpdateInfo? _available;
    // The version "later" was chosen for ("" for none), read from its file on first need and kept
    // in step by Dismiss.
    private string? _dismissed;

    public UpdateController(SemanticVersion current, string? password, ICompanionLog log, string directory)
    {
        _current = current;
        _log = log;
        _dismissedPath = Path.Combine(directory, DismissedFile);
        if (AppInfo.ReadSetting("UpdateUrl", "UPDATE_URL") is { } feed)
            _manager = new UpdateManager(new SimpleWebSource(feed, new UpdateFeedDownloader(password)));
    }

    public UpdateState State { get; private set; } = new(false, null, null);

    /// <summary>Raised on the thread that made the controller (the download's progress included).</summary>
    public event Action<UpdateState>? Changed;

    /// <summary>The version offered, while one is.</summary>
    public string? AvailableVersion => State.Result is { Outcome: UpdateOutcome.Available } result ? result.LatestVersion : null;

    /// <summary>Whether the user chose "later" for the version now offered.</summary>
    public bool Dismissed => AvailableVersion is { } version && (_dismissed ??= ReadDismissed() ?? string.Empty) == version;

    public async Task CheckAsync()
    {
        if (State.Busy) return;
        if (_manager is not { IsInstalled: true })
        {
            Publish(new UpdateState(false, new UpdateResult(UpdateOutcome.NotInstalled), null));
            return;
        }
        Publish(new UpdateState(true, State.Result, null));
        try
        {
            _available = await _manager.CheckForUpdatesAsync().ConfigureAwait(true);
            var latest = _available?.TargetFullRelease.Version;
            Publish(new UpdateState(false, latest is not null && latest > _current
                ? new UpdateResult(UpdateOutcome.Available, latest.ToString())
                : new UpdateResult(UpdateOutcome.UpToDate), null));
        }
        catch (Exception ex)
        {
            _log.Warn("update check failed", ex);
            Publish(new UpdateState(false, new UpdateResult(UpdateOutcome.Failed), null));
        }
    }

    /// <summary>Downloads the offered release and restarts into it; checks first when nothing is offered yet.</summary>
    public async Task InstallAsync()
    {
        if (State.Busy) return;
        if (_available is null) await CheckAsync().ConfigureAwait(true);
        if (_manager is null || _available is not { } update || AvailableVersion is null) return;
        var offered = State.Result;
        Publish(new UpdateState(true, offered, 0));
        var progress = new Progress<int>(percent => { if (State.Busy) Publish(State with { Progress = percent }); });
        try
        {
            await _manager.DownloadUpdatesAsync(update, ((IProgress<int>)progress).Report).ConfigureAwait(true);
            _log.Info("update downloaded; restarting into it");
            _manager.ApplyUpdatesAndRestart(update);
        }
        catch (Exception ex)
        {
            _log.Warn("update install failed", ex);
            Publish(new UpdateState(false, new UpdateResult(UpdateOutcome.InstallFailed, offered?.LatestVersion), null));
        }
    }

    /// <summary>Remembers "later" for the version offered, so it is not announced again.</summary>
    public void Dismiss()
    {
        if (AvailableVersion is not { } version) return;
        try
        {
            File.WriteAllText(_dismissedPath, version);
            _dismissed = version;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { _log.Warn("update dismissal not saved", ex); }
    }

    private string? ReadDismissed()
    {
        try { return File.Exists(_dismissedPath) ? File.ReadAllText(_dismissedPath).Trim() : null; }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
    }

    private void Publish(UpdateState state)
    {
        State = state;
        Changed?.Invoke(state);
    }
}
