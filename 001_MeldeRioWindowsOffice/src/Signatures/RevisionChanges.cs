/*
 * Decides whether the bytes appended after a signed revision's boundary stay within what that
 * signature's DocMDP and FieldMDP permissions allow. Inspect finds every later revision end from
 * startxref/%%EOF markers, opens each revision prefix as its own document, and compares each
 * adjacent pair in turn. Per-page SHA-256 fingerprints from Revision find changed pages first. If
 * no page changed, Disallowed masks the parts that a signing or form fill may touch in two Graph
 * views, and Graph.Difference reports the first structural difference that remains. Opened
 * revisions, pair results and stream and content hashes are cached on the instance and reused
 * across calls, and Dispose releases the opened documents. Parse failures become redacted "Root:
 * step: ..." details that mark the result unknown rather than accepted.
 */
using System.Buffers;
using System.IO.Compression;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;
using PdfSharp.Pdf.Content;
using PdfSharp.Pdf.Content.Objects;
using PdfSharp.Pdf.IO;

namespace MeldeRio.Windows.Office.Signatures;

/// <summary>
/// Proves that the changes after a signature's ByteRange boundary are permitted by
/// its reachable DocMDP/FieldMDP permissions. Unknown structure fails closed.
/// </summary>
internal sealed class RevisionChanges : IDisposable
{
    /// <summary>
    /// The whole file. Each revision is a prefix of these bytes that ends at a normalized boundary
    /// offset.
    /// </summary>
    private readonly byte[] _bytes;
    private readonly string _password;
    /// <summary>
    /// Keyed by the normalized end offset. The Lazy defers opening until Get reads Value. Because
    /// Lazy caches an exception thrown by its factory, a revision that failed to open fails again
    /// on later calls without being re-parsed.
    /// </summary>
    private readonly Dictionary<int, Lazy<Revision>> _revisions = new();
    /// <summary>
    /// Keyed by the (earlier end, later end) pair of consecutive revisions. Unknown marks
    /// comparisons that failed before any changed page was found.
    /// </summary>
    private readonly Dictionary<(int Previous, int Next), (Boolean Changed, int[] Pages, string Detail, bool Unknown)> _comparisons = new();
    /// <summary>
    /// Stream content hashes keyed by the object's file position. This one table is handed to every
    /// Revision and Graph, so a stream left at the same offset in both revisions is hashed only
    /// once.
    /// </summary>
    private readonly Dictionary<long, byte[]> _streamHashes = new();
    /// <summary>
    /// Keyed by the hex graph digest of a page's /Contents item. The value holds the SHA-256 of the
    /// decoded content bytes and the resource names that content uses.
    /// </summary>
    private readonly Dictionary<string, (byte[] Hash, HashSet<string> Names)> _contentHashes = new(StringComparer.Ordinal);
    /// <summary>
    /// End offsets just past each recognized %%EOF marker, in file order. They are computed once,
    /// on the first call to Inspect.
    /// </summary>
    private int[]? _ends;
    /// <summary>
    /// Cross-reference sections from the newest to the oldest, following the /Prev links. They are
    /// read once, on the first rebuild.
    /// </summary>
    private SignatureBytes.XrefSection[]? _xrefChain;

    public RevisionChanges(byte[] bytes, string password) { _bytes = bytes; _password = password; }

    /// <summary>
    /// Strips trailing bytes that SignatureBytes.White accepts, so that a ByteRange end and a %%EOF
    /// followed by a line break name the same boundary. For example, an end of 1000 where bytes 998
    /// and 999 are CR LF becomes 998.
    /// </summary>
    private int Normalize(int end)
    {
        while (end > 0 && SignatureBytes.White(_bytes[end - 1])) end--;
        return end;
    }

    /// <summary>
    /// Returns the document that this instance owns and caches. It is disposed in Dispose, not by
    /// the caller.
    /// </summary>
    internal PdfDocument Document(int end) => Get(end).Document;

    private Revision Get(int end)
    {
        // Normalizes first so that slightly different offsets for the same boundary share one
        // cached revision.
        end = Normalize(end);
        if (!_revisions.TryGetValue(end, out var revision))
        {
            // The Lazy is stored before Value is read, so the cache entry exists even if opening
            // then throws.
            _revisions[end] = revision = new(() => new(OpenRevision(end), _streamHashes, _contentHashes));
        }
        return revision.Value;
    }

    /// <summary>
    /// Tries a plain open of the prefix first and keeps it when no section before the boundary has
    /// a hybrid companion. Otherwise it merges the entries of those sections into a new
    /// cross-reference stream, appends that stream to a copy of the file, opens the result, and
    /// rejects any object that resolves outside the boundary.
    /// </summary>
    private PdfDocument OpenRevision(int end)
    {
        // Keeps the first failure so that the final message can report both the truncated open and
        // the rebuilt open.
        Exception? truncated = null;
        PdfDocument? primary = null;
        try { primary = PdfSignatureInspector.Open(_bytes, end, _password); }
        catch (Exception ex) when (PdfSignatureInspector.ParseFailure(ex)) { truncated = ex; }

        try
        {
            _xrefChain ??= ReadXrefChain();
            // Keeps only the sections that start before the boundary. The chain is newest first,
            // so this order carries over.
            var sections = _xrefChain.Where(section => section.Offset < end).ToArray();
            if (sections.Length == 0) throw new InvalidDataException("No historical cross-reference section precedes the revision boundary.");
            // The plain open is trusted only when no section names a hybrid offset; in every other
            // case the rebuilt table is used.
            if (primary != null && sections.All(section => section.Hybrid == 0)) return primary;
            primary?.Dispose(); primary = null;

            // Entries are sorted by object number. TryAdd keeps the first entry it sees for a
            // number, and sections arrive newest first, so the newest definition of each object
            // wins.
            var entries = new SortedDictionary<int, SignatureBytes.XrefEntry>();
            void Add(SignatureBytes.XrefSection section)
            {
                // A section that runs past the boundary would draw on bytes written by a later
                // revision.
                if (section.End > end) throw new InvalidDataException("Cross-reference section extends outside the revision boundary.");
                foreach (var (number, entry) in section.Entries) entries.TryAdd(number, entry);
            }
            foreach (var section in sections)
            {
                // The section at the hybrid offset is merged before its own section, so its
                // entries win for any object number both define.
                if (section.Hybrid > 0) Add(SignatureBytes.ReadXref(_bytes, section.Hybrid));
                Add(section);
            }
            using MemoryStream builder = new();
            void Write(string text) => builder.Write(Encoding.Latin1.GetBytes(text));
            // Sort key for an entry. A type-2 entry points at its object stream's number through
            // First, so the key becomes that stream's file offset, and compressed objects sort
            // with their container.
            long Position(KeyValuePair<int, SignatureBytes.XrefEntry> pair) =>
                pair.Value.Type == 2 && entries.TryGetValue(checked((int)pair.Value.First), out var objectStream)
                    ? objectStream.First
                    : pair.Value.First;
            // The whole file is copied, not just the prefix, so every recorded offset stays valid.
            // The position checks below then reject anything at or past the boundary.
            builder.Write(_bytes);
            Write("\n");
            long xref = builder.Position;
            // The new cross-reference stream takes the number one past the highest object number.
            // checked throws if that number overflows int.
            int xrefStream = checked(entries.Keys.Max() + 1);
            // A type-1 entry at the new stream's own offset, with generation 0.
            entries.Add(xrefStream, new(1, xref, 0));
            // Entries are written in descending file position. Because /Index lists every number
            // as its own one-object subsection, the table order does not need to follow object
            // numbers.
            var ordered = entries.OrderByDescending(Position).ToArray();
            using var table = new MemoryStream();
            // The entries are fixed-width (1 + 8 + 4); the three-byte W form would algorithmically drop
            // object numbers or byte offsets above 16777215 and relocate protected structure.
            foreach (var entry in ordered.Select(pair => pair.Value))
            {
                // Each row matches /W [1 8 4]: a type byte, First as eight big-endian bytes, and
                // Second as four. For example, an offset of 0x1234 is written as 00 00 00 00 00 00
                // 12 34.
                table.WriteByte((byte)entry.Type);
                for (int shift = 56; shift >= 0; shift -= 8) table.WriteByte((byte)(entry.First >> shift));
                for (int shift = 24; shift >= 0; shift -= 8) table.WriteByte((byte)(entry.Second >> shift));
            }
            // /Size is one past the highest number, which is the cross-reference stream's own
            // number.
            Write($"{xrefStream} 0 obj\n<< /Type /XRef /Size {xrefStream + 1} /W [1 8 4] /Index [");
            foreach (var num in ordered.Select(pair => pair.Key)) Write($"{num} 1 ");
            Write($"] /Length {table.Length} ");
            // Each trailer key is copied from the newest section that has it, so an older /Root is
            // used only when no newer section defines one.
            foreach (var key in new[] { "/Root", "/Info", "/Encrypt", "/ID" })
            {
                foreach (var section in sections)
                {
                    if (!section.Dictionary.TryGetValue(key, out var value)) continue;
                    Write(key + " " + value + " ");
                    break;
                }
            }
            Write(">>\nstream\n");
            table.WriteTo(builder);
            // The appended startxref names the offset of the new cross-reference stream.
            Write($"\nendstream\nendobj\nstartxref\n{xref}\n%%EOF\n");
            var recovered = builder.ToArray();
            // The rebuilt bytes are opened in full. Boundary enforcement happens in the loop
            // below, not in the open.
            var pdf = PdfSignatureInspector.Open(recovered, recovered.Length, _password);
            try
            {
                foreach (var value in pdf.Internals.GetAllObjects())
                {
                    // A position of 0 stands for an object with no file reference. Such objects
                    // skip the stream-length check.
                    long position = value.Reference?.Position ?? 0;
                    // The synthetic cross-reference stream lies past the boundary by construction.
                    if (position == xref) continue;
                    if (position >= end) throw new InvalidDataException("Recovered cross-reference resolves an object outside the revision boundary.");
                    // Object streams are checked only by their start position.
                    if (value is PdfObjectStream) continue;
                    // A stream whose data runs past the boundary lies outside it as well.
                    if (value is PdfDictionary { Stream: { } stream } && position > 0 && position + stream.Value.Length > end)
                        throw new InvalidDataException("Recovered cross-reference resolves an object outside the revision boundary.");
                }
                // On success the document's ownership passes to the Revision cache. On any failure
                // it is disposed here and the exception rethrown.
                return pdf;
            }
            catch
            {
                pdf.Dispose();
                throw;
            }
        }
        catch (Exception ex) when (PdfSignatureInspector.ParseFailure(ex))
        {
            // Both failures are reported, with the truncated-open detail first when there is one.
            primary?.Dispose();
            throw new InvalidDataException(
                (truncated == null ? "" : FailureDetail("truncated revision open", truncated) + " ") +
                FailureDetail("full-file /Prev chain open", ex));
        }
    }

