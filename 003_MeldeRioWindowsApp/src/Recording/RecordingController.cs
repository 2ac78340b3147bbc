using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Screenshot;
using MeldeRio.Windows.Core.Diagnostics;

namespace MeldeRio.Windows.App.Recording;

/// <summary>
/// Screen recording, orchestrated end to end. A hotkey toggle drives a small state machine:
/// None → Setup (pick a recording area, the microphone and system audio) → a 3-second countdown → Recording →
/// None when the user stops it. A region recording is outlined by a frame that closes whenever the phase
/// returns to <see cref="RecordingPhase.None"/>.
/// </summary>
internal sealed class RecordingController : IAsyncDisposable
{
    /// <summary>How long the countdown runs before recording actually starts.</summary>
    public static readonly TimeSpan CountdownLength = TimeSpan.FromSeconds(3);

    private readonly ICompanionLog _log;
    private readonly Func<RecordingSettings> _settings;
    private readonly Action<RecordingSettings> _save;
    private readonly Action<string, string> _notify;
    private readonly Action<RecordingUi> _publish;
    private readonly HotkeyListener _hotkey = new();

    private RecordingPhase _phase;
    private bool _picking;
    private CancellationTokenSource? _countdown;
    private ScreenRecorder? _recorder;
    private RecordingFrame? _frame;
    private RecordingAudio? _audio;
    private RecordingArea _area;

    public RecordingController(
        ICompanionLog log,
        Func<RecordingSettings> settings,
        Action<RecordingSettings> save,
        Action<string, string> notify,
        Action<RecordingUi> publish)
    {
        _log = log;
        _settings = settings;
        _save = save;
        _notify = notify;
        _publish = publish;
        _hotkey.Pressed += Toggle;
    }

    /// <summary>Raised when the phase or the region picking state changes.</summary>
    public event Action? Changed;

    /// <summary>Raised with the path of a finished recording.</summary>
    public event Action<string>? Saved;

    /// <summary>The current phase.</summary>
    public RecordingPhase Phase => _phase;

    /// <summary>True while a session or a region pick is in progress.</summary>
    public bool IsBusy => _phase is not RecordingPhase.None || _picking;

