namespace MeldeRio.Windows.Core.Protocol;

/// <summary>
/// Wire strings of the clipboard plaintext and of the ack frame.
/// </summary>
internal static class ProtocolVersion
{
    public const string ClipboardTextType = ProtocolConstants.PlaintextTypeText;
    public const string AckType = "ack";
    public const string AckApplied = "applied";
    public const string AckDiscarded = "discarded";
    public const string ReasonExpired = "expired";
    public const string ReasonSuperseded = "superseded";
    public const string ReasonUnknown = "unknown";
}