    /// <summary>
    /// Starts at the offset in the last startxref…%%EOF marker and follows the Previous links back.
    /// When a section has no Previous value, it takes the one from its hybrid section. Offsets must
    /// strictly decrease, and at most 256 sections are read, so the walk always ends.
    /// </summary>
    private SignatureBytes.XrefSection[] ReadXrefChain()
    {
        string text = Encoding.Latin1.GetString(_bytes);
        // Matches startxref at a line start, optionally indented, then a decimal offset and %%EOF.
        // The last match is the newest revision.
        var matches = Regex.Matches(text, @"(?:^|(?<=[\r\n]))[\t ]*startxref\s+(\d+)\s+%%EOF", RegexOptions.CultureInvariant);
        // NumberStyles.None rejects signs and whitespace. An offset too large for int fails
        // TryParse and is treated as a missing locator.
        if (matches.Count == 0
            || !int.TryParse(matches[^1].Groups[1].Value, System.Globalization.NumberStyles.None,
                System.Globalization.CultureInfo.InvariantCulture, out int position))
            throw new InvalidDataException("Final cross-reference locator is missing.");

        var chain = new List<SignatureBytes.XrefSection>();
        while (position > 0)
        {
            // The repeated-offset check is a second guard against cycles. In practice the
            // decreasing-offset rule below already prevents them.
            if (chain.Count >= 256 || chain.Any(section => section.Offset == position))
                throw new InvalidDataException("Cross-reference chain is cyclic or exceeds the revision limit.");
            var section = SignatureBytes.ReadXref(_bytes, position);
            chain.Add(section);
            int next = section.Previous != 0 ? section.Previous
                : section.Hybrid > 0 ? SignatureBytes.ReadXref(_bytes, section.Hybrid).Previous : 0;
            // A Previous value of 0 ends the loop, and any value not below the current offset is
            // rejected.
            if (next >= position) throw new InvalidDataException("Cross-reference Prev link does not precede its section.");
            position = next;
        }
        return chain.ToArray();
    }

    /// <summary>
    /// Compares the revision ending at end with each later recognized revision, one adjacent pair
    /// at a time. It gathers the changed page numbers, the first change detail and the first
    /// unknown detail. Changed means a forbidden change was proven; Unknown means part of the
    /// comparison could not be decided.
    /// </summary>
    internal (bool Changed, IReadOnlyList<int> Pages, string? Detail, bool Unknown) Inspect(int end)
    {
        var pages = new SortedSet<int>();
        bool changed = false;
        bool unknown = false;
        string? detail = null;
        string? unknownDetail = null;
        // step names the current phase so that an exception can be reported with its phase.
        string step = "locating later revision boundaries";
        try
        {
            // Accepts a marker only when its offset has at most 20 digits, parses, is positive,
            // and lies before the marker itself. The recorded end is just past %%EOF. For example,
            // "startxref\n500\n%%EOF" at index 900, which is 20 characters long, gives an end of
            // 920.
            _ends ??= Regex.Matches(Encoding.Latin1.GetString(_bytes),
                    @"(?:^|(?<=[\r\n]))[\t ]*startxref\s+(\d+)\s+%%EOF", RegexOptions.CultureInvariant)
                .Cast<Match>().Select(match =>
                {
                    long position; return match.Groups[1].Value.Length <= 20 && long.TryParse(match.Groups[1].Value, System.Globalization.NumberStyles.None,
                        System.Globalization.CultureInfo.InvariantCulture, out position) && position > 0 && position < match.Index
                        ? match.Index + match.Length : -1;
                })
                .Where(length => length > 0)
                .ToArray();
            int previousEnd = Normalize(end);
            // Takes only the boundaries strictly after the starting point. If end is already the
            // last revision, nothing is compared and only the trailing-bytes check applies.
            int[] covering = _ends.Where(length => length > previousEnd).ToArray();
            // More than 128 later revisions are reported as unknown without opening any of them.
            if (covering.Length > 128)
                return (false, Array.Empty<int>(), "Root: revision count exceeds comparison limit (128).", true);
            foreach (int revisionEnd in covering)
            {
                // Results are cached by boundary pair, so later Inspect calls for other signatures
                // reuse the comparisons of the revisions they share.
                var key = (previousEnd, revisionEnd);
                if (!_comparisons.TryGetValue(key, out var cached))
                {
                    var revisionPages = Array.Empty<int>();
                    try
                    {
                        step = "opening earlier revision";
                        var revisionBefore = Get(previousEnd);
                        step = "opening later revision";
                        var revisionAfter = Get(revisionEnd);
                        step = "comparing page content/resources";
                        // Page fingerprints are checked first. The result holds 1-based page
                        // numbers.
                        revisionPages = ChangedPages(revisionBefore, revisionAfter);
                        step = revisionPages.Length > 0 ? "describing confirmed page changes" : "classifying permitted structural changes";
                        // When pages changed, the detail explains the first one, converted back to
                        // a 0-based index. Otherwise Disallowed returns null when every structural
                        // change is permitted.
                        string? revisionDetail = revisionPages.Length > 0
                            ? revisionBefore.PageDifference(revisionAfter, revisionPages[0] - 1)
                            : Disallowed(revisionBefore, revisionAfter, _bytes, previousEnd, revisionEnd);
                        // Changed is true exactly when a detail explains a forbidden change.
                        cached = (revisionDetail != null, revisionPages, revisionDetail, false);
                    }
                    catch (Exception ex) when (PdfSignatureInspector.ParseFailure(ex))
                    {
                        // A failure after changed pages were already found still counts as a
                        // proven change. A failure before that leaves the pair unknown.
                        cached = (revisionPages.Length > 0, revisionPages, FailureDetail(step, ex), revisionPages.Length == 0);
                    }
                    _comparisons[key] = cached;
                }
                pages.UnionWith(cached.Pages);
                changed |= cached.Changed;
                unknown |= cached.Unknown;
                if (cached.Unknown) unknownDetail ??= cached.Detail;
                else if (cached.Changed) detail ??= cached.Detail;
                // The next pair starts where this one ended, so every appended revision is
                // compared exactly once, against its immediate predecessor.
                previousEnd = revisionEnd;
            }
            // Trailing bytes after the last recognized revision are not covered by any compared revision.
            if (Normalize(_bytes.Length) != previousEnd)
            {
                unknown = true;
                unknownDetail ??= "Root: locating later revisions: trailing bytes do not form a recognized revision.";
            }
            // The SortedSet returns the page numbers in ascending order without duplicates.
            return (changed, Array.AsReadOnly(pages.ToArray()), CombineDetails(detail, unknownDetail), unknown);
        }
        catch (Exception ex) when (PdfSignatureInspector.ParseFailure(ex))
        {
            // Structural faults in one revision must not abort sibling bounds: a changed page may already be known.
            return (changed, Array.AsReadOnly(pages.ToArray()),
                CombineDetails(detail, unknownDetail ?? FailureDetail(step, ex)), true);
        }
    }

