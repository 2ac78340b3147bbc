using System.IO;
using System.Text;
using System.Text.Json;
using MeldeRio.Windows.Core.Protocol;

namespace MeldeRio.Windows.Core.Lan;

/// <summary>
/// Writes the frames of <see cref="LanProtocol"/>. Every method returns a complete frame string.
/// </summary>
public static class LanFrameWriter
{
    /// <summary>The pairing was accepted: the receiver hands over its display name and the MAC the
    /// sender must remember to recognise this receiver on later connects.</summary>
    public static string PairAccepted(string receiverDisplayName, ReadOnlySpan<byte> acceptedMac)
    {
        // A span cannot be captured by the lambda passed to Build, so the MAC is encoded into a
        // string first.
        var mac = Base64Url.Encode(acceptedMac);
        return Build(w =>
        {
            w.WriteString(LanFieldNames.Type, LanFrameTypes.PairAccepted);
            w.WriteString(LanFieldNames.ReceiverDisplayName, receiverDisplayName);
            w.WriteString(LanFieldNames.AcceptedMac, mac);
        });
    }

    public static string PairRejected(string reason)
        => Build(w => { w.WriteString(LanFieldNames.Type, LanFrameTypes.PairRejected); w.WriteString(LanFieldNames.Reason, reason); });

    /// <summary>The server's answer to Proof: its own nonce and the MAC over the exchange.
    /// </summary>
    public static string Challenge(ReadOnlySpan<byte> serverNonce, ReadOnlySpan<byte> serverMac)
    {
        // Both spans are encoded before Build for the same reason: a ReadOnlySpan cannot be
        // captured by the lambda.
        var nonce = Base64Url.Encode(serverNonce);
        var mac = Base64Url.Encode(serverMac);
        return Build(w =>
        {
            w.WriteString(LanFieldNames.Type, LanFrameTypes.Challenge);
            w.WriteString(LanFieldNames.ServerNonce, nonce);
            w.WriteString(LanFieldNames.ServerMac, mac);
        });
    }

    /// <summary>The sender may now send Message frames on this connection.</summary>
    public static string Ready() => Build(w => w.WriteString(LanFieldNames.Type, LanFrameTypes.Ready));

    /// <summary>Keepalive.</summary>
    public static string Pong() => Build(w => w.WriteString(LanFieldNames.Type, LanFrameTypes.Pong));

    /// <summary>The sender was removed; the receiver has already forgotten it.</summary>
    public static string Unpaired() => Build(w => w.WriteString(LanFieldNames.Type, LanFrameTypes.Unpaired));

    /// <summary>Closes the connection with a stable <see cref="ProtocolError"/> code.</summary>
    public static string Error(string code) => Build(w => { w.WriteString(LanFieldNames.Type, LanFrameTypes.Error); w.WriteString(LanFieldNames.ErrorCode, code); });

    /// <summary>Proves the sender holds a Premium right (section 8.5.3).</summary>
    public static string Premium(string token)
        => Build(w => { w.WriteString(LanFieldNames.Type, LanFrameTypes.Premium); w.WriteString(LanFieldNames.Token, token); });

    /// <summary>A clipboard message: a discriminator plus the shared ClipboardEnvelope object.</summary>
    public static string Message(ClipboardEnvelope envelope) => Build(w =>
    {
        w.WriteString(LanFieldNames.Type, LanFrameTypes.Message);
        // WriteJson must write exactly one value after this property name; otherwise the writer
        // rejects WriteEndObject and no frame is produced.
        w.WritePropertyName(LanFieldNames.Envelope);
        envelope.WriteJson(w);
    });

    /// <summary>
    /// Writes one JSON object, including its enclosing braces, to a fresh string. One buffer per
    /// frame: LAN envelopes are small and a frame is worth copying once on the way out.
    /// </summary>
    private static string Build(Action<Utf8JsonWriter> write)
    {
        using var buffer = new MemoryStream();
        // Disposing the writer at the end of this block flushes it; reading the buffer before then
        // would miss buffered bytes.
        using (var json = new Utf8JsonWriter(buffer)) // compact: the wire format is compact by design
        {
            json.WriteStartObject();
            write(json);
            json.WriteEndObject();
        }
        // ToArray copies only the bytes written, not the stream's spare capacity.
        return Encoding.UTF8.GetString(buffer.ToArray());
    }
}
