/*
 * Converts a pairing QR payload to and from a flat JSON object with the keys v, origin, pairId,
 * claimSecret, pairingKey, receiverPublicKey and expiresAt. ToJson writes the object with
 * Utf8JsonWriter, storing both byte arrays as Base64Url text and the expiry as Unix seconds.
 * FromJson reverses this through JsonFields and Base64Url and passes the expected key lengths from
 * ProtocolConstants.
 */
using System;
using System.IO;
using System.Text;
using System.Text.Json;

namespace MeldeRio.Windows.Core.Protocol;

public sealed partial record PairingQrPayload
{
    public string ToJson()
    {
        using var stream = new MemoryStream();
        // The writer has its own block so that disposing it flushes its buffered output into the
        // stream before ToArray reads it.
        using (var writer = new Utf8JsonWriter(stream))
        {
            writer.WriteStartObject();
            writer.WriteNumber("v", 1);
            writer.WriteString("origin", Origin);
            writer.WriteString("pairId", PairId);
            writer.WriteString("claimSecret", ClaimSecret);
            writer.WriteString("pairingKey", Base64Url.Encode(PairingKey));
            writer.WriteString("receiverPublicKey", Base64Url.Encode(ReceiverPublicKey));
            // Unix seconds drop anything below one second, so a round trip truncates ExpiresAt to
            // the whole second.
            writer.WriteNumber("expiresAt", ExpiresAt.ToUnixTimeSeconds());
            writer.WriteEndObject();
        }

        return Encoding.UTF8.GetString(stream.ToArray());
    }

    public static PairingQrPayload FromJson(string json)
    {
        using var document = JsonFields.Parse(Encoding.UTF8.GetBytes(json));
        var root = document.RootElement;
        var version = JsonFields.GetInt64(root, "v");
        // Any version other than 1 is rejected before the remaining fields are read.
        if (version != 1)
        {
            throw new ProtocolException($"Unsupported Pairing QR version {version}.");
        }

        return new PairingQrPayload(
            Origin: JsonFields.GetString(root, "origin"),
            PairId: JsonFields.GetIdentifier(root, "pairId"),
            ClaimSecret: JsonFields.GetString(root, "claimSecret"),
            PairingKey: Base64Url.Decode(JsonFields.GetString(root, "pairingKey"), "pairingKey", ProtocolConstants.PairingKeyLength),
            ReceiverPublicKey: Base64Url.Decode(
                JsonFields.GetString(root, "receiverPublicKey"),
                "receiverPublicKey",
                ProtocolConstants.PublicKeyLength),
            ExpiresAt: DateTimeOffset.FromUnixTimeSeconds(JsonFields.GetInt64(root, "expiresAt")));
    }
}
