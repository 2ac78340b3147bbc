/*
 * Converts Office documents to PDF or to OOXML by running a LibreOffice executable headless, one
 * call at a time. Each call waits for the gate, checks the input and output extensions, and copies
 * the input into a new work directory that also holds a private profile. It runs the process and
 * moves the result to the output path. Spreadsheets bound for PDF may take an extra pass to xlsx
 * first. The work directory is deleted after every call, and Dispose cancels waiting and running
 * calls before cleaning up. Static helpers locate soffice.exe and build the filter and command
 * line.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using MeldeRio.Windows.Office.Jobs;
using Microsoft.Win32;

namespace MeldeRio.Windows.Office.Engines;

public sealed class LibreOfficeEngine : IConversionEngine, IDisposable
{
    private readonly string _executable;
    private readonly Func<ProcessStartInfo, CancellationToken, Task> _run;
    /// <summary>
    /// Serializes conversions; _work and _profileReady are only read or changed while it is held.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1);
    /// <summary>
    /// Cancelled by Dispose and linked into every call's token, so both queued and running
    /// conversions stop.
    /// </summary>
    private readonly CancellationTokenSource _shutdown = new();
    /// <summary>
    /// Work root created lazily inside a call and cleared in its finally, so each call starts with
    /// a fresh directory and profile.
    /// </summary>
    private string? _work;
    private bool _profileReady;
    /// <summary>
    /// 0 until Dispose sets it to 1 atomically.
    /// </summary>
    private int _disposed;

    public LibreOfficeEngine(string executable) : this(executable, LibreOfficeProcess.RunAsync) { }
    /// <summary>
    /// The injectable runner lets the process launch be replaced; the executable path is made
    /// absolute once here.
    /// </summary>
    internal LibreOfficeEngine(string executable, Func<ProcessStartInfo, CancellationToken, Task> run) =>
        (_executable, _run) = (Path.GetFullPath(executable), run);

    public string Name => "LibreOffice";

    /// <summary>
    /// This only checks the family, so ToOoxmlAsync can still reject an extension such as .docx
    /// that Filter has no OOXML mapping for.
    /// </summary>
    public bool CanConvert(string extension) => OfficeFormats.FamilyOf(extension) is not null;

    public Task ToPdfAsync(string input, string output, PdfConvertOptions options, CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(options);
        if (options.Timeout <= TimeSpan.Zero || options.Timeout.TotalMilliseconds > uint.MaxValue - 1)
            throw new ArgumentOutOfRangeException(nameof(options));
        return ConvertAsync(input, output, options, false, token);
    }

    /// <summary>
    /// The default options give OOXML conversions the 120-second timeout.
    /// </summary>
    public Task ToOoxmlAsync(string input, string output, CancellationToken token) => ConvertAsync(input, output, new(), true, token);

    private async Task ConvertAsync(string input, string output, PdfConvertOptions options, bool ooxml, CancellationToken token)
    {
        ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(token, _shutdown.Token);
        // The timeout is created only after the gate is taken, so time spent queued does not count
        // against it.
        await _gate.WaitAsync(cancel.Token).ConfigureAwait(false);
        using var timeout = new CancellationTokenSource(options.Timeout);
        using var running = CancellationTokenSource.CreateLinkedTokenSource(cancel.Token, timeout.Token);
        try
        {
            // Checked again because Dispose may have run while this call was waiting.
            ObjectDisposedException.ThrowIf(Volatile.Read(ref _disposed) != 0, this);
            running.Token.ThrowIfCancellationRequested();
            input = Path.GetFullPath(input);
            output = Path.GetFullPath(output);
            var extension = Path.GetExtension(input);
            var family = OfficeFormats.FamilyOf(extension) ?? throw new OfficeException(OfficeErrorKind.Unsupported, input);
            var filter = Filter(extension, ooxml, options);
            // The suffix is the filter text before the first colon, e.g.
            // "pdf:writer_pdf_Export:{}" gives ".pdf", and the output path must end with it.
            var suffix = "." + filter.Split(':')[0];
            if (!Path.GetExtension(output).Equals(suffix, StringComparison.OrdinalIgnoreCase))
                throw new OfficeException(OfficeErrorKind.Unsupported, output);
            // The input stays open with read sharing from validation through the copy, so writers
            // are blocked and the copied bytes are the ones validated.
            using var source = new FileStream(input, FileMode.Open, FileAccess.Read, FileShare.Read);
            OfficeInput.Validate(input, family);
            if (!File.Exists(_executable)) throw new OfficeException(OfficeErrorKind.EngineMissing, input);
            _work ??= OfficeTemp.Create();
            var profile = Path.Combine(_work, "profile");
            if (!_profileReady)
            {
                CreateProfile(profile);
                _profileReady = true;
            }
            var fileWork = Directory.CreateDirectory(Path.Combine(_work, Guid.NewGuid().ToString("N"))).FullName;
            try
            {
                var copy = Path.Combine(fileWork, Path.GetFileName(input));
                using (var destination = File.Create(copy)) await source.CopyToAsync(destination, running.Token).ConfigureAwait(false);
                var outdir = Directory.CreateDirectory(Path.Combine(fileWork, "out")).FullName;
                // For spreadsheets going to PDF, a non-xlsx file is first converted to xlsx so
                // Prepare can apply the options, e.g. book.xls becomes xlsx/book.xlsx and then
                // out/book.pdf.
                if (family == OfficeFamily.Excel && !ooxml)
                {
                    if (!extension.Equals(".xlsx", StringComparison.OrdinalIgnoreCase))
                    {
                        var xlsx = Directory.CreateDirectory(Path.Combine(fileWork, "xlsx")).FullName;
                        copy = await ConvertCopyAsync(profile, copy, xlsx, "xlsx:Calc MS Excel 2007 XML", running.Token).ConfigureAwait(false);
                    }
                    LibreOfficeWorkbook.Prepare(copy, options);
                }
                var result = await ConvertCopyAsync(profile, copy, outdir, filter, running.Token).ConfigureAwait(false);
                // With overwrite false, an existing output file raises an IOException, which the
                // general catch then classifies.
                File.Move(result, output, false);
            }
            finally { OfficeTemp.Delete(fileWork); }
        }
        catch (OperationCanceledException) when (timeout.IsCancellationRequested && !cancel.IsCancellationRequested)
        {
            // Only the engine's own timeout becomes a Timeout error; caller or shutdown
            // cancellation propagates as OperationCanceledException.
            OfficeTelemetry.Failure("libreoffice", OfficeErrorKind.Timeout);
            throw new OfficeException(OfficeErrorKind.Timeout, input);
        }
        catch (Exception exception) when (exception is not OfficeException and not OperationCanceledException and not ObjectDisposedException)
        {
            // Parse and package errors are reported as Damaged, and Win32 errors 2 and 3 (file or
            // path not found) as EngineMissing; anything else goes to OfficeErrors.Classify.
            var classified = exception is EndOfStreamException or System.Xml.XmlException or FileFormatException or DocumentFormat.OpenXml.Packaging.OpenXmlPackageException or System.Runtime.InteropServices.COMException
                ? OfficeErrorKind.Damaged
                : exception is Win32Exception { NativeErrorCode: 2 or 3 }
                    ? OfficeErrorKind.EngineMissing
                    : OfficeErrors.Classify(exception);
            throw new OfficeException(classified, input, exception);
        }
        finally
        {
            try
            {
                // The whole work root is deleted on success and failure alike, and the profile
                // flag is reset so the next call rebuilds it.
                if (_work is not null) OfficeTemp.Delete(_work);
                _work = null;
                _profileReady = false;
            }
            finally { _gate.Release(); }
        }
    }

    private async Task<string> ConvertCopyAsync(string profile, string input, string outdir, string filter, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        await _run(Command(_executable, profile, input, outdir, filter), token).ConfigureAwait(false);
        token.ThrowIfCancellationRequested();
        // The output name is the input's base name plus the filter prefix, e.g. copy/book.xls with
        // "xlsx:..." gives xlsx/book.xlsx.
        var result = Path.Combine(outdir, Path.GetFileNameWithoutExtension(input) + "." + filter.Split(':')[0]);
        // A missing or empty file means the conversion failed even when the process itself
        // reported nothing.
        if (!File.Exists(result) || new FileInfo(result).Length == 0) throw new InvalidDataException("LibreOffice produced no output.");
        return result;
    }

    private static void CreateProfile(string profile)
    {
        // Writes a user profile that fuses the macro security level and marks setup as complete
        // before the first run.
        File.WriteAllText(Path.Combine(Directory.CreateDirectory(Path.Combine(profile, "user")).FullName,
            "registrymodifications.xcu"),
            "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\r\n<oor:items xmlns:oor=\"http://openoffice.org/2001/registry\">" +
            "\r\n  <item oor:path=\"/org.openoffice.Office.Common/Security/Scripting\"><prop oor:name=\"MacroSecurityLevel\" oor:op=\"fuse\"><value>3</value></prop></item>" +
            "\r\n  <item oor:path=\"/org.openoffice.Setup/Office\"><prop oor:name=\"ooSetupInstCompleted\" oor:op=\"fuse\"><value>true</value></prop></item>\r\n</oor:items>");
    }

    public void Dispose()
    {
        // Makes Dispose idempotent; only the first call proceeds.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
        // Cancelling first makes a running conversion stop, so the blocking Wait for the gate does
        // not last for the full conversion.
        _shutdown.Cancel(); _gate.Wait();
        try { if (_work is not null) OfficeTemp.Delete(_work); } finally { _gate.Release(); }
    }

    public static string? Find() => Find(ReadInstallPath, File.Exists, [Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86)]);
    /// <summary>
    /// The search tries HKLM, then HKCU, with the 64-bit view before the 32-bit one, and each
    /// install path both directly and under "program". Program Files folders are checked last, with
    /// blank entries and duplicates removed.
    /// </summary>
    internal static string? Find(Func<RegistryHive, RegistryView, string?> readInstallPath, Func<string, bool> exists, IEnumerable<string?> programFolders)
    {
        foreach (var hive in new[] { RegistryHive.LocalMachine, RegistryHive.CurrentUser }) foreach (var view in new[] { RegistryView.Registry64, RegistryView.Registry32 })
        {
            // The registry value may carry surrounding whitespace or quotes, so both are stripped
            // before combining paths.
            var path = readInstallPath(hive, view)?.Trim().Trim('"');
            if (string.IsNullOrWhiteSpace(path)) continue;
            foreach (var candidate in new[] { Path.Combine(path, "soffice.exe"), Path.Combine(path, "program", "soffice.exe") })
                if (exists(candidate)) return candidate;
        }
        foreach (var folder in programFolders.Where(folder => !string.IsNullOrWhiteSpace(folder)).Distinct())
        {
            var candidate = Path.Combine(folder!, "LibreOffice", "program", "soffice.exe");
            if (exists(candidate)) return candidate;
        }
        return null;
    }

    private static string? ReadInstallPath(RegistryHive hive, RegistryView view)
    {
        // There is no registry off Windows, so no install path is found there.
        if (!OperatingSystem.IsWindows()) return null;
        try
        {
            using var root = RegistryKey.OpenBaseKey(hive, view);
            // The install path is the default (unnamed) value of this key; a missing key or a
            // non-string value yields null.
            using var key = root.OpenSubKey(@"SOFTWARE\LibreOffice\UNO\InstallPath");
            return key?.GetValue(null) as string;
        }
        // Only key-read denial is "not found". Every other registry failure is fatal.
        catch (System.Security.SecurityException) { }
        catch (UnauthorizedAccessException) { }
        return null;
    }

    /// <summary>
    /// PowerPoint sets both notes properties to the same value, and Word gets an empty JSON object.
    /// For example, .pptx with NotesPages gives "pdf:impress_pdf_Export:" followed by JSON with
    /// both properties set to true.
    /// </summary>
    internal static string Filter(string extension, bool ooxml, PdfConvertOptions options)
    {
        var family = OfficeFormats.FamilyOf(extension) ?? throw new OfficeException(OfficeErrorKind.Unsupported);
        // Only legacy and OpenDocument formats map to OOXML; an input that is already OOXML throws
        // Unsupported.
        if (ooxml) return extension.ToLowerInvariant() switch
        {
            ".doc" or ".dot" or ".odt" or ".rtf" => "docx:Office Open XML Text",
            ".xls" or ".ods" or ".xlsb" => "xlsx:Calc MS Excel 2007 XML",
            ".ppt" or ".pps" or ".odp" => "pptx:Impress MS PowerPoint 2007 XML",
            _ => throw new OfficeException(OfficeErrorKind.Unsupported)
        };
        var export = new Dictionary<string, object>();
        if (family == OfficeFamily.Excel) return "pdf:calc_pdf_Export";
        if (family == OfficeFamily.PowerPoint)
        {
            var value = options.PowerPointLayout == PowerPointLayout.NotesPages ? "true" : "false";
            export["ExportNotesPages"] = new { type = "boolean", value };
            export["ExportOnlyNotesPages"] = new { type = "boolean", value };
        }
        var filterApp = family == OfficeFamily.Word ? "writer" : family == OfficeFamily.Excel ? "calc" : "impress";
        return $"pdf:{filterApp}_pdf_Export:" + System.Text.Json.JsonSerializer.Serialize(export);
    }
    internal static ProcessStartInfo Command(string executable, string profile, string input, string outputFolder, string filter)
    {
        // ArgumentList marshals the exact file name as one native argv element.
        var startInfo = new ProcessStartInfo(executable) { UseShellExecute = false, CreateNoWindow = true };
        foreach (var argument in new[]
        {
            "--headless", "--norestore", "--nologo", "--nodefault", "--nolockcheck", "--nofirststartwizard",
            "-env:UserInstallation=" + new Uri(Path.GetFullPath(profile)).AbsoluteUri,
            "--convert-to", filter, "--outdir", outputFolder, input
        }) startInfo.ArgumentList.Add(argument);
        return startInfo;
    }
}
