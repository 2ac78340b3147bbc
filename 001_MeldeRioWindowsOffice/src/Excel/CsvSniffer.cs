/*
 * Detects a CSV file's text encoding and delimiter, then reads records and turns each field into a
 * spreadsheet cell. Detect first calls DetectEncoding, which trusts a byte-order mark if present.
 * Otherwise it accepts the whole file as strict UTF-8, or picks code page 1258 or 1252 by which
 * one decodes more Vietnamese-looking characters. The chosen encoding then reads a sample that
 * counts candidate delimiters outside quotes. ReadRow consumes one record per call using that
 * delimiter, and Cell classifies each field text as number, ISO date or text.
 */
using System.Globalization;
using System.Text;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.Office.Excel;

public sealed record CsvDialect(Encoding Encoding, char Delimiter);

public static class CsvSniffer
{
    /// <summary>
    /// FFFFFFF allows zero to seven fractional-second digits; no time-zone suffix matches any
    /// pattern.
    /// </summary>
    private static readonly string[] IsoFormats =
        ["yyyy-MM-dd", "yyyy-MM-dd'T'HH:mm:ss", "yyyy-MM-dd'T'HH:mm:ss.FFFFFFF"];

    static CsvSniffer()
    {
        // Windows code pages such as 1252 and 1258 come from the code-pages provider.
        Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
    }

    public static CsvDialect Detect(string path, CancellationToken token = default)
    {
        var encoding = DetectEncoding(path, token);
        using var reader = new StreamReader(path, encoding, true, 65536);
        var counts = new int[4];
        var candidates = new[] { ',', ';', '\t', '|' };
        var quoted = false;
        var delimiterSeen = false;
        var newlines = 0;
        var sampled = 0;
        // Sampling stops after 20 unquoted newlines once some delimiter has been seen, or after
        // 65,536 characters, whichever comes first.
        while ((newlines < 20 || !delimiterSeen) && sampled < 65_536)
        {
            var c = reader.Read();
            if (c < 0) break;
            // Cancellation is checked on the first character and then every 4,096 characters.
            if ((sampled++ & 0xFFF) == 0) token.ThrowIfCancellationRequested();
            // Delimiters and newlines inside quoted text are not counted, so a quoted "a,b" does
            // not vote for comma.
            if (c == '"') quoted = !quoted;
            if (quoted) continue;
            if (c == '\n') newlines++;
            var index = Array.IndexOf(candidates, (char)c);
            if (index >= 0) { counts[index]++; delimiterSeen = true; }
        }
        // IndexOf returns the first maximum, so ties and a sample with no delimiter at all fall to
        // the earlier candidate: comma, then semicolon, tab and pipe.
        return new CsvDialect(encoding, candidates[Array.IndexOf(counts, counts.Max())]);
    }

    private static Encoding DetectEncoding(string path, CancellationToken token)
    {
        using var input = File.OpenRead(path);
        var head = new byte[8192];
        var headLength = input.Read(head);
        // UTF-32 marks are tested before UTF-16 because the little-endian UTF-32 mark FF FE 00 00
        // also begins with the UTF-16 mark FF FE.
        if (headLength >= 4 && head.AsSpan(0, 4).SequenceEqual(new byte[] { 0x00, 0x00, 0xFE, 0xFF }))
        {
            return new UTF32Encoding(bigEndian: true, byteOrderMark: true, throwOnInvalidCharacters: true);
        }
        if (headLength >= 4 && head.AsSpan(0, 4).SequenceEqual(new byte[] { 0xFF, 0xFE, 0x00, 0x00 }))
        {
            return new UTF32Encoding(bigEndian: false, byteOrderMark: true, throwOnInvalidCharacters: true);
        }
        if (headLength >= 2 && head[0] == 0xFF && head[1] == 0xFE) return new UnicodeEncoding(false, true, true);
        if (headLength >= 2 && head[0] == 0xFE && head[1] == 0xFF) return new UnicodeEncoding(true, true, true);

        // One stateful decoder spans all chunks, so a multi-byte sequence split across two
        // 8,192-byte reads is still decoded correctly.
        var utf8Decoder = new UTF8Encoding(false, true).GetDecoder();
        var scratch = new char[Encoding.UTF8.GetMaxCharCount(head.Length)];
        long cp1258Score = 0, cp1252Score = 0;
        var strictUtf8 = true;
        var vietnamese = Encoding.GetEncoding(1258);
        var western = Encoding.GetEncoding(1252);
        while (true)
        {
            token.ThrowIfCancellationRequested();
            if (strictUtf8)
            {
                // flush is true only on the final empty read, which makes a truncated trailing
                // UTF-8 sequence fail too.
                try { utf8Decoder.GetChars(head, 0, headLength, scratch, 0, flush: headLength == 0); }
                catch (DecoderFallbackException) { strictUtf8 = false; }
            }
            // Both single-byte code pages score every chunk of the file, and the totals are
            // compared only after the loop.
            cp1258Score += VietnameseScore(vietnamese.GetString(head, 0, headLength));
            cp1252Score += VietnameseScore(western.GetString(head, 0, headLength));
            if (headLength == 0) break;
            headLength = input.Read(head);
        }
        // An empty file counts as UTF-8. Equal scores choose 1252.
        return strictUtf8 ? new UTF8Encoding(false, true) : cp1258Score > cp1252Score ? vietnamese : western;
    }

