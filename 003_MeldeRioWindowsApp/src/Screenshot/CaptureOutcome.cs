namespace MeldeRio.Windows.App.Screenshot;

/// <summary>What became of a capture sent to one recipient.</summary>
internal enum CaptureOutcome
{
    Delivered,
    Declined,
    Failed,
}
