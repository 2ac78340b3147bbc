/*
 * Accepts identifiers of 1 to 128 ASCII letters, digits, hyphens or underscores. For example,
 * "pair_01" passes, while "pair 01" and an empty string fail.
 */
namespace MeldeRio.Windows.Core.Protocol;

public static class Identifiers
{
    public const int MaxLength = 128;

    public static bool IsValid(string value)
    {
        if (string.IsNullOrEmpty(value) || value.Length > MaxLength) return false;
        foreach (var c in value)
        {
            if (!(char.IsAsciiLetterOrDigit(c) || c == '-' || c == '_'))
                return false;
        }
        return true;
    }
}
