/*
 * Carries the settings for a spreadsheet merge: mode, header row, optional source-file column and
 * its title, and output name.
 */
namespace MeldeRio.Windows.Office.Excel;

public sealed record MergeExcelOptions
{
    public ExcelMergeMode Mode { get; init; }
    public int HeaderRow { get; init; } = 1;
    public bool SourceColumn { get; init; } = true;
    public string SourceColumnTitle { get; init; } = "Source file";
    public string? FileName { get; init; }
}
