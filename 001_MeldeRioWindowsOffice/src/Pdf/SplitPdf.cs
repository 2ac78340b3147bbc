/*
 * Splits a PDF into several output files and provides helpers that edit PdfSharp document
 * structure. SplitAsync validates the options through CountOutputs, then builds one zero-based
 * page group per output: single pages, consecutive blocks of N pages, or comma-separated ranges.
 * It names each group from the input file name, passes it to the editor for extraction, and
 * reports progress as a fraction. PdfStructure detects filled signature fields, prunes outlines
 * and form fields tied to removed pages, rebuilds page labels for a new page order, and copies
 * outline trees onto mapped pages.
 */
using MeldeRio.Windows.Office.Jobs;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Advanced;

namespace MeldeRio.Windows.Office.Pdf;

public sealed record SplitPdfOptions
{
    public SplitPdfMode Mode { get; init; } = SplitPdfMode.EachPage;
    /// <summary>
    /// Pages per output file; only EveryN reads it, and Validate checks it only in that mode.
    /// </summary>
    public int N { get; init; } = 1;
    /// <summary>
    /// Comma-separated groups, one output file per group, each parsed by PageRanges against the
    /// page count.
    /// </summary>
    public string? Ranges { get; init; }
    public string? Password { get; init; }
}

public static class PdfSplitter
{
    public static int CountOutputs(int pageCount, SplitPdfOptions options)
    {
        Validate(pageCount, options);
        // EveryN rounds up, so 10 pages with N = 3 gives 9 / 3 + 1 = 4 files: 3, 3, 3 and 1 pages.
        return options.Mode switch
        {
            SplitPdfMode.EveryN => (pageCount - 1) / options.N + 1,
            SplitPdfMode.EachPage => pageCount,
            _ => RangeGroups(pageCount, options).Length
        };
    }

    public static async Task SplitAsync(string input, Func<string, string> outputPath,
        SplitPdfOptions? options = null, Action<double>? progress = null, CancellationToken token = default)
    {
        options ??= new SplitPdfOptions();
        token.ThrowIfCancellationRequested();
        using var editor = PdfPageEditor.Open(input, options.Password);
        var count = editor.Pages.Count;
        var outputCount = CountOutputs(count, options);
        // In Ranges mode each output takes its pages from a parsed group, and the start counter
        // below goes unused.
        var ranges = options.Mode == SplitPdfMode.Ranges ? RangeGroups(count, options) : null;
        var start = 0;
        progress?.Invoke(0);
        for (var index = 0; index < outputCount; index++)
        {
            token.ThrowIfCancellationRequested();
            // Otherwise take consecutive pages from start, capped by the pages left, so the last
            // EveryN block may be short.
            var pages = ranges?[index] ?? Enumerable.Range(start,
                Math.Min(options.Mode == SplitPdfMode.EachPage ? 1 : options.N, count - start)).ToArray();
            var name = OutputName(input, pages, options.Mode == SplitPdfMode.EachPage, count);
            await editor.ExtractAsync(pages, outputPath(name), token).ConfigureAwait(false);
            // Advancing start by the group's real length keeps the next block contiguous with this
            // one.
            start += pages.Length;
            progress?.Invoke((index + 1d) / outputCount);
        }
        token.ThrowIfCancellationRequested();
    }

    private static string OutputName(string input, int[] pages, bool eachPage, int pageCount)
    {
        // Single-page mode zero-pads to at least three digits, or to the digit count of the page
        // total. For example, page 7 of 1200 becomes "p0007", which keeps the names in sort order.
        // Other groups show one-based first and last page, e.g. "report (3-7).pdf".
        var suffix = eachPage
            ? "p" + (pages[0] + 1).ToString(new string('0',
                Math.Max(3, pageCount.ToString(System.Globalization.CultureInfo.InvariantCulture).Length)),
                System.Globalization.CultureInfo.InvariantCulture)
            : pages.Length == 1 ? (pages[0] + 1).ToString(System.Globalization.CultureInfo.InvariantCulture)
                : $"{pages[0] + 1}-{pages[^1] + 1}";
        return Path.GetFileNameWithoutExtension(input) + " (" + suffix + ").pdf";
    }

