using System.IO;
using MeldeRio.Windows.Office.Jobs;
using PdfSharp.Pdf;
using PdfSharp.Pdf.IO;

namespace MeldeRio.Windows.Office.Pdf;

// Encrypted inputs are normalised once to an unencrypted image; later jobs open
// the returned snapshot and the requested password is restored only while saving.
internal sealed partial class PdfFile : IDisposable
{
    /// <summary>
    /// Encrypted inputs are held fully in memory, so this caps both the file read and the
    /// unencrypted copy PDFium writes.
    /// </summary>
    internal const long MaxBytes = 32L * 1024 * 1024;
    internal const string SizeMessage = "Encrypted PDF editing, compression and merging support up to 32 MiB. Open larger encrypted PDFs in View.";
    private readonly string? _folder;
    private readonly byte[]? _data;
    /// <summary>
    /// Starts at one for the owner returned by Load; each Retain adds one and each Dispose removes
    /// one.
    /// </summary>
    private int _references = 1;
    internal string Path { get; }
    internal bool Encrypted { get; }
    internal string? Password { get; }
    private PdfFile(string path, string? folder, byte[]? data, bool encrypted, string? password)
    {
        Path = path; _folder = folder; _data = data; Encrypted = encrypted; Password = password;
    }

    internal static PdfFile Load(string path, string? password, string? logicalPath = null)
    {
        // A full path keeps the error messages and the copy independent of the current directory.
        path = System.IO.Path.GetFullPath(path);
        using var source = PdfiumDocument.Open(path, password);
        if (source.PageCount == 0) throw new OfficeException(OfficeErrorKind.Damaged, path);
        if (source.IsEncrypted)
        {
            if (new FileInfo(path).Length > MaxBytes)
                throw new OfficeException(OfficeErrorKind.Unsupported, path, null, SizeMessage);
            // PDFium checks the password and writes an unencrypted copy.
            return new(logicalPath ?? path, null, source.UnencryptedCopy(MaxBytes), true, password);
        }
        // Unencrypted inputs are copied so later edits to the original file do not change what
        // later jobs read.
        string folder = OfficeTemp.Create();
        try { File.Copy(path, System.IO.Path.Combine(folder, "source.pdf")); return new(logicalPath ?? path, folder, null, false, password); }
        catch { OfficeTemp.Delete(folder); throw; }
    }

    // Later stages share an immutable unencrypted copy without erasing it when an
    // earlier response or save finishes; final disposal still occurs exactly once.
    internal PdfFile Retain()
    {
        Interlocked.Increment(ref _references);
        return this;
    }

    /// <summary>
    /// Only the last Dispose deletes the temporary folder; an in-memory copy has nothing to delete.
    /// </summary>
    public void Dispose() { if (Interlocked.Decrement(ref _references) == 0 && _folder is not null) OfficeTemp.Delete(_folder); }
    internal PdfDocument Open(PdfDocumentOpenMode mode = PdfDocumentOpenMode.Modify) => Guard(Path, () =>
    {
        using Stream stream = _data is not null ? new MemoryStream(_data, false) : new FileStream(System.IO.Path.Combine(_folder!, "source.pdf"), FileMode.Open, FileAccess.Read, FileShare.Read);
        return PdfReader.Open(stream, mode);
    });
    internal void Encrypt(PdfDocument document)
    {
        if (!Encrypted) return;
        // Without a password the owner password is a random one.
        document.SecuritySettings.UserPassword = Password ?? "";
        // An empty password gives an empty user password, so the file opens without prompting
        // while the owner password still differs.
        document.SecuritySettings.OwnerPassword = string.IsNullOrEmpty(Password) ? Guid.NewGuid().ToString("N") : Password;
        document.SecurityHandler.SetEncryptionToV5(true);
    }
    internal static async Task SaveAsync(PdfDocument document, Stream output, string source)
    {
        // Save runs on a worker thread because PdfSharp writes synchronously; closeStream false
        // leaves the output open for the caller.
        try { await Task.Run(() => document.Save(output, closeStream: false)).ConfigureAwait(false); }
        catch (UnauthorizedAccessException ex) when (document.SecuritySettings.IsEncrypted)
        { throw new OfficeException(OfficeErrorKind.Unsupported, source, ex); }
    }
}
