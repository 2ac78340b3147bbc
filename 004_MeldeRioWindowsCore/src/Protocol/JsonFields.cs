/*
 * Reads typed fields from parsed JSON. A missing field, a wrong kind or a bad value is reported as
 * a ProtocolException that names the field, so callers only need to handle one exception type.
 */
using System.Text.Json;

namespace MeldeRio.Windows.Core.Protocol;

internal static class JsonFields
{
    public static string GetString(JsonElement obj, string name)
    {
        if (obj.ValueKind != JsonValueKind.Object
            || !obj.TryGetProperty(name, out var value)
            || value.ValueKind != JsonValueKind.String)
        {
            throw new ProtocolException($"{name} must be a string.");
        }
        // The kind was already checked to be String, so the result is not null. Any
        // InvalidOperationException from the library is still mapped to a ProtocolException.
        try { return value.GetString()!; }
        catch (InvalidOperationException) { throw new ProtocolException($"{name} contained an invalid string."); }
    }

    // Rejects non-integer (e.g. 1.5) and float-form (1e3) values instead of silently truncating.
    public static long GetInt64(JsonElement obj, string name)
    {
        // TryGetInt64 also fails for integers outside the long range, such as 9223372036854775808.
        if (obj.ValueKind != JsonValueKind.Object
            || !obj.TryGetProperty(name, out var value)
            || value.ValueKind != JsonValueKind.Number
            || !value.TryGetInt64(out var n))
        {
            throw new ProtocolException($"{name} must be a 64-bit integer.");
        }
        return n;
    }

    public static JsonElement GetObject(JsonElement obj, string name)
    {
        if (obj.ValueKind != JsonValueKind.Object
            || !obj.TryGetProperty(name, out var value)
            || value.ValueKind != JsonValueKind.Object)
        {
            throw new ProtocolException($"{name} must be an object.");
        }
        // The returned element belongs to the caller's JsonDocument and can only be used while
        // that document has not been disposed.
        return value;
    }

    public static string GetIdentifier(JsonElement obj, string name)
    {
        var value = GetString(obj, name);
        if (!Identifiers.IsValid(value))
            throw new ProtocolException($"{name} is not a valid identifier.");
        return value;
    }

    // Bounds nesting depth so a frame of deeply-nested arrays/objects can't overflow the stack
    // during JsonDocument parsing.
    public static JsonDocument Parse(ReadOnlySpan<byte> utf8Json)
    {
        try
        {
            // Input nested deeper than 8 levels makes the reader throw a JsonException, which is
            // reported like any other parse error. The caller owns the returned document and must
            // dispose it.
            var readerOptions = new JsonReaderOptions { MaxDepth = 8 };
            var reader = new Utf8JsonReader(utf8Json, readerOptions);
            return JsonDocument.ParseValue(ref reader);
        }
        catch (JsonException ex)
        {
            throw new ProtocolException("invalid JSON: " + ex.Message);
        }
    }
}