    /// <summary>
    /// Prefers the change detail. When both exist, they are joined, for example "X. Later
    /// comparison unknown: Y".
    /// </summary>
    private static string? CombineDetails(string? change, string? unknown) =>
        change == null ? unknown : unknown == null ? change : change + " Later comparison unknown: " + unknown;

    /// Bounded, single-line comparison diagnosis; exception text may embed document strings or keys.
    internal static string FailureDetail(string step, Exception error)
    {
        // Flattens the message to one line and caps it at 2048 characters before redacting.
        string message = error.Message.Replace('\r', ' ').Replace('\n', ' ');
        if (message.Length > 2048) message = message[..2048];
        // Redact PDF string/name/hex-string content and token/symbol values so the message
        // cannot echo signer-, captioner- or partially signed document data.
        message = Regex.Replace(message,
            @"'[^']*(?:'|$)|""[^""]*(?:""|$)|\([^)]*(?:\)|$)|<[^>]*(?:>|$)", "[redacted]", RegexOptions.CultureInvariant);
        // For example, "Unexpected token: abc" becomes "Unexpected token [redacted]".
        message = Regex.Replace(message,
            @"\b(token|symbol|character)\s*[:=]?\s*[^\s,;.]+", "$1 [redacted]",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);
        // Produces text of the form "Root: opening later revision: InvalidDataException: ...".
        return "Root: " + step + ": " + error.GetType().Name + ": " + message;
    }

    public void Dispose()
    {
        // Only revisions whose Lazy value was created hold a document. A faulted or never-read
        // Lazy is skipped.
        foreach (var revision in _revisions.Values) if (revision.IsValueCreated) revision.Value.Document.Dispose();
    }

    /// <summary>
    /// Returns the 1-based numbers of pages whose fingerprints differ. Pages beyond the shorter
    /// document count as changed; for example, 3 pages against 4 always includes page 4.
    /// </summary>
    private static int[] ChangedPages(Revision before, Revision after)
    {
        // Per-page fingerprints cover content, used resources and page boxes.
        var first = before.PageHashes;
        var second = after.PageHashes;
        return Enumerable.Range(0, Math.Max(first.Length, second.Length))
            .Where(index => index >= first.Length || index >= second.Length ||
                !first[index].AsSpan().SequenceEqual(second[index]))
            .Select(index => index + 1).ToArray();
    }

    /// <summary>
    /// Walks /AcroForm /Fields and each /Kids array depth first. Full names are joined with ".",
    /// and /FT is inherited from the parent. A dictionary reached twice, or an item that is not a
    /// dictionary, throws. Each field's key adds an occurrence counter, so two widgets named "s" of
    /// type /Sig with subtype /Widget become "1:s/Sig/Widget:0" and "1:s/Sig/Widget:1".
    /// </summary>
    private static List<Field> FieldTree(PdfDocument pdf)
    {
        var result = new List<Field>();
        var seen = new HashSet<PdfDictionary>();
        var occurrences = new Dictionary<string, int>(StringComparer.Ordinal);
        Walk(pdf.Internals.Catalog.Elements.GetDictionary("/AcroForm")?.Elements.GetArray("/Fields"), "", "", 0);
        return result;

        void Walk(PdfArray? array, string parent, string inheritedType, int depth)
        {
            if (array == null) return;
            // The 64-level limit stops deep /Kids chains before they exhaust the stack.
            if (depth > 64) throw new InvalidDataException("Field tree is too deep.");
            foreach (var item in array.Elements)
            {
                if (PdfSignatureInspector.Resolve(item) is not PdfDictionary field || !seen.Add(field))
                    throw new InvalidDataException("Invalid field tree.");
                string local = field.Elements.GetString("/T");
                // A kid without /T, such as a bare widget, keeps its parent's full name.
                string name = parent.Length == 0 ? local : local.Length == 0 ? parent : parent + "." + local;
                string type = field.Elements.GetName("/FT"); if (type.Length == 0) type = inheritedType;
                // The length prefix keeps the name apart from the type and subtype that follow it,
                // so different splits cannot produce the same key.
                string baseKey = name.Length.ToString() + ":" + name + type + field.Elements.GetName("/Subtype");
                // The counter is per base key, so identities stay stable as long as the fields
                // keep their walk order.
                occurrences.TryGetValue(baseKey, out int occurrence);
                occurrences[baseKey] = occurrence + 1;
                result.Add(new(name, type, field, baseKey + ":" + occurrence));
                Walk(field.Elements.GetArray("/Kids"), name, type, depth + 1);
            }
        }
    }

    /// <summary>
    /// Two fields are the same field across revisions when their name, type, subtype and occurrence
    /// all match.
    /// </summary>
    private static string Identity(Field field) => field.Key;

    private static bool HasSignature(PdfDictionary field)
    {
        var value = field.Elements.GetDictionary("/V");
        // Counts as signed only with a /V dictionary that has a four-number ByteRange and
        // /Contents.
        return value != null && PdfSignatureInspector.Range(value).Length == 4 && value.Elements.ContainsKey("/Contents");
    }

