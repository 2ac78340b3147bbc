namespace MeldeRio.Windows.App.Recording;

/// <summary>What the recording window hands the pipeline: the area, the frame rate, the cursor, the destination and the audio choices.</summary>
/// <param name="Folder">Where the recording is saved.</param>
internal sealed record RecordingSettings(
    RecordingArea Area,
    int FramesPerSecond,
    bool IncludeCursor,
    string Folder,
    bool Microphone = false,
    string? MicrophoneDevice = null,
    bool SystemAudio = true,
    string? SpeakerDevice = null,
    bool HighlightCursor = false);
