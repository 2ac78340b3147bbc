/*
 * Reports crashes, usage activity and user feedback to a Sentry DSN, gated by two separate
 * consents: crash reporting and usage tracking. Each consent is off when an opt-out marker file
 * exists in local storage, and changing a consent tears down the SDK, deletes the on-disk report
 * cache and starts it again. Start initialises the global SDK only for an absolute HTTPS DSN, or
 * plain HTTP on loopback. Every outgoing request passes through a handler that is cancelled on
 * revocation. Crash events and breadcrumbs are rebuilt from scratch and may carry only
 * allow-listed event codes, trimmed stacks and basic runtime data. Feedback goes through its own
 * short-lived client.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.InteropServices;

using MeldeRio.Windows.Core.Storage;

using Sentry;

namespace MeldeRio.Windows.App.Infrastructure;

internal sealed class CrashReporting : IDisposable
{
    private readonly LocalFiles _files;
    private readonly string _dsn;
    private readonly Func<HttpMessageHandler>? _httpHandlerFactory;
    private IDisposable? _sdk;
    /// <summary>
    /// Volatile because the SDK callbacks below read these flags, and they may run on other threads
    /// than the one calling SetEnabled or SetUsageEnabled.
    /// </summary>
    private volatile bool _enabled;
    private volatile bool _usageEnabled;
    /// <summary>
    /// Cancelled whenever consent changes or the instance is disposed, which aborts any upload
    /// still in flight through ConsentHandler.
    /// </summary>
    private CancellationTokenSource? _stopSending;
    private UsageTracking? _usage;
    /// <summary>
    /// Keeps RecordSession to at most once per instance, since Start runs again after every consent
    /// change.
    /// </summary>
    private bool _sessionRecorded;

    internal const int MaxFeedbackLength = 2000;
    internal const string OptOutFile = "crash-reporting-disabled";
    internal const string UsageOptOutFile = "usage-tracking-disabled";
    internal const string CacheFolder = "crash-reports";
    private const string RecoveredTag = "melderio.recovered";
    /// <summary>
    /// If the assembly has no informational version attribute, the null suffix concatenates as
    /// empty and the release is just the prefix.
    /// </summary>
    internal static string Release { get; } =
        "MeldeRio.Windows@" + typeof(CrashReporting).Assembly.GetCustomAttribute
                                <System.Reflection.AssemblyInformationalVersionAttribute>()
                                   ?.InformationalVersion;
    /// <summary>
    /// Each of the 17 base codes is joined with each of the 5 suffixes, giving 85 codes such as
    /// "&lt;code&gt;.open" and "&lt;code&gt;.double-open", plus the 2 window codes. Lookups are
    /// ordinal, so they are case-sensitive.
    /// </summary>
    private static readonly HashSet<string> OfficeEventCodes = new[]
    {
        MeldeRioEvent.OfficePreviewContentShown, MeldeRioEvent.OfficeToolLaunched, MeldeRioEvent.OfficeSpreadsheetContentShown,
        MeldeRioEvent.OfficeDocumentContentShown, MeldeRioEvent.OfficeInputReceived, MeldeRioEvent.OfficeErrorCleared,
        MeldeRioEvent.OfficeDocumentSaved, MeldeRioEvent.OfficeDocumentAutoSaveCompleted, MeldeRioEvent.OfficePreviewLayoutCompleted,
        MeldeRioEvent.OfficePreviewContentRenderCompleted, MeldeRioEvent.OfficePreviewDocumentLoadCompleted,
        MeldeRioEvent.OfficeDocumentAutoSaveFailed, MeldeRioEvent.OfficeDocumentReadFailed, MeldeRioEvent.OfficeDocumentSaveFailed,
        MeldeRioEvent.OfficePreviewLayoutFailed, MeldeRioEvent.OfficePreviewContentRenderFailed, MeldeRioEvent.OfficePreviewDocumentLoadFailed
    }.SelectMany(t => new[] { "open", "close", "interrupt", "edit-result", "double-open" }.Select(k => $"{t}.{k}"))
     .Concat(new[] { MeldeRioEvent.OfficeWindow, MeldeRioEvent.OfficeWindowFailed }).ToHashSet(StringComparer.Ordinal);
    /// <summary>
    /// Allow-list of plain event codes; a breadcrumb whose message is not here or in
    /// OfficeEventCodes is never added or sent.
    /// </summary>
    private static readonly HashSet<string> EventCodes = new(StringComparer.Ordinal)
    {
        MeldeRioEvent.PageOpened,MeldeRioEvent.DialogOpened,MeldeRioEvent.BoardCellPressed,
        MeldeRioEvent.NavigationInternal,MeldeRioEvent.NavigationExternal,
        MeldeRioEvent.DictationInserted, MeldeRioEvent.DictationIgnored,MeldeRioEvent.VoiceCleared, MeldeRioEvent.VoiceDeleted,
        MeldeRioEvent.VoiceReplaced, MeldeRioEvent.VoiceSelectionSet,MeldeRioEvent.VoiceSelectionCleared, MeldeRioEvent.VoiceCaretMovedPreviousWord, MeldeRioEvent.VoiceCaretMovedNextWord,
        MeldeRioEvent.VoiceSelected, MeldeRioEvent.VoiceExpanded, MeldeRioEvent.VoiceSelectionReplaced,
        MeldeRioEvent.VoiceSeeded, MeldeRioEvent.VoiceSeedingSkipped, MeldeRioEvent.VoiceNavigationAmbiguous,
        MeldeRioEvent.SentenceSpeakRequested,MeldeRioEvent.ButtonsMoved,MeldeRioEvent.ButtonsDeleted,MeldeRioEvent.SentenceSpeakCompleted,MeldeRioEvent.SelectedWordsCompleted,
        MeldeRioEvent.SentenceSpeakStopped,MeldeRioEvent.SentenceSpeakFailed,MeldeRioEvent.PreferencesChanged,MeldeRioEvent.ColorPaletteChanged,
        MeldeRioEvent.TypingChanged,MeldeRioEvent.ContentChanged,MeldeRioEvent.CurrentContentChanged,MeldeRioEvent.PageSearchChanged,
        MeldeRioEvent.DeviceConnected,MeldeRioEvent.LanguageChanged,MeldeRioEvent.AssociationsChanged,
        MeldeRioEvent.LanguageFoldersSelected,MeldeRioEvent.InternalBoardOpenRequested,MeldeRioEvent.ExternalBoardRequested,
        MeldeRioEvent.ExternalBoardStarted,MeldeRioEvent.NavigationRefused,MeldeRioEvent.ExternalPageImportStarted,MeldeRioEvent.ImportChannelSelected,
        MeldeRioEvent.ExternalPageImportBlocked,MeldeRioEvent.ExternalPageImportFailed,MeldeRioEvent.ImportApplyCompleted,MeldeRioEvent.ImportApplyAttempted,
        MeldeRioEvent.ImportApplyFailed,MeldeRioEvent.GridFileOpenRequested,DialogCodes.GridFileLoadSucceeded,DialogCodes.GridFileLoadFailed,
        MeldeRioEvent.GridFileLoadPrevented,MeldeRioEvent.GridChanged,MeldeRioEvent.ColorChanged,MeldeRioEvent.AliasCleared,
        MeldeRioEvent.BoardLinkUpdated,MeldeRioEvent.BoardLinkCleared,MeldeRioEvent.ActiveGridSelected,
        MeldeRioEvent.Untitled,MeldeRioEvent.NewGridCreated,MeldeRioEvent.GridMigrationSkipped,MeldeRioEvent.GridSaveFailed,
        MeldeRioEvent.AudioStarted,MeldeRioEvent.AudioStopped,MeldeRioEvent.AudioFailed,
        MeldeRioEvent.VoicesLoaded,MeldeRioEvent.TtsOverrideLoaded,MeldeRioEvent.VoiceResolved,
        MeldeRioEvent.VoiceOverlapStopped,MeldeRioEvent.VoiceUnavailable,MeldeRioEvent.VoiceUnavailableWarned,
        MeldeRioEvent.VoiceFallbackSelected,MeldeRioEvent.SpeechStarted,MeldeRioEvent.SpeechCompleted,MeldeRioEvent.SpeechFailed,
        MeldeRioEvent.SpeechPausedFailed,MeldeRioEvent.SpeechResumedFailed,MeldeRioEvent.TtsSettingsSaveFailed,
        MeldeRioEvent.SpeechQueueDropped,
        MeldeRioEvent.SpeechQueueDroppedOne, MeldeRioEvent.SpeechQueueDroppedMultiple,
        MeldeRioEvent.SpeechQueueLimitSkipped,LogCategories.Speech,LogTypes.Queued,LogTypes.Dequeued,LogTypes.Paused,LogTypes.Resumed,
        MeldeRioEvent.SpeechPausedFailureIgnored,MeldeRioEvent.SpeechResumedFailureIgnored,
        MeldeRioEvent.DatabasesLoaded,MeldeRioEvent.DatabasesLoadFailed,
        DialogCodes.UnsupportedSchemeCancelled,DialogCodes.UnsupportedSchemeOpenRequested,
        MeldeRioEvent.CrashRecoveryStarted,MeldeRioEvent.CrashRecoveryCleared,AppInfo.CrashRecoveryCleanupEvent,
        MeldeRioEvent.PreviewWarmupQueued,MeldeRioEvent.PreviewWarmupLoaded,MeldeRioEvent.PreviewWarmupFailed,
        MeldeRioEvent.PreviewWarmupFailureIgnored,MeldeRioEvent.PreviewWarmupCancelled,
        MeldeRioEvent.PreviewWarmupSuspendedByAudio,MeldeRioEvent.PreviewWarmupResumedAfterAudio,
        MeldeRioEvent.OfficeQrPointerDownIgnored,MeldeRioEvent.OfficeQrPointerDownCaptured,MeldeRioEvent.OfficeQrPointerUpIgnored,
        MeldeRioEvent.OfficeQrPointerUpCompleted,MeldeRioEvent.OfficeQrCancelIgnored,MeldeRioEvent.OfficeQrCancelCompleted,
        MeldeRioEvent.OfficeQrEmptyDocumentCompleted,MeldeRioEvent.OfficeQrExistingDocumentCompleted,MeldeRioEvent.OfficeQrCompleteFailureIgnored,
        MeldeRioEvent.OfficeQrCaptureLost,MeldeRioEvent.OfficeQrFallbackCompleted,MeldeRioEvent.OfficeQrUnfinishedIgnored,
        MeldeRioEvent.OfficeQrProviderWarmupFailed,MeldeRioEvent.OfficeQrCleanupCompleted,MeldeRioEvent.OfficeQrCleanupFailed,
        MeldeRioEvent.OfficeQrHeaderBandMismatch,MeldeRioEvent.OfficeDataDirectoryCaptureFailed,
        MeldeRioEvent.OfficeDataDirectoryCaptureCompleted,MeldeRioEvent.ConversationModelChanged,
        MeldeRioEvent.ConversationScanCompleted,MeldeRioEvent.ConversationSelectionAdded,MeldeRioEvent.ConversationSelectionCleared,
        MeldeRioEvent.ConversationContentReset,MeldeRioEvent.ConversationShown,MeldeRioEvent.ConversationClosed,
        MeldeRioEvent.ConversationSpeakPageChanged,MeldeRioEvent.ConversationSpeakCellChanged,
        MeldeRioEvent.ConversationSelectedWordsReplaced,MeldeRioEvent.ConversationSelectedWordsSpoken,
        MeldeRioEvent.ConversationSelectedWordsCancelled,MeldeRioEvent.ConversationWordsClosed,
        MeldeRioEvent.ConversationSopSelectionChanged,MeldeRioEvent.ConversationLayoutRecreated,
        MeldeRioEvent.ConversationWindowCompleted,
        MeldeRioEvent.AudioInStopFailureIgnoredEvent, MeldeRioEvent.AudioInStopTimeoutEvent,
        MeldeRioEvent.AudioInCapabilityCheckCompleteEvent, MeldeRioEvent.AudioInCapabilityCheckCancelIgnoredEvent,
        MeldeRioEvent.AudioInCapabilityCheckCancelCompleteEvent, MeldeRioEvent.AudioInCapabilityCheckCancelFailureIgnoredEvent
    };

    /// <summary>
    /// Reports the effective crash consent, which is already false when the opt-out marker exists,
    /// even if the caller passed true.
    /// </summary>
    public bool PreferenceEnabled => _enabled;
    public bool UsageEnabled => _usageEnabled;

    /// <summary>
    /// With the default usageEnabled of false, usage tracking stays off. Passing null makes it
    /// follow the effective crash consent. Either way, its own opt-out marker forces it off.
    /// </summary>
    public CrashReporting(LocalFiles files, bool enabled, string dsn,
                          Func<HttpMessageHandler>? httpHandlerFactory = null,
                          bool? usageEnabled = false)
    {
        _files = files;
        _dsn = dsn;
        _httpHandlerFactory = httpHandlerFactory;
        // The opt-out marker overrides the stored preference, so a user who opted out stays out
        // even if settings say otherwise.
        _enabled = enabled && !File.Exists(files.PathFor(OptOutFile));
        _usageEnabled = (usageEnabled ?? _enabled) && !File.Exists(files.PathFor(UsageOptOutFile));

        if (_enabled || _usageEnabled)
        {
            Start();
        }
        else
        {
            // With both consents off, leftover cached reports are deleted. A locked or
            // inaccessible folder is ignored so construction cannot fail.
            try
            {
                DiscardCache();
            } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
            }
        }
    }

    public static string? ReadDsn() => AppInfo.ReadSetting("CrashReportingDsn", "DSN");
    public void SetEnabled(bool enabled)
    {
        if (enabled != _enabled)
        {
            ChangeConsent(OptOutFile, enabled, () => _enabled = enabled);
        }
    }

    public void SetUsageEnabled(bool enabled)
    {
        if (enabled != _usageEnabled)
        {
            ChangeConsent(UsageOptOutFile, enabled, () => _usageEnabled = enabled);
        }
    }

    /// <summary>
    /// On disable, the flag is cleared first so the filters drop events at once. In-flight sends
    /// are then cancelled, and the marker is written atomically. The finally block disposes the SDK
    /// and deletes the cache even if writing the marker throws. On enable, the marker is removed
    /// and the flag set only after teardown. Start then reinitialises with whichever consents
    /// remain.
    /// </summary>
    private void ChangeConsent(string marker, bool enabled, Action update)
    {
        if (!enabled)
        {
            update();
        }

        _stopSending?.Cancel();
        try
        {
            if (!enabled)
            {
                _files.WriteAllBytesAtomic(marker, new byte[] { 1 });
            }
        } finally
        {
            // Dispose also cancels and releases _stopSending, so Start below creates a fresh token
            // for the new session.
            Dispose();
            DiscardCache();
        }

        if (enabled)
        {
            _files.Delete(marker);
            update();
        }

        Start();
    }

    private void Start()
    {
        if ((!_enabled && !_usageEnabled) || !Uri.TryCreate(_dsn, UriKind.Absolute, out var dsn)
            || dsn.Scheme != Uri.UriSchemeHttps && (dsn.Scheme != Uri.UriSchemeHttp || !dsn.IsLoopback))
        {
            return;
        }
        _stopSending = new CancellationTokenSource();
        _usage = _usageEnabled ? new UsageTracking(_files) : null;
        // Captured before Init so every handler the SDK creates for this session observes this
        // session's revocation token, not a later one.
        var revoked = _stopSending.Token;
        try
        {
            _sdk = SentrySdk.Init(options =>
            {
                options.Dsn = _dsn;
                options.Release = Release;
                options.Environment = AppInfo.EnvironmentName;
                options.IsGlobalModeEnabled = true;
                options.SendDefaultPii = false;
                options.AutoSessionTracking = false;
                options.SendClientReports = false;
                // Structured logs, which carry usage data, are enabled only when the usage tracker
                // has a device id.
                options.EnableLogs = _usage?.DeviceId != null;
                options.TracesSampleRate = 0;
                options.CaptureFailedRequests = false;
                options.DisableDiagnosticSourceIntegration();
                options.DisableSystemDiagnosticsMetricsIntegration();
                options.DisableUnobservedTaskExceptionCapture();
                options.DisableWinUiUnhandledExceptionIntegration();
                // Checks consent again at send time, so logs queued before usage was withdrawn are
                // dropped instead of delivered.
                options.SetBeforeSendLog(log => _usageEnabled ? _usage?.Filter(log) : null);
                options.SetBeforeSendMetric(_ => null);
                // Both consents gives crash-reports/usage-and-crashes, usage only gives
                // crash-reports/usage, and crash only gives crash-reports itself. All three sit
                // under CacheFolder, so DiscardCache removes whichever is in use.
                options.CacheDirectoryPath = _usageEnabled
                    ? Path.Combine(_files.PathFor(CacheFolder), _enabled ? "usage-and-crashes" : "usage")
                    : _files.PathFor(CacheFolder);
                options.MaxCacheItems = 19;
                options.MaxBreadcrumbs = 50;
                // Zero means startup does not wait for cached reports to upload before Init
                // returns.
                options.InitCacheFlushTimeout = TimeSpan.Zero;
                options.ShutdownTimeout = TimeSpan.FromSeconds(2);
                // A test or caller-provided handler replaces the default HttpClientHandler, but is
                // still wrapped so revocation cancels its requests.
                options.CreateHttpMessageHandler = () => new ConsentHandler(
                    _httpHandlerFactory?.Invoke() ?? new HttpClientHandler(), revoked);
                // Only breadcrumbs that pass IsAllowed are kept; anything the SDK records by
                // itself with another category, type or data is dropped.
                options.SetBeforeBreadcrumb(breadcrumb => IsAllowed(breadcrumb) ? breadcrumb : null);
                options.SetBeforeSend(FilterCrash);
            });
            if (_usage?.DeviceId != null && !_sessionRecorded)
            {
                _usage.RecordSession();
                _sessionRecorded = true;
            }
        } catch (Exception)
        {
            // If Init throws, the token is cancelled and cleared. _sdk stays null, so
            // CaptureCrash, AddBreadcrumb and RecordUsage do nothing.
            _stopSending.Cancel();
            _stopSending.Dispose();
            _stopSending = null;
        }
    }

    /// <summary>
    /// Recovered crashes are sent at Error level with a tag that Sanitize reads to keep them marked
    /// as handled. Other crashes are Fatal. Flush blocks for up to two seconds so the report can
    /// leave before a crashing process exits.
    /// </summary>
    public void CaptureCrash(Exception exception, bool recovered = false)
    {
        if (_enabled)
        {
            if (_sdk is not null)
            {
                var report = new SentryEvent(exception) { Level = recovered ? SentryLevel.Error : SentryLevel.Fatal };
                if (recovered)
                {
                    report.SetTag(RecoveredTag, MeldeRioEvent.Recovered);
                }

                SentrySdk.CaptureEvent(report);
                SentrySdk.Flush(TimeSpan.FromSeconds(2));
            }
        }
    }

    /// <summary>
    /// Intended as the WPF dispatcher hook; it reports the exception as fatal and does not set
    /// Handled, so default dispatcher handling continues.
    /// </summary>
    public void OnDispatcherUnhandledException(
        object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs args)
    {
        CaptureCrash(args.Exception);
    }

    /// <summary>
    /// Adds the breadcrumb with the category and type IsAllowed expects and with no data. That lets
    /// it pass both the breadcrumb filter and Sanitize.
    /// </summary>
    public void AddBreadcrumb(string eventCode, BreadcrumbLevel level)
    {
        if (_enabled)
        {
            if (_sdk is not null && IsEventCode(eventCode))
            {
                SentrySdk.AddBreadcrumb(eventCode, MeldeRioEvent.CategoryKey,
                                        MeldeRioEvent.RuntimeLogType, level: level);
            }
        }
    }

    /// <summary>
    /// No allow-list check happens here; the code goes straight to the usage tracker when usage
    /// consent and a live SDK exist.
    /// </summary>
    public void RecordUsage(string eventCode)
    {
        if (_usageEnabled && _sdk is not null)
        {
            _usage?.RecordActivity(eventCode);
        }
    }

    /// <summary>
    /// Bad input never throws: a null, blank or over-2000-character message, or a DSN failing the
    /// same rule as Start, yields false. Crash and usage consent are not required, since a separate
    /// client is used.
    /// </summary>
    public Task<bool> SendFeedbackAsync(
        string message,
        IReadOnlyList<Uri>? pictures = null)
    {
        message = message?.Trim();
        if (string.IsNullOrEmpty(message) || message.Length > MaxFeedbackLength
            || !Uri.TryCreate(_dsn, UriKind.Absolute, out var dsn)
            || dsn.Scheme != Uri.UriSchemeHttps
            && (dsn.Scheme != Uri.UriSchemeHttp || !dsn.IsLoopback))
        {
            return Task.FromResult(false);
        }

        // Picture links are appended after the length check, so the sent text can exceed
        // MaxFeedbackLength.
        if (pictures is { Count: > 0 })
        {
            message += Environment.NewLine + Environment.NewLine
                + string.Join(Environment.NewLine,
                              pictures.Select(uri => uri.AbsoluteUri));
        }

        // Read on the calling thread before Task.Run, so the device id attached reflects consent
        // at the moment of the call.
        var deviceId = _usageEnabled ? _usage?.DeviceId : null;

        return Task.Run(async () =>
        {
            // One ten-second budget covers both the HTTP request, through FeedbackHandler, and
            // waiting for the flush.
            using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            try
            {
                var http = _httpHandlerFactory?.Invoke();
                if (http is null)
                {
                    var clientHandler = new HttpClientHandler();
                    clientHandler.AllowAutoRedirect = false;
                    http = clientHandler;
                }
                using var handler = new FeedbackHandler(http, stop.Token);
                HttpMessageHandler innerHandler() => handler;
                var options = new SentryOptions
                {
                    Dsn = _dsn,
                    Release = Release,
                    Environment = AppInfo.EnvironmentName,
                    SendDefaultPii = false,
                    SendClientReports = false,
                    AutoSessionTracking = false,
                    EnableLogs = false,
                    TracesSampleRate = 0,
                    Debug = false,
                    CacheDirectoryPath = null,
                    ShutdownTimeout = TimeSpan.Zero,
                    CreateHttpMessageHandler = innerHandler
                };
                // The outgoing event is replaced with a new one holding only the message, release,
                // environment, Info level and, with usage consent, the device id. Any attachments
                // are removed.
                options.SetBeforeSendFeedback((_, hint) =>
                {
                    hint.Attachments.Clear();
                    var sanitized = new SentryEvent
                    {
                        Release = Release,
                        Environment = AppInfo.EnvironmentName,
                        Level = SentryLevel.Info
                    };
                    sanitized.Contexts.Feedback = new SentryFeedback(message);
                    if (_usageEnabled && deviceId is not null)
                    {
                        sanitized.User.Id = deviceId;
                    }

                    return sanitized;
                });
                using var client = new SentryClient(options);
                client.CaptureFeedback(new SentryFeedback(message), out CaptureFeedbackResult result);
                // A rejected capture means nothing was queued, so there is no point flushing.
                if (result != CaptureFeedbackResult.Success)
                {
                    return false;
                }
                await client.FlushAsync(TimeSpan.FromSeconds(10)).ConfigureAwait(false);
                // True only if the last HTTP response had a success status. If no request was made
                // before the flush ended, Accepted is still false.
                return handler.Accepted;
            } catch (Exception)
            {
                return false;
            } finally
            {
                // Cancelling the linked timeout aborts any request still running before the
                // handler and client are disposed.
                stop.Cancel();
            }
        });
    }

    /// <summary>
    /// Only fatal events, or those with at least one exception whose mechanism is explicitly
    /// unhandled, pass while crash consent is on. Everything else, including usage-only sessions,
    /// returns null and is not sent.
    /// </summary>
    private SentryEvent? FilterCrash(SentryEvent report, SentryHint hint)
    {
        if (_enabled && (report.Level is SentryLevel.Fatal
            || report.SentryExceptions?.Any(e => e.Mechanism?.Handled == false) == true))
        {
            var sanitized = Sanitize(report, hint);
            if (_usageEnabled)
            {
                if (_usage?.DeviceId is { } deviceId)
                {
                    sanitized.User.Id = deviceId;
                }
            }

            return sanitized;
        }
        return null;
    }
    /// <summary>
    /// Recursive delete removes all consent subfolders. IOException or UnauthorizedAccessException
    /// propagate to the caller.
    /// </summary>
    private void DiscardCache()
    {
        var folder = _files.PathFor(CacheFolder);
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, recursive: true);
        }
    }

    public void Dispose()
    {
        // Disposing the SDK lets it flush for up to ShutdownTimeout before the revocation token is
        // cancelled.
        _sdk?.Dispose();
        _sdk = null;
        _stopSending?.Cancel();
        _stopSending?.Dispose();
        _stopSending = null;
    }

    /// <summary>
    /// Builds a new event instead of editing the source, so messages, user data, extra fields and
    /// other contexts of the original are not copied. Only the last 8 exceptions are kept, with
    /// type, module, a cleaned stack and a fixed mechanism whose Handled flag mirrors the recovered
    /// tag.
    /// </summary>
    internal static SentryEvent Sanitize(SentryEvent source, SentryHint hint)
    {
        hint.Attachments.Clear();
        var recovered = source.Tags.ContainsKey(RecoveredTag);
        var sanitized = new SentryEvent
        {
            Release = Release,
            Environment = AppInfo.EnvironmentName,
            Level = recovered ? SentryLevel.Error : SentryLevel.Fatal,
            SentryExceptions = source.SentryExceptions?.TakeLast(8).Select(exception => new Sentry.Protocol.SentryException
            {
                Type = exception.Type, Module = exception.Module,
                Stacktrace = CleanStack(exception.Stacktrace),
                Mechanism = new Sentry.Protocol.Mechanism
                {
                    Type = "MeldeRio.Windows.app.recovery", Handled = recovered
                }
            }).ToArray()
        };
        sanitized.Contexts.OperatingSystem.Name = AppInfo.OperatingSystemName;
        sanitized.Contexts.OperatingSystem.Version = Environment.OSVersion.Version.ToString();
        sanitized.Contexts.Runtime.Name = "CLR";
        sanitized.Contexts.Runtime.Version = Environment.Version.ToString();
        sanitized.SetTag(MeldeRioEvent.ArchitectureTag,
                         RuntimeInformation.ProcessArchitecture.ToString());
        if (source.Exception is { } exception)
        {
            // Formats the HResult as eight uppercase hex digits, e.g. -2147024891 becomes
            // 0x80070005.
            sanitized.SetTag(MeldeRioEvent.ExceptionHResultTag,
                             $"0x{exception.HResult:X8}");
        }

        // Breadcrumbs are filtered again here and capped at the last 50, matching MaxBreadcrumbs.
        foreach (var breadcrumb in source.Breadcrumbs.Where(IsAllowed).TakeLast(50))
        {
            sanitized.AddBreadcrumb(breadcrumb);
        }
        return sanitized;
    }

    private static bool IsAllowed(Breadcrumb breadcrumb)
    {
        // A breadcrumb qualifies only if it has the app's category and runtime log type, no data
        // entries and a non-null message that is a known event code.
        if (breadcrumb.Category == MeldeRioEvent.CategoryKey
            && breadcrumb.Type == MeldeRioEvent.RuntimeLogType
            && breadcrumb.Data is not { Count: > 0 }
            && breadcrumb.Message is { } code)
        {
            return IsEventCode(code);
        }

        return false;
    }

    private static bool IsEventCode(string code)
        => EventCodes.Contains(code) || OfficeEventCodes.Contains(code);

    /// <summary>
    /// Keeps the last 80 frames and reduces file and module paths to their final segment. For
    /// example, C:\src\App\Main.cs becomes Main.cs. Backslashes are first turned into forward
    /// slashes so this works on any path style.
    /// </summary>
    private static SentryStackTrace? CleanStack(SentryStackTrace? source)
    {
        if (source is null)
        {
            return null;
        }

        var sanitized = new SentryStackTrace();
        foreach (var frame in source.Frames.TakeLast(80))
        {
            sanitized.Frames.Add(new SentryStackFrame
            {
                FileName = frame.FileName is null ? null : Path.GetFileName(frame.FileName.Replace('\\', '/')),
                Function = frame.Function,
                Module = frame.Module is null ? null : Path.GetFileName(frame.Module.Replace('\\', '/')),
                LineNumber = frame.LineNumber,
                ColumnNumber = frame.ColumnNumber,
                InApp = frame.InApp
            });
        }

        return sanitized;
    }

    /// <summary>
    /// Wraps feedback requests so they stop at the ten-second budget as well as the SDK's own
    /// token. It records whether the last response succeeded.
    /// </summary>
    private sealed class FeedbackHandler(System.Net.Http.HttpMessageHandler inner,
                                         CancellationToken timeout)
        : DelegatingHandler(inner)
    {
        public bool Accepted { get; private set; }
        protected override async Task<System.Net.Http.HttpResponseMessage> SendAsync(
            System.Net.Http.HttpRequestMessage request, CancellationToken token)
        {
            // The linked source ends the request when either the caller's token or the feedback
            // timeout fires.
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(token, timeout);
            var response = await base.SendAsync(request, linked.Token).ConfigureAwait(false);
            Accepted = response.IsSuccessStatusCode;
            return response;
        }
    }

    /// <summary>
    /// Wraps every SDK request for a session so that withdrawing consent cancels it.
    /// </summary>
    private sealed class ConsentHandler(HttpMessageHandler inner, CancellationToken revoked)
        : DelegatingHandler(inner)
    {
        protected override async Task<HttpResponseMessage> SendAsync(
            HttpRequestMessage request, CancellationToken cancellationToken)
        {
            using var linked = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken, revoked);
            // Fails before sending when consent was already revoked, so a queued or cached report
            // cannot leave after opt-out.
            linked.Token.ThrowIfCancellationRequested();
            return await base.SendAsync(request, linked.Token).ConfigureAwait(false);
        }
    }
}
