using System.Text.Json;

namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Reads JSON numbers, treating a value that is not a number as absent instead of
/// letting the reader throw.
/// </summary>
internal static class JsonNumber
{
    public static bool TryLong(JsonElement value, out long number)
    {
        number = 0;
        // TryGetInt64 rejects fractions and out-of-range values, so 1.5 or 1e30 leaves number at 0
        // and returns false.
        return value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out number);
    }

    public static bool TryDouble(JsonElement value, out double number)
    {
        number = 0;
        // A string such as "5" is reported absent here rather than parsed.
        return value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out number);
    }
}
