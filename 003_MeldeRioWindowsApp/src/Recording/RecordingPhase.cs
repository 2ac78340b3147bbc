namespace MeldeRio.Windows.App.Recording;

/// <summary>Where a recording session stands. None is also the state a stop returns to at once.</summary>
internal enum RecordingPhase
{
    None,
    Setup,
    Countdown,
    Recording,
}
