/*
 * Converts one document to PDF using the best installed engine for the family that its extension
 * maps to. It checks the family first, then the engine, then the options type, and only then
 * reports progress. Progress has three fixed points: 0, then 0.1 once conversion is started, then
 * 1 after it finishes.
 */
using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.Office;

/// <summary>Any supported document to PDF, through the best installed engine for its family.</summary>
public sealed class ToPdfTool : IOfficeTool
{
    private readonly EngineLocator _locator;

    public ToPdfTool(EngineLocator locator) => _locator = locator;

    public string Id => "to-pdf";

    public async Task RunAsync(JobContext context, CancellationToken token)
    {
        if (context.Inputs.Count != 1) throw new OfficeException(OfficeErrorKind.Unsupported, null);

        var input = context.Inputs[0];
        var family = OfficeFormats.FamilyOf(Path.GetExtension(input));
        // An extension with no family throws Unsupported; a family with no installed engine throws
        // EngineMissing on the next line.
        if (family is not { } kind) throw new OfficeException(OfficeErrorKind.Unsupported, input);

        if (_locator.Best(kind) is not { } engine) throw new OfficeException(OfficeErrorKind.EngineMissing, input);

        var options = context.Options switch
        {
            null => new PdfConvertOptions(),
            PdfConvertOptions given => given,
            _ => throw new ArgumentException("To PDF requires PdfConvertOptions.", nameof(context)),
        };

        context.Report(0);
        // The output path is obtained before the engine starts, so the engine writes straight to
        // it.
        var output = context.Produce(Path.GetFileNameWithoutExtension(input) + ".pdf", input);
        // Engine work is indeterminate; the bar sits between its two ends.
        var convert = engine.ToPdfAsync(input, output, options, token);
        // Reporting 0.1 after the task is started but before it is awaited moves the bar off zero
        // while the engine runs.
        context.Report(0.1);
        await convert.ConfigureAwait(false);
        context.Report(1);
    }
}
