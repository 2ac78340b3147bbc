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
        @"""[^""]*""|\\.|\[[^\]]*\]|AM/PM|A/P|[ymdhs]+|_.|\*.|.",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
}