    /// <summary>
    /// Each breve, horn or stroke letter adds 3 and each listed combining tone mark adds 2. For
    /// example, ơ followed by a combining grave scores 5.
    /// </summary>
    private static int VietnameseScore(string text)
    {
        var score = 0;
        foreach (var c in text)
        {
            if ("ăĂđĐơƠưƯ".Contains(c)) score += 3;
            if (c is '̀' or '́' or '̃' or '̉' or '̣') score += 2;
        }
        return score;
    }

    internal static string[]? ReadRow(TextReader reader, char delimiter, CancellationToken token)
    {
        // Returns null only when no character is left, so input ending in a newline yields no
        // extra empty row.
        if (reader.Peek() < 0) return null;
        var fields = new List<string>();
        var cell = new StringBuilder();
        var quoted = false;
        var afterQuote = false;
        int read;
        var sampled = 0;
        while ((read = reader.Read()) >= 0)
        {
            if ((sampled++ & 0xFFF) == 0) token.ThrowIfCancellationRequested();
            if (quoted)
            {
                // Inside quotes, delimiters and line breaks are kept as text, and a doubled quote
                // yields one literal quote.
                if (read != '"') cell.Append((char)read);
                else if (reader.Peek() == '"') { reader.Read(); cell.Append('"'); }
                else
                {
                    quoted = false;
                    afterQuote = true;
                }
            }
            else if (read == delimiter)
            {
                fields.Add(cell.ToString());
                cell.Clear();
                afterQuote = false;
            }
            else if (read == '\n' || read == '\r')
            {
                // CR, LF and CRLF each end a record; the LF of a CRLF pair is consumed here.
                if (read == '\r' && reader.Peek() == '\n') reader.Read();
                fields.Add(cell.ToString());
                return [.. fields];
            }
            else if (read == '"' && cell.Length == 0 && !afterQuote) quoted = true;
            else if (afterQuote || read == '"') throw new InvalidDataException("Malformed quoted field.");
            else cell.Append((char)read);
            // The check runs after each character, so a cell over 32,767 characters fails. A
            // delimiter that would begin field 16,385 also fails.
            if (cell.Length > 32_767 || fields.Count >= 16_384)
            {
                throw new OfficeException(OfficeErrorKind.Unsupported, null, null,
                    "An Excel cell or row exceeds the XLSX limit.");
            }
        }
        // A final record without a trailing line break is still returned.
        if (quoted) throw new InvalidDataException("Unclosed quoted field.");
        fields.Add(cell.ToString());
        return [.. fields];
    }

    internal static SpreadsheetCell Cell(string text)
    {
        var trimmed = text.Trim();
        var unsigned = trimmed.TrimStart('+', '-');
        var digits = unsigned.Count(char.IsAsciiDigit);
        // Numbers parse from the trimmed text in the invariant culture; NaN and infinity fall
        // through to the date and text checks.
        if (double.TryParse(trimmed, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) &&
            double.IsFinite(number))
        {
            // A leading zero followed by a digit, as in "-0012", or more than 15 digits keeps the
            // original untrimmed text, so codes and long IDs are not rounded through double.
            if (!(unsigned.Length > 1 && unsigned[0] == '0' && char.IsAsciiDigit(unsigned[1])) &&
                digits <= 15)
            {
                return new SpreadsheetCell(number);
            }
            return new SpreadsheetCell(text);
        }
        // Dates match the untrimmed text; only the 10-character date-only form gets the date-only
        // display format.
        if (DateTime.TryParseExact(text, IsoFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out var date))
        {
            return new SpreadsheetCell(date, text.Length == 10 ? "yyyy-mm-dd" : "yyyy-mm-dd hh:mm:ss");
        }
        // Text is recomposed to NFC, so a base letter plus combining mark becomes one precomposed
        // character.
        return new SpreadsheetCell(text.Normalize(NormalizationForm.FormC));
    }
}
