/*
 * Writes timestamped log lines to a single file in the given directory, and also passes each event
 * to crash reporting as a breadcrumb, with Info events additionally recorded as usage. Info, Warn
 * and Error all go through Write, which formats the line outside the lock, then under the lock
 * rolls the file over if needed and appends. IO and access-denied failures while writing are
 * swallowed, so such logging failures never reach callers.
 */
using System.Globalization;
using MeldeRio.Windows.Core.Diagnostics;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>The install-wide companion log: one file, agent-readable, ~1 MB, rolling.</summary>
internal sealed class FileCompanionLog : ICompanionLog
{
    /// <summary>
    /// The size check runs before appending, so the file can pass this limit by one line, and a
    /// file of exactly this size does not roll.
    /// </summary>
    private const long MaxBytes = 1024 * 1024;
    private readonly string path;
    private readonly CrashReporting? reporting;
    /// <summary>
    /// Keeps the size check, the move and the append together so two writers cannot both roll the
    /// file or interleave a half-rolled state.
    /// </summary>
    private readonly object sync = new();

    public FileCompanionLog(string directory, CrashReporting? reporting = null)
    {
        Directory.CreateDirectory(directory);
        path = Path.Combine(directory, Log.CurrentFile);
        this.reporting = reporting;
    }

    public void Info(string eventCode) => Write(Log.Info, eventCode);

    public void Warn(string eventCode, Exception? exception = null) => Write(Log.Warn, eventCode, exception);

    public void Error(string eventCode, Exception? exception = null) => Write(Log.Error, eventCode, exception);

    private void Write(string level, string eventCode, Exception? exception = null)
    {
        // Every line becomes the crash report's trail — including the feature usage behind Info-level events.
        reporting?.AddBreadcrumb(eventCode, level == Log.Error ? Sentry.BreadcrumbLevel.Error
            : level == Log.Warn ? Sentry.BreadcrumbLevel.Warning : Sentry.BreadcrumbLevel.Info);
        if (level == Log.Info)
            reporting?.RecordUsage(eventCode);
        // UtcNow with the K specifier renders the offset as Z, and the invariant culture keeps the
        // format the same whatever the UI language.
        string line = string.Create(CultureInfo.InvariantCulture,
            $"{DateTimeOffset.UtcNow:yyyy-MM-ddTHH:mm:ss.fffK} {level} {eventCode}") +
            (exception is null ? "" : string.Create(CultureInfo.InvariantCulture, $" {exception.GetType().Name} hr={exception.HResult} at={exception.TargetSite?.DeclaringType?.Name}.{exception.TargetSite?.Name} msg={exception.Message}"));
        lock (sync)
        {
            try
            {
                var info = new FileInfo(path);
                // Only one previous file is kept, because overwrite replaces any older .1, so disk
                // use stays near twice the limit.
                if (info.Exists && info.Length > MaxBytes)
                    File.Move(path, path + ".1", overwrite: true);
                File.AppendAllText(path, line + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>The log file's name and the level words its lines start with.</summary>
    private static class Log
    {
        public const string CurrentFile = "melderio.log";
        public const string Info = "INFO";
        public const string Warn = "WARN";
        public const string Error = "ERROR";
    }
}
