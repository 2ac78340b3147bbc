using System.Buffers.Binary;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text.Json;
using MeldeRio.Windows.Office.Excel;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.Office.Engines;

/// <summary>Turns a file's bytes into the facts the confirmation dialog needs.</summary>
internal static class OfficeInput
{
    /// <summary>The leading IStorage slots in their declared order; only OpenStream is called.</summary>
    [ComImport, Guid("0000000B-0000-0000-C000-000000000046"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
    interface IStorage
    {
        /// <summary>
        /// This placeholder keeps OpenStream at its position in the interface layout; removing it
        /// shifts the call to the wrong method.
        /// </summary>
        void CreateStream();
        [PreserveSig] int OpenStream([MarshalAs(UnmanagedType.LPWStr)] string name, IntPtr reserved, uint mode, uint reserved2, out IStream stream);
    }
    [DllImport("ole32.dll", CharSet = CharSet.Unicode)]
    static extern int StgOpenStorage(string name, IStorage? priority, uint mode, IntPtr exclude, uint reserved, out IStorage storage);

    // A legacy workbook that needs a password carries a FilePass record; a macro sheet is not supported.
    static void ValidateWorkbook(IStorage storage, string path)
    {
        // Mode 0x10 opens the stream read-only with exclusive access, as stream opens in compound
        // files require.
        var open = storage.OpenStream("Workbook", IntPtr.Zero, 0x10, 0, out var stream);
        // 0x80030002 means the stream was not found; older workbooks name their stream Book
        // instead of Workbook.
        if (open == unchecked((int)0x80030002)) open = storage.OpenStream("Book", IntPtr.Zero, 0x10, 0, out stream);
        Marshal.ThrowExceptionForHR(open);
        try
        {
            stream.Stat(out var stat, 1);
            var header = new byte[4];
            // Each record is a 4-byte header (id, length) followed by length bytes; a record
            // running past the stream end means the file is damaged.
            for (long offset = 0; offset + 4 <= stat.cbSize; )
            {
                stream.Read(header, 4, IntPtr.Zero);
                var id = BinaryPrimitives.ReadUInt16LittleEndian(header);
                var length = BinaryPrimitives.ReadUInt16LittleEndian(header.AsSpan(2));
                if (offset + 4 + length > stat.cbSize) throw new InvalidDataException();
                // A BoundSheet record holds the sheet type in its sixth byte.
                var flagLength = id == 0x85 && length >= 6 ? 6 : 0;
                var prefix = new byte[6];
                if (flagLength != 0) stream.Read(prefix, flagLength, IntPtr.Zero);
                ValidateBiffRecord(id, flagLength == 0 ? (byte)0 : prefix[5], path);
                // Id 0x0A ends the workbook globals, so sheets past it need not be read.
                if (id == 0x0A) return;
                // Origin 1 seeks from the current position, skipping whatever of the body was not
                // already read.
                stream.Seek((long)length - flagLength, 1, IntPtr.Zero);
                offset += 4 + length;
            }
            // Reaching the end of the stream without an end record counts as damage.
            throw new InvalidDataException();
        }
        finally { Marshal.FinalReleaseComObject(stream); }
    }

    /// <summary>
    /// Refuses an input the engines would stall on or misread. A compound file (the legacy formats,
    /// and OOXML wrapped by encryption) is opened with ole32: encryption gives PasswordRequired,
    /// a legacy workbook is checked record by record. A zip package must open. Anything else
    /// passes.
    /// </summary>
    internal static void Validate(string path, OfficeFamily family)
    {
        var magic = new byte[8];
        int length;
        using (var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            length = file.ReadAtLeast(magic, magic.Length, false);
            if (length >= 4 && magic.AsSpan(0, 4).SequenceEqual("PK\x03\x04"u8))
            {
                file.Position = 0;
                // A package that does not open, or has no content types part, is damaged.
                using var zip = new ZipArchive(file, ZipArchiveMode.Read);
                if (zip.GetEntry("[Content_Types].xml") is null) throw new InvalidDataException();
                return;
            }
        }
        if (length < 8 || !magic.AsSpan().SequenceEqual(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 })) return;
        // Mode 0x20 is STGM_READ | STGM_SHARE_DENY_WRITE, which the callers' open handle allows.
        Marshal.ThrowExceptionForHR(StgOpenStorage(path, null, 0x20, IntPtr.Zero, 0, out var storage));
        try
        {
            if (ReadStream(storage, "EncryptionInfo", 1) is not null || ReadStream(storage, "EncryptedPackage", 1) is not null)
                throw new OfficeException(OfficeErrorKind.PasswordRequired, path);
            if (family == OfficeFamily.Excel) ValidateWorkbook(storage, path);
            else if (family == OfficeFamily.Word && ReadStream(storage, "WordDocument", 12) is { } fib)
            {
                // The FIB's flags word at offset 10 has fEncrypted in bit 8.
                if (fib.Length < 12) throw new InvalidDataException();
                if ((BinaryPrimitives.ReadUInt16LittleEndian(fib.AsSpan(10)) & 0x0100) != 0)
                    throw new OfficeException(OfficeErrorKind.PasswordRequired, path);
            }
        }
        finally { Marshal.FinalReleaseComObject(storage); }
    }

    static void ValidateBiffRecord(ushort id, byte sheetType, string path)
    {
        // Record 0x2F is FilePass, present only when the workbook is encrypted.
        if (id == 0x2F) throw new OfficeException(OfficeErrorKind.PasswordRequired, path);
        if (id == 0x85 && sheetType == 1) throw new OfficeException(OfficeErrorKind.Unsupported, path);
    }

    /// <summary>(1-based column, format) pairs from the first 200 rows: 2 keeps a column as text, 1 leaves it
    /// general. A column holding any value of more than 15 digits or with a leading zero is kept as text.</summary>
    internal static object[] TextFieldInfo(string path, char delimiter)
    {
        using var parser = new Microsoft.VisualBasic.FileIO.TextFieldParser(path, System.Text.Encoding.UTF8, true)
        {
            HasFieldsEnclosedInQuotes = true, TrimWhiteSpace = false,
        };
        parser.SetDelimiters(delimiter.ToString());
        var allDigits = new List<bool>();
        try
        {
            for (var row = 0; row < 200 && !parser.EndOfData; row++)
            {
                var fields = parser.ReadFields()!;
                while (allDigits.Count < fields.Length) allDigits.Add(false);
                for (var i = 0; i < fields.Length; i++)
                {
                    var value = fields[i].Trim();
                    // An empty field passes All but fails both length tests. For example, 0123 or
                    // a 16-digit number marks the column as text, since Excel would drop the zero
                    // or round past 15 digits.
                    if (value.All(char.IsAsciiDigit) && (value.Length > 15 || (value.Length > 1 && value[0] == '0'))) allDigits[i] = true;
                }
            }
        }
        catch (Microsoft.VisualBasic.FileIO.MalformedLineException exception) { throw new InvalidDataException("Malformed delimited input.", exception); }
        // Column 1 with a leading-zero value gives {1, 2}; a plain column gives {1, 1}.
        return allDigits.Select((text, column) => (object)new object[] { column + 1, text ? 2 : 1 }).ToArray();
    }

    /// <summary>Copies delimited text as UTF-8 with a byte order mark, each line normalized to NFC, and returns
    /// the delimiter detected in the source so later parses of the copy use it.</summary>
    internal static char CopyAsUtf8(string source, string target)
    {
        var dialect = CsvSniffer.Detect(source);
        // The detected encoding is used, but a byte order mark in the file overrides it.
        using var reader = new StreamReader(source, dialect.Encoding, true);
        using var writer = new StreamWriter(target, false, new System.Text.UTF8Encoding(true));
        for (var line = reader.ReadLine(); line is not null; line = reader.ReadLine()) writer.WriteLine(line.Normalize(System.Text.NormalizationForm.FormC));
        return dialect.Delimiter;
    }

    static byte[]? ReadStream(IStorage storage, string name, int maximum)
    {
        var open = storage.OpenStream(name, IntPtr.Zero, 0x10, 0, out var stream);
        // A missing stream returns null, while other failures throw.
        if (open == unchecked((int)0x80030002)) return null;
        Marshal.ThrowExceptionForHR(open);
        try
        {
            stream.Stat(out var stat, 1);
            // Reads at most maximum bytes, so a large stream is truncated rather than loaded
            // whole.
            var bytes = new byte[(int)Math.Min(stat.cbSize, maximum)];
            stream.Read(bytes, bytes.Length, IntPtr.Zero);
            return bytes;
        }
        finally { Marshal.FinalReleaseComObject(stream); }
    }
}
