/*
 * Combines every input, in list order, into one PDF named after the first input. Options fall back
 * to defaults when absent, and the PicturesToPdf.ConvertAsync task is returned directly.
 */
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pictures;

namespace MeldeRio.Windows.Office;

/// <summary>Pictures to one PDF.</summary>
public sealed class PicturesToPdfTool : IOfficeTool
{
    public string Id => "pictures-to-pdf";

    public Task RunAsync(JobContext context, CancellationToken token)
    {
        // One or more inputs are accepted, unlike the single-input tools; with zero there would be
        // no first input to name the output after.
        if (context.Inputs.Count == 0) throw new OfficeException(OfficeErrorKind.Unsupported, null);

        var options = context.Options switch
        {
            null => new PicturesToPdfOptions(),
            PicturesToPdfOptions given => given,
            _ => throw new ArgumentException("Pictures to PDF requires PicturesToPdfOptions.", nameof(context)),
        };
        var output = context.Produce(Path.GetFileNameWithoutExtension(context.Inputs[0]) + ".pdf", context.Inputs[0]);
        return PicturesToPdf.ConvertAsync(context.Inputs, output, options, context.Report, token);
    }
}
