/*
 * Merges several spreadsheet inputs into one new XLSX file. It either copies every sheet of every
 * input as its own sheet, or stacks the first sheet of each input under one union header row.
 * MergeAsync builds the workbook, relationship and style parts in an in-memory
 * SpreadsheetDocument, while each worksheet's XML is streamed straight into a zip entry of the
 * output file; the remaining package entries are copied in afterwards. Formats gathers number
 * formats while rows are written, so the stylesheet can only be added after all sheets are done.
 * PreviewAsync runs the same header and naming logic without writing anything.
 */
using System.Buffers;
using System.Globalization;
using System.IO.Compression;
using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Jobs;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using ExcelDataReader;

namespace MeldeRio.Windows.Office.Excel;

public static class ExcelMerger
{
    /// <summary>
    /// Arguments are checked before Task.Run, so invalid input throws at once instead of from the
    /// task. The task returns the full output path and reports progress from 0 to 1.
    /// </summary>
    public static Task<string> MergeAsync(IReadOnlyList<string> inputs, string? output = null, MergeExcelOptions? options = null, Action<double>? progress = null, CancellationToken ct = default, EngineLocator? engines = null)
    {
        ArgumentNullException.ThrowIfNull(inputs);
        if (inputs.Count == 0) throw new OfficeException(OfficeErrorKind.Unsupported, null, null, null);
        options ??= new();
        // The HeaderRow range 1..1048576 matches the XLSX row limit.
        if (!Enum.IsDefined(options.Mode) || options.HeaderRow is < 1 or > 1048576 || options.SourceColumnTitle is null)
            throw new ArgumentException("Invalid Excel merge options.", nameof(options));
        var paths = inputs.Select(Path.GetFullPath).ToArray();
        // With no output given, the base name is the first input's name plus " (merged)" in that
        // input's folder, passed with ".xlsx" to OutputPath.Next.
        output = Path.GetFullPath(output ?? OutputPath.Next(Path.GetDirectoryName(paths[0]), Path.GetFileNameWithoutExtension(paths[0]) + " (merged)", ".xlsx"));
        // The output may not equal any input path, compared case-insensitively, because every
        // input is still read while the output is written.
        if (paths.Contains(output, StringComparer.OrdinalIgnoreCase) || !output.EndsWith(".xlsx", StringComparison.OrdinalIgnoreCase))
            throw new OfficeException(OfficeErrorKind.Unsupported, output, null, "Merge requires a new XLSX output.");
        var destination = output;
        return Task.Run(async () =>
        {
            ct.ThrowIfCancellationRequested();
            var created = false;
            try
            {
                // CreateNew throws if the file exists, so nothing is overwritten. created is set
                // only after the open succeeds, so the catch deletes only a file this call made.
                using (var file = new FileStream(destination, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None))
                {
                    created = true;
                    // The zip is declared inside the file's using and is disposed first, which
                    // writes its central directory before the stream closes.
                    using var zip = new ZipArchive(file, ZipArchiveMode.Create, leaveOpen: true);
                    using var metadata = new MemoryStream();
                    HashSet<string> worksheets;
                    // Disposing the document at the end of this block saves the package into
                    // metadata, which must happen before it is rewound and read below.
                    using (var document = SpreadsheetDocument.Create(metadata, SpreadsheetDocumentType.Workbook))
                    {
                        var workbook = document.AddWorkbookPart();
                        workbook.Workbook = new Workbook(new Sheets());
                        var styles = new Formats();
                        progress?.Invoke(0);
                        // progress may still be null here; both helpers only call it through
                        // ?.Invoke.
                        if (options.Mode == ExcelMergeMode.KeepSheets) await KeepSheets(paths, workbook, zip, styles, progress!, ct, engines).ConfigureAwait(false);
                        else await StackRows(paths, workbook, zip, styles, options, progress!, ct, engines).ConfigureAwait(false);
                        // When no input produced a sheet, an empty "Merged" sheet is written so
                        // the workbook never has zero sheets.
                        if (!workbook.Workbook.Sheets!.HasChildren)
                        {
                            // The part's URI without its leading slash is the zip entry name, so
                            // the streamed XML sits where the package relationships point.
                            using var sheet = zip.CreateEntry(AddSheet(workbook, "Merged").Uri.OriginalString.TrimStart('/')).Open();
                            using var writer = StartSheet(sheet, Array.Empty<double>());
                            EndSheet(writer);
                        }
                        // Added only after all rows are written, because Formats has only then
                        // seen every number format code.
                        workbook.AddNewPart<WorkbookStylesPart>().Stylesheet = styles.Stylesheet();
                        // These names let the copy loop skip the package's own copies of the
                        // worksheet parts, which would duplicate the entries already streamed.
                        worksheets = workbook.WorksheetParts.Select(part => part.Uri.OriginalString.TrimStart('/')).ToHashSet(StringComparer.Ordinal);
                    }
                    metadata.Position = 0;
                    using (var source = new ZipArchive(metadata, ZipArchiveMode.Read))
                        foreach (var entry in source.Entries)
                        {
                            ct.ThrowIfCancellationRequested();
                            if (worksheets.Contains(entry.FullName)) continue;
                            using var from = entry.Open();
                            using var to = zip.CreateEntry(entry.FullName).Open();
                            await from.CopyToAsync(to, ct).ConfigureAwait(false);
                        }
                    ct.ThrowIfCancellationRequested();
                }
                progress?.Invoke(1.0);
                ct.ThrowIfCancellationRequested();
                return destination;
            }
            catch
            {
                // Any failure, cancellation included, removes the partly written output file.
                if (created) File.Delete(destination);
                throw;
            }
        }, ct);
    }

