/*
 * Builds and reads the JSON object that forms a clipboard item's plaintext: a type tag "t" and the
 * clipboard "text". Parse first limits the size and checks UTF-8, then parses with bounded depth
 * and checks the type tag. Serialize and Parse both run EnsureTextWithinLimit, so the UTF-8 byte
 * cap on the text holds in both directions.
 */
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Unicode;

namespace MeldeRio.Windows.Core.Protocol;

public static class ClipboardPlaintext
{
    /// <summary>
    /// This encoder throws on unpaired surrogates instead of replacing them, which is how
    /// EnsureTextWithinLimit detects invalid UTF-16.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);

    public static byte[] Serialize(string text)
    {
        EnsureTextWithinLimit(text);

        using var stream = new MemoryStream();
        var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
        // The inner block disposes the writer, which flushes its buffered output, before
        // stream.ToArray reads the bytes.
        using (var writer = new Utf8JsonWriter(stream, options))
        {
            writer.WriteStartObject();
            writer.WriteString("t", ProtocolVersion.ClipboardTextType);
            writer.WriteString("text", text);
            writer.WriteEndObject();
        }
        return stream.ToArray();
    }

    public static string Parse(ReadOnlySpan<byte> plaintext)
    {
        // Size and UTF-8 checks run before any JSON parsing, so oversized or malformed bytes never
        // reach the parser.
        if (plaintext.Length > ProtocolConstants.MaxPlaintextJsonBytes)
            throw new ProtocolException("plaintext envelope is too large.");
        if (!Utf8.IsValid(plaintext))
            throw new ProtocolException("plaintext envelope is not valid UTF-8.");

        using var doc = JsonFields.Parse(plaintext);
        var root = doc.RootElement;
        var type = JsonFields.GetString(root, "t");
        if (type != ProtocolVersion.ClipboardTextType)
            throw new ProtocolException($"Unsupported plaintext type: {type}.");
        var text = JsonFields.GetString(root, "text");
        EnsureTextWithinLimit(text);
        return text;
    }

    private static void EnsureTextWithinLimit(string text)
    {
        int textByteCount;
        try
        {
            textByteCount = StrictUtf8.GetByteCount(text);
        }
        catch (EncoderFallbackException)
        {
            throw new ProtocolException("text contains invalid UTF-16.");
        }

        if (textByteCount > ProtocolConstants.MaxTextUtf8Bytes)
            throw new ProtocolException("text exceeds 64 KiB.");
    }
}
