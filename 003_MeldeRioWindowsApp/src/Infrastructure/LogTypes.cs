namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>Log types of the speech queue that crash reporting lets through as breadcrumbs.</summary>
internal static class LogTypes
{
    public const string Queued = "speech.queued";
    public const string Dequeued = "speech.dequeued";
    public const string Paused = "speech.paused";
    public const string Resumed = "speech.resumed";
}
