
/*
 * Carries a PDF signature's byte ranges, raw contents, subfilter, reason and time.
 */
namespace MeldeRio.Windows.Office.Pdf;

internal sealed record PdfiumSignature(int[] ByteRange, byte[] Contents, string SubFilter, string Reason, string Time);
