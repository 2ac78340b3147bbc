using System;
using System.Collections.Generic;
using MeldeRio.Windows.Core.Storage;
using Sentry;

namespace MeldeRio.Windows.App.Infrastructure;

/**
 * Anonymous usage statistics. Session starts and feature use are recorded as
 * Sentry log events against a random per-device id. The id is kept in a small
 * local file so a device keeps the same id across restarts; if the file cannot
 * be read or written, nothing is recorded. */
internal sealed class UsageTracking
{
    internal const string DeviceIdFile = "usage-device-id";

    /** Maps each event code that is recorded to the feature it counts towards.
     * Codes that are not listed here are not recorded. */
    private static readonly Dictionary<string, string> Features = new(StringComparer.Ordinal)
    {
        ["interpret"] = "interpret",
        ["interpret-after"] = "interpret",
        ["interpret-voice"] = "interpret-voice",
        ["interpret-voice-recognized"] = "interpret-voice",
        ["interpret-voice-named"] = "interpret-voice",
        ["interpret-voice-conversation"] = "interpret-voice-conversation",
        ["interpret-notice"] = "interpret-notice",
        ["interpret-notice-caption"] = "interpret-notice",
        ["spelling-check"] = "spelling-check",
        ["spelling-check-check"] = "spelling-check",
        ["spelling-check-ready"] = "spelling-check",
        ["spelling-check-copy"] = "spelling-check-copy",
    };

    public string? DeviceId { get; }

    private readonly object _sync = new();
    private SentryLog? _approvedLog;

    public UsageTracking(LocalFiles files)
    {
        try
        {
            var existing = files.ReadAllBytesOrNull(DeviceIdFile);
            // A stored id is reused only if it parses as a hyphenated GUID other than all zeros;
            // anything else is replaced by a fresh id.
            if (existing != null && Guid.TryParseExact(System.Text.Encoding.UTF8.GetString(existing), "D", out var parsed)
                && parsed != Guid.Empty)
            {
                DeviceId = parsed.ToString("D");
                return;
            }
            var generated = Guid.NewGuid().ToString("D");
            // The id is written before it is used, so a device that cannot persist it gets no id
            // and records nothing.
            files.WriteAllBytesAtomic(DeviceIdFile, System.Text.Encoding.UTF8.GetBytes(generated));
            DeviceId = generated;
        }
        catch (Exception e) when (e is System.IO.IOException or UnauthorizedAccessException)
        {
            /* Without an id there is nothing to record against, so nothing is recorded. */
        }
    }

    /* One session event per start. */
    public void RecordSession()
        => Record("Usage: session", EventCodes.AppStart, TelemetryFeatures.Session);

    public void RecordActivity(string eventCode)
    {
        // Unlisted codes are ignored silently rather than recorded under a default feature.
        if (Features.TryGetValue(eventCode, out var feature))
        {
            Record("Usage: activity", eventCode, feature);
        }
    }

    /* Logs one usage event. The log configured in the callback is remembered while it
     * is sent, so that Filter lets exactly this log through. */
    private void Record(string message, string eventCode, string feature)
    {
        if (DeviceId == null)
        {
            return;
        }

        // The lock keeps one Record in flight at a time, so _approvedLog always names the single
        // log being sent.
        lock (_sync)
        {
            try
            {
                SentrySdk.Logger.LogInfo(log =>
                {
                    log.SetAttribute("event_code", eventCode);
                    log.SetAttribute("event_category", feature);
                    // Filter runs during LogInfo; remembering this exact instance is what lets it
                    // pass.
                    _approvedLog = log;
                }, message);
            }
            finally
            {
                // Cleared even if logging throws, so a later unrelated log can never match a stale
                // reference.
                _approvedLog = null;
            }
        }
    }

    /* Lets through only the log raised by Record, with its device id attributes set to
     * this device's usage id and the OS and organisation attributes blanked. Every
     * other log is dropped. */
    public SentryLog? Filter(SentryLog log)
    {
        // Reference equality, not content, decides approval: a log from any other caller with
        // identical attributes is still dropped.
        if (!ReferenceEquals(log, _approvedLog) || DeviceId == null)
        {
            return null;
        }
        // Both device id attributes are overwritten with the usage id so neither carries another
        // identifier.
        log.SetAttribute(SentryAttributes.DeviceId, DeviceId);
        log.SetAttribute(SentryAttributes.OtelDeviceId, DeviceId);
        log.SetAttribute(SentryAttributes.OsName, "");
        log.SetAttribute(SentryAttributes.OsVersion, "");
        log.SetAttribute(SentryAttributes.OrganizationId, "");
        return log;
    }
}