    /// <summary>
    /// Returns null when the later revision only signs or fills what the earlier revision's
    /// permissions allow. Otherwise it returns a path-style reason. It checks added fields, then
    /// existing fields, and masks every permitted difference in both graphs before the final
    /// catalog comparison.
    /// </summary>
    private static string? Disallowed(Revision old, Revision currentRevision, byte[] bytes, int previousEnd, int revisionEnd)
    {
        var before = old.Document;
        var current = currentRevision.Document;
        // A page-count change is reported at once, and the per-page loop below relies on equal
        // counts.
        if (before.PageCount != current.PageCount) return $"Root/Pages: page count {before.PageCount} → {current.PageCount}.";

        var graphBefore = old.CreateGraph();
        var graphCurrent = currentRevision.CreateGraph();
        var catalogBefore = before.Internals.Catalog;
        var catalogCurrent = current.Internals.Catalog;
        // These catalog keys are left out of the comparison on both sides.
        graphBefore.Ignore(catalogBefore, "/DSS", "/Perms", "/Metadata", "/StructTreeRoot", "/MarkInfo", "/Version", "/Extensions");
        graphCurrent.Ignore(catalogCurrent, "/DSS", "/Perms", "/Metadata", "/StructTreeRoot", "/MarkInfo", "/Version", "/Extensions");

        var oldFields = FieldTree(before);
        var newFields = FieldTree(current);
        var oldIds = oldFields.Select(Identity).ToHashSet(StringComparer.Ordinal);
        var added = newFields.Where(field => !oldIds.Contains(Identity(field))).ToArray();
        var signedSignatures = new HashSet<PdfDictionary>();
        // Permissions are read from the earlier revision only, so rules written in the later
        // revision do not affect this comparison.
        var permissions = new Permissions(before, before);
        if (permissions.NoChanges) return "Root/Perms/DocMDP: P=1 forbids a later revision.";

        // Returns null only for a signature written in and covering exactly this revision. The
        // ByteRange must start at 0 with its second part after the first, the signature object
        // must lie between previousEnd and the gap start, and the covered end, once trailing
        // whitespace is trimmed, must equal revisionEnd. For example, previousEnd 1000,
        // revisionEnd 5000, a ByteRange of [0 1200 3200 1800] and an object at 1100 pass.
        string? FieldState(PdfDictionary field)
        {
            if (!HasSignature(field)) return "missing signature value/ByteRange/Contents";
            var value = field.Elements.GetDictionary("/V")!;
            int[] range = PdfSignatureInspector.Range(value);
            // The value's own position is used first, then the field's position. -1 fails the
            // previousEnd check.
            long valuePosition = value.Reference?.Position ?? field.Reference?.Position ?? -1;
            long end = (long)range[2] + range[3];
            if (range[0] != 0 || range[2] <= range[1] || range[3] < 0 || end > bytes.Length)
                return "malformed signature ByteRange";
            if (valuePosition < previousEnd) return "signature object was not written in this revision";
            if (valuePosition >= range[1]) return "signature object is outside its signed prefix";
            if (end <= previousEnd) return "signature ByteRange ends in an earlier revision";
            int normalized = checked((int)end);
            while (normalized > 0 && SignatureBytes.White(bytes[normalized - 1])) normalized--;
            if (normalized != revisionEnd) return "signature ByteRange ends in another revision";
            return null;
        }
        bool UnchangedSignature(PdfDictionary field) => FieldState(field) == null;

        // Each added field must be an unlocked /Sig field with an empty or /Widget subtype and no
        // actions. Some field with the same name must also carry a signature for exactly this
        // revision.
        foreach (var field in added)
        {
            if (field.Type != "/Sig") return Graph.PathTo(catalogCurrent, field.Dictionary) + ": added field is not a signature field.";
            var sigSubtype = field.Dictionary.Elements.GetName("/Subtype");
            if (sigSubtype.Length > 0 && sigSubtype != "/Widget")
                return Graph.PathTo(catalogCurrent, field.Dictionary) + "/Subtype: added signature annotation is not a Widget.";
            if (permissions.Locked(field.Name)) return Graph.PathTo(catalogCurrent, field.Dictionary) + ": field is locked by FieldMDP.";
            // An added signature field may never carry an interactive action.
            string? action = field.Dictionary.Elements.Keys.FirstOrDefault(key => key is "/A" or "/AA");
            if (action != null) return Graph.PathTo(catalogCurrent, field.Dictionary) + action + ": actions are not permitted in a new signature field.";
            if (newFields.FirstOrDefault(candidate => candidate.Name == field.Name && UnchangedSignature(candidate.Dictionary)) == null)
            {
                var reason = newFields.FirstOrDefault(candidate => candidate.Name == field.Name && HasSignature(candidate.Dictionary));
                // The reason comes from a same-named field that has a signature, when one exists,
                // and otherwise from the added field itself.
                return Graph.PathTo(catalogCurrent, field.Dictionary) + ": not a new signature field of this revision (" + FieldState(reason?.Dictionary ?? field.Dictionary) + ").";
            }
            // These dictionaries are later removed from /Kids, /Fields and /Annots in the later
            // graph.
            signedSignatures.Add(field.Dictionary);
        }

        // Previously empty, unlocked signature fields that this revision signs.
        var signedNames = oldFields.Where(field => field.Type == "/Sig"
                && PdfSignatureInspector.Resolve(field.Dictionary.Elements["/V"]) is null or PdfNull
                && !permissions.Locked(field.Name)
                && newFields.Any(candidate => Identity(candidate) == Identity(field) && UnchangedSignature(candidate.Dictionary)))
            .Select(f => f.Name).ToArray();
        foreach (var field in oldFields)
        {
            var replacement = newFields.FirstOrDefault(candidate => Identity(candidate) == Identity(field));
            // Because the identity includes type and occurrence, a renamed or retyped field counts
            // as removed.
            if (replacement == null) return Graph.PathTo(catalogBefore, field.Dictionary) + ": existing field removed or its identity/type changed.";
            // A signed name also covers its descendants through the "name." prefix.
            bool signatureCovered = field.Type == "/Sig" && signedNames.Any(name => field.Name == name || field.Name.StartsWith(name + ".", StringComparison.Ordinal));
            bool fillCovered = field.Type != "/Sig" && permissions.CanFill(field.Name);
            // Unlocked signature fields may change their appearance, placement and flag keys
            // whether or not they are signed now.
            if (field.Type == "/Sig" && !permissions.Locked(field.Name))
            {
                string[] mitigated = { "/AP", "/AS", "/Rect", "/F", "/M", "/DA", "/DR", "/MK", "/BS", "/Border", "/StructParent", "/P" };
                graphBefore.Ignore(field.Dictionary, mitigated);
                graphCurrent.Ignore(replacement.Dictionary, mitigated);
            }
            // The value and appearance keys are masked when this revision signs the field, or when
            // permissions allow filling it.
            if (signatureCovered || fillCovered)
            {
                graphBefore.Ignore(field.Dictionary, "/V", "/AP", "/AS", "/I");
                graphCurrent.Ignore(replacement.Dictionary, "/V", "/AP", "/AS", "/I");
            }
        }

        // New signature widgets listed under any field's Kids are this revision's additions.
        foreach (var field in newFields)
        {
            // Removes this revision's new signature dictionaries from /Kids, leaving every other
            // kid compared.
            if (field.Dictionary.Elements.GetArray("/Kids") is { } kids)
                graphCurrent.Filter(kids, item => PdfSignatureInspector.Resolve(item) is not PdfDictionary { } child || !signedSignatures.Contains(child));
        }

        var oldAcro = before.Internals.Catalog.Elements.GetDictionary("/AcroForm");
        var currentAcro = current.Internals.Catalog.Elements.GetDictionary("/AcroForm");
        // A newly created AcroForm may contain only these keys. Once checked, it is masked
        // completely.
        if (oldAcro == null && currentAcro != null)
        {
            if (currentAcro.Elements.Keys.FirstOrDefault(key => key is not ("/Fields" or "/SigFlags" or "/DR" or "/DA" or "/NeedAppearances")) is { } property)
                return "Root/AcroForm" + Graph.Key(property) + ": key not permitted in a newly added AcroForm.";
            if (newFields.Count != added.Length) return "Root/AcroForm/Fields: newly added AcroForm contains existing fields.";
            graphCurrent.Ignore(catalogCurrent, "/AcroForm");
        }
        else if (currentAcro != null)
        {
            // On an existing AcroForm the default resources, default appearance and
            // /NeedAppearances are masked.
            graphCurrent.Ignore(currentAcro, "/DR", "/DA", "/NeedAppearances");
            if (oldAcro != null) graphBefore.Ignore(oldAcro, "/DR", "/DA", "/NeedAppearances");
            if (currentAcro.Elements.GetArray("/Fields") is { } newRoots)
                graphCurrent.Filter(newRoots, item => PdfSignatureInspector.Resolve(item) is not PdfDictionary { } child || !signedSignatures.Contains(child));
            // /SigFlags is masked only when neither side sets bits above the low two. For example,
            // 1 to 3 is ignored, while 1 to 4 is still compared.
            if (oldAcro != null && (currentAcro.Elements.GetInteger("/SigFlags") & ~3) == 0 && (oldAcro.Elements.GetInteger("/SigFlags") & ~3) == 0)
            {
                graphBefore.Ignore(oldAcro, "/SigFlags");
                graphCurrent.Ignore(currentAcro, "/SigFlags");
            }
        }

        for (int index = 0; index < before.PageCount; index++)
        {
            // /StructParents and /Tabs are masked per page. The loop uses the earlier page count,
            // which was checked equal above.
            graphBefore.Ignore(before.Pages[index], "/StructParents", "/Tabs");
            graphCurrent.Ignore(current.Pages[index], "/StructParents", "/Tabs");
            // The earlier side removes no signatures. When DocMDP is 3, both sides also drop
            // non-widget annotations.
            FilterAnnotations(graphBefore, before.Pages[index], new(), permissions.Annotations);
            FilterAnnotations(graphCurrent, current.Pages[index], signedSignatures, permissions.Annotations);
        }
        // Optional-content masking runs only when either revision has /OCProperties.
        if (before.Internals.Catalog.Elements.ContainsKey("/OCProperties") || current.Internals.Catalog.Elements.ContainsKey("/OCProperties"))
        {
            FilterAppearanceLayers(graphBefore, before, oldFields);
            FilterAppearanceLayers(graphCurrent, current, newFields);
        }
        // Compares from the two catalogs. Null means no unmasked difference remains.
        return graphBefore.Difference(graphCurrent, catalogBefore, catalogCurrent, "Root");
    }

