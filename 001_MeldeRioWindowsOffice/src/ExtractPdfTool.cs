using System.IO;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;

namespace MeldeRio.Windows.Office;

/// <summary>Extraction options.</summary>
public sealed record ExtractPdfOptions
{
    /// <summary>
    /// Passed unchanged to PageRanges.Parse, even when empty.
    /// </summary>
    public string Pages { get; init; } = "";
    public string? Password { get; init; }
    public PdfPageEditor? StagedEditor { get; init; }
    public string? OutputName { get; init; }
}

/// <summary>
/// The extract-pages tool. It pulls the chosen pages into a new PDF. One input only.
/// Progress is reported at 0.5 then 1.0.
/// </summary>
public sealed class ExtractPdfTool : IOfficeTool
{
    public string Id => "extract-pdf";

    public async Task RunAsync(JobContext context, CancellationToken token)
    {
        if (context.Inputs.Count != 1)
            throw new OfficeException(OfficeErrorKind.Unsupported);
        var options = context.Options switch
        {
            ExtractPdfOptions o => o,
            null => new ExtractPdfOptions(),
            _ => throw new ArgumentException("Extract PDF requires ExtractPdfOptions.", nameof(context)),
        };
        token.ThrowIfCancellationRequested();
        string input = context.Inputs[0];
        // A staged editor's snapshot is used when given, and the password is then ignored.
        using var editor = options.StagedEditor?.Snapshot() ?? PdfPageEditor.Open(input, options.Password);
        // Ranges are checked against this document's page count.
        var range = PageRanges.Parse(options.Pages, editor.Pages.Count);
        context.Report(0.5);
        // OutputName replaces the default name as given, with no suffix added.
        string output = context.Produce(
            options.OutputName ?? Path.GetFileNameWithoutExtension(input) + " (extracted).pdf",
            input);
        await editor.ExtractAsync(range, output, token).ConfigureAwait(false);
        context.Report(1);
    }
}
