using System.IO;
using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Excel;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.Office;

/// <summary>The merge-Excel tool.</summary>
public sealed class MergeExcelTool : IOfficeTool
{
    /// <summary>
    /// Null is allowed and is passed through to the merger unchanged.
    /// </summary>
    private readonly EngineLocator? engines;

    public MergeExcelTool(EngineLocator? engines = null) => this.engines = engines;
    public string Id => "merge-excel";

    public async Task RunAsync(JobContext context, CancellationToken token)
    {
        if (context.Inputs.Count == 0)
            throw new OfficeException(OfficeErrorKind.Unsupported);

        var options = context.Options switch
        {
            MergeExcelOptions o => o,
            null => new MergeExcelOptions(),
            _ => throw new ArgumentException("Merge Excel requires MergeExcelOptions.", nameof(context)),
        };
        // The first picked file names the output. A user-chosen name is validated before writing.
        string first = context.Inputs[0];
        // "Q1.xls" gives "Q1 (merged).xlsx" by default.
        string name = options.FileName ?? Path.GetFileNameWithoutExtension(first) + " (merged).xlsx";
        // Rejects blank names, invalid characters (so no folders), a missing .xlsx suffix and a
        // blank stem such as " .xlsx".
        if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
            || !name.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase)
            || string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(name)))
            throw new OfficeException(OfficeErrorKind.Unsupported);

        await ExcelMerger.MergeAsync(
            context.Inputs,
            context.Produce(name, first),
            options,
            context.Report, token, engines).ConfigureAwait(false);
    }
}