    /// <summary>
    /// Finds the optional-content groups reached from signature fields' /AP or /OC and discards
    /// those also reached from page resources, page contents or non-signature annotations. It then
    /// removes the remaining groups from this graph's view of /OCProperties, masking any array or
    /// dictionary that ends up empty.
    /// </summary>
    private static void FilterAppearanceLayers(Graph graph, PdfDocument document, IEnumerable<Field> fields)
    {
        var catalog = document.Internals.Catalog;
        if (catalog.Elements.GetDictionary("/OCProperties") is not { } properties) return;

        // Optional-content groups reached only from signature appearances are left out of the comparison.
        var signatureFields = fields.Where(field => field.Type == "/Sig").Select(field => field.Dictionary).ToHashSet();
        // Each signature field contributes its /AP and /OC entries. Missing entries resolve to
        // null and are skipped during the visit.
        var appearanceGroups = OptionalGroups(signatureFields.SelectMany<PdfDictionary, PdfItem>(field => [field.Elements["/AP"], field.Elements["/OC"]]));
        if (appearanceGroups.Count == 0) return;
        var existingAppearanceGroups = OptionalGroups(document.Pages.Cast<PdfPage>().SelectMany<PdfPage, PdfItem>(page =>
            new PdfItem?[] { Revision.Inherited(page, "/Resources"), page.Elements["/Contents"] }.Concat(
                page.Elements.GetArray("/Annots")?.Elements.Where(item => PdfSignatureInspector.Resolve(item) is not PdfDictionary { } annot || !signatureFields.Contains(annot))
                ?? Enumerable.Empty<PdfItem>())!));
        appearanceGroups.ExceptWith(existingAppearanceGroups);
        if (appearanceGroups.Count == 0) return;

        // Returns true when the item is one of the groups being removed, or an array whose
        // filtered view ends up empty. Anything else returns false and is kept.
        bool FilterArray(PdfItem? item, bool order = false, int depth = 0)
        {
            if (depth > 128) throw new InvalidDataException("Optional-content arrays are cyclic or too deep.");
            item = PdfSignatureInspector.Resolve(item);
            if (item is PdfDictionary group) return appearanceGroups.Contains(group);
            if (item is not PdfArray array) return false;
            bool removed = false;
            graph.Filter(array, child =>
            {
                bool gone = FilterArray(child, order, depth + 1);
                removed |= gone;
                return !gone;
            });
            // An /Order list left with only labels once its groups are removed is dropped too.
            if (order && removed && graph.ItemsAreStrings(array)) graph.Filter(array, _ => false);
            return graph.IsEmpty(array);
        }

        void Filter(PdfDictionary dictionary, string key)
        {
            // A key is masked only when its array becomes fully empty.
            if (dictionary.Elements.GetArray(key) is { } array && FilterArray(array, key == "/Order")) graph.Ignore(dictionary, key);
        }
        // Returns true when the configuration dictionary has no visible keys left after filtering.
        bool Config(PdfDictionary dictionary)
        {
            foreach (string key in new[] { "/ON", "/OFF", "/Locked", "/RBGroups", "/Order" }) Filter(dictionary, key);
            if (dictionary.Elements.GetArray("/AS") is { } states)
            {
                // A usage-application entry is kept unless its /OCGs array empties completely.
                graph.Filter(states, item => PdfSignatureInspector.Resolve(item) is not PdfDictionary state
                    || state.Elements.GetArray("/OCGs") is not { } groups || !FilterArray(groups, false));
                if (graph.IsEmpty(states)) graph.Ignore(dictionary, "/AS");
            }
            return graph.IsEmpty(dictionary);
        }

        // When every listed group belongs to signature appearances and only /OCGs, /D and /Configs
        // are present, the whole /OCProperties is masked. An empty /OCGs array also satisfies All.
        if (properties.Elements.GetArray("/OCGs") is { } ocgs && ocgs.Elements.All(item => PdfSignatureInspector.Resolve(item) is PdfDictionary { } group && appearanceGroups.Contains(group)))
        {
            if (properties.Elements.Keys.All(key => key is "/OCGs" or "/D" or "/Configs"))
            {
                graph.Ignore(catalog, "/OCProperties");
                return;
            }
        }
        Filter(properties, "/OCGs");
        if (properties.Elements.GetDictionary("/D") is { } defaults && Config(defaults)) graph.Ignore(properties, "/D");
        if (properties.Elements.GetArray("/Configs") is { } configs)
        {
            graph.Filter(configs, item => PdfSignatureInspector.Resolve(item) is not PdfDictionary { } configuration || !Config(configuration));
            if (graph.IsEmpty(configs)) graph.Ignore(properties, "/Configs");
        }
        if (graph.IsEmpty(properties)) graph.Ignore(catalog, "/OCProperties");
    }

    /// <summary>
    /// Removes the given signature dictionaries from the page's /Annots view. When permitted is
    /// true, every non-widget annotation is also removed on both sides. Items that are not
    /// dictionaries are kept. An /Annots array emptied by this is masked.
    /// </summary>
    private static void FilterAnnotations(Graph graph, PdfPage page, HashSet<PdfDictionary> signatures, bool permitted)
    {
        if (page.Elements.GetArray("/Annots") is not { } annots) return;
        graph.Filter(annots, item => PdfSignatureInspector.Resolve(item) is not PdfDictionary annot || (!signatures.Contains(annot) && (!permitted || annot.Elements.GetName("/Subtype") == "/Widget")));
        if (graph.IsEmpty(annots)) graph.Ignore(page, "/Annots");
    }

    /// <summary>
    /// Collects the /Type /OCG dictionaries reachable from roots. It does not descend into a group
    /// or through /Parent, /P or /Annots. Each object is visited once, and depth is capped at 128.
    /// </summary>
    internal static HashSet<PdfDictionary> OptionalGroups(IEnumerable<PdfItem> roots)
    {
        var seen = new HashSet<PdfObject>();
        var groups = new HashSet<PdfDictionary>();
        foreach (var root in roots) Visit(root, 0);
        return groups;

        void Visit(PdfItem? item, int depth)
        {
            item = PdfSignatureInspector.Resolve(item);
            if (depth > 128) throw new InvalidDataException("Optional-content graph is too deep.");
            if (item is not PdfObject value || !seen.Add(value)) return;
            if (item is PdfArray array)
            {
                foreach (var element in array.Elements) Visit(element, depth + 1);
            }
            else if (item is PdfDictionary dictionary)
            {
                if (dictionary.Elements.GetName("/Type") == "/OCG")
                {
                    groups.Add(dictionary);
                    return;
                }
                foreach (string key in dictionary.Elements.Keys)
                {
                    if (key is not ("/Parent" or "/P" or "/Annots")) Visit(dictionary.Elements[key], depth + 1);
                }
            }
        }
    }

    /// <summary>
    /// Wraps one opened revision. It computes the per-page fingerprints lazily and remembers each
    /// page's content and resource hash so that PageDifference can say which part differs.
    /// </summary>
    private sealed class Revision(PdfDocument document, Dictionary<long, byte[]> streamHashes, Dictionary<string, (byte[] Hash, HashSet<string> Names)> contentHashes)
    {
        private byte[][]? _pages;
        private readonly Dictionary<PdfPage, (byte[] Hash, HashSet<string> Names)> _contents = new();
        private readonly Dictionary<PdfPage, byte[]> _resources = new();

