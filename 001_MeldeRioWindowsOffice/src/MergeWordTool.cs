using System.IO;
using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Word;

namespace MeldeRio.Windows.Office;

/// <summary>The merge-Word tool — parity with the Excel merge.</summary>
public sealed class MergeWordTool : IOfficeTool
{
    private readonly EngineLocator? engines;

    public MergeWordTool(EngineLocator? engines = null) => this.engines = engines;
    public string Id => "merge-word";

    public async Task RunAsync(JobContext context, CancellationToken token)
    {
        if (context.Inputs.Count == 0)
            throw new OfficeException(OfficeErrorKind.Unsupported);

        var options = context.Options switch
        {
            MergeWordOptions o => o,
            null => new MergeWordOptions(),
            _ => throw new ArgumentException("Merge Word requires MergeWordOptions.", nameof(context)),
        };
        string first = context.Inputs[0];
        // "Notes.doc" gives "Notes (merged).docx" by default.
        string name = options.FileName ?? Path.GetFileNameWithoutExtension(first) + " (merged).docx";
        // Same rules as the Excel merge, with .docx: no folders, no invalid characters, no blank
        // stem.
        if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0
            || !name.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)
            || string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(name)))
            throw new OfficeException(OfficeErrorKind.Unsupported);

        // Only the merge mode is passed, not the whole options record.
        await WordMerger.MergeAsync(
            context.Inputs,
            context.Produce(name, first),
            options.Mode,
            context.Report, token, engines).ConfigureAwait(false);
    }
}
