using MeldeRio.Windows.Core.Protocol;

namespace MeldeRio.Windows.Core.Handoff;

/// <summary>
/// Thrown when the Windows clipboard itself is unavailable - distinct from an
/// ordinary app exception so callers can record a clipboard write failure.
/// </summary>
public sealed class ClipboardWriteException : Exception
{
    public ClipboardWriteException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}

/// <summary>
/// Reason is optional and defaults to null, so a result can be built from an outcome and its ack
/// alone. A Failed result has no ack: nothing is sent, so the sender retries.
/// </summary>
public sealed record HandoffResult(
    HandoffOutcome Outcome,
    AckFrame? Ack = null,
    DiscardReason? Reason = null);