        internal PdfDocument Document { get; } = document;

        /// <summary>
        /// Computed on first use. ChangedPages runs this on both revisions before PageDifference
        /// reads _contents and _resources.
        /// </summary>
        internal byte[][] PageHashes => _pages ??= HashPages();

        /// <summary>
        /// Registers every page's fingerprint so that Digest hashes it in place of the page's
        /// /Contents and /Resources. Reading PageHashes here forces HashPages to run first.
        /// </summary>
        internal Graph CreateGraph()
        {
            var graph = new Graph(streamHashes);
            for (int index = 0; index < Document.PageCount; index++) graph.PageContents[Document.Pages[index]] = PageHashes[index];
            return graph;
        }

        /// <summary>
        /// A page's SHA-256 combines its decoded content hash, the hash of the resources that
        /// content names, and the digests of the inherited /MediaBox, /CropBox, /Rotate and
        /// /UserUnit.
        /// </summary>
        private byte[][] HashPages()
        {
            var graph = new Graph(streamHashes);
            var contentsByItem = new Dictionary<PdfItem, (byte[] Hash, HashSet<string> Names)>();
            var resourceHashes = new Dictionary<(PdfDictionary Resources, string Names), byte[]>();
            var pages = new byte[Document.PageCount][];
            for (int index = 0; index < pages.Length; index++)
            {
                PdfPage page = Document.Pages[index];
                // A page without contents maps to PdfNull.Value.
                PdfItem contents = PdfSignatureInspector.Resolve(page.Elements["/Contents"]) ?? PdfNull.Value;
                if (!contentsByItem.TryGetValue(contents, out var content))
                {
                    // The content cache is keyed by the structural digest of the /Contents item
                    // and shared across revisions through contentHashes.
                    string key = Convert.ToHexString(graph.Digest(contents));
                    if (!contentHashes.TryGetValue(key, out content))
                    {
                        // Raw decoded stream bytes, so inline images and unparsed tokens count too.
                        using var buffer = new MemoryStream();
                        Write(contents, 0);
                        byte[] data = buffer.ToArray();
                        // A Names value of null is treated below as "every resource counts".
                        content = (SHA256.HashData(data), SignatureBytes.ContentNames(data));
                        contentHashes.Add(key, content);

                        void Write(PdfItem? item, int depth)
                        {
                            // Nested arrays deeper than 64 levels, or any item that is not a
                            // stream, array or null, are rejected.
                            if (depth > 64) throw new InvalidDataException("Invalid page contents.");
                            item = PdfSignatureInspector.Resolve(item);
                            if (item is PdfArray array)
                            {
                                foreach (var element in array.Elements) Write(element, depth + 1);
                            }
                            else if (item is PdfDictionary { Stream: { } stream })
                                buffer.Write(stream.UnfilteredValue);
                            else if (item is not null and not PdfNull) throw new InvalidDataException("Invalid page contents.");
                        }
                    }
                    contentsByItem.Add(contents, content);
                }

                using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
                _contents[page] = content;
                hash.AppendData(content.Hash);
                var resources = Inherited(page, "/Resources") as PdfDictionary;
                // A page with no resources gets the SHA-256 of empty input.
                byte[] resourceHash = SHA256.HashData(Array.Empty<byte>());
                if (resources != null)
                {
                    HashSet<string>? names = content.Names;
                    // A sorted, length-prefixed list of names forms the cache key. For example,
                    // {"/F1", "/Im0"} gives "3:/F14:/Im0", and a null set gives "*".
                    string namesKey = names == null ? "*" : string.Concat(names.Order(StringComparer.Ordinal).Select(name => name.Length + ":" + name));
                    if (!resourceHashes.TryGetValue((resources, namesKey), out resourceHash!))
                    {
                        using var resourceDigest = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
                        foreach (string category in resources.Elements.Keys.Order(StringComparer.Ordinal))
                        {
                            // /ProcSet is left out of the resource hash.
                            if (category == "/ProcSet") continue;
                            if (PdfSignatureInspector.Resolve(resources.Elements[category]) is PdfDictionary entries && names != null)
                            {
                                // Only resources the content stream names can change the rendering.
                                foreach (string name in entries.Elements.Keys.Where(names.Contains).Order(StringComparer.Ordinal))
                                {
                                    // Category and name are length-prefixed before each entry's
                                    // digest, so entries from different categories cannot run
                                    // together.
                                    resourceDigest.AppendData(Encoding.UTF8.GetBytes(category.Length + ":" + category + name.Length + ":" + name));
                                    resourceDigest.AppendData(graph.Digest(entries.Elements[name]));
                                }
                                continue;
                            }
                            // A category that is not a dictionary, or any category when names is
                            // null, is digested whole.
                            resourceDigest.AppendData(Encoding.UTF8.GetBytes(category.Length + ":" + category));
                            resourceDigest.AppendData(graph.Digest(resources.Elements[category]));
                        }
                        resourceHashes[(resources, namesKey)] = resourceHash = resourceDigest.GetHashAndReset();
                    }
                }
                hash.AppendData(resourceHash);
                _resources[page] = resourceHash;
                foreach (string key in new[] { "/MediaBox", "/CropBox", "/Rotate", "/UserUnit" })
                    hash.AppendData(graph.Digest(Inherited(page, key)));
                pages[index] = hash.GetHashAndReset();
            }
            return pages;
        }

        /// <summary>
        /// Explains why the page at index changed. It checks decoded contents, then the named
        /// resources through fresh Graph views, then the four box keys in order. When none of these
        /// can be singled out, it returns a generic fingerprint message.
        /// </summary>
        internal string PageDifference(Revision after, int index)
        {
            if (Document.PageCount != after.Document.PageCount)
                return $"Root/Pages: page count {Document.PageCount} → {after.Document.PageCount}.";
            PdfPage page = Document.Pages[index];
            PdfPage afterPage = after.Document.Pages[index];
            string path = Graph.PathTo(Document.Internals.Catalog, page);
            if (!_contents[page].Hash.AsSpan().SequenceEqual(after._contents[afterPage].Hash))
                return path + "/Contents: decoded bytes differ.";
            var graph = new Graph(streamHashes);
            var afterGraph = new Graph(streamHashes);
            if (!_resources[page].AsSpan().SequenceEqual(after._resources[afterPage]))
                return graph.Difference(afterGraph, Graph.Resources(graph, page, _contents[page].Names),
                    Graph.Resources(afterGraph, afterPage, after._contents[afterPage].Names), path + "/Resources")
                    ?? path + "/Resources: rendered resource fingerprints differ.";
            foreach (string key in new[] { "/MediaBox", "/CropBox", "/Rotate", "/UserUnit" })
            {
                string? detail = graph.Difference(afterGraph, Inherited(page, key), Inherited(afterPage, key), path + key);
                if (detail != null) return detail;
            }
            return path + ": rendered page fingerprints differ.";
        }

        /// <summary>
        /// Walks the page and its /Parent chain and returns the first resolved value for key. The
        /// seen set ends the walk on a cycle.
        /// </summary>
        internal static PdfItem? Inherited(PdfDictionary page, string key)
        {
            var seen = new HashSet<PdfDictionary>();
            for (PdfDictionary? node = page; node != null && seen.Add(node); node = node.Elements.GetDictionary("/Parent"))
            {
                if (node.Elements[key] is { } value) return PdfSignatureInspector.Resolve(value);
            }
            return null;
        }
    }

    private sealed record Field(string Name, string Type, PdfDictionary Dictionary, string Key);

    /// <summary>
    /// _doc stays 0 when no DocMDP applies. Otherwise it holds the lowest P found, from 1 to 3.
    /// _locks keeps each FieldMDP action with its field names.
    /// </summary>
    private sealed class Permissions
    {
        private readonly int _doc;
        private readonly List<(string Method, string[] Fields)> _locks = new();

