/*
 * Splits one PDF by passing PdfSplitter.SplitAsync a callback that turns each output name into a
 * produced path tied to the input. The splitter therefore decides how many files are made and what
 * they are named.
 */
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;

namespace MeldeRio.Windows.Office;

public sealed class SplitPdfTool : IOfficeTool
{
    public string Id => "split-pdf";

    public Task RunAsync(JobContext context, CancellationToken token)
    {
        if (context.Inputs.Count != 1) throw new OfficeException(OfficeErrorKind.Unsupported, null);

        var options = context.Options switch
        {
            null => new SplitPdfOptions(),
            SplitPdfOptions given => given,
            _ => throw new ArgumentException("Split PDF requires SplitPdfOptions.", nameof(context)),
        };
        var input = context.Inputs[0];
        // The lambda defers Produce until the splitter supplies each name.
        return PdfSplitter.SplitAsync(
            input,
            name => context.Produce(name, input),
            options,
            context.Report,
            token);
    }
}
