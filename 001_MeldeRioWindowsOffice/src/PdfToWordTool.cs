using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;

namespace MeldeRio.Windows.Office;

/// <summary>Editable Word from a PDF, through Word's own PDF-to-DOCX reconstruction.</summary>
public sealed class PdfToWordTool : IOfficeTool
{
    /// <summary>A document with fewer extractable characters per page than this is scanned,
    /// and editing it would save a copy of a picture.</summary>
    internal const int MinCharsPerPage = 20;

    /// <summary>
    /// 32L &lt;&lt; 20 is 32 MiB, 33,554,432 bytes; the same cap is passed to UnencryptedCopy, so
    /// the size check and the copy agree.
    /// </summary>
    private const long MaxEncryptedBytes = 32L << 20;

    private readonly EngineLocator _locator;

    public PdfToWordTool(EngineLocator locator) => _locator = locator;

    public string Id => "pdf-to-word";

    public async Task RunAsync(JobContext context, CancellationToken token)
    {
        // Exactly one input; a batch of PDFs is refused whole rather than converting only the
        // first.
        if (context.Inputs.Count != 1) throw new OfficeException(OfficeErrorKind.Unsupported, null);

        var options = context.Options switch
        {
            null => new PdfToWordOptions(),
            PdfToWordOptions given => given,
            _ => throw new ArgumentException("PDF to Word requires PdfToWordOptions.", nameof(context)),
        };
        var input = context.Inputs[0];

        // Only the Microsoft Word engine can rebuild a PDF as DOCX; any other best Word engine
        // counts as missing.
        if (_locator.Best(OfficeFamily.Word) is not MsOfficeEngine word)
        {
            throw new OfficeException(OfficeErrorKind.EngineMissing, input);
        }

        context.Report(0);
        // Off the calling thread: the readable check reads every page until it has enough text,
        // and the decrypted copy walks the whole file.
        var source = await Task.Run(() => Readable(input, options.Passwords?.GetValueOrDefault(input), context.WorkFolder), token)
            .ConfigureAwait(false);
        // The output is claimed only after the readable check, so a scanned or damaged PDF never
        // claims an output name.
        var output = context.Produce(Path.GetFileNameWithoutExtension(input) + ".docx", input);
        context.Report(0.1);
        await word.ToOoxmlAsync(source, output, token).ConfigureAwait(false);
        context.Report(1);
    }

    /// <summary>The file Word should open: the original, or, for an encrypted PDF, a decrypted
    /// copy in the work folder.</summary>
    internal static string Readable(string input, string? password, string workFolder)
    {
        using var document = PdfiumDocument.Open(input, password);
        var pages = document.PageCount;
        if (pages == 0) throw new OfficeException(OfficeErrorKind.Damaged, input);

        // Stop counting once the answer is yes; a long scan pays for its whole run otherwise.
        var visible = 0L;
        // Widened to long before multiplying; for 10 pages the bar is 200 non-whitespace
        // characters across the whole document, not per page.
        var needed = (long)MinCharsPerPage * pages;
        // Text on one page can make up for a blank page elsewhere, since only the running total is
        // compared.
        for (var i = 0; i < pages && visible < needed; i++)
        {
            visible += document.GetText(i).Count(c => !char.IsWhiteSpace(c));
        }

        // A password-protected PDF is checked for text before its decrypted copy is written, so a
        // scanned one leaves nothing in the work folder.
        if (visible < needed) throw new OfficeException(OfficeErrorKind.NoText, input);
        if (!document.IsEncrypted) return input;

        var size = new FileInfo(input).Length;
        if (size > MaxEncryptedBytes)
        {
            throw new OfficeException(OfficeErrorKind.Unsupported, input,
                message: $"Encrypted PDF editing, compression and merging support up to " +
                        $"{MaxEncryptedBytes >> 20} MiB. Open larger encrypted PDFs in View.");
        }

        // Keeps the input's file name so Word sees the same name; two inputs with one name would
        // overwrite each other in a shared work folder.
        var copy = Path.Combine(workFolder, Path.GetFileName(input));
        File.WriteAllBytes(copy, document.UnencryptedCopy(MaxEncryptedBytes));
        return copy;
    }
}