        internal bool NoChanges => _doc == 1;
        internal bool Annotations => _doc == 3;
        /// <summary>
        /// Filling needs DocMDP of 2 or 3, or any FieldMDP rule when there is no DocMDP, and the
        /// field must be unlocked. With neither kind of rule, nothing can be filled.
        /// </summary>
        internal bool CanFill(string name) => _doc != 1 && (_doc >= 2 || _locks.Count > 0) && !Locked(name);
        /// <summary>
        /// /All locks every name. /Include locks listed fields, their descendants, and ancestors of
        /// listed fields. /Exclude locks every name not listed or under a listed name. For example,
        /// Include ["a.b"] locks "a", "a.b" and "a.b.c" but not "x".
        /// </summary>
        internal bool Locked(string name) => _locks.Any(rule =>
        {
            bool exact = rule.Fields.Any(field => name == field || name.StartsWith(field + ".", StringComparison.Ordinal));
            bool child = rule.Fields.Any(field => field.StartsWith(name + ".", StringComparison.Ordinal));
            return rule.Method == "/All" || (rule.Method == "/Include" && (exact || child)) ||
                (rule.Method == "/Exclude" && !exact);
        });

        internal Permissions(PdfDocument signed, PdfDocument before)
        {
            // The catalog's /Perms /DocMDP signature is the only one whose DocMDP reference
            // counts.
            var docMdp = signed.Internals.Catalog.Elements.GetDictionary("/Perms")?.Elements.GetDictionary("/DocMDP");
            foreach (var field in PdfSignatureInspector.Fields(signed).Concat(PdfSignatureInspector.Fields(before)))
            {
                if (field.Signature.Elements.GetArray("/Reference") is not { } references) continue;
                foreach (var value in references.Elements)
                {
                    if (PdfSignatureInspector.Resolve(value) is not PdfDictionary reference || reference.Elements.GetDictionary("/TransformParams") is not { } parameters)
                        throw new InvalidDataException("Malformed signature permissions.");
                    string method = reference.Elements.GetName("/TransformMethod");
                    // A DocMDP reference applies only when its signature dictionary has the same
                    // object ID as /Perms /DocMDP.
                    if (method == "/DocMDP" && ((PdfObject?)docMdp)?.Reference is { ObjectID: var id } && field.Signature.Reference?.ObjectID == id)
                    {
                        // A missing /P defaults to 2. A value outside 1 to 3 throws.
                        int permission = parameters.Elements.ContainsKey("/P") ? parameters.Elements.GetInteger("/P") : 2;
                        if (permission is < 1 or > 3) throw new InvalidDataException("Invalid DocMDP permission.");
                        // When several apply, the most restrictive, which is the lowest number,
                        // wins.
                        _doc = _doc == 0 ? permission : Math.Min(_doc, permission);
                    }
                    if (method == "/FieldMDP")
                    {
                        string action = parameters.Elements.GetName("/Action");
                        if (action is not ("/All" or "/Include" or "/Exclude"))
                            throw new InvalidDataException("Invalid FieldMDP action.");
                        // A missing /Fields gives an empty list. Any entry that is not a string
                        // throws.
                        var fields = parameters.Elements.GetArray("/Fields")?.Elements.Select<PdfItem, string>(
                            item => PdfSignatureInspector.Resolve(item) is PdfString { } text ? text.Value :
                            throw new InvalidDataException("Invalid locked field name.")).ToArray() ?? Array.Empty<string>();
                        _locks.Add((action, fields));
                    }
                    // Any other transform method throws, so the comparison ends as unknown.
                    if (method is not ("/DocMDP" or "/FieldMDP")) throw new InvalidDataException("Unknown signature transform.");
                }
            }
        }
    }

    /// <summary>
    /// A masked view over the PDF object graph. Ignored keys and filtered arrays change what Digest
    /// hashes, Digest caches a structural SHA-256 per object, and Difference names the first path
    /// where two views disagree.
    /// </summary>
    private sealed class Graph(Dictionary<long, byte[]> streamHashes) // per-page fingerprints share one stream-hash table
    {
        private readonly Dictionary<PdfDictionary, HashSet<string>> _ignored = new();
        private readonly Dictionary<PdfArray, PdfItem[]> _arrays = new();
        private readonly Dictionary<PdfObject, byte[]> _hashes = new();
        /// <summary>
        /// Pages whose /Contents and /Resources are replaced by their fingerprint in Digest.
        /// </summary>
        internal readonly Dictionary<PdfDictionary, byte[]> PageContents = new();

        internal void Ignore(PdfDictionary dictionary, params string[] keys)
        {
            if (!_ignored.TryGetValue(dictionary, out var set)) _ignored[dictionary] = set = new(StringComparer.Ordinal);
            set.UnionWith(keys);
        }

        /// <summary>
        /// Recomputes from the array's original elements on each call, so the last Filter call on
        /// an array decides its view.
        /// </summary>
        internal void Filter(PdfArray array, Func<PdfItem, bool> predicate) => _arrays[array] = array.Elements.Where(predicate).ToArray();
        /// <summary>
        /// True only for a filtered array whose view is empty. An empty array that was never
        /// filtered does not count as empty here.
        /// </summary>
        internal bool IsEmpty(PdfArray array) => _arrays.TryGetValue(array, out var items) && items.Length == 0;
        internal bool IsEmpty(PdfDictionary dictionary) => !Keys(dictionary).Any();
        internal bool ItemsAreStrings(PdfArray array) =>
            Items(array).All(item => PdfSignatureInspector.Resolve(item) is PdfString or PdfStringObject);
        /// <summary>
        /// Cuts a key to 80 characters and replaces control characters with '?' for display.
        /// </summary>
        internal static string Key(string key) => new(key.Take(80).Select(c => char.IsControl(c) ? '?' : c).ToArray());

        // A readable path from the root to the target, skipping parent links.
        internal static string PathTo(PdfItem root, PdfObject target)
        {
            var seen = new HashSet<PdfObject>();
            return Reach(root, "Root", 0) ?? "Root (unreachable object)";
            string? Reach(PdfItem? item, string path, int depth)
            {
                item = PdfSignatureInspector.Resolve(item);
                if (ReferenceEquals(item, target)) return path;
                if (depth > 128 || item is not PdfObject o || !seen.Add(o)) return null;
                if (item is PdfDictionary dictionary)
                    foreach (string key in dictionary.Elements.Keys.Order(StringComparer.Ordinal))
                    {
                        if (key is "/Parent" or "/P") continue;
                        if (Reach(dictionary.Elements[key], path + Key(key), depth + 1) is { } it) return it;
                    }
                else if (item is PdfArray array)
                    for (int index = 0; index < array.Elements.Count; index++)
                        if (Reach(array.Elements[index], path + "[" + index + "]", depth + 1) is { } it) return it;
                return null;
            }
        }

        /// <summary>
        /// The visible keys in ordinal order. A key is hidden when it is masked, when it is
        /// /Contents or /Resources on a registered page, or when it is /Length on a stream.
        /// </summary>
        private IEnumerable<string> Keys(PdfDictionary dictionary) =>
            dictionary.Elements.Keys.Where(key => (!_ignored.TryGetValue(dictionary, out var ignored) || !ignored.Contains(key)) &&
                !(PageContents.ContainsKey(dictionary) && key is "/Contents" or "/Resources") &&
                !(dictionary.Stream != null && key == "/Length")).Order(StringComparer.Ordinal);

        private PdfItem[] Items(PdfArray array) => _arrays.TryGetValue(array, out var items) ? items : array.Elements.ToArray();

        /// <summary>
        /// A short type label for messages. For example, a widget annotation reads "dictionary
        /// Type=/Annot Subtype=/Widget".
        /// </summary>
        private static string Kind(PdfItem? item)
        {
            item = PdfSignatureInspector.Resolve(item);
            if (item is PdfDictionary dictionary)
            {
                string value = dictionary.Stream == null ? "dictionary" : "stream";
                // A small set of well-known type names makes the kind readable.
                foreach (string key in new[] { "/Type", "/Subtype", "/FT" })
                {
                    if (PdfSignatureInspector.Resolve(dictionary.Elements[key]) is PdfName { Value: "/Widget" or "/Sig" or "/Btn" or "/OCG" or "/Annot" or "/Pages" or "/Image" or "/Page" or "/Text" or "/Form" or "/Font" or "/Catalog" or "/FreeText" or "/Tx" or "/Ch" } name)
                        value += " " + key[1..] + "=" + name.Value;
                }
                return value;
            }
            if (item is PdfArray array)
            {
                string first = array.Elements.Count > 0 && PdfSignatureInspector.Resolve(array.Elements[0]) is PdfDictionary firstDictionary
                    ? "; first " + Kind(firstDictionary) : "";
                return "array (count " + array.Elements.Count + first + ")";
            }
            return item is null or PdfNull ? "null" : item is PdfString or PdfStringObject ? "string" : item is PdfName ? "name" : item.GetType().Name;
        }

