using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

/// <summary>The screen-recording views: setup card, countdown and the recording pill.</summary>
internal sealed partial class IslandWindow
{
    /// <summary>What the recorder shows now; null once nothing is being recorded.</summary>
    public void SetRecording(RecordingUi? ui)
    {
        // The reference checks move the Changed handler only when the audio object really changes,
        // so passing the same object again neither drops the subscription nor adds a second one.
        if (_recording?.Audio is { } before && !ReferenceEquals(before, ui?.Audio)) before.Changed -= OnRecordingAudioChanged;
        if (ui?.Audio is { } audio && !ReferenceEquals(audio, _recording?.Audio)) audio.Changed += OnRecordingAudioChanged;
        _recording = ui;
        _recordingPhase = ui?.Phase ?? RecordingPhase.None;
        // The setup card needs all three: the Setup phase, an audio object and a setup model; any
        // other state clears the card.
        if (ui is { Phase: RecordingPhase.Setup, Audio: { } setupAudio, Setup: { } setup })
        {
            if (_recordSetup is null)
            {
                _recordSetup = new RecordSetupPanel();
                // A height change re-renders only while the setup view is showing, so an
                // off-screen card does not reshape the island.
                _recordSetup.HeightChanged += () => { if (_view == IslandView.RecordSetup) Render(); };
                RecordSetupView.Content = _recordSetup;
            }
            _recordSetup.Show(setupAudio, setup);
        }
        else
        {
            _recordSetup?.Clear();
        }
        UpdateRecordingTexts();
        Render();
    }

    /// <summary>
    /// Posts the update to the window's dispatcher, so it runs on the UI thread whichever thread
    /// raised Changed.
    /// </summary>
    private void OnRecordingAudioChanged() => Dispatcher.BeginInvoke(UpdateRecordingTexts);

    /// <summary>The countdown number and arc, the elapsed time, the pause glyph and the two mute buttons.</summary>
    private void UpdateRecordingTexts()
    {
        // The labels are set before the early return, so they stay current even when nothing is
        // recording.
        RecordButton.ToolTip = Strings.Island_Record;
        AutomationProperties.SetName(RecordButton, Strings.Island_Record);
        RecStopButton.ToolTip = Strings.Rec_Stop;
        AutomationProperties.SetName(CountdownView, Strings.Rec_CancelCountdown);
        if (_recording is not { } ui) return;
        var now = DateTimeOffset.UtcNow;
        if (ui.Phase == RecordingPhase.Countdown)
        {
            var left = ui.CountdownEnds - now;
            // Rounds up and never shows below 1: with 2.3 s left it shows 3, and at or past the
            // end it shows 1 rather than 0.
            CountdownNumber.Text = Math.Max(1, (int)Math.Ceiling(left.TotalSeconds)).ToString();
            // This is the share of the countdown still left, clamped to 0..1. A zero length gives
            // 0 instead of dividing by zero. With 1.5 s left of 3 s, part is 0.5 and the arc
            // opacity is 0.65.
            var part = ui.CountdownLength > TimeSpan.Zero ? Math.Clamp(left / ui.CountdownLength, 0, 1) : 0;
            CountdownArc.Opacity = 0.3 + 0.7 * part;
        }
        if (ui.Elapsed is { } clock)
        {
            var elapsed = clock();
            // Under an hour it shows m:ss, such as 5:07; from one hour on it shows h:mm:ss, such
            // as 1:02:03.
            RecTime.Text = elapsed.TotalHours >= 1 ? elapsed.ToString(@"h\:mm\:ss") : elapsed.ToString(@"m\:ss");
        }
        RecDot.Opacity = ui.Paused ? 0.4 : 1;
        var pause = ui.Paused ? Strings.Rec_Resume : Strings.Rec_Pause;
        RecPauseGlyph.Data = Icons.Get(ui.Paused ? Icons.Play : Icons.Pause);
        RecPauseButton.ToolTip = pause;
        AutomationProperties.SetName(RecPauseButton, pause);
        // Both mute buttons are hidden together when the recording has no audio object.
        RecSysButton.Visibility = RecMicButton.Visibility = Visible(ui.Audio is not null);
        if (ui.Audio is { } audio)
        {
            SetToggleButton(RecSysButton, RecSysGlyph, audio.SystemOn,
                audio.SystemOn ? IslandPlayer.UnmutedGeometry : IslandPlayer.MutedGeometry,
                audio.SystemOn ? Strings.Rec_MuteSystem : Strings.Rec_UnmuteSystem);
            SetToggleButton(RecMicButton, RecMicGlyph, audio.MicOn, audio.MicOn ? MicGlyph : MicOffGlyph,
                audio.MicOn ? Strings.Rec_MuteMic : Strings.Rec_UnmuteMic);
        }
    }

    /// <summary>The microphone, and the microphone struck through, as path data.</summary>
    private const string MicGlyph = "M 8,2 A 2,2 0 0 1 10,4 V 8 A 2,2 0 0 1 6,8 V 4 A 2,2 0 0 1 8,2 Z M 4,8 A 4,4 0 0 0 12,8 M 8,12 V 14";
    /// <summary>
    /// Adds a diagonal stroke across the same 16-unit box as the microphone.
    /// </summary>
    private const string MicOffGlyph = MicGlyph + " M 3,3 L 13,13";

    private void OnRecordClick(object sender, RoutedEventArgs e)
    {
        // The island hides before the request goes out.
        HideIsland(IslandOutcome.None);
        RecordRequested?.Invoke();
    }

    private void OnRecStop(object sender, RoutedEventArgs e) => RecordingStopRequested?.Invoke();

    private void OnRecPause(object sender, RoutedEventArgs e) => RecordingPauseToggled?.Invoke();

    private void OnRecSysMute(object sender, RoutedEventArgs e)
    {
        if (_recording?.Audio is not { } audio) return;
        audio.SetSystem(!audio.SystemOn);
        // Refreshes at once, without waiting for the audio object's Changed event.
        UpdateRecordingTexts();
    }

    private void OnRecMicMute(object sender, RoutedEventArgs e)
    {
        if (_recording?.Audio is not { } audio) return;
        // The next state comes from MicWanted, while the glyph follows MicOn.
        audio.SetMic(!audio.MicWanted);
        UpdateRecordingTexts();
    }

    private void OnCountdownClick(object sender, MouseButtonEventArgs e)
    {
        // Outside the countdown the click stays unhandled and passes on.
        if (_recordingPhase != RecordingPhase.Countdown) return;
        e.Handled = true;
        CountdownCancelled?.Invoke();
    }
}