    /// <summary>
    /// Writes every sheet of every input, in order, as a separate output sheet. names is shared
    /// across all files, so sheet names stay unique case-insensitively. Progress is (file +
    /// fraction) / count; for example, file 1 of 4 half read gives 0.375.
    /// </summary>
    private static async Task KeepSheets(string[] paths, WorkbookPart workbook, ZipArchive zip, Formats styles, Action<double> progress, CancellationToken ct, EngineLocator? engines)
    {
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        for (var file = 0; file < paths.Length; file++)
        {
            using var source = await SpreadsheetReader.OpenAsync(paths[file], engines, ct).ConfigureAwait(false);
            while (source.HasSheet)
            {
                // CSV sources have no sheet name, so only the file name is used.
                var name = SheetName(Path.GetFileNameWithoutExtension(paths[file]), source.IsCsv ? null : source.Name, names);
                using var sheet = zip.CreateEntry(AddSheet(workbook, name).Uri.OriginalString.TrimStart('/')).Open();
                using var output = StartSheet(sheet, source.ColumnWidths);
                SpreadsheetCell[]? cells;
                uint rowIndex = 0;
                // rowIndex & 1023 is zero on every multiple of 1024, which limits progress calls
                // to one per 1024 rows.
                while ((cells = source.Read()) is not null) { WriteRow(output, cells, ++rowIndex, styles, paths[file]); if ((rowIndex & 1023) == 0) progress?.Invoke((file + source.Progress) / paths.Length); }
                // Closes SheetData only; mergeCells must come after it inside the still-open
                // Worksheet, which is closed further down.
                output.WriteEndElement();
                if (source.MergedCells.Count > 0)
                {
                    output.WriteStartElement(new MergeCells());
                    foreach (var range in source.MergedCells)
                    {
                        ct.ThrowIfCancellationRequested();
                        // Reader rows are zero-based, hence the +1. Columns go to Reference
                        // zero-based; for example, rows 0..1 and columns 0..2 give "A1:C2".
                        output.WriteElement(new MergeCell { Reference = $"{Reference(range.FromColumn, (uint)range.FromRow + 1)}:{Reference(range.ToColumn, (uint)range.ToRow + 1)}" });
                    }
                    output.WriteEndElement();
                }
                output.WriteEndElement();
                source.NextSheet();
            }
            progress?.Invoke((file + 1.0) / paths.Length);
        }
    }

