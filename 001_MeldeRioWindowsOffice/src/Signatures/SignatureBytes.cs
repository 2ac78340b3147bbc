/*
 * Tokenizes raw PDF bytes into Value records that remember each token's byte span, and builds two
 * checks on top of that reader. ReadXref parses either a classic xref table or an xref stream at a
 * given offset and returns its entries and trailer links. Validate finds the object whose
 * /ByteRange and /Contents match a signature gap, then compares the hex bytes with the expected
 * contents. ContentNames collects the name tokens of a content stream. Every read advances one
 * shared _position cursor through Skip, Take and Peek, and Peek throws at end of data, so
 * truncated input surfaces as InvalidDataException.
 */
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Filters;

namespace MeldeRio.Windows.Office.Signatures;
/// <summary>Parses the PDF cross-reference and signature byte structures.</summary>
internal sealed class SignatureBytes(byte[] data, int position)
{
    /// <summary>
    /// Source bytes; the instance only reads them.
    /// </summary>
    private readonly byte[] _data = data;
    /// <summary>
    /// Cursor that Read, Skip and Take advance; ReadXref also moves it directly past the stream
    /// keyword and body.
    /// </summary>
    private int _position = position;

    /// <summary>
    /// Start and End are byte offsets into the source, with End exclusive; Text is the token
    /// itself, or a kind tag such as "dict", "array", "string", "hex" or "reference" for composite
    /// tokens.
    /// </summary>
    private sealed record Value(
        int Start,
        int End,
        string Text,
        Dictionary<string, Value>? Dictionary = null,
        List<Value>? Array = null);
    /// <summary>
    /// Type is 1 for an "n" table entry and 0 for "f"; stream entries may also be 2, with First and
    /// Second taken from the second and third stream fields.
    /// </summary>
    internal sealed record XrefEntry(int Type, long First, int Second);
    /// <summary>
    /// End is the cursor after the trailer dictionary or stream body; Previous and Hybrid are 0
    /// when /Prev or /XRefStm is absent.
    /// </summary>
    internal sealed record XrefSection(
        int Offset,
        int End,
        int Previous,
        int Hybrid,
        IReadOnlyDictionary<string, string> Dictionary,
        IReadOnlyDictionary<int, XrefEntry> Entries);

