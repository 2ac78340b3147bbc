/*
 * Options for PDF conversion; Timeout defaults to 120 seconds and bounds each conversion once the
 * gate is taken.
 */
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.Office.Engines;

public sealed record PdfConvertOptions
{
    public ExcelScope ExcelScope { get; init; }
    public bool FitAllColumnsOnOnePage { get; init; }
    public PowerPointLayout PowerPointLayout { get; init; }
    public TimeSpan Timeout { get; init; } = TimeSpan.FromSeconds(120);
}
