using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace MeldeRio.Windows.App.Office;

// Reads a PDF's page count and signature count, or nothing when the file cannot be opened.
static class ToolsPdfInfo
{
    /// <summary>
    /// Any failure short of running out of memory means "unknown" instead of an error, so a damaged
    /// PDF still gets its tools.
    /// </summary>
    internal static (int Pages, int Signatures)? Read(string path)
    {
        try
        {
            using var document = MeldeRio.Windows.Office.Pdf.PdfiumDocument.Open(path);
            return (document.PageCount, document.SignatureCount);
        }
        catch (Exception e) when (e is not OutOfMemoryException) { return null; }
    }

    // Reads the PDFs of a drop once, on a worker thread, waiting at most budgetMs. With none, more than eight, or
    // a reading that takes longer, there is no lookup at all.
    internal static Func<string, (int Pages, int Signatures)?>? For(IReadOnlyList<string> files, int budgetMs = 60)
    {
        // Duplicate paths are read once, and matching ignores case, like the lookup dictionary.
        var pdfs = files.Where(f => Path.GetExtension(f).Equals(pelbera.byw.ZA(), StringComparison.OrdinalIgnoreCase)).Distinct(StringComparer.OrdinalIgnoreCase).ToArray();
        if (pdfs.Length > 8 || pdfs.Length == 0) return null;
        // The probe keeps running after a timeout, but its result is then never used.
        var probe = Task.Run(() => pdfs.ToDictionary(f => f, Read, StringComparer.OrdinalIgnoreCase));
        if (!probe.Wait(budgetMs)) return null;
        // A path not among the probed PDFs gives null, just like one that failed to open.
        return f => probe.Result.GetValueOrDefault(f);
    }
}
