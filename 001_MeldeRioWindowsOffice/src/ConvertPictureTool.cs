/*
 * Converts exactly one picture to the format named in its options, using default options when none
 * are given. It passes the job's Report callback to PictureFiles.ConvertAsync and returns that
 * task without awaiting it.
 */
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pictures;

namespace MeldeRio.Windows.Office;

public sealed class ConvertPictureTool : IOfficeTool
{
    public string Id => "convert-picture";

    public Task RunAsync(JobContext context, CancellationToken token)
    {
        if (context.Inputs.Count != 1) throw new OfficeException(OfficeErrorKind.Unsupported, null);

        var options = context.Options switch
        {
            null => new ConvertPictureOptions(),
            ConvertPictureOptions given => given,
            _ => throw new ArgumentException("Convert picture requires ConvertPictureOptions.", nameof(context)),
        };
        var input = context.Inputs[0];
        // The name is derived from the input and target format, and Produce is also given the
        // input.
        var output = context.Produce(PictureFiles.ConvertedName(input, options.Format), input);
        return PictureFiles.ConvertAsync(input, output, options.Format, token, context.Report);
    }
}