        /// <summary>
        /// Returns null when both masked views digest the same. Otherwise it descends only into
        /// branches whose digests differ and reports the first difference by path.
        /// </summary>
        internal string? Difference(Graph other, PdfItem? before, PdfItem? after, string path)
        {
            // Fingerprints use separate ignored-key tables but identical traversal and encoding;
            // matching roots are the common path.
            if (Digest(before).AsSpan().SequenceEqual(other.Digest(after))) return null;
            // Fingerprints prove inequality; display diagnosis must also recognize graph cycles.
            // A repeated (old,new) node comparison cannot encode any relation not already present.
            var seen = new HashSet<(PdfObject Before, PdfObject After)>();
            // Digests differed but the walk found nothing, which can happen when cycles were cut
            // short. That case becomes a parse-style failure instead of a false pass.
            return Reach(before, after, path, 0) ?? throw new InvalidDataException("Cyclic graph fingerprints differ without an identifiable structural difference.");

            string? Reach(PdfItem? oldItem, PdfItem? current, string at, int depth)
            {
                // Re-checking digests at each level keeps the search inside branches that really
                // differ.
                if (Digest(oldItem).AsSpan().SequenceEqual(other.Digest(current))) return null;
                oldItem = PdfSignatureInspector.Resolve(oldItem);
                current = PdfSignatureInspector.Resolve(current);
                if (depth > 128) return at + ": graph depth exceeds comparison limit.";
                // A pair of nodes already under comparison is not revisited, which ends cycles.
                if (oldItem is PdfObject old && current is PdfObject currentObject && !seen.Add((old, currentObject))) return null;
                if (oldItem is PdfDictionary dict1 && current is PdfDictionary dict2)
                {
                    var keys1 = Keys(dict1).ToHashSet(StringComparer.Ordinal);
                    var keys2 = other.Keys(dict2).ToHashSet(StringComparer.Ordinal);
                    foreach (string key in keys1.Union(keys2).Order(StringComparer.Ordinal))
                    {
                        string child = at + Key(key);
                        if (!keys1.Contains(key)) return child + ": added " + Kind(dict2.Elements[key]) + ".";
                        if (!keys2.Contains(key)) return child + ": removed " + Kind(dict1.Elements[key]) + ".";
                        string? detail = Reach(dict1.Elements[key], dict2.Elements[key], child, depth + 1);
                        if (detail != null) return detail;
                    }
                    // With equal visible keys, a difference in stream presence or in raw stream
                    // bytes is the remaining cause.
                    if (dict1.Stream is null != (dict2.Stream is null)) return at + ": stream kind differs.";
                    return dict1.Stream is null || dict2.Stream is null || dict1.Stream.Value.AsSpan().SequenceEqual(dict2.Stream.Value) ? null : at + ": raw bytes differ.";
                }
                if (oldItem is PdfArray array1 && current is PdfArray array2)
                {
                    var a = Items(array1); var b = other.Items(array2);
                    if (a.Length != b.Length)
                    {
                        int index = Math.Min(a.Length, b.Length);
                        // For example, "X: array count 2 → 3; [2] added dictionary." names the
                        // first surplus element.
                        return $"{at}: array count {a.Length} → {b.Length}; [{index}] " +
                            (a.Length < b.Length ? "added " + Kind(b[index]) : "removed " + Kind(a[index])) + ".";
                    }
                    for (int index = 0; index < a.Length; index++)
                    {
                        string? detail = Reach(a[index], b[index], at + "[" + index + "]", depth + 1);
                        if (detail != null) return detail;
                    }
                    return null;
                }

                // Leaves and mismatched kinds are reported by their labels.
                return at + ": " + (Kind(oldItem) == Kind(current) ? Kind(oldItem) + " differs." : Kind(oldItem) + " → " + Kind(current) + ".");
            }
        }

        /// <summary>
        /// Each call starts a new cycle set, but the per-object result cache is shared across
        /// calls.
        /// </summary>
        internal byte[] Digest(PdfItem? root) => Digest(root, 0, new());

        /// <summary>
        /// Masks /ProcSet and, when names are known, every category entry the content does not
        /// name. The changes are made in the given graph.
        /// </summary>
        internal static PdfDictionary? Resources(Graph graph, PdfPage value, HashSet<string>? contentNames)
        {
            if (Revision.Inherited(value, "/Resources") is not PdfDictionary resources) return null;
            graph.Ignore(resources, "/ProcSet");
            if (contentNames != null)
                foreach (var category in resources.Elements.Values.Select(PdfSignatureInspector.Resolve).OfType<PdfDictionary>())
                    graph.Ignore(category, category.Elements.Keys.Where(key => !contentNames.Contains(key)).ToArray());
            return resources;
        }

        /// <summary>
        /// Hashes the structure with length-prefixed tags, so different layouts cannot produce the
        /// same byte stream. Results are cached per object.
        /// </summary>
        private byte[] Digest(PdfItem? root, int depth, HashSet<PdfObject> visiting)
        {
            if (depth > 128) throw new InvalidDataException("PDF object graph is too deep.");
            root = PdfSignatureInspector.Resolve(root);
            // A cached object returns its stored hash at once.
            if (root is PdfObject cached && _hashes.TryGetValue(cached, out byte[]? cachedHash)) return cachedHash;
            // An object reached again while it is still being hashed contributes a fixed "cycle"
            // hash.
            if (root is PdfObject current && !visiting.Add(current)) return SHA256.HashData("cycle"u8);
            using var hash = IncrementalHash.CreateHash(HashAlgorithmName.SHA256);
            if (root is PdfDictionary dictionary)
            {
                Add("dict");
                byte[]? contentHash = null;
                if (dictionary.Stream is { } stream)
                {
                    // Revisions share unchanged streams at the same file position.
                    long position = dictionary.Reference?.Position ?? 0;
                    // Streams without a file position are hashed directly and are not stored in
                    // the shared table.
                    if (position <= 0 || !streamHashes.TryGetValue(position, out contentHash))
                    {
                        contentHash = SHA256.HashData(stream.Value);
                        if (position > 0) streamHashes[position] = contentHash;
                    }
                }
                // A page's content fingerprint stands in for its ignored /Contents and /Resources keys.
                if (PageContents.TryGetValue(dictionary, out var pageContents)) hash.AppendData(pageContents);
                // Keys are visited in the order Keys returns, so key order in the file does not
                // affect the hash.
                foreach (string key in Keys(dictionary))
                {
                    Add(key);
                    hash.AppendData(Digest(dictionary.Elements[key], depth + 1, visiting));
                }
                if (contentHash != null)
                {
                    Add("stream");
                    hash.AppendData(contentHash);
                }
                Add("end-dict");
            }
            else if (root is PdfArray array)
            {
                Add("array");
                foreach (var item in Items(array)) hash.AppendData(Digest(item, depth + 1, visiting));
                Add("end-array");
            }
            // Strings are hashed by value; other primitives by type and text.
            else if (root is PdfString text) Add("string:" + text.Value);
            else if (root is PdfStringObject text2) Add("string:" + text2.Value);
            else Add(root?.GetType().Name + ":" + root);
            byte[] result = hash.GetHashAndReset();
            if (root is PdfObject resultObject)
            {
                // The object leaves the cycle set before its result is cached.
                visiting.Remove(resultObject);
                _hashes[resultObject] = result;
            }
            return result;

            void Add(string value)
            {
                byte[] encoded = Encoding.UTF8.GetBytes(value);
                // A four-byte length comes before each UTF-8 value, so "ab" followed by "c" hashes
                // differently from "a" followed by "bc".
                hash.AppendData(BitConverter.GetBytes(encoded.Length)); hash.AppendData(encoded);
            }
        }
    }
}