    /// <summary>
    /// Works in two passes over the first sheet of each file. Pass one maps header names to a
    /// shared column list, and the file that first adds a column sets its format from its first
    /// non-empty cell. Pass two writes the title row and then each data row by header name.
    /// Progress covers 0..0.5, then 0.5..1.
    /// </summary>
    private static async Task StackRows(string[] paths, WorkbookPart workbook, ZipArchive zip, Formats styles, MergeExcelOptions options, Action<double> progress, CancellationToken ct, EngineLocator? engines)
    {
        var columns = new List<StackColumn>();
        var lookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (var file = 0; file < paths.Length; file++)
        {
            using var source = await SpreadsheetReader.OpenAsync(paths[file], engines, ct).ConfigureAwait(false);
            if (source.HasSheet)
            {
                var header = Header(source, options.HeaderRow, paths[file]);
                if (header is not null)
                {
                    var map = Map(header, columns, lookup, file, options.SourceColumn, paths[file]);
                    SpreadsheetCell[]? cells;
                    while ((cells = source.Read()) is not null)
                    {
                        // A row wider than the header pads the header with null cells, which
                        // HeaderName names "Column n". Map is then rerun; names already in lookup
                        // keep their index. For example, a 3-wide header and a 5-wide row add
                        // "Column 4" and "Column 5".
                        if (cells.Length > map.Length) { Array.Resize(ref header, cells.Length); map = Map(header, columns, lookup, file, options.SourceColumn, paths[file]); }
                        for (var i = 0; i < cells.Length; i++)
                        {
                            var column = columns[map[i]];
                            // Only the owning file sets the format, and only once; a column with
                            // no such cell stays "General".
                            if (column.Owner == file && !column.HasFormat && !Empty(cells[i])) { column.Format = EffectiveFormat(cells[i]) ?? "General"; column.HasFormat = true; }
                        }
                        if ((source.RowNumber & 1023) == 0) progress?.Invoke((file + source.Progress) / (2.0 * paths.Length));
                    }
                }
            }
            progress?.Invoke((file + 1.0) / (2.0 * paths.Length));
        }
        using var sheet = zip.CreateEntry(AddSheet(workbook, "Merged").Uri.OriginalString.TrimStart('/')).Open();
        using var writer = StartSheet(sheet, Array.Empty<double>());
        // With a source column, every data column moves one place to the right.
        var offset = options.SourceColumn ? 1 : 0;
        var title = columns.Select(column => new SpreadsheetCell(column.Name, null)).ToArray();
        if (options.SourceColumn) title = new[] { new SpreadsheetCell(options.SourceColumnTitle, null) }.Concat(title).ToArray();
        uint outputRow = 1;
        // paths[0] is only used in error messages.
        WriteRow(writer, title, outputRow, styles, paths[0]);
        for (var file = 0; file < paths.Length; file++)
        {
            using var source = await SpreadsheetReader.OpenAsync(paths[file], engines, ct).ConfigureAwait(false);
            if (source.HasSheet)
            {
                var header = Header(source, options.HeaderRow, paths[file]);
                if (header is not null)
                {
                    SpreadsheetCell[]? cells;
                    while ((cells = source.Read()) is not null)
                    {
                        // All-empty rows are dropped here, though pass one still scanned them for
                        // formats.
                        if (cells.All(Empty)) continue;
                        // Columns this file lacks stay null, and WriteRow skips null cells, so
                        // those cells are left out.
                        var values = new SpreadsheetCell[columns.Count + offset];
                        if (options.SourceColumn) values[0] = new SpreadsheetCell(Path.GetFileName(paths[file]), null);
                        for (var i = 0; i < cells.Length; i++)
                        {
                            // The header is not resized in this pass. HeaderName still returns
                            // "Column n" past its end, which matches the names added in pass one.
                            var name = HeaderName(header, i);
                            // A name missing from lookup means the file read differently from the
                            // first pass.
                            if (!lookup.TryGetValue(name, out var index)) throw new OfficeException(OfficeErrorKind.Damaged, paths[file], null, "Input changed while merging.");
                            // Every value takes its column's format, not its own cell's format, so
                            // a column is formatted the same in all rows.
                            values[index + offset] = new(cells[i].Value, columns[index].Format);
                        }
                        WriteRow(writer, values, ++outputRow, styles, paths[file]);
                        if ((outputRow & 1023) == 0) progress?.Invoke(0.5 + (file + source.Progress) / (2.0 * paths.Length));
                    }
                }
            }
            progress?.Invoke(0.5 + (file + 1.0) / (2.0 * paths.Length));
        }
        EndSheet(writer);
    }

