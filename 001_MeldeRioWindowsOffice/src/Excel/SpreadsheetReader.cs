using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Jobs;
using ExcelDataReader;
using System.Buffers;
using System.Data;
using System.Text;
namespace MeldeRio.Windows.Office.Excel;
/// One cell of the current sheet. The number format travels with the value
/// because ExcelDataReader applies none of it.
public readonly record struct SpreadsheetCell(object? Value, string? NumberFormat = null);

/// Streams a spreadsheet sheet by sheet: .csv/.tsv through CsvSniffer,
/// .ods after conversion to xlsx by an installed engine, and everything
/// else through ExcelDataReader. Password and damage errors are mapped to
/// OfficeException kinds.
public sealed class SpreadsheetReader : IDisposable
{
    private readonly string _path;
    private readonly CancellationToken _token;
    private FileStream? _stream;
    private IExcelDataReader? _excel;
    private StreamReader? _csv;
    private char _delimiter;
    private string? _temporary;
    private bool _available;

    private SpreadsheetReader(string path, CancellationToken token) { _path = path; _token = token; }

    /// True while a sheet is current.
    public bool HasSheet => _available;

    /// True when the source is a .csv/.tsv file.
    public bool IsCsv => _csv is not null;

    /// Detected encoding name, uppercased; set for csv sources only.
    public string? EncodingName { get; private set; }

    /// Current sheet name, or the file name without extension for csv.
    public string? Name => _excel?.Name ?? Path.GetFileNameWithoutExtension(_path);

    /// Rows read on the current sheet. Zero at open and after each sheet change.
    public int RowNumber { get; private set; }

    /// Fraction of the source file read so far (0 when unknown or empty).
    public double Progress
    {
        get
        {
            FileStream? file = _stream;
            return file is { Length: > 0 } ? (double)file.Position / file.Length : 0;
        }
    }

    /// Merged ranges of the current sheet; empty for a csv source.
    public IReadOnlyList<CellRange> MergedCells => _excel?.MergeCells ?? Array.Empty<CellRange>();

    /// Column widths of the current sheet in Excel character units, 0 for a hidden column; empty
    /// for a csv source.
    public IReadOnlyList<double> ColumnWidths =>
        _excel is null ? Array.Empty<double>() : Enumerable.Range(0, _excel.FieldCount).Select(_excel.GetColumnWidth).ToArray();

