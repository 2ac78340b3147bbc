namespace MeldeRio.Windows.Core.Diagnostics;

/// <summary>
/// Event codes the handoff logs; they carry no clipboard content.
/// </summary>
internal static class CompanionLogEvents
{
    /// <summary>
    /// These codes go into the log as they stand. Keep them free of clipboard text and per-message
    /// data.
    /// </summary>
    public const string HandoffInvalid = "handoff.invalid";
    public const string HandoffInvalidLifetime = "handoff.invalid_lifetime";
    public const string HandoffExpiredReceipt = "handoff.expired_receipt";
    public const string HandoffExpired = "handoff.expired";
    public const string HandoffCreatedFutureUnsupported = "handoff.created_future_unsupported";
    public const string HandoffDuplicate = "handoff.duplicate";
    public const string HandoffSuperseded = "handoff.superseded";
    public const string HandoffCryptoFailed = "handoff.crypto_failed";
    public const string HandoffPlaintextInvalid = "handoff.plaintext_invalid";
    public const string HandoffClipboardFailed = "handoff.clipboard_failed";
    public const string HandoffDedupePersist = "handoff.dedupe_persist";
    public const string HandoffApplied = "handoff.applied";
}
