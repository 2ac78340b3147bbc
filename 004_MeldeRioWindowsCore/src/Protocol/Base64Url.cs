/*
 * Converts bytes to and from unpadded base64url text for protocol fields, and turns every
 * malformed input into a ProtocolException that names the field.
 */
using System.Buffers.Text;

namespace MeldeRio.Windows.Core.Protocol;

public static class Base64Url
{
    public static string Encode(ReadOnlySpan<byte> data) => System.Buffers.Text.Base64Url.EncodeToString(data);

    public static byte[] Decode(string value, string fieldName)
    {
        // Null, empty, padded or otherwise invalid text is rejected before decoding, so
        // DecodeFromChars only receives text that has already been checked.
        if (string.IsNullOrEmpty(value) || value.Contains('=') || !System.Buffers.Text.Base64Url.IsValid(value.AsSpan()))
            throw new ProtocolException($"{fieldName} is not valid base64url.");

        return System.Buffers.Text.Base64Url.DecodeFromChars(value.AsSpan());
    }

    public static byte[] Decode(string value, string fieldName, int expectedLength)
    {
        var bytes = Decode(value, fieldName);
        if (bytes.Length != expectedLength)
            throw new ProtocolException($"{fieldName} must decode to {expectedLength} bytes.");

        return bytes;
    }
}
