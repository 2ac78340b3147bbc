using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
namespace MeldeRio.Windows.Office.Excel;

/// One source file of a merge preview: its path, sheet count and encoding.
public sealed record ExcelPreviewFile(string Path, int Sheets, string? Encoding);

/// A header column that a source file lacks.
public sealed record ExcelMissingColumn(string File, string Column);

/// Merge preview: source files, sheet names, headers, the first rows,
/// the total row count and the missing columns.
public sealed record ExcelMergePreview(
    IReadOnlyList<ExcelPreviewFile> Files,
    IReadOnlyList<string> SheetNames,
    IReadOnlyList<string> Headers,
    IReadOnlyList<SpreadsheetCell[]> Rows,
    long TotalRows,
    IReadOnlyList<ExcelMissingColumn> MissingColumns);

/// Tokenises spreadsheet number format codes for display.
public static class SpreadsheetDisplay
{
    /// <summary>
    /// Alternation order matters: quoted literals, escapes and bracketed sections are tried first
    /// so their contents are never split into date or time letters; runs of y, m, d, h or s stay
    /// whole, and any other character is a one-character token.
    /// </summary>
    private static readonly Regex Tokens = new(
        @"""[^""]*""|\\.|\[[^\]]*\]|AM/PM|A/P|y+|m+|d+|h+|s+|_.|\*.|.",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

    /// <summary>
    /// The cell as Excel would show it: the number format's section for the value's sign, dates
    /// and times when the section holds date letters, numbers through the digit placeholders. No
    /// format, or General, falls back to the culture's own formatting.
    /// </summary>
    public static string Format(SpreadsheetCell cell, CultureInfo culture)
    {
        var format = cell.NumberFormat;
        var general = string.IsNullOrEmpty(format) || format.Equals("General", StringComparison.OrdinalIgnoreCase);
        switch (cell.Value)
        {
            case null: return "";
            case bool flag: return flag ? "TRUE" : "FALSE";
            case string text:
                if (general || Sections(format!) is not { Count: 4 } textSections) return text;
                return Render(textSections[3], culture, null, text);
            case DateTime date when general: return date.TimeOfDay == TimeSpan.Zero ? date.ToString("d", culture) : date.ToString("g", culture);
            case TimeSpan time when general: return time.ToString("c", culture);
            case DateTime date: return Render(Sections(format!)[0], culture, date.ToOADate(), null);
            case TimeSpan time: return Render(Sections(format!)[0], culture, time.TotalDays, null);
            case IConvertible number when cell.Value is double or float or decimal or int or long or short or byte:
                var value = number.ToDouble(culture);
                if (general) return value.ToString("G15", culture);
                var sections = Sections(format!);
                // A negative value in its own section is shown without its sign; the section
                // carries any sign or brackets itself.
                if (value < 0 && sections.Count > 1) return Render(sections[1], culture, -value, null);
                if (value == 0 && sections.Count > 2) return Render(sections[2], culture, value, null);
                return Render(sections[0], culture, value, null);
            default: return Convert.ToString(cell.Value, culture) ?? "";
        }
    }

    private static List<List<string>> Sections(string format)
    {
        var sections = new List<List<string>> { new() };
        foreach (Match token in Tokens.Matches(format))
        {
            if (token.Value == ";") sections.Add([]);
            else sections[^1].Add(token.Value);
        }
        return sections;
    }

    private static string Render(List<string> tokens, CultureInfo culture, double? value, string? text)
    {
        if (text is not null) return string.Concat(tokens.Select(token => token == "@" ? text : Literal(token) ?? token));
        var isDate = tokens.Any(token => IsDatePart(token) || token.StartsWith("[h", StringComparison.OrdinalIgnoreCase) || token.StartsWith("[m", StringComparison.OrdinalIgnoreCase) || token.StartsWith("[s", StringComparison.OrdinalIgnoreCase));
        if (isDate) return Date(tokens, culture, value!.Value);
        // The rest maps onto a .NET custom numeric format: placeholders as they are, literals quoted.
        var pattern = new StringBuilder();
        foreach (var token in tokens)
        {
            if (token.Length == 1 && "0#.,%Ee+-".Contains(token[0])) pattern.Append(token);
            else if (token == "?") pattern.Append('#');
            else if (Literal(token) is { } literal) pattern.Append('"').Append(literal.Replace("\"", "\\\"")).Append('"');
            else pattern.Append('"').Append(token.Replace("\"", "\\\"")).Append('"');
        }
        return pattern.Length == 0 ? "" : value!.Value.ToString(pattern.ToString(), culture);
    }

    /// <summary>The shown text of a literal token; null for a placeholder.</summary>
    private static string? Literal(string token) => token switch
    {
        ['"', .., '"'] => token[1..^1],
        ['\\', var escaped] => escaped.ToString(),
        ['_', _] => " ",
        ['*', _] => "",
        ['[', ..] => "",
        _ => null,
    };

    /// <summary>A run of date or time letters: y, m, d, h or s.</summary>
    private static bool IsDatePart(string token) => char.IsLetter(token[0]) && "ymdhs".Contains(char.ToLowerInvariant(token[0]));

    private static string Date(List<string> tokens, CultureInfo culture, double serial)
    {
        var date = DateTime.FromOADate(serial);
        var twelveHour = tokens.Any(token => token.Equals("AM/PM", StringComparison.OrdinalIgnoreCase) || token.Equals("A/P", StringComparison.OrdinalIgnoreCase));
        var names = culture.DateTimeFormat;
        var text = new StringBuilder();
        for (var i = 0; i < tokens.Count; i++)
        {
            var token = tokens[i];
            var lower = token.ToLowerInvariant();
            // An m run is minutes right after hours or right before seconds, else the month.
            bool Minutes() =>
                tokens.Take(i).LastOrDefault(IsDatePart) is { } before && char.ToLowerInvariant(before[0]) == 'h' ||
                tokens.Skip(i + 1).FirstOrDefault(IsDatePart) is { } after && char.ToLowerInvariant(after[0]) == 's';
            text.Append(lower switch
            {
                "am/pm" => date.Hour < 12 ? names.AMDesignator : names.PMDesignator,
                "a/p" => date.Hour < 12 ? "A" : "P",
                "[h]" or "[hh]" => Math.Floor(serial * 24).ToString(lower.Length == 3 ? "0" : "00", culture),
                "[m]" or "[mm]" => Math.Floor(serial * 1440).ToString(lower.Length == 3 ? "0" : "00", culture),
                "[s]" or "[ss]" => Math.Floor(serial * 86400).ToString(lower.Length == 3 ? "0" : "00", culture),
                ['y', ..] => lower.Length <= 2 ? (date.Year % 100).ToString("00", culture) : date.Year.ToString("0000", culture),
                ['d', ..] => lower.Length switch { 1 => date.Day.ToString(culture), 2 => date.Day.ToString("00", culture), 3 => names.GetAbbreviatedDayName(date.DayOfWeek), _ => names.GetDayName(date.DayOfWeek) },
                ['h', ..] => (twelveHour ? (date.Hour + 11) % 12 + 1 : date.Hour).ToString(lower.Length == 1 ? "0" : "00", culture),
                ['s', ..] => date.Second.ToString(lower.Length == 1 ? "0" : "00", culture),
                ['m', ..] when lower.Length <= 2 && Minutes() => date.Minute.ToString(lower.Length == 1 ? "0" : "00", culture),
                ['m', ..] => lower.Length switch { 1 => date.Month.ToString(culture), 2 => date.Month.ToString("00", culture), 3 => names.GetAbbreviatedMonthName(date.Month), 4 => names.GetMonthName(date.Month), _ => names.GetMonthName(date.Month)[..1] },
                _ => Literal(token) ?? token,
            });
        }
        return text.ToString();
    }
}
