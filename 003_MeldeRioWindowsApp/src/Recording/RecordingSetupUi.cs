namespace MeldeRio.Windows.App.Recording;

/// <summary>Everything the island needs to show the recording setup panel: the area picker, the two cursor
/// options, and the start/cancel actions.</summary>
internal sealed record RecordingSetupUi(
    RecordingArea Area,
    Action<RecordingArea> PickArea,
    Action Start,
    Action Cancel,
    bool IncludeCursor,
    bool HighlightCursor,
    Action<bool> SetHighlightCursor);
