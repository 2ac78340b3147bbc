/*
 * Turns one UTF-8 JSON frame from the phone into a typed LanClientFrame record. The size cap is
 * checked before any parsing, then the root's "type" string chooses which fields are read and
 * decoded into the matching record. Checking required fields is left to the JsonFields and
 * Base64Url helpers, while a missing or unrecognised type yields UnknownLanFrame rather than an
 * error.
 */
using System.Text.Json;
using MeldeRio.Windows.Core.Protocol;

namespace MeldeRio.Windows.Core.Lan;

public static class LanFrameParser
{
    /// <summary>
    /// Encodes to UTF-8 first so the size limit below counts bytes, not characters.
    /// </summary>
    public static LanClientFrame Parse(string json) =>
        Parse(System.Text.Encoding.UTF8.GetBytes(json));

    public static LanClientFrame Parse(ReadOnlySpan<byte> utf8Json)
    {
        if (utf8Json.Length > LanProtocol.MaxFrameBytes)
            throw new ProtocolException("LAN frame exceeds 524288 bytes");

        using JsonDocument document = JsonFields.Parse(utf8Json);
        JsonElement el = document.RootElement;
        // A non-object root, or a missing or non-string type, gives null here and so ends as
        // UnknownLanFrame(null) rather than an exception.
        string? type = el.ValueKind == JsonValueKind.Object && el.TryGetProperty("type", out JsonElement typeEl)
            && typeEl.ValueKind == JsonValueKind.String ? typeEl.GetString() : null;
        return type switch
        {
            "pair_claim" => new PairClaimFrame(
                JsonFields.GetIdentifier(el, "pairId"),
                JsonFields.GetString(el, "claimSecret"),
                JsonFields.GetIdentifier(el, "senderDeviceId"),
                Base64Url.Decode(JsonFields.GetString(el, "senderPublicKey"), "senderPublicKey", ProtocolConstants.PublicKeyLength),
                Base64Url.Decode(JsonFields.GetString(el, "senderKeyProof"), "senderKeyProof", 32),
                el.TryGetProperty("senderDisplayName", out JsonElement nameEl)
                && nameEl.ValueKind == JsonValueKind.String
                    ? DisplayNames.Sanitize(nameEl.GetString() ?? string.Empty)
                    : string.Empty),
            "hello" => new HelloFrame(
                JsonFields.GetIdentifier(el, "pairId"),
                JsonFields.GetIdentifier(el, "senderDeviceId"),
                Base64Url.Decode(JsonFields.GetString(el, "clientNonce"), "clientNonce", LanProtocol.NonceLength)),
            "auth" => new AuthFrame(
                Base64Url.Decode(JsonFields.GetString(el, "clientMac"), "clientMac", 32)),
            "message" => new MessageFrameFromPhone(
                ClipboardEnvelope.FromJson(JsonFields.GetObject(el, "envelope"))),
            "ack" => ParseAck(el),
            "ping" => new PingFrame(),
            "bye" => new ByeFrame(),
            "unpaired" => new UnpairedFrame(),
            _ => new UnknownLanFrame(type)
        };
    }

    private static AckFromPhone ParseAck(JsonElement root)
    {
        string status = JsonFields.GetString(root, "status");
        // The comparison is ordinal and case-sensitive, so "Applied" throws; Applied below is true
        // only for "applied".
        if (status != "applied" && status != "rejected")
            throw new ProtocolException("ack status must be applied or rejected");
        // A reason that is missing or not a string becomes null instead of failing the ack.
        string? reason = root.TryGetProperty("reason", out JsonElement r)
            && r.ValueKind == JsonValueKind.String
            ? r.GetString()
            : null;
        return new AckFromPhone(
            JsonFields.GetIdentifier(root, "messageId"),
            status == "applied",
            reason);
    }
}