    /// <summary>
    /// A null Ranges becomes one empty group string, which is still handed to PageRanges.Parse.
    /// </summary>
    private static int[][] RangeGroups(int count, SplitPdfOptions options) => (options.Ranges ?? "").Split(',')
        .Select(group => PageRanges.Parse(group, count).ToArray()).ToArray();

    private static void Validate(int pageCount, SplitPdfOptions options)
    {
        ArgumentNullException.ThrowIfNull(options);
        // EachPage and Ranges ignore N, so only EveryN rejects a value below one.
        if (pageCount < 1 || !Enum.IsDefined(options.Mode) ||
            (options.Mode == SplitPdfMode.EveryN && options.N < 1))
            throw new OfficeException(OfficeErrorKind.Unsupported, message:
                "Choose a positive number of pages per file and a valid split mode.");
    }
}

internal static class PdfStructure
{
    /// <summary>
    /// Follows one indirect reference to its object; any other item is returned as is.
    /// </summary>
    internal static PdfItem Resolve(PdfItem item) => item is PdfReference reference ? reference.Value : item;

    /// <summary>
    /// Walks the AcroForm field tree depth-first. The seen set skips fields already visited, which
    /// stops cycles and repeated visits.
    /// </summary>
    private static bool HasSignatures(PdfArray? fields, string inheritedType, ref HashSet<PdfDictionary> seen)
    {
        if (fields is null) return false;
        foreach (var item in fields)
        {
            if (Resolve(item) is not PdfDictionary field || !seen.Add(field)) continue;
            var fieldType = field.Elements.GetName("/FT");
            // A field without its own /FT inherits the type from its parent, so a /Sig parent's
            // widget kids count as signature fields.
            if (fieldType.Length == 0) fieldType = inheritedType;
            // Only a signature field with a present, non-null /V value counts; empty signature
            // fields return false.
            if (fieldType == "/Sig" && Resolve(field.Elements["/V"]) is not null
                and not PdfNull) return true;
            if (HasSignatures(field.Elements.GetArray("/Kids"), fieldType, ref seen)) return true;
        }
        return false;
    }

    internal static bool HasSignatures(PdfDocument document)
    {
        var seen = new HashSet<PdfDictionary>();
        return HasSignatures(document.Internals.Catalog.Elements.GetDictionary("/AcroForm")
            ?.Elements.GetArray("/Fields"), "", ref seen);
    }

    internal static void Prune(PdfDocument document, PdfPage[] originals,
        HashSet<PdfPage> retained)
    {
        PruneOutlines(document.Outlines);
        // Annotations of removed pages are collected as dictionaries because a merged field and
        // widget is the same dictionary as the field entry.
        var deletedWidgets = originals
            .Where(page => !retained.Contains(page))
            .SelectMany(page => page.Elements.GetArray("/Annots")?.Elements.Select(Resolve)
                ?? Enumerable.Empty<PdfItem>())
            .OfType<PdfDictionary>()
            .ToHashSet();
        var deletedPages = originals.Where(page => !retained.Contains(page))
            .Select(page => page.Reference)
            .ToHashSet();
        var seen = new HashSet<PdfDictionary>();
        PruneFields(document.Internals.Catalog.Elements.GetDictionary("/AcroForm")
            ?.Elements.GetArray("/Fields"));

        void PruneOutlines(PdfOutlineCollection outlines)
        {
            // Iterates backwards so that removals and inserted children do not shift entries still
            // to be visited. Children are pruned first, so any promoted children are already
            // clean.
            for (var index = outlines.Count - 1; index >= 0; index--)
            {
                var outline = outlines[index];
                PruneOutlines(outline.Outlines);
                if (outline.DestinationPage is { } page && !retained.Contains(page))
                {
                    var children = outline.Outlines.ToArray();
                    outline.Outlines.Clear();
                    outlines.RemoveAt(index);
                    // The removed outline's children are inserted at its position in their
                    // original order, using Add when that position is the end of the list.
                    for (var child = 0; child < children.Length; child++)
                        if (index + child == outlines.Count) outlines.Add(children[child]);
                        else outlines.Insert(index + child, children[child]);
                }
            }
        }

        void PruneFields(PdfArray? fields)
        {
            if (fields is null) return;
            for (var index = fields.Elements.Count - 1; index >= 0; index--)
            {
                if (Resolve(fields.Elements[index]) is not PdfDictionary field || !seen.Add(field)) continue;
                var kids = field.Elements.GetArray("/Kids");
                PruneFields(kids);
                // A field goes if it is a widget of a removed page or its /P refers to one. A
                // parent whose /Kids became empty after recursion is removed as well.
                var deleted = deletedWidgets.Contains(field) || deletedPages.Contains(field.Elements.GetReference("/P"));
                if (deleted || (kids is not null && kids.Elements.Count == 0))
                    fields.Elements.RemoveAt(index);
            }
        }
    }

