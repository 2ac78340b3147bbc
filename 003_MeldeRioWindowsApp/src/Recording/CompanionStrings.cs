namespace MeldeRio.Windows.App.Recording;

/// <summary>The event codes the recorder writes to the log. Codes, not sentences: a log carries no user content.</summary>
internal static class CompanionStrings
{
    public const string Log_HotkeyUnavailable = "record.hotkey_unavailable";
    public const string Log_RecordStartFailed = "record.start_failed";
    public const string Log_RecordStarted = "record.started";
    public const string Log_RecordStopped = "record.stopped";
    public const string Log_RecordStopFailed = "record.stop_failed";
    public const string Log_RecordShowInExplorerFailed = "record.show_in_explorer_failed";
    public const string Log_RecordWatchFailed = "record.watch_failed";
    public const string Log_RecordCaptureFailed = "record.capture_failed";

    public static string Log_RecordEnded(string reason) => "record.ended: " + reason;
}