    /// Open a source for streaming, positioned on the first visible sheet.
    public static async Task<SpreadsheetReader> OpenAsync(string path, EngineLocator? engines = null, CancellationToken token = default)
    {
        // Registers the code-page encodings that .NET does not include by default; ExcelDataReader
        // needs them for legacy workbooks and the csv sniffer may detect them.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        var reader = new SpreadsheetReader(path, token);
        try
        {
            token.ThrowIfCancellationRequested();
            var extension = Path.GetExtension(path).ToLowerInvariant();
            if (OfficeFormats.FamilyOf(extension) is not OfficeFamily.Excel)
                throw new OfficeException(OfficeErrorKind.Unsupported, path);
            // ODS is converted to xlsx by an installed engine first.
            var actual = path;
            if (extension == ".ods")
            {
                // A locator is created here only when the caller passed none, and it is disposed
                // at the end of this block.
                using var ownedLocator = engines is null ? new EngineLocator() : null;
                var engine = (engines ?? ownedLocator!).Best(OfficeFamily.Excel);
                if (engine is null) throw new OfficeException(OfficeErrorKind.EngineMissing, path);
                // The folder is stored on the reader before conversion, so Dispose deletes it even
                // when conversion fails.
                reader._temporary = OfficeTemp.Create();
                actual = Path.Combine(reader._temporary, "converted.xlsx");
                await engine.ToOoxmlAsync(path, actual, token).ConfigureAwait(false);
            }
            // Csv and tsv files are streamed from the original path and never converted.
            if (extension is ".csv" or ".tsv")
            {
                var dialect = CsvSniffer.Detect(path, token);
                reader.EncodingName = dialect.Encoding.WebName.ToUpperInvariant();
                reader._stream = File.OpenRead(path);
                // The third argument lets a byte-order mark override the sniffed encoding.
                reader._csv = new StreamReader(reader._stream, dialect.Encoding, true);
                reader._delimiter = dialect.Delimiter;
            }
            else
            {
                reader._stream = File.OpenRead(actual);
                Span<byte> magic = stackalloc byte[8];
                var length = reader._stream.Read(magic);
                // The header peek must not consume bytes, because ExcelDataReader detects the
                // format from the start of the stream.
                reader._stream.Position = 0;
            // A CFB container under any extension other than .xls is
            // validated before it reaches the reader.
            if (extension != ".xls"
                && length == 8
                && magic.SequenceEqual(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }))
            {
                OfficeInput.Validate(actual, OfficeFamily.Excel);
            }
                // The reader shares _stream, so Progress follows its position through the
                // workbook.
                reader._excel = ExcelReaderFactory.CreateReader(reader._stream);
            }
            // Skip leading hidden sheets.
            reader._available = true;
            // When every sheet is hidden, HasSheet ends false and Read returns null.
            if (reader._excel is not null && reader._excel.VisibleState != "visible") reader.NextSheet();
            return reader;
        }
        catch (Exception error)
        {
            // Every resource opened so far, including the temporary folder, is released before the
            // wrapped error is thrown.
            reader.Dispose();
            throw Wrap(error, path);
        }
    }

    /// Next row of the current sheet, or null at its end.
    public SpreadsheetCell[]? Read()
    {
        try
        {
            _token.ThrowIfCancellationRequested();
            // This stays false once NextSheet runs out of sheets, so Read keeps returning null.
            if (!_available) return null;
            if (_csv is not null)
            {
                var raw = CsvSniffer.ReadRow(_csv, _delimiter, _token);
                if (raw is null) return null;
                RowNumber++;
                return raw.Select(CsvSniffer.Cell).ToArray();
            }
            if (!_excel!.Read()) return null;
            RowNumber++;
            // The row width is the reader's field count for the sheet, so trailing empty cells
            // come back as null values rather than a shorter array.
            var cells = new SpreadsheetCell[_excel.FieldCount];
            for (var index = 0; index < cells.Length; index++)
                cells[index] = new(_excel.GetValue(index), _excel.GetNumberFormatString(index));
            return cells;
        }
        catch (Exception error) { throw Wrap(error, _path); }
    }

    /// Advance to the next visible sheet, clearing the row counter; false
    /// when no sheet is left or the source is csv.
    public bool NextSheet()
    {
        try
        {
            _token.ThrowIfCancellationRequested();
            RowNumber = 0;
            _available = false;
            if (_excel is null) return false;
            while (true)
            {
                // A csv source returns before this point, because it has only one sheet.
                if (!_excel.NextResult()) return false;
                _token.ThrowIfCancellationRequested();
                if (_excel.VisibleState == "visible") return _available = true;
            }
        }
        catch (Exception error) { throw Wrap(error, _path); }
    }

    /// Attribute an error to the file: cancellation passes through, an
    /// OfficeException is re-attributed to this path, a wrong password is
    /// PasswordRequired, and unclassified non-IO errors are Damaged.
    private static Exception Wrap(Exception error, string path)
    {
        switch (error)
        {
            // Cancellation is returned unchanged so callers can tell it apart from file errors.
            case OperationCanceledException: return error;
            case OfficeException abandoned:
                // An error raised for another path, such as the ods source, is attributed to the
                // path this reader was opened with while its kind is kept.
                return string.Equals(abandoned.FilePath, path, StringComparison.Ordinal) ? abandoned : new OfficeException(abandoned.Kind, path, abandoned, abandoned.Message);
        }
        var kind = error is ExcelDataReader.Exceptions.InvalidPasswordException
            ? OfficeErrorKind.PasswordRequired
            : OfficeErrors.Classify(error);
        // IO and access errors stay Unknown so a locked or unreadable file is not reported as
        // damaged.
        if (kind == OfficeErrorKind.Unknown && error is not (IOException or UnauthorizedAccessException))
            kind = OfficeErrorKind.Damaged;
        return new OfficeException(kind, path, error, $"{kind}: {Path.GetFileName(path)}");
    }

    public void Dispose()
    {
        try
        {
            (_excel as IDisposable)?.Dispose();
            _csv?.Dispose();
            _stream?.Dispose();
        }
        finally
        {
            // The temporary folder is deleted even if disposing a stream throws.
            if (_temporary is not null) OfficeTemp.Delete(_temporary);
        }
    }
}
