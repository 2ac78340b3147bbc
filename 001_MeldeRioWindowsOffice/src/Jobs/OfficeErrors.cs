using System.IO;

namespace MeldeRio.Windows.Office.Jobs;

/// <summary>
/// Maps any failure to the kind shown to the user. Handlers that know more than the exception
/// type tells record the kind on the exception first (Corrupt, AccessDenied, ...) and rethrow it.
/// </summary>
public static class OfficeErrors
{
    /// <summary>The message of the failure for an encrypted PDF above the in-memory size limit.</summary>
    public const string EncryptedPdfTooLargeToken = Pdf.PdfFile.SizeMessage;

    private const string KindKey = "MeldeRio.Windows.Office.ErrorKind";

    public static OfficeErrorKind Classify(Exception error)
    {
        // A wrapper carries no kind of its own; the first inner failure decides.
        if (error is AggregateException { InnerExceptions.Count: > 0 } aggregate) return Classify(aggregate.InnerExceptions[0]);
        if (error.Data[KindKey] is OfficeErrorKind recorded) return recorded;
        return error switch
        {
            OfficeException office => office.Kind,
            OperationCanceledException => OfficeErrorKind.Cancelled,
            TimeoutException => OfficeErrorKind.Timeout,
            IOException io when IsLocked(io) => OfficeErrorKind.FileLocked,
            IOException io when IsDiskFull(io) => OfficeErrorKind.DiskFull,
            InvalidDataException or EndOfStreamException or PdfSharp.Pdf.IO.PdfReaderException => OfficeErrorKind.Damaged,
            // Other IO and access errors stay Unknown; callers rely on that.
            _ => OfficeErrorKind.Unknown,
        };
    }

    public static void Corrupt(Exception error) => Record(error, OfficeErrorKind.Damaged);
    public static void AccessDenied(Exception error) => Record(error, OfficeErrorKind.Unknown);
    public static void NotFound(Exception error) => Record(error, OfficeErrorKind.Unknown);
    public static void PathTooLong(Exception error) => Record(error, OfficeErrorKind.Unsupported);
    public static void DiskFull(Exception error) => Record(error, OfficeErrorKind.DiskFull);

    /// <summary>
    /// ERROR_DISK_FULL and ERROR_HANDLE_DISK_FULL on Windows; ENOSPC, which .NET reports as the
    /// raw errno, elsewhere.
    /// </summary>
    public static bool IsDiskFull(IOException error) =>
        error.HResult is unchecked((int)0x80070070) or unchecked((int)0x80070027) ||
        (!OperatingSystem.IsWindows() && error.HResult == 28);

    // ERROR_SHARING_VIOLATION and ERROR_LOCK_VIOLATION.
    private static bool IsLocked(IOException error) =>
        error.HResult is unchecked((int)0x80070020) or unchecked((int)0x80070021);

    private static void Record(Exception error, OfficeErrorKind kind) => error.Data[KindKey] = kind;
}