    internal static XrefSection ReadXref(byte[] data, int offset)
    {
        if (offset <= 0 || offset >= data.Length) throw new InvalidDataException("Cross-reference offset is outside the file.");
        var parser = new SignatureBytes(data, offset);
        var first = parser.Read(0);
        var streamObject = -1;
        var entries = new Dictionary<int, XrefEntry>();
        // A table lists subsections as "start count" followed by count triples "offset generation
        // n|f", until the trailer keyword.
        if (first.Text == "xref")
        {
            while ((first = parser.Read(0)).Text != "trailer")
            {
                var start = Number(first);
                var count = Number(parser.Read(0));
                // Bounds the declared count by the file length so a huge count fails early instead
                // of looping.
                if ((long)start + count > data.Length) throw new InvalidDataException("Cross-reference subsection is too large.");
                for (var value = 0; value < count; value++)
                {
                    var objectOffset = Number(parser.Read(0));
                    var generation = Number(parser.Read(0));
                    var kind = parser.Read(0).Text;
                    if (kind is not ("n" or "f")) throw new InvalidDataException("Invalid cross-reference entry kind.");
                    // Dictionary.Add throws on a repeated object number, so overlapping
                    // subsections are rejected.
                    entries.Add(start + value, new(kind == "n" ? 1 : 0, objectOffset, generation));
                }
            }
        }
        else
        {
            // Otherwise the offset must hold an "N G obj" header; the generation token is read and
            // ignored.
            if (!int.TryParse(first.Text, CultureInfo.InvariantCulture, out streamObject) || streamObject <= 0) throw new InvalidDataException("Cross-reference object header is missing.");
            _ = parser.Read(0);
            if (parser.Read(0).Text != "obj") throw new InvalidDataException("Cross-reference object header is missing.");
        }
        // For a table this is the dictionary after "trailer"; for a stream it is the stream
        // object's dictionary.
        var trailer = parser.Read(0).Dictionary ?? throw new InvalidDataException("Cross-reference trailer dictionary is missing.");
        if (streamObject >= 0)
        {
            if (!trailer.TryGetValue("/Type", out var type) || type.Text != "/XRef" || !trailer.TryGetValue("/Length", out var length) || !int.TryParse(length.Text, CultureInfo.InvariantCulture, out var bytes) || bytes < 0 || parser.Read(0).Text != "stream") throw new InvalidDataException("Invalid cross-reference stream dictionary.");
            // The stream keyword must be followed by CRLF or LF; a lone CR fails.
            if (parser.Peek() == '\r') parser._position++;
            if (parser.Take() != '\n') throw new InvalidDataException("Cross-reference stream has no line ending.");
            if ((long)parser._position + bytes > data.Length) throw new InvalidDataException("Cross-reference stream extends outside the file.");
            var body = data.AsSpan(parser._position, bytes).ToArray();
            parser._position += bytes;
            // Filter and DecodeParms are rebuilt as PdfSharp items so the library decoder can
            // apply them.
            if (trailer.TryGetValue("/Filter", out var filter)) body = Filtering.Decode(body, PdfValue(filter), trailer.TryGetValue("/DecodeParms", out var parms) ? PdfValue(parms) : null) ?? throw new InvalidDataException("Cross-reference stream could not be decoded.");
            var widths = trailer["/W"].Array?.Select(Number).ToArray();
            if (widths is null || widths.Length != 3 || widths.Any(width => width > 8) || widths.Sum() == 0) throw new InvalidDataException("Invalid cross-reference stream widths.");
            var subsections = !trailer.TryGetValue("/Index", out var index) ? [0, Number(trailer["/Size"])] : index.Array?.Select(Number).ToArray();
            if (subsections is null || subsections.Length % 2 != 0) throw new InvalidDataException("Invalid cross-reference stream index.");
            var cursor = 0;
            // Reads a big-endian field, e.g. width 2 over bytes 01 2C gives 300; width 0 yields
            // the default, so a missing type column means type 1.
            long ReadField(int width, long defaultValue)
            {
                if (width == 0) return defaultValue;
                if (cursor + width > body.Length) throw new InvalidDataException("Cross-reference stream is truncated.");
                var result = 0L;
                // checked makes an 8-byte value above long.MaxValue throw OverflowException
                // instead of wrapping.
                for (var index = 0; index < width; index++) result = checked(result * 256 + body[cursor++]);
                return result;
            }
            for (var part = 0; part < subsections.Length; part += 2)
            {
                var start = subsections[part]; var count = subsections[part + 1];
                if ((long)start + count > data.Length) throw new InvalidDataException("Cross-reference stream index is too large.");
                for (var value = 0; value < count; value++)
                {
                    var kind = checked((int)ReadField(widths[0], 1)); var field = ReadField(widths[1], 0); var second = checked((int)ReadField(widths[2], 0));
                    if (kind is < 0 or > 2) throw new InvalidDataException("Unsupported cross-reference stream entry kind.");
                    entries.Add(start + value, new(kind, field, second));
                }
            }
        }
        // Returns 0 for an absent key, which ReadXref's own offset check also treats as no
        // section.
        int Link(string key)
        {
            if (!trailer.TryGetValue(key, out var link)) return 0;
            if (!int.TryParse(link.Text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var target) || target < 0 || target >= data.Length) throw new InvalidDataException("Cross-reference link is outside the file or is not an integer.");
            return target;
        }
        // Trailer values are kept as raw Latin-1 slices of the file, not as decoded objects.
        return new(
            offset,
            parser._position,
            Link("/Prev"),
            Link("/XRefStm"),
            trailer.ToDictionary(pair => pair.Key, pair => Encoding.Latin1.GetString(data, pair.Value.Start, pair.Value.End - pair.Value.Start)),
            entries);
    }

    /// <summary>
    /// NumberStyles.None rejects signs, spaces and decimals, so "+1", "-1" and "1.0" all throw.
    /// </summary>
    private static int Number(Value value) => int.TryParse(value.Text, NumberStyles.None, CultureInfo.InvariantCulture, out var result) && result >= 0 ? result : throw new InvalidDataException("Expected a nonnegative cross-reference integer.");

    /// <summary>
    /// Handles only arrays, dictionaries, null, names and nonnegative integers; any other token
    /// reaches Number and throws.
    /// </summary>
    private static PdfItem PdfValue(Value value)
    {
        if (value.Array is { } items)
        {
            var result = new PdfArray();
            foreach (var item in items) result.Elements.Add(PdfValue(item));
            return result;
        }
        if (value.Dictionary is { } entries)
        {
            var result = new PdfDictionary();
            foreach (var (key,item) in entries) result.Elements[key] = PdfValue(item);
            return result;
        }
        return value.Text == "null" ? PdfNull.Value : value.Text.StartsWith('/') ? new PdfName(value.Text) : new PdfInteger(Number(value));
    }

