/*
 * Compresses one picture by handing PictureFiles.CompressAsync to CompressPdfTool.TryLevelsAsync,
 * which tries levels from the chosen one onward. Each attempt is written to one work-folder file,
 * and that file becomes a produced output only when the original is not kept.
 */
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pictures;

namespace MeldeRio.Windows.Office;

/// <summary>Picture compression, measured under the same budget as PDFs.</summary>
public sealed class CompressPictureTool : IOfficeTool
{
    public string Id => "compress-picture";

    public async Task RunAsync(JobContext context, CancellationToken token)
    {
        if (context.Inputs.Count != 1) throw new OfficeException(OfficeErrorKind.Unsupported, null);

        var options = context.Options switch
        {
            null => new CompressPictureOptions(),
            CompressPictureOptions given => given,
            _ => throw new ArgumentException("Compress picture requires CompressPictureOptions.", nameof(context)),
        };
        var input = context.Inputs[0];
        var name = PictureFiles.CompressedName(input, options.Suffix);
        var attempt = Path.Combine(context.WorkFolder, "compressed" + Path.GetExtension(name));

        // Each attempt's progress is spread over the levels from the starting one up to 3:
        // starting at 0, an attempt at level 1 that is half done reports (1 - 0 + 0.5) / 3 = 0.5.
        var result = await CompressPdfTool.TryLevelsAsync(
            options.Level,
            attempt,
            level => PictureFiles.CompressAsync(input, attempt, level, token,
                progress => context.Report(((int)level - (int)options.Level + progress) / (3 - (int)options.Level))),
            token).ConfigureAwait(false);

        if (!result.KeptOriginal)
        {
            // When the original is kept, nothing is produced and the attempt file stays in the
            // work folder.
            File.Move(attempt, context.Produce(name, input));
        }

        context.SetResult(result);
    }
}