    /// <summary>
    /// Null values and strings that are empty or only whitespace count as empty.
    /// </summary>
    private static bool Empty(SpreadsheetCell cell) => cell.Value is null || (cell.Value is string text && string.IsNullOrWhiteSpace(text));
    /// <summary>
    /// An explicit format wins. DateTime and TimeSpan are written as numbers, so they get a date or
    /// duration format; "[h]" lets hours go past 24.
    /// </summary>
    private static string? EffectiveFormat(SpreadsheetCell cell) => cell.NumberFormat ?? (cell.Value is DateTime ? "yyyy-mm-dd hh:mm:ss" : cell.Value is TimeSpan ? "[h]:mm:ss" : null);
    /// <summary>
    /// Reads rows while the reader's RowNumber is below rowNumber, keeping the last row read; with
    /// rowNumber 3, rows 1 and 2 are discarded. If no row was read at all, it returns null and the
    /// caller skips the file.
    /// </summary>
    private static SpreadsheetCell[]? Header(SpreadsheetReader source, int rowNumber, string path)
    {
        SpreadsheetCell[]? header = null;
        while (source.RowNumber < rowNumber) { header = source.Read(); if (header is null) break; }
        if (header is null && source.RowNumber > 0) throw new OfficeException(OfficeErrorKind.Unsupported, path, null, "Header row is past the end of the sheet.");
        return header;
    }
    /// <summary>
    /// Blank or missing header cells are named by their one-based position, so a blank third header
    /// becomes "Column 3". Other names are trimmed.
    /// </summary>
    private static string HeaderName(SpreadsheetCell[] header, int i) => i >= header.Length || Empty(header[i]) ? $"Column {i + 1}" : Convert.ToString(header[i].Value, CultureInfo.InvariantCulture)!.Trim();
    /// <summary>
    /// Returns, for each header position, an index into the shared column list. New names are
    /// appended in first-seen order with this file as owner. A repeated name within one header
    /// throws.
    /// </summary>
    private static int[] Map(SpreadsheetCell[] header, List<StackColumn> columns, Dictionary<string, int> lookup, int file, bool sourceColumn, string path)
    {
        var local = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        var map = new int[header.Length];
        for (var i = 0; i < header.Length; i++)
        {
            var name = HeaderName(header, i);
            if (!local.Add(name)) throw new OfficeException(OfficeErrorKind.Unsupported, path, null, "Duplicate header: " + name);
            if (!lookup.TryGetValue(name, out var index))
            {
                index = columns.Count;
                // The source column counts toward the 16384-column limit: index 16382 plus the
                // source column fits, and 16383 does not.
                if (index + (sourceColumn ? 1 : 0) >= 16_384) throw new OfficeException(OfficeErrorKind.Unsupported, path, null, "Too many XLSX columns.");
                lookup.Add(name, index);
                columns.Add(new(name, file));
            }
            map[i] = index;
        }
        return map;
    }
    /// <summary>
    /// Builds a unique sheet name of at most 31 characters: "file - sheet", the file alone for CSV,
    /// or the sheet alone if it leaves no room. Forbidden characters become '_'. On a clash it
    /// retries with " (2)", " (3)" and so on, shortening the name to fit the suffix.
    /// </summary>
    internal static string SheetName(string file, string? sheet, HashSet<string> used)
    {
        static string Clean(string text) => new(text.Select(h => "[]:*?/\\".Contains(h) || char.IsControl(h) ? '_' : h).ToArray());
        // Cuts one character shorter instead of splitting a surrogate pair.
        static string Cut(string text, int length) { var take = Math.Min(text.Length, Math.Max(0, length)); return take > 0 && char.IsHighSurrogate(text[take - 1]) ? text[..(take - 1)] : text[..take]; }
        file = Clean(file);
        sheet = sheet is null ? null : Clean(sheet);
        for (var n = 1; ; n++)
        {
            var suffix = n == 1 ? "" : $" ({n})";
            var max = 31 - suffix.Length;
            // For file "Report" and sheet "Data", 7 < 31, so the result is "Report - Data". A
            // 28-character sheet gives 31 >= 31, so the sheet name alone is cut to 31.
            var name = sheet is null ? Cut(file, max) : sheet.Length + 3 >= max ? Cut(sheet, max) : Cut(file, max - sheet.Length - 3).TrimEnd(' ', '-', '_', '.') + " - " + sheet;
            // Excel rejects sheet names that start or end with an apostrophe, so those are
            // trimmed.
            name = Cut(name, max).Trim('\'');
            if (string.IsNullOrWhiteSpace(name)) name = "Sheet";
            name += suffix;
            if (used.Add(name)) return name;
        }
    }
    private static WorksheetPart AddSheet(WorkbookPart workbook, string name)
    {
        var part = workbook.AddNewPart<WorksheetPart>();
        var sheets = workbook.Workbook!.GetFirstChild<Sheets>()!;
        // SheetId is the count before appending plus one, giving 1, 2, 3 in order.
        sheets.Append(new Sheet { Name = name, SheetId = (uint)sheets.ChildElements.Count + 1, Id = workbook.GetIdOfPart(part) });
        return part;
    }
    /// <summary>
    /// Column widths must come before sheetData in a worksheet. Widths are clamped to 0..255, and a
    /// width of 0 also hides the column. Worksheet and SheetData are left open for the caller to
    /// close.
    /// </summary>
    private static OpenXmlWriter StartSheet(Stream stream, IReadOnlyList<double> widths)
    {
        var writer = OpenXmlWriter.Create(stream);
        writer.WriteStartElement(new Worksheet());
        if (widths.Count > 0)
        {
            writer.WriteStartElement(new Columns());
            for (var i = 0; i < widths.Count; i++)
                writer.WriteElement(new Column { Min = (uint)i + 1, Max = (uint)i + 1, Width = Math.Clamp(widths[i], 0, 255), CustomWidth = true, Hidden = widths[i] == 0 });
            writer.WriteEndElement();
        }
        writer.WriteStartElement(new SheetData());
        return writer;
    }
    private static void EndSheet(OpenXmlWriter writer) { writer.WriteEndElement(); writer.WriteEndElement(); }
    private static void WriteRow(OpenXmlWriter writer, SpreadsheetCell[] cells, uint index, Formats formats, string path)
    {
        // 1048576 rows and 16384 columns are the XLSX sheet limits.
        if (index > 1_048_576 || cells.Length > 16_384) throw new OfficeException(OfficeErrorKind.Unsupported, path, null, "Merged sheet exceeds the XLSX row/column limit.");
        writer.WriteStartElement(new Row { RowIndex = index });
        for (var c = 0; c < cells.Length; c++)
        {
            if (cells[c].Value is null) continue;
            var cell = new Cell { CellReference = Reference(c, index), StyleIndex = formats.Index(EffectiveFormat(cells[c])) };
            object? value = cells[c].Value;
            // Inline strings need no shared-string part. Preserve keeps leading and trailing
            // spaces, and 32767 is Excel's limit on cell text.
            if (value is string s) { if (s.Length > 32_767) throw new OfficeException(OfficeErrorKind.Unsupported, path, null, "Cell text exceeds the XLSX limit."); cell.DataType = CellValues.InlineString; cell.InlineString = new() { Text = new Text(s) { Space = SpaceProcessingModeValues.Preserve } }; }
            else if (value is bool b) { cell.DataType = CellValues.Boolean; cell.CellValue = new(b ? "1" : "0"); }
            else { cell.DataType = CellValues.Number; value = value is DateTime d ? d.ToOADate() : value is TimeSpan t ? t.TotalDays : value; cell.CellValue = new(Convert.ToString(value, CultureInfo.InvariantCulture)!); }
            writer.WriteElement(cell);
        }
        writer.WriteEndElement();
    }
    /// <summary>
    /// Converts to bijective base 26 on a one-based column. Zero-based 2 gives "C"; 26 becomes 27,
    /// whose low digit (27-1)%26=0 is 'A' and whose high digit is 'A', giving "AA".
    /// </summary>
    private static string Reference(int column, uint row) { var text = ""; for (column++; column > 0; column = (column - 1) / 26) text = (char)('A' + (column - 1) % 26) + text; return text + row.ToString(CultureInfo.InvariantCulture); }
    /// <summary>
    /// Unlike MergeAsync, it does not check for empty input or the output path. It counts sheets
    /// per file and, depending on the mode, collects sheet names or the union columns, the
    /// non-empty row total and up to five sample rows.
    /// </summary>
    public static Task<ExcelMergePreview> PreviewAsync(IReadOnlyList<string> inputs, MergeExcelOptions? options = null, CancellationToken ct = default, EngineLocator? engines = null)
    {
        ArgumentNullException.ThrowIfNull(inputs);
        options ??= new();
        if (!Enum.IsDefined(options.Mode) || options.HeaderRow is < 1 or > 1048576 || options.SourceColumnTitle is null) throw new ArgumentException("Invalid Excel merge options.", nameof(options));
        var paths = inputs.Select(Path.GetFullPath).ToArray();
        return Task.Run(async () =>
        {
            ct.ThrowIfCancellationRequested();
            var files = new List<ExcelPreviewFile>();
            var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            var sheets = new List<string>();
            var columns = new List<StackColumn>();
            var lookup = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            var fileColumns = new List<HashSet<string>>();
            var sample = new List<Dictionary<string, SpreadsheetCell>>();
            long total = 0;
            for (var file = 0; file < paths.Length; file++)
            {
                using var source = await SpreadsheetReader.OpenAsync(paths[file], engines, ct).ConfigureAwait(false);
                var present = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                var count = 0;
                while (source.HasSheet)
                {
                    ++count;
                    if (options.Mode == ExcelMergeMode.KeepSheets) sheets.Add(SheetName(Path.GetFileNameWithoutExtension(paths[file]), source.IsCsv ? null : source.Name, names));
                    else if (count == 1)
                    {
                        var header = Header(source, options.HeaderRow, paths[file]);
                        if (header is not null)
                        {
                            // Only the side effects on columns and lookup matter here; the
                            // returned map is not used.
                            Map(header, columns, lookup, file, options.SourceColumn, paths[file]);
                            for (var i = 0; i < header.Length; i++) present.Add(HeaderName(header, i));
                            SpreadsheetCell[]? cells;
                            while ((cells = source.Read()) is not null)
                            {
                                if (cells.Length > header.Length)
                                {
                                    Array.Resize(ref header, cells.Length);
                                    Map(header, columns, lookup, file, options.SourceColumn, paths[file]);
                                    for (var i = 0; i < header.Length; i++) present.Add(HeaderName(header, i));
                                }
                                if (cells.All(Empty)) continue;
                                // Throws when total reaches 1048576, which leaves one row free for
                                // the title.
                                if (++total >= 1_048_576) throw new OfficeException(OfficeErrorKind.Unsupported, paths[file], null, "Merged sheet exceeds the XLSX row limit.");
                                if (sample.Count < 5)
                                {
                                    var row = new Dictionary<string, SpreadsheetCell>(StringComparer.OrdinalIgnoreCase);
                                    for (var i = 0; i < cells.Length; i++) row.Add(HeaderName(header, i), cells[i]);
                                    // The key is also inserted into keys below, so the file name
                                    // lines up with the source column title.
                                    if (options.SourceColumn) row.Add("\0source", new SpreadsheetCell(Path.GetFileName(paths[file]), null));
                                    sample.Add(row);
                                }
                            }
                        }
                    }
                    source.NextSheet();
                }
                files.Add(new(paths[file], count, source.EncodingName));
                fileColumns.Add(present);
            }
            // Mirrors the empty "Merged" sheet that MergeAsync adds when no sheet exists.
            if (options.Mode == ExcelMergeMode.KeepSheets && sheets.Count == 0 && paths.Length > 0) sheets.Add("Merged");
            var names2 = columns.Select(c => c.Name).ToList();
            var keys = names2.ToList();
            if (options.Mode == ExcelMergeMode.StackRows && options.SourceColumn) { names2.Insert(0, options.SourceColumnTitle); keys.Insert(0, "\0source"); }
            // For each file, lists every union column its first-sheet header did not contain; a
            // file with no header lists all columns.
            var missing = fileColumns.SelectMany((present, file) => columns.Where(c => !present.Contains(c.Name)).Select(c => new ExcelMissingColumn(paths[file], c.Name))).ToArray();
            // Reorders each sample into union column order; keys absent from a row give the
            // default value.
            var rows = sample.Select(row => keys.Select(key => row.GetValueOrDefault(key)).ToArray()).ToArray();
            return new ExcelMergePreview(files, sheets, names2, rows, total, missing);
        }, ct);
    }
    /// <summary>
    /// Owner is the index of the file that first introduced the column; only that file may set
    /// Format.
    /// </summary>
    private sealed record StackColumn(string Name, int Owner) { public string Format { get; set; } = "General"; public bool HasFormat { get; set; } }
    /// <summary>
    /// Gives each distinct format code style index 1, 2 and so on, with 0 kept for General. The
    /// stylesheet uses numFmt id 163 + index, so index 1 becomes 164, the first custom id. Each
    /// cellXfs entry's position equals the cell's StyleIndex. The two fills none and gray125 are
    /// the defaults Excel expects.
    /// </summary>
    private sealed class Formats
    {
        private readonly Dictionary<string, uint> _indices = new(StringComparer.Ordinal);
        public uint Index(string? format) { if (format is null or "" or "General") return 0; if (_indices.TryGetValue(format, out var index)) return index; if (_indices.Count >= 64_000) throw new OfficeException(OfficeErrorKind.Unsupported, null, null, "Too many XLSX number formats."); return _indices[format] = (uint)_indices.Count + 1; }
        public Stylesheet Stylesheet() { var formats = new NumberingFormats(); var cells = new CellFormats(new CellFormat { FontId = 0, FillId = 0, BorderId = 0, FormatId = 0, NumberFormatId = 0 }); foreach (var (format, index) in _indices) { formats.Append(new DocumentFormat.OpenXml.Spreadsheet.NumberingFormat { NumberFormatId = 163 + index, FormatCode = format }); cells.Append(new CellFormat { FontId = 0, FillId = 0, BorderId = 0, FormatId = 0, NumberFormatId = 163 + index, ApplyNumberFormat = true }); } return new(formats, new DocumentFormat.OpenXml.Spreadsheet.Fonts(new Font()), new Fills(new Fill(new PatternFill { PatternType = PatternValues.None }), new Fill(new PatternFill { PatternType = PatternValues.Gray125 })), new Borders(new Border()), new CellStyleFormats(new CellFormat { FontId = 0, FillId = 0, BorderId = 0 }), cells); }
    }
}
