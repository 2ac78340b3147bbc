using System.Collections.Generic;
using MeldeRio.Windows.Office.Jobs;
using PdfSharp.Pdf.IO;

namespace MeldeRio.Windows.Office.Pdf;

internal sealed partial class PdfFile
{
    /// <summary>
    /// Runs PDFsharp structure work on the file at path. PDFsharp reports a broken structure with
    /// parse errors and with casts, lookups and indexes that fail; those become Damaged for that
    /// file. Cancellation, Office errors, memory and IO errors pass through as they are.
    /// </summary>
    internal static T Guard<T>(string path, Func<T> action)
    {
        try { return action(); }
        catch (Exception error) when (error is PdfReaderException or InvalidCastException or InvalidOperationException
            or NotSupportedException or KeyNotFoundException or IndexOutOfRangeException or ArgumentException
            or NullReferenceException or FormatException)
        {
            throw new OfficeException(OfficeErrorKind.Damaged, path, error);
        }
    }
}