    /// <summary>
    /// range[1] and range[2] bound the gap including its angle brackets; whitespace inside is
    /// dropped before hex decoding.
    /// </summary>
    internal static byte[] ReadContents(byte[] data, int[] range)
    {
        if (range.Length != 4 || range[1] < 0 || range[2] > data.Length || range[2] - (long)range[1] < 2 || data[range[1]] != '<' || data[range[2] - 1] != '>') throw new InvalidDataException("Contents gap is not a hex string.");
        var hex = data.AsSpan(range[1] + 1, range[2] - range[1] - 2).ToArray().Where(b => !White(b)).ToArray();
        return Convert.FromHexString(Encoding.ASCII.GetString(hex));
    }

    /// <summary>
    /// Expects [0, a, b, c], covering bytes 0..a and b..b+c around the gap a..b; for [0,100,200,50]
    /// the gap is 100..200 and the result is 250.
    /// </summary>
    internal static int Validate(byte[] data, long objectPosition, int[] range, byte[] contents)
    {
        if (range.Length != 4) throw new InvalidDataException("ByteRange must contain exactly four integers.");
        if (range[0] != 0) throw new InvalidDataException("ByteRange must start at zero.");
        if (range[1] <= 0 || range[3] < 0) throw new InvalidDataException("ByteRange contains an invalid range length.");
        if (range[2] <= range[1]) throw new InvalidDataException("ByteRange ranges overlap or leave no Contents gap.");
        if ((long)range[2] + range[3] > data.Length) throw new InvalidDataException("ByteRange extends outside the file.");
        // An unknown position, or one not before the gap, triggers a backward search over "N G
        // obj" headers ahead of the gap, trying the nearest first.
        if (objectPosition <= 0 || objectPosition >= range[1])
        {
            foreach (Match match in Regex.Matches(Encoding.Latin1.GetString(data, 0, range[1]), @"(?<!\S)\+?\d+\s+\d+\s+obj\b", RegexOptions.CultureInvariant).Reverse())
            {
                // A header at index 0 would re-enter this search branch, because position 0 counts
                // as unknown.
                if (match.Index == 0) continue;
                // Parse failures on one candidate move on to the next; other exceptions propagate.
                try { return Validate(data, match.Index, range, contents); }
                catch (Exception x) when (PdfSignatureInspector.ParseFailure(x)) { }
            }
            throw new InvalidDataException("Cannot locate the original signature dictionary.");
        }
        // Skips the object and generation numbers of the header.
        var parser = new SignatureBytes(data, checked((int)objectPosition)); _ = parser.Read(0); _ = parser.Read(0);
        if (parser.Read(0).Text != "obj") throw new InvalidDataException("Signature object header missing.");
        if (!Find(parser.Read(0), range, contents, data)) throw new InvalidDataException("The gap must be exactly this signature's Contents hex string.");
        return checked(range[2] + range[3]);
    }

    /// <summary>
    /// Accepts a dictionary whose /Contents token is a hex string spanning exactly the gap and
    /// whose /ByteRange numbers equal range; otherwise it searches nested dictionaries and arrays.
    /// A match with different bytes returns false without searching inside that dictionary.
    /// </summary>
    private static bool Find(Value value, int[] range, byte[] contents, byte[] data)
    {
        if (value.Dictionary is { } values && values.TryGetValue("/ByteRange", out var byteRange) && values.TryGetValue("/Contents", out var payload) && byteRange.Array is { Count: 4 } numbers && payload.Start == range[1] && payload.End == range[2] && payload.Text == "hex" && numbers.Select(n => int.TryParse(n.Text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var result) ? result : -1).SequenceEqual(range)) return ReadContents(data, range).AsSpan().SequenceEqual(contents);
        return value.Dictionary is { } dictionary ? dictionary.Values.Any(child => Find(child, range, contents, data)) : value.Array?.Any(child => Find(child, range, contents, data)) == true;
    }

