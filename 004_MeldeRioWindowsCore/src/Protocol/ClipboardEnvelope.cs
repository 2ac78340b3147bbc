/*
 * Carries one encrypted clipboard item and converts it to and from JSON. FromJson checks the
 * version, identifiers, nonce length and ciphertext length before it builds the record, and
 * WriteJson writes the same keys back. BuildAssociatedData turns the header fields into bytes, so
 * any two builds from equal values give equal bytes.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MeldeRio.Windows.Core.Protocol;

public sealed record ClipboardEnvelope(
    int Version,
    string PairId,
    string MessageId,
    string SenderDeviceId,
    long CreatedAtMs,
    long ExpiresAtMs,
    byte[] Nonce,
    byte[] Ciphertext)
{
    public byte[] BuildAssociatedData()
        => BuildAssociatedData(Version, PairId, MessageId, SenderDeviceId, CreatedAtMs, ExpiresAtMs);

    public static byte[] BuildAssociatedData(
        int version,
        string pairId,
        string messageId,
        string senderDeviceId,
        long createdAtMs,
        long expiresAtMs)
    {
        // Fields are joined by newlines with invariant formatting. For example, 1, "p1", "m1",
        // "d1", 1000, 2000 gives "1\np1\nm1\nd1\n1000\n2000". Identifiers accepted by FromJson
        // cannot contain a newline, so the joined fields stay distinct.
        var text = string.Create(
            CultureInfo.InvariantCulture,
            $"{version}\n{pairId}\n{messageId}\n{senderDeviceId}\n{createdAtMs}\n{expiresAtMs}");
        return Encoding.UTF8.GetBytes(text);
    }

    public static ClipboardEnvelope FromJson(JsonElement obj)
    {
        var version = JsonFields.GetInt64(obj, "v");
        if (version != 1)
            throw new ProtocolException($"Unsupported clipboard envelope version: {version}.");

        var ciphertext = Base64Url.Decode(JsonFields.GetString(obj, "ciphertext"), "ciphertext");
        // Ciphertext must be at least TagLength bytes and at most MaxCiphertextLength bytes, and
        // it is checked here before the record is built.
        if (ciphertext.Length < ProtocolConstants.TagLength || ciphertext.Length > ProtocolConstants.MaxCiphertextLength)
            throw new ProtocolException("ciphertext length is invalid.");

        return new ClipboardEnvelope(
            (int)version,
            JsonFields.GetIdentifier(obj, "pairId"),
            JsonFields.GetIdentifier(obj, "messageId"),
            JsonFields.GetIdentifier(obj, "senderDeviceId"),
            JsonFields.GetInt64(obj, "createdAtMs"),
            JsonFields.GetInt64(obj, "expiresAtMs"),
            Base64Url.Decode(JsonFields.GetString(obj, "nonce"), "nonce", ProtocolConstants.NonceLength),
            ciphertext);
    }

    public void WriteJson(Utf8JsonWriter writer)
    {
        writer.WriteStartObject();
        writer.WriteNumber("v", Version);
        writer.WriteString("pairId", PairId);
        writer.WriteString("messageId", MessageId);
        writer.WriteString("senderDeviceId", SenderDeviceId);
        writer.WriteNumber("createdAtMs", CreatedAtMs);
        writer.WriteNumber("expiresAtMs", ExpiresAtMs);
        writer.WriteString("nonce", Base64Url.Encode(Nonce));
        writer.WriteString("ciphertext", Base64Url.Encode(Ciphertext));
        writer.WriteEndObject();
    }

}
