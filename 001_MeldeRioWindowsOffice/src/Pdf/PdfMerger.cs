/*
 * Merges several PDF files into one new file. Each input is loaded with an optional password and
 * its pages are imported in order. A top-level bookmark named after the file points at its first
 * copied page, and the file's own outline is copied beneath it. Only the first input's source is
 * asked to encrypt the merged document. Cancellation is checked between files and pages, and a
 * failed save deletes the partial output.
 */
using System.IO;
using MeldeRio.Windows.Office.Jobs;
using PdfSharp.Pdf.IO;

namespace MeldeRio.Windows.Office.Pdf;

public static class PdfMerger
{
    public static async Task MergeAsync(IReadOnlyList<string> inputs, string output, MergePdfOptions? options = null,
        Action<double>? progress = null, CancellationToken token = default)
    {
        ArgumentNullException.ThrowIfNull(inputs);

        if (inputs.Count == 0)
            throw new OfficeException(OfficeErrorKind.Unsupported);

        var sources = inputs.Select(Path.GetFullPath).ToArray();
        var target = Path.GetFullPath(output);
        // Both sides are full paths compared case-insensitively, so the output cannot name any
        // input.
        if (sources.Contains(target, StringComparer.OrdinalIgnoreCase))
            throw new OfficeException(OfficeErrorKind.Unsupported, target,
                message: "Merge requires a new output file.");

        token.ThrowIfCancellationRequested();

        using var merged = new PdfSharp.Pdf.PdfDocument();
        progress?.Invoke(0);
        for (var fileIndex = 0; fileIndex < sources.Length; ++fileIndex)
        {
            token.ThrowIfCancellationRequested();

            var path = sources[fileIndex];
            // Keys are normalised with GetFullPath too, so relative keys still match; no match
            // yields a null password.
            var password = options?.Passwords?.FirstOrDefault(pair => StringComparer.OrdinalIgnoreCase.Equals(Path.GetFullPath(pair.Key), path)).Value;
            using var source = PdfFile.Load(path, password);
            using var document = source.Open(PdfDocumentOpenMode.Import);
            PdfFile.Guard(path, () =>
            {
                var copied = new Dictionary<PdfSharp.Pdf.PdfObjectID, PdfSharp.Pdf.PdfPage>();
                
                for (var pageIndex = 0; pageIndex < document.PageCount; pageIndex++)
                {
                    token.ThrowIfCancellationRequested();

                    var page = document.Pages[pageIndex];
                    // Maps each source page's object ID to its copy so CopyOutlines can point
                    // entries at merged pages.
                    copied.Add(page.Internals.ObjectID, merged.AddPage(page));
                }

                var first = copied[document.Pages[0].Internals.ObjectID];
                var bookmark = merged.Outlines.Add(Path.GetFileName(path), first,
                    true);
                PdfStructure.CopyOutlines(document.Outlines, bookmark.Outlines, copied, first);
                if (fileIndex == 0) source.Encrypt(merged);
                
                return true;
            });

            // With three files this reports 1/3, 2/3 and then 1.
            progress?.Invoke((fileIndex + 1d) / sources.Length);
        }

        token.ThrowIfCancellationRequested();
        // CreateNew throws if the target already exists, so an existing file is never overwritten.
        using var stream = new FileStream(target, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
        try
        {
            await PdfFile.SaveAsync(merged, stream, sources[0]).ConfigureAwait(false);
            
            token.ThrowIfCancellationRequested();
            await stream.FlushAsync(token).ConfigureAwait(false);
        }
        catch
        {
            // The stream is closed first so its handle is released before the file is deleted.
            stream.Dispose();
            File.Delete(target);
            
            throw;
        }
    }
}