    /// <summary>The default folder for recordings, under the user's Videos folder.</summary>
    public static string DefaultFolder =>
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyVideos), "MeldeRio");

    /// <summary>
    /// Registers or removes the global recording shortcut, returning whether it took.
    /// </summary>
    public bool Apply(bool enabled, HotkeySpec shortcut)
    {
        if (!enabled)
        {
            // Turning the shortcut off always counts as applied.
            _hotkey.Unregister();
            return true;
        }

        bool applied = _hotkey.TryRegister(shortcut);
        if (!applied)
        {
            _log.Warn(CompanionStrings.Log_HotkeyUnavailable);
        }

        return applied;
    }

    /// <summary>Starts setup, or moves the session on a step. Wired to the hotkey and the tray menu.</summary>
    public void Toggle()
    {
        switch (_phase)
        {
            case RecordingPhase.None:
                OpenSetup();
                break;
            case RecordingPhase.Setup:
            {
                _ = StartAsync();
                break;
            }
            case RecordingPhase.Countdown:
            {
                CancelCountdown();
                break;
            }
            case RecordingPhase.Recording:
            {
                _ = StopAsync();
                break;
            }
        }
    }

    /// <summary>Opens the Setup panel with the saved area and audio choices.</summary>
    public void OpenSetup()
    {
        if (IsBusy)
        {
            return;
        }

        RecordingSettings settings = _settings();
        _area = settings.Area;
        _audio = new RecordingAudio(
            settings.Microphone,
            settings.MicrophoneDevice,
            settings.SystemAudio,
            settings.SpeakerDevice);
        _audio.Changed += OnAudioChanged;
        SetPhase(RecordingPhase.Setup);
    }

    /// <summary>Leaves Setup without recording.</summary>
    public void CancelSetup()
    {
        if (_phase is RecordingPhase.Setup)
        {
            CloseAudio();
            SetPhase(RecordingPhase.None);
        }
    }

    /// <summary>
    /// The Setup panel's area choice; saves it and re-publishes the panel.
    /// </summary>
    private void PickArea(RecordingArea area)
    {
        if (_phase is RecordingPhase.Setup && area != _area)
        {
            _area = area;
            SaveChoices();
            Publish();
        }
    }

    private void OnAudioChanged()
    {
        SaveChoices();
        Publish();
    }

    /// <summary>Re-publishes the setup panel after something outside this controller changed what it shows.
    /// A no-op anywhere but Setup, so calling it unconditionally is safe.</summary>
    public void RefreshSetup()
    {
        if (_phase is RecordingPhase.Setup)
        {
            Publish();
        }
    }

    private void SetHighlightCursor(bool enabled)
    {
        if (_phase is RecordingPhase.Setup)
        {
            // This is saved straight to settings rather than to a field, so the panel reads the
            // new value back through _settings when it publishes.
            _save(_settings() with { HighlightCursor = enabled });
            Publish();
        }
    }

    private void SaveChoices()
    {
        RecordingAudio? audio = _audio;
        if (audio is null)
        {
            return;
        }

        RecordingSettings current = _settings();
        _save(current with
        {
            Area = _area,
            Microphone = audio.MicWanted,
            MicrophoneDevice = audio.Mic?.Id ?? current.MicrophoneDevice,
            SystemAudio = audio.SystemOn,
            SpeakerDevice = audio.Speaker?.Id ?? current.SpeakerDevice,
        });
    }

    private async Task StartAsync()
    {
        // A hotkey press and the panel's start action can both call this method, so a second call
        // finds the phase already changed and returns.
        if (_phase is not RecordingPhase.Setup)
        {
            // Setup has already closed.
            return;
        }

        RecordingSettings settings = _settings();

        Int32Rect area;
        if (_area is RecordingArea.Region)
        {
            // Dropping to None hides the Setup panel while the overlay is up, and _picking keeps
            // IsBusy true so the hotkey or OpenSetup cannot start a second session during the
            // pick.
            _picking = true;
            SetPhase(RecordingPhase.None);
            try
            {
                Int32Rect? picked = await PickRegionAsync();
                // A null result means the pick was cancelled or the screen capture failed; the
                // phase is already None, so only the audio needs closing.
                if (picked is not { } chosen)
                {
                    CloseAudio();
                    return;
                }

                area = chosen;
            }
            finally
            {
                // Runs on every exit from the pick, including cancel, so IsBusy clears and
                // listeners see the change even though the phase was already None.
                _picking = false;
                Changed?.Invoke();
            }
        }
        else
        {
            // The primary screen.
            area = new Int32Rect(0, 0, NativeMethods.GetSystemMetrics(0), NativeMethods.GetSystemMetrics(1));
        }

        // Refused when too small once rounded down to even dimensions.
        if ((area.Width & ~1) < 16 || (area.Height & ~1) < 16)
        {
            CloseAudio();
            SetPhase(RecordingPhase.None);
            _notify(Strings.Rec_FailedTitle, Strings.Rec_TooSmall);
            return;
        }

        if (_area is RecordingArea.Region)
        {
            _frame = new RecordingFrame(area);
            // _recorder is still null during the countdown, so moves made before recording starts
            // are dropped here and picked up by the MoveTo after StartAsync.
            _frame.AreaChanged += moved => _recorder?.MoveTo(moved);
        }

        if (!await CountDownAsync())
        {
            CloseAudio();
            return;
        }

        ScreenRecorder recorder = new(
            new RecordingOptions(
                _frame?.Area ?? area,
                settings.FramesPerSecond,
                settings.IncludeCursor,
                settings.Folder,
                _audio,
                settings.HighlightCursor));
        try
        {
            await recorder.StartAsync();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or
                                     InvalidOperationException or System.ComponentModel.Win32Exception or
                                     System.Runtime.InteropServices.COMException or ArgumentException)
        {
            _log.Error(CompanionStrings.Log_RecordStartFailed, ex);
            await recorder.DisposeAsync();
            CloseAudio();
            SetPhase(RecordingPhase.None);
            _notify(Strings.Rec_FailedTitle, Strings.Rec_StartFailed);
            return;
        }

        // The recorder is published only after StartAsync succeeds, so a failed start never leaves
        // a half-built recorder in _recorder.
        _recorder = recorder;
        // Catches up on any move that happened between building the options and assigning
        // _recorder.
        if (_frame is { } frame)
        {
            recorder.MoveTo(frame.Area);
        }

        SetPhase(RecordingPhase.Recording);
        _log.Info(CompanionStrings.Log_RecordStarted);
        _ = WatchAsync(recorder);
    }

    /// <summary>
    /// Pauses the recording in progress, or resumes a paused one.
    /// </summary>
    public void TogglePause()
    {
        if (_phase is not RecordingPhase.Recording || _recorder is not { } recorder)
        {
            return;
        }

        if (recorder.IsPaused)
        {
            recorder.Resume();
        }
        else
        {
            recorder.Pause();
        }

        Publish();
    }

    /// <summary>
    /// Stops the countdown before it runs out; <see cref="CountDownAsync"/> then returns to nothing.
    /// </summary>
    public void CancelCountdown() => _countdown?.Cancel();

    public async Task StopAsync()
    {
        if (_phase is not RecordingPhase.Recording || _recorder is not { } recorder)
        {
            return;
        }

        // Clearing _recorder before awaiting makes a second Stop return early, and it makes
        // WatchAsync see the session as no longer current so it does not reset the phase or
        // dispose the audio again.
        _recorder = null;
        RecordingAudio? audio = DetachAudio();
        SetPhase(RecordingPhase.None);
        try
        {
            string path = await recorder.StopAsync();
            _log.Info(CompanionStrings.Log_RecordStopped);
            _notify(Strings.Rec_SavedTitle, Path.GetFileName(path));
            Saved?.Invoke(path);
            ShowInExplorer(path);
        }
        catch (Exception ex)
            when (ex is IOException or InvalidOperationException or TimeoutException or
                   System.Runtime.InteropServices.COMException)
        {
            _log.Error(CompanionStrings.Log_RecordStopFailed, ex);
            _notify(Strings.Rec_FailedTitle, Strings.Rec_StopFailed);
        }
        finally
        {
            await recorder.DisposeAsync();
            // The audio is disposed after the recorder, since the recorder was given this audio in
            // its options.
            audio?.Dispose();
        }
    }

    /// <summary>
    /// Opens Explorer with the finished recording selected; a failure is only logged.
    /// </summary>
    private void ShowInExplorer(string path)
    {
        try
        {
            Process.Start(new ProcessStartInfo(AppPaths.ExplorerPath, "/select,\"" + path + "\"")
            {
                UseShellExecute = true,
            });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            _log.Warn(CompanionStrings.Log_RecordShowInExplorerFailed, ex);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // The setup is cancelled first and the countdown after that; an active recording is
        // stopped so the file is finalised before the hotkey is released.
        CancelSetup();
        CancelCountdown();
        if (_phase is RecordingPhase.Recording)
        {
            await StopAsync();
        }

        _hotkey.Dispose();
    }

    /// <summary>
    /// Runs the countdown phase. Returns false when the countdown is cancelled, after returning to nothing.
    /// </summary>
    private async Task<bool> CountDownAsync()
    {
        // The field lets CancelCountdown reach this source; it is cleared in the finally block so
        // a later cancel does nothing once the countdown is over.
        CancellationTokenSource cts = _countdown = new CancellationTokenSource();
        SetPhase(RecordingPhase.Countdown, DateTimeOffset.UtcNow + CountdownLength);
        try
        {
            await Task.Delay(CountdownLength, cts.Token);
            return true;
        }
        catch (OperationCanceledException)
        {
            // On cancel the phase goes back to None here, which also closes any region frame; the
            // caller then only has to close the audio.
            SetPhase(RecordingPhase.None);
            return false;
        }
        finally
        {
            _countdown = null;
            cts.Dispose();
        }
    }

    /// <summary>
    /// Waits for the recorder to end on its own, reports why, and cleans up the session if it is still current.
    /// </summary>
    private async Task WatchAsync(ScreenRecorder recorder)
    {
        try
        {
            await recorder.Ended;
            string? reason = recorder.EndReason;
            if (reason is not null)
            {
                _log.Warn(CompanionStrings.Log_RecordEnded(reason));
                _notify(Strings.Rec_FailedTitle, reason);
            }
        }
        catch (Exception ex) when (ex is IOException or InvalidOperationException or TimeoutException or
                                   System.Runtime.InteropServices.COMException)
        {
            _log.Error(CompanionStrings.Log_RecordWatchFailed, ex);
        }
        finally
        {
            RecordingAudio? audio = null;
            // Cleans up only when this recorder is still current; after StopAsync, or after a
            // newer session has started, _recorder no longer refers to it and that state is left
            // alone.
            if (ReferenceEquals(_recorder, recorder))
            {
                _recorder = null;
                audio = DetachAudio();
                SetPhase(RecordingPhase.None);
            }

            // The recorder is disposed whether or not this session was still current, so it gets
            // disposed by both this path and StopAsync.
            await recorder.DisposeAsync();
            audio?.Dispose();
        }
    }

    // Rubber-band region picking over the captured screens: the overlay's callback completes the Task this
    // method returns.
    private Task<Int32Rect?> PickRegionAsync()
    {
        TaskCompletionSource<Int32Rect?> completion = new();

        IReadOnlyList<ScreenSnapshot> snapshots;
        try
        {
            snapshots = ScreenCapture.CaptureScreens();
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException or
                                     ArgumentException or OutOfMemoryException or
                                     System.Runtime.InteropServices.ExternalException)
        {
            _log.Error(CompanionStrings.Log_RecordCaptureFailed, ex);
            _notify(Strings.Rec_FailedTitle, Strings.Shot_CaptureFailed);
            // Returns a task that has already completed with null, so the caller treats a failed
            // capture the same way as a cancelled pick.
            completion.SetResult(null);
            return completion.Task;
        }

        ScreenshotPreferences preferences = new();
        CaptureOverlayWindow.ShowAll(
            snapshots,
            snapshot => new CaptureOverlayWindow(snapshot, null, preferences, area => completion.TrySetResult(area)));
        return completion.Task;
    }

    private void CloseAudio() => DetachAudio()?.Dispose();

    private RecordingAudio? DetachAudio()
    {
        RecordingAudio? audio = _audio;
        if (audio is not null)
        {
            audio.Changed -= OnAudioChanged;
            _audio = null;
        }

        return audio;
    }

    private void SetPhase(RecordingPhase phase, DateTimeOffset? countdownEnds = null)
    {
        _phase = phase;
        // Every return to None closes the region frame, which is why the error and cancel paths
        // never close it themselves.
        if (phase is RecordingPhase.None)
        {
            _frame?.Close();
            _frame = null;
        }

        Publish(countdownEnds);
        Changed?.Invoke();
    }

    /// <summary>
    /// Pushes the current state to the island. <paramref name="countdownEnds"/> is the only field that is not
    /// derived from the controller's own state; it comes in from <c>SetPhase</c>.
    /// </summary>
    private void Publish(DateTimeOffset? countdownEnds = null)
    {
        ScreenRecorder? recorder = _recorder;
        RecordingSettings settings = _settings();
        _publish(new RecordingUi(
            _phase,
            countdownEnds ?? DateTimeOffset.MinValue,
            CountdownLength,
            recorder is null ? null : () => recorder.Elapsed,
            recorder?.IsPaused ?? false,
            _phase is RecordingPhase.Setup or RecordingPhase.Recording ? _audio : null,
            _phase is RecordingPhase.Setup
                ? new RecordingSetupUi(_area, PickArea, () => _ = StartAsync(), CancelSetup,
                                       settings.IncludeCursor, settings.HighlightCursor, SetHighlightCursor)
                : null));
    }
}