    internal static void RemapLabels(PdfDocument document, int originalCount, PageSlot[] slots, string source)
    {
        var catalog = document.Internals.Catalog;
        var labels = catalog.Elements.GetDictionary("/PageLabels");
        if (labels is null) return;
        var nums = labels.Elements.GetArray("/Nums");
        // A missing or odd-length /Nums cannot be read as index and dictionary pairs, so the
        // labels are dropped entirely.
        if (nums is null || nums.Elements.Count % 2 != 0)
        { catalog.Elements.Remove("/PageLabels"); return; }
        var originalRanges = new SortedDictionary<int, PdfDictionary>();
        for (var i = 0; i < nums.Elements.Count; i += 2)
        {
            var index = nums.Elements.GetInteger(i);
            // Start indices outside the original page range and entries that are not dictionaries
            // are skipped.
            if (index < 0 || index >= originalCount || Resolve(nums.Elements[i + 1]) is not PdfDictionary dict)
                continue;
            originalRanges[index] = dict;
        }
        var output = new PdfArray(document);
        for (var targetIndex = 0; targetIndex < slots.Length; targetIndex++)
        {
            var slot = slots[targetIndex];
            var label = new PdfDictionary(document);
            // Finds the label range covering the slot's source page. If none exists, the default
            // pair has a null Value, which leads to the decimal fallback.
            var inherited = originalRanges.LastOrDefault(pair => pair.Key <= slot.SourceIndex);
            if (string.Equals(source, slot.Source, StringComparison.OrdinalIgnoreCase) && inherited.Value is { } style)
            {
                foreach (var key in new[] { "/S", "/P" })
                    if (style.Elements[key] is PdfItem item) label.Elements[key] = item.Clone();
                // The start number shifts by the page's offset into its range. For example, a
                // range at index 4 with /St 1 and source page 6 gives /St 3.
                if (style.Elements.ContainsKey("/S"))
                    label.Elements.SetInteger("/St", (style.Elements.ContainsKey("/St")
                        ? style.Elements.GetInteger("/St") : 1) + slot.SourceIndex - inherited.Key);
            }
            else
            {
                // Pages from another source, or pages without a range, are numbered by their
                // position in the output.
                label.Elements.SetName("/S", "/D");
                label.Elements.SetInteger("/St", targetIndex + 1);
            }
            output.Elements.Add(new PdfInteger(targetIndex));
            output.Elements.Add(label);
        }
        // Writes one label entry per output page and replaces the old /PageLabels dictionary with
        // a new one holding only /Nums.
        catalog.Elements["/PageLabels"] = new PdfDictionary(document) { Elements = { ["/Nums"] = output } };
    }

    internal static void CopyOutlines(PdfOutlineCollection source, PdfOutlineCollection target,
        IReadOnlyDictionary<PdfObjectID, PdfPage> pages, PdfPage fallback)
    {
        foreach (var outline in source)
        {
            var destination = outline.DestinationPage;
            // Destinations not found by object ID fall back to the parent's mapped page, and at
            // top level to the given fallback.
            var mapped = destination is not null && pages.TryGetValue(destination.Internals.ObjectID, out var page)
                ? page : fallback;
            var copy = target.Add(outline.Title, mapped, outline.Opened, outline.Style);
            copy.PageDestinationType = outline.PageDestinationType;
            copy.Left = outline.Left;
            copy.Top = outline.Top;
            copy.Right = outline.Right;
            copy.Bottom = outline.Bottom;
            copy.Zoom = outline.Zoom;
            copy.TextColor = outline.TextColor;
            CopyOutlines(outline.Outlines, copy.Outlines, pages, mapped);
        }
    }
}
