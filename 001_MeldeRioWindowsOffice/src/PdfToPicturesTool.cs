using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pictures;

namespace MeldeRio.Windows.Office;

/// <summary>
/// The PDF-to-pictures tool. It accepts exactly one PDF input and names each picture through
/// the job context.
/// </summary>
public sealed class PdfToPicturesTool : IOfficeTool
{
    public string Id => "pdf-to-pictures";

    public Task RunAsync(JobContext context, CancellationToken token)
    {
        if (context.Inputs.Count != 1)
            throw new OfficeException(OfficeErrorKind.Unsupported);
        var options = context.Options switch
        {
            PdfToPicturesOptions o => o,
            null => new PdfToPicturesOptions(),
            _ => throw new ArgumentException("PDF to pictures requires PdfToPicturesOptions.", nameof(context)),
        };
        string input = context.Inputs[0];
        // Each picture gets its own Produce call with the input as reference. Returning the task
        // directly makes the count check throw synchronously.
        return PdfToPictures.ConvertAsync(input, name => context.Produce(name, input), options,
            context.Report, token);
    }
}