    private Value Read(int depth)
    {
        // Caps recursion so deeply nested input cannot exhaust the stack.
        if (depth > 64) throw new InvalidDataException("PDF signature nesting is too deep.");
        Skip(); var start = _position; var value = Take();
        if (value == '<' && Peek() == '<')
        {
            _position++;
            var entries = new Dictionary<string, Value>(StringComparer.Ordinal);
            Value key;
            do {
                Skip();
                // Stops at ">>"; a single ">" followed by anything else throws.
                if (Peek() == '>') { _position++; if (Take() != '>') throw new InvalidDataException(); return new(start,_position,"dict",entries); }
                key = Read(depth+1);
            } while (key.Text.StartsWith('/') && entries.TryAdd(key.Text, Read(depth+1)));
            throw new InvalidDataException("Duplicate or invalid dictionary key.");
        }
        if (value == '[') { var items = new List<Value>(); while(true){Skip(); if(Peek()==']'){_position++; return new(start,_position,"array",null,items);} items.Add(Read(depth+1));} }
        // Literal strings are matched by balanced parentheses, and a backslash skips the next
        // byte, so "(a\)b)" is one token; only the span is kept.
        if (value == '(') { var depth2 = 1; while(depth2>0){var b=Take(); if(b=='\\')Take(); else if(b=='(') depth2++;else if(b==')')depth2--;} return new(start,_position,"string"); }
        // Hex strings may contain only whitespace and hex digits before '>'.
        if (value == '<') { byte b; do { b=Take(); if(b=='>') return new(start,_position,"hex"); } while(White(b) || char.IsAsciiHexDigit((char)b)); throw new InvalidDataException("Invalid hex string."); }
        if (value is (byte)')' or (byte)'>' or (byte)']' or (byte)'{' or (byte)'}') throw new InvalidDataException();
        while (_position < _data.Length && !Delimiter(Peek())) _position++;
        var text = Encoding.Latin1.GetString(_data, start, _position - start);
        if (value == '/')
        {
            var name = new StringBuilder();
            // Decodes #xx escapes, e.g. "/A#20B" becomes "/A B".
            for (var index = 0; index < text.Length; index++)
            {
                if (text[index] != '#') name.Append(text[index]);
                else { if (index + 2 >= text.Length) throw new InvalidDataException(); name.Append((char)byte.Parse(text.AsSpan(index + 1, 2), NumberStyles.HexNumber, CultureInfo.InvariantCulture)); index += 2; }
            }
            text = name.ToString();
        }
        // Inside a dictionary or array an integer may start an "N G R" reference; at depth 0 this
        // is skipped so object headers stay separate tokens.
        if (int.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out _) && depth > 0)
        {
            // Looks ahead for a digit run, whitespace and a standalone R, e.g. "12 0 R" becomes
            // one "reference" token; otherwise the cursor is restored.
            var restore = _position; Skip(); while (_position < _data.Length && char.IsAsciiDigit((char)Peek())) _position++;
            if (_position > restore && _position < _data.Length && Delimiter(Peek())) { Skip(); if (_position < _data.Length && Peek() == 'R' && (_position + 1 == _data.Length || Delimiter(_data[_position + 1]))) { _position++; return new(start,_position,"reference"); } }
            _position = restore;
        }
        return new(start, _position, text);
    }

    /// <summary>
    /// Returns the set of names used in a content stream, or null when an inline image (BI) appears
    /// or parsing fails.
    /// </summary>
    internal static HashSet<string>? ContentNames(byte[] content)
    {
        var result = new HashSet<string>(StringComparer.Ordinal);
        var parser = new SignatureBytes(content, 0);
        try { while (parser._position < content.Length) { parser.Skip(); if (parser._position == content.Length) break; var token = parser.Read(0); if (token.Text == "BI") return null; if (token.Text.StartsWith('/')) result.Add(token.Text); } return result; }
        catch (Exception x) when (PdfSignatureInspector.ParseFailure(x)) { return null; }
    }

    /// <summary>
    /// Skips whitespace and %-comments, each comment running to the next CR or LF.
    /// </summary>
    private void Skip()
    {
        while (_position < _data.Length)
        {
            if (White(Peek())) { _position++; continue; }
            if (Peek() != '%') break;
            while (_position < _data.Length && Peek() is not (10 or 13)) _position++;
        }
    }

    /// <summary>
    /// The PDF whitespace set: NUL, tab, LF, form feed, CR and space.
    /// </summary>
    internal static bool White(byte value) => value is 0 or 9 or 10 or 12 or 13 or 32;
    private static bool Delimiter(byte value) => White(value) || value is (byte)'%' or (byte)'(' or (byte)')' or (byte)'/' or (byte)'<' or (byte)'>' or (byte)'[' or (byte)']' or (byte)'{' or (byte)'}';
    /// <summary>
    /// Throws instead of returning a sentinel, so every reader that passes the end fails as
    /// truncated data.
    /// </summary>
    private byte Peek() => _position < _data.Length ? _data[_position] : throw new InvalidDataException("Truncated signature dictionary.");
    private byte Take() { var result = Peek(); _position++; return result; }
}
