using System.IO;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;

namespace MeldeRio.Windows.Office;

/// <summary>
/// The merge-PDF tool. The driver hands over the picked files; the options say how to combine them.
/// </summary>
public sealed class MergePdfTool : IOfficeTool
{
    public string Id => "merge-pdf";

    public Task RunAsync(JobContext context, CancellationToken token)
    {
        // Checked first so the output can be named after the first input.
        if (context.Inputs.Count == 0)
            throw new OfficeException(OfficeErrorKind.Unsupported);

        var options = context.Options switch
        {
            MergePdfOptions o => o,
            null => new MergePdfOptions(),
            _ => throw new ArgumentException("Merge PDF requires MergePdfOptions.", nameof(context)),
        };
        // The first picked file names the output.
        string first = context.Inputs[0];
        // The name may be a user entry, so it is validated before writing.
        string name = options.FileName ?? Path.GetFileNameWithoutExtension(first) + " (merged).pdf";
        if (!ValidFileName(name)) throw new OfficeException(OfficeErrorKind.Unsupported);
        string output = context.Produce(name, first);
        // The task is returned without await, so the checks above throw synchronously, not inside
        // the task.
        return PdfMerger.MergeAsync(context.Inputs, output, options, context.Report, token);
    }

    /// <summary>A PDF-suffixed, path-safe name (no folders, no invalid characters).</summary>
    public static bool ValidFileName(string name) =>
        !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
        && name.EndsWith(".pdf", StringComparison.OrdinalIgnoreCase)
        && !string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(name));
}
