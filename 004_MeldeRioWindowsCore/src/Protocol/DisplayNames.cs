using System.Globalization;
using System.Text;

namespace MeldeRio.Windows.Core.Protocol;

/// <summary>
/// Sanitization for peer display names, so that control characters cannot end up in the rendered name.
/// </summary>
public static class DisplayNames
{
    /// <summary>
    /// Strips Unicode format controls (Cf; see <see cref="WithoutFormatCharacters"/>) and control
    /// characters (Cc — newline, tab, form feed, …), caps the result at 64 UTF-16 code units without
    /// splitting a rune, and trims it.
    /// </summary>
    public static string Sanitize(string? name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return string.Empty;

        var builder = new StringBuilder(name.Length);
        foreach (var rune in name.EnumerateRunes())
        {
            // Dropped characters do not count toward the cap.
            if (Rune.IsControl(rune) || Rune.GetUnicodeCategory(rune) == UnicodeCategory.Format)
                continue;
            // The cap is 64 UTF-16 units. A rune that would go over it stops the loop, so a
            // surrogate pair is never split. Trimming happens afterwards and can make the result
            // shorter than 64.
            if (builder.Length + rune.Utf16SequenceLength > ProtocolConstants.MaxDisplayNameLength)
                break;
            builder.Append(rune);
        }

        return builder.ToString().Trim();
    }

    /// <summary>Removes Unicode format controls (Cf), e.g. the bidirectional controls
    /// (LRE/RLE/LRO/RLO/PDF/LRI/RLI/FSI/PDI) and the zero-width joiners/spaces. Other characters are kept;
    /// <see cref="Sanitize"/> additionally drops control characters and applies the length cap.</summary>
    public static string WithoutFormatCharacters(string text)
        => string.Concat(text.Where(c => CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.Format));
}
