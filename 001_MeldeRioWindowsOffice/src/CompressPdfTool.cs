using System.IO;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;

namespace MeldeRio.Windows.Office;

/// <summary>
/// The compress-PDF tool. One input only. Starts at the chosen level and backs off to stronger
/// levels only when the result is not smaller than the original.
/// </summary>
public sealed class CompressPdfTool : IOfficeTool
{
    /// <summary>
    /// All attempts share one work file, so a failed attempt must be deleted before the next level
    /// writes there.
    /// </summary>
    public string Id => "compress-pdf";

    public async Task RunAsync(JobContext context, CancellationToken token)
    {
        if (context.Inputs.Count != 1)
            throw new OfficeException(OfficeErrorKind.Unsupported);
        var options = context.Options switch
        {
            CompressPdfOptions o => o,
            null => new CompressPdfOptions(),
            _ => throw new ArgumentException("Compress PDF requires CompressPdfOptions.", nameof(context)),
        };
        string input = context.Inputs[0];
        // A per-file password wins; the shared password is used only when the dictionary is null
        // or lacks this input.
        string? password = options.Passwords?.GetValueOrDefault(input) ?? options.Password;
        using var original = File.OpenRead(input);
        string attempt = Path.Combine(context.WorkFolder, "compressed.pdf");
        // Progress spans the remaining levels. From level 0, the second attempt half done reports
        // (1 - 0 + 0.5) / (3 - 0) = 0.5.
        var result = await TryLevelsAsync(
            options.Level, attempt,
            level => PdfCompressor.CompressAsync(input, attempt, level, password,
                progress => context.Report(((int)level - (int)options.Level + progress) / (3 - (int)options.Level)), token),
            token).ConfigureAwait(false);
        // When the original is kept, the attempt was already deleted and no output is produced.
        if (!result.KeptOriginal)
            File.Move(attempt, context.Produce(Path.GetFileNameWithoutExtension(input) + ".pdf", input));
        context.SetResult(result);
    }

    /// <summary>
    /// Try successively stronger levels starting at <paramref name="chosen"/>, returning the first
    /// smaller result. An attempt that is not smaller is deleted before the next level runs.
    /// </summary>
    internal static async Task<CompressResult> TryLevelsAsync(
        PdfCompressionLevel chosen, string output,
        Func<PdfCompressionLevel, Task<CompressResult>> compress,
        CancellationToken token = default)
    {
        // Stepping up from an undefined value above Strong would never equal Strong, so the loop
        // would not end.
        if (!Enum.IsDefined(chosen)) throw new OfficeException(OfficeErrorKind.Unsupported);
        var level = chosen;
        while (true)
        {
            token.ThrowIfCancellationRequested();
            // The level is stamped here, whatever the compressor reported.
            var result = await compress(level).ConfigureAwait(false) with { UsedLevel = level };
            // A run cancelled during compression returns no result.
            token.ThrowIfCancellationRequested();
            if (!result.KeptOriginal && result.After < result.Before) return result;
            File.Delete(output);
            // Levels must be consecutive enum values ending at Strong, since the loop steps with
            // ++.
            if (level == PdfCompressionLevel.Strong)
                // A grown file is discarded, not offered — the caller keeps the original.
                return result with { KeptOriginal = true };
            level++;
        }
    }
}
