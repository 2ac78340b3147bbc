namespace MeldeRio.Windows.App.Screenshot;

/// <summary>How a save from the capture editor ended.</summary>
internal enum SaveOutcome
{
    Saved,
    Cancelled,
    Failed,
}
