using MeldeRio.Windows.App.Recording;

namespace MeldeRio.Windows.App.Island;

/// <summary>What the recorder window is showing, and how to read its live elapsed time.</summary>
/// <remarks><see cref="Elapsed"/> is a delegate rather than a value, so the window reads the current elapsed time
/// each time it refreshes; it is null while no recorder exists (setup, countdown, after a stop).</remarks>
internal readonly record struct RecordingUi( RecordingPhase Phase, DateTimeOffset CountdownEnds, TimeSpan CountdownLength,
	Func<TimeSpan>? Elapsed, bool Paused, RecordingAudio? Audio = null, RecordingSetupUi? Setup = null );
