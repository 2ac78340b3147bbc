/*
 * Defines the incoming message frame, which pairs a clipboard envelope with two millisecond
 * timestamps. It also defines the acknowledgement frame, which AckFrame.ToJson turns into JSON
 * text.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MeldeRio.Windows.Core.Protocol;

public sealed record MessageFrame(
    long ReceivedAtMs,
    long ServerNowMs,
    ClipboardEnvelope Envelope);

public sealed record AckFrame(
    string MessageId,
    AckStatus Status,
    DiscardReason? Reason = null)
{
    /// <summary>
    /// Applied never carries a reason; only Discarded sets one.
    /// </summary>
    public static AckFrame Applied(string messageId) => new(messageId, AckStatus.Applied);
    public static AckFrame Discarded(string messageId, DiscardReason reason) => new(messageId, AckStatus.Discarded, reason);

    public string ToJson()
    {
        using var stream = new MemoryStream();
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            writer.WriteString("t", ProtocolVersion.AckType);
            writer.WriteString("messageId", MessageId);
            writer.WriteString("status", Status == AckStatus.Applied ? ProtocolVersion.AckApplied : ProtocolVersion.AckDiscarded);
            // The reason key is written only when a reason is present. Any DiscardReason other
            // than Expired or Superseded becomes ReasonUnknown.
            if (Reason is { } reason)
            {
                writer.WriteString("reason", reason switch
                {
                    DiscardReason.Expired => ProtocolVersion.ReasonExpired,
                    DiscardReason.Superseded => ProtocolVersion.ReasonSuperseded,
                    _ => ProtocolVersion.ReasonUnknown
                });
            }
            writer.WriteEndObject();
        }
        // The writer was disposed in the block above, which flushed it, so the array holds the
        // complete UTF-8 JSON.
        return Encoding.UTF8.GetString(stream.ToArray());
    }
}
