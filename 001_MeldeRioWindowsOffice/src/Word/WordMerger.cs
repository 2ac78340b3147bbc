/*
 * Merges a list of Word-family documents into one new .docx file. MergeAsync checks the arguments,
 * then on a background task copies each input into a temporary folder, converts any non-.docx
 * input through a conversion engine, and rewrites each copy with IsolateFormatting so that its
 * style ids carry a per-input prefix. The prepared copies then go either to an MsOfficeEngine
 * merge or to MergeChunks, which embeds each copy as an altChunk and builds section properties
 * through CopySection. Progress runs from 0 to 0.3 while inputs are prepared and from 0.3 to 1
 * while they are merged. RestoreSections rewrites the section properties of an already merged file
 * from the same prepared copies, matching sections in document order.
 */
using System.Collections.Concurrent;
using System.IO.Compression;
using System.Xml;
using System.Xml.Linq;
using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Jobs;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;

namespace MeldeRio.Windows.Office.Word;

public static class WordMerger
{
    /// <summary>
    /// Argument checks run before Task.Run, so bad arguments throw straight to the caller rather
    /// than from the returned task; the task's result is the full destination path.
    /// </summary>
    public static Task<string> MergeAsync(
        IReadOnlyList<string> inputs,
        string? output = null,
        WordMergeMode mode = WordMergeMode.NewSection,
        Action<double>? progress = null,
        CancellationToken ct = default,
        EngineLocator? engines = null)
    {
        ArgumentNullException.ThrowIfNull(inputs);
        // An empty list is reported as Unsupported rather than producing an empty document.
        if (inputs.Count == 0)
            throw new OfficeException(OfficeErrorKind.Unsupported);
        // Enum.IsDefined also rejects values cast from integers that match no declared member.
        if (!Enum.IsDefined(mode))
            throw new ArgumentOutOfRangeException(nameof(mode));
        // Full paths put inputs and output in the same form for the comparison below.
        string[] paths = inputs.Select(Path.GetFullPath).ToArray();
        // With no output given, the name is built beside the first input from "<first name>
        // (merged)" and ".docx" through OutputPath.Next.
        output = Path.GetFullPath(output ?? OutputPath.Next(
            Path.GetDirectoryName(paths[0])!,
            Path.GetFileNameWithoutExtension(paths[0]) + " (merged)",
            ".docx"));
        // An output equal to any input, compared case-insensitively, or not ending in .docx is
        // refused before any work starts.
        if (paths.Contains(output, StringComparer.OrdinalIgnoreCase) ||
            !output.EndsWith(".docx", StringComparison.OrdinalIgnoreCase))
            throw new OfficeException(OfficeErrorKind.Unsupported, output);
        string destination = output;
        return Task.Run(async () => {
            ct.ThrowIfCancellationRequested();
            // A locator is created, and later disposed, only when the caller supplied none; a
            // caller's locator is left open.
            var owned = engines is null ? new EngineLocator() : null;
            try
            {
                // Best can return null, in which case only .docx inputs can be accepted (see the
                // check below).
                IConversionEngine? engine = (engines ?? owned)!.Best(OfficeFamily.Word);
                string folder = OfficeTemp.Create();
                // Set only after the merge succeeds, so that a cleanup failure afterwards can
                // remove the finished output.
                bool merged = false;
                try
                {
                    var copies = new string[paths.Length];
                    progress?.Invoke(0);
                    for (int i = 0; i < paths.Length; i++)
                    {
                        ct.ThrowIfCancellationRequested();
                        // Copies are named by position, e.g. "0.docx", "1.docx", so inputs that
                        // share a file name cannot collide.
                        copies[i] = Path.Combine(folder, $"{i}.docx");
                        try
                        {
                            // Example: "Report.DOC" lowercases to ".doc", which is accepted but
                            // needs an engine to convert it.
                            string extension = Path.GetExtension(paths[i]).ToLowerInvariant();
                            if (extension is not (".docx" or ".doc" or ".rtf" or ".odt"))
                                throw new OfficeException(OfficeErrorKind.Unsupported, paths[i]);
                            if (extension != ".docx" && engine is null)
                                throw new OfficeException(OfficeErrorKind.EngineMissing, paths[i]);
                            // A .docx is copied straight to its final copy path; any other input
                            // is first copied as e.g. "2.odt", then converted into "2.docx".
                            string inputCopy = extension == ".docx"
                                ? copies[i]
                                : Path.Combine(folder, $"{i}{extension}");
                            // The source is held open with FileShare.Read while a .docx is
                            // validated and copied.
                            using (var source = new FileStream(paths[i],
                                FileMode.Open, FileAccess.Read, FileShare.Read))
                            {
                                if (extension == ".docx")
                                    OfficeInput.Validate(paths[i], OfficeFamily.Word);
                                // CreateNew throws if the file already exists instead of
                                // overwriting it.
                                using var copy = new FileStream(inputCopy,
                                    FileMode.CreateNew, FileAccess.Write, FileShare.None);
                                await source.CopyToAsync(copy, ct).ConfigureAwait(false);
                            }
                            if (extension != ".docx")
                                await engine!.ToOoxmlAsync(inputCopy, copies[i], ct)
                                    .ConfigureAwait(false);
                            using WordprocessingDocument parts =
                                WordprocessingDocument.Open(copies[i], isEditable: false);
                            // Opening the copy read-only and checking for a body rejects packages
                            // without a main document before they are rewritten.
                            if (parts.MainDocumentPart?.Document?.Body is null)
                                throw new InvalidDataException();
                        }
                        catch (Exception error)
                        {
                            // Every failure is tied to the input path through InputError;
                            // cancellation passes through unchanged.
                            throw InputError(error, paths[i]);
                        }
                        // IsolateFormatting has its own try so that its failures are also reported
                        // against the input.
                        try { IsolateFormatting(copies[i], i); }
                        catch (Exception error) { throw InputError(error, paths[i]); }
                        // Preparation fills the first 30%: with 4 inputs, finishing the second
                        // reports 0.3 * 2 / 4 = 0.15.
                        progress?.Invoke(0.3 * (i + 1) / paths.Length);
                    }
                    ct.ThrowIfCancellationRequested();
                    // The merge phase maps its own 0–1 progress onto 0.3–1, e.g. 0.5 becomes 0.65.
                    if (engine is MsOfficeEngine ms)
                        await ms.MergeWordAsync(paths, copies, destination, mode,
                            value => progress?.Invoke(0.3 + 0.7 * value), ct)
                            .ConfigureAwait(false);
                    else
                        MergeChunks(copies, destination, mode,
                            value => progress?.Invoke(0.3 + 0.7 * value), ct);
                    merged = true;
                    return destination;
                }
                finally
                {
                    // The temporary folder is deleted on success and failure alike. If deleting
                    // throws after a successful merge, the output is deleted and the delete error
                    // propagates instead of the path.
                    try
                    {
                        OfficeTemp.Delete(folder);
                    }
                    catch
                    {
                        if (merged)
                            File.Delete(destination);
                        throw;
                    }
                }
            }
            finally
            {
                // The locator is disposed only after the temporary folder has been handled.
                owned?.Dispose();
            }
        }, ct);
    }

    /// <summary>
    /// Maps a failure on one input to an OfficeException carrying that input's path and the
    /// original error as inner exception. The listed parse, package, COM, argument and missing-key
    /// errors count as Damaged; any other error is classified by OfficeErrors.Classify.
    /// </summary>
    static Exception InputError(Exception error, string input)
    {
        if (error is OperationCanceledException)
            return error;
        bool damaged = error is EndOfStreamException or XmlException or
            OpenXmlPackageException or FileFormatException or
            System.Runtime.InteropServices.COMException or
            ArgumentException or KeyNotFoundException;
        return new OfficeException(damaged ? OfficeErrorKind.Damaged : OfficeErrors.Classify(error), input, error);
    }

    /// <summary>
    /// Builds the output as a new package in which each copy is embedded whole as an altChunk with
    /// MatchSource set. In NewSection mode, every input brings its own final section, so pages and
    /// headers restart per input; in PageBreak mode, the chunks are separated by page breaks and
    /// the whole document ends with the first input's first section.
    /// </summary>
    static void MergeChunks(
        string[] copies,
        string output,
        WordMergeMode mode,
        Action<double> progress,
        CancellationToken ct)
    {
        bool created = false;
        try
        {
            // CreateNew throws if the output already exists, so an existing file is never
            // replaced.
            using (var stream = new FileStream(output, FileMode.CreateNew,
                FileAccess.ReadWrite, FileShare.None))
            {
                // Set only once this method has created the file, so the catch below deletes only
                // what it wrote.
                created = true;
                using WordprocessingDocument merged =
                    WordprocessingDocument.Create(stream, WordprocessingDocumentType.Document);
                MainDocumentPart mainPart = merged.AddMainDocumentPart();
                var mergedBody = new Body();
                mainPart.Document = new(mergedBody);
                SectionProperties? firstSection = null;
                for (int i = 0; i < copies.Length; i++)
                {
                    ct.ThrowIfCancellationRequested();
                    // The copy is opened editable; its section edits are saved when source is
                    // disposed, which is why the chunk is read from disk only after this block
                    // ends.
                    using (WordprocessingDocument source = WordprocessingDocument.Open(copies[i], isEditable: true))
                    {
                        MainDocumentPart sourcePart = source.MainDocumentPart!;
                        // Style ids were already prefixed per input, so copying styles into the
                        // merged part does not merge two inputs' styles under one id.
                        CopyStyles(sourcePart, mainPart);
                        Body sourceBody = sourcePart.Document!.Body!;
                        // PageBreak uses the copy's first section anywhere in the body; NewSection
                        // uses the body-level final section. Either falls back to an empty
                        // SectionProperties.
                        SectionProperties section = (mode == WordMergeMode.PageBreak
                            ? Sections(sourceBody).FirstOrDefault()
                            : sourceBody.Elements<SectionProperties>().LastOrDefault())
                            ?? new SectionProperties();
                        // NewSection copies a section for every input, PageBreak only for the
                        // first; the copy gets its headers and footers and a NextPage type so it
                        // starts on a new page.
                        if (mode == WordMergeMode.NewSection || i == 0)
                        {
                            SectionProperties copied = CopySection(sourcePart, mainPart, section);
                            copied.GetFirstChild<SectionType>()?.Remove();
                            copied.AddChild(new SectionType { Val = SectionMarkValues.NextPage }, throwOnError: true);
                            // Only used in PageBreak mode, where it becomes the document's final
                            // section.
                            firstSection ??= copied;
                            if (mode == WordMergeMode.NewSection)
                            {
                                // The last input's section becomes the body's final sectPr;
                                // earlier ones go into an empty paragraph's properties, which ends
                                // a section at that point.
                                mergedBody.Append(
                                    i == copies.Length - 1
                                        ? copied
                                        : new Paragraph(new ParagraphProperties(copied)));
                            }
                        }
                        // All section breaks are stripped from the copy, paragraph-level ones
                        // turned into page breaks, so the chunk carries no sections of its own.
                        if (mode == WordMergeMode.PageBreak)
                        {
                            RemoveSections(sourceBody);
                        }
                        else if (section.Parent is not null)
                        {
                            section.Remove();
                        }
                    }
                    // Each copy gets its own import part, referenced by the relationship id below.
                    AlternativeFormatImportPart part = mainPart.AddAlternativeFormatImportPart(
                        AlternativeFormatImportPartType.WordprocessingML);
                    using (var chunk = File.OpenRead(copies[i]))
                        part.FeedData(chunk);
                    AltChunk chunkRef = new()
                    {
                        Id = mainPart.GetIdOfPart(part),
                        AltChunkProperties = new(new MatchSource { Val = true })
                    };
                    if (mode == WordMergeMode.NewSection)
                    {
                        // LastChild is the section just appended for this input. With 3 inputs the
                        // body becomes chunk0, paragraph(section0), chunk1, paragraph(section1),
                        // chunk2, section2.
                        mergedBody.InsertBefore(chunkRef, mergedBody.LastChild);
                    }
                    else
                    {
                        // A page-break paragraph precedes every chunk except the first.
                        if (i > 0)
                        {
                            mergedBody.Append(new Paragraph(new Run(new Break {
                                Type = BreakValues.Page })));
                        }
                        mergedBody.Append(chunkRef);
                    }
                    progress((double)(i + 1) / copies.Length);
                }
                // The first input set firstSection, so the merged body ends with that input's
                // first section.
                if (mode == WordMergeMode.PageBreak)
                    mergedBody.Append(firstSection!);
                // Cancellation is checked before the package is disposed and saved, and again
                // after; either throw lands in the catch, which deletes the output.
                ct.ThrowIfCancellationRequested();
            }
            ct.ThrowIfCancellationRequested();
        }
        catch
        {
            if (created)
                File.Delete(output);
            throw;
        }
    }

    /// <summary>
    /// Returns a clone of a source section whose header and footer references point at parts added
    /// to the target. For each of Default, First and Even, it takes the last reference of that type
    /// among this section and every section before it, as a section without its own reference
    /// inherits one from earlier sections. A type found nowhere gets a new empty header or footer,
    /// so every copied section references all three types explicitly.
    /// </summary>
    internal static SectionProperties CopySection(
        MainDocumentPart source,
        MainDocumentPart target,
        SectionProperties section)
    {
        SectionProperties copy = (SectionProperties)section.CloneNode(true);
        // Sections in document order up to and including this one; for a section not in the body,
        // such as a fresh fallback, TakeWhile keeps every section and then appends it.
        SectionProperties[] preceding = Sections(source.Document!.Body!)
            .TakeWhile(s => s != section)
            .Append(section)
            .ToArray();
        copy.RemoveAllChildren<HeaderReference>();
        copy.RemoveAllChildren<FooterReference>();
        // True when evenAndOddHeaders is present and its val is not false; an element with no val
        // counts as on.
        bool differentPages = source.DocumentSettingsPart?.Settings?.GetFirstChild<EvenAndOddHeaders>()?
                .Val?.Value != false &&
            source.DocumentSettingsPart?.Settings?.GetFirstChild<EvenAndOddHeaders>() is not null;
        if (differentPages)
        {
            // This only adds the setting to the target; nothing here removes it once another input
            // has turned it on.
            DocumentSettingsPart settingsPart = target.DocumentSettingsPart ?? target.AddNewPart<DocumentSettingsPart>();
            settingsPart.Settings ??= new();
            if (settingsPart.Settings.GetFirstChild<EvenAndOddHeaders>() is null)
                settingsPart.Settings.AddChild(new EvenAndOddHeaders(), throwOnError: true);
        }
        var references = new List<OpenXmlElement>();
        foreach (HeaderFooterValues type in new[] { HeaderFooterValues.Default, HeaderFooterValues.First, HeaderFooterValues.Even })
        {
            // Without even/odd pages in the source, the Even slot is filled from the Default
            // header, so even pages match odd ones if the merged document enables the setting.
            HeaderFooterValues sourceType = type == HeaderFooterValues.Even && !differentPages
                ? HeaderFooterValues.Default
                : type;
            HeaderReference? header = preceding.SelectMany(s => s.Elements<HeaderReference>())
                .LastOrDefault(r => r.Type is { Value: var value } && value == sourceType);
            FooterReference? footer = preceding.SelectMany(s => s.Elements<FooterReference>())
                .LastOrDefault(r => r.Type is { Value: var value } && value == sourceType);
            HeaderPart headerPart = header is null
                ? target.AddNewPart<HeaderPart>()
                : target.AddPart((HeaderPart)source.GetPartById(header.Id!));
            FooterPart footerPart = footer is null
                ? target.AddNewPart<FooterPart>()
                : target.AddPart((FooterPart)source.GetPartById(footer.Id!));
            if (header is null)
                headerPart.Header = new Header(new Paragraph());
            if (footer is null)
                footerPart.Footer = new Footer(new Paragraph());
            references.Add(new HeaderReference { Type = type, Id = target.GetIdOfPart(headerPart) });
            references.Add(new FooterReference { Type = type, Id = target.GetIdOfPart(footerPart) });
        }
        // Reversing and then prepending places the references at the front of the section in list
        // order: Default header, Default footer, First header, and so on.
        foreach (OpenXmlElement reference in references.AsEnumerable().Reverse())
            copy.PrependChild(reference);
        return copy;
    }

    /// <summary>
    /// Rewrites one prepared copy in place so its formatting cannot clash with other inputs in the
    /// merge. It checks that header and footer references resolve to the right part types, makes
    /// sure a default paragraph style exists, prefixes every style id and name, folds document
    /// defaults into root styles, pins unstyled paragraphs and tables to the previous default
    /// styles, rewrites style references in every reachable part, and gives each abstract numbering
    /// a new nsid.
    /// </summary>
    internal static void IsolateFormatting(string path, int index)
    {
        using WordprocessingDocument document = WordprocessingDocument.Open(path, isEditable: true);
        MainDocumentPart part = document.MainDocumentPart!;
        SectionProperties[] sections = Sections(part.Document!.Body!);
        foreach (SectionProperties section in sections)
        {
            foreach (HeaderReference reference in section.Elements<HeaderReference>())
            {
                // A reference that resolves to some other kind of part is rejected as invalid
                // data.
                if (part.GetPartById(reference.Id!) is not HeaderPart)
                    throw new InvalidDataException();
            }
            foreach (FooterReference reference in section.Elements<FooterReference>())
            {
                if (part.GetPartById(reference.Id!) is not FooterPart)
                    throw new InvalidDataException();
            }
        }
        StyleDefinitionsPart stylesPart = part.StyleDefinitionsPart
            ?? part.AddNewPart<StyleDefinitionsPart>();
        Styles styles = stylesPart.Styles ??= new Styles();
        // Without a default paragraph style, an empty one named GalmelinDefault is added, with
        // underscores appended until the id is unused, e.g. "GalmelinDefault_".
        if (!styles.Elements<Style>().Any(s => s.Type?.Value == StyleValues.Paragraph && s.Default?.Value == true))
        {
            var id = "GalmelinDefault";
            while (styles.Elements<Style>().Any(s => s.StyleId == id))
                id += "_";
            styles.Append(new Style(
                new StyleName { Val = id })
            { Type = StyleValues.Paragraph, StyleId = id, Default = true });
        }
        // Index 0 gives "CB1_", so style "Heading1" becomes "CB1_Heading1".
        var prefix = $"CB{index + 1}_";
        // Maps old ids to prefixed ids; ToDictionary throws ArgumentException on duplicate style
        // ids, which InputError reports as Damaged.
        Dictionary<string, string> identity = styles.Elements<Style>()
            .Where(s => s.StyleId is not null)
            .ToDictionary(s => s.StyleId!.Value!, s => prefix + s.StyleId!.Value);
        DocDefaults? defaults = styles.GetFirstChild<DocDefaults>();
        // Read before renaming, so these hold the old ids, which the reference pass below then
        // renames.
        string? defaultParagraphStyle = styles.Elements<Style>()
            .FirstOrDefault(s => s.Type?.Value == StyleValues.Paragraph &&
                s.Default?.Value == true)?.StyleId?.Value;
        string? defaultTableStyle = styles.Elements<Style>()
            .FirstOrDefault(s => s.Type?.Value == StyleValues.Table &&
                s.Default?.Value == true)?.StyleId?.Value;
        foreach (Style style in styles.Elements<Style>())
        {
            if (style.StyleId is not null)
            {
                style.StyleId = identity[style.StyleId!];
                // Renamed styles are marked custom and lose their aliases, so they present only
                // under their prefixed names.
                style.CustomStyle = true;
                StyleName? name = style.GetFirstChild<StyleName>();
                if (name is not null)
                    name.Val = prefix + name.Val;
                style.GetFirstChild<Aliases>()?.Remove();
                // Only root styles take the document defaults, and only for properties they do not
                // set, so inherited formatting survives in a merged document with other defaults.
                if (style.BasedOn is null)
                {
                    AddDefaults(defaults?.GetFirstChild<ParagraphPropertiesDefault>()?
                        .ParagraphPropertiesBaseStyle,
                        style.StyleParagraphProperties ??= new());
                    AddDefaults(defaults?.GetFirstChild<RunPropertiesDefault>()?
                        .RunPropertiesBaseStyle,
                        style.StyleRunProperties ??= new());
                }
            }
        }
        foreach (OpenXmlPartRootElement root in Roots(part))
        {
            // Runs before the reference rewrite in the same root, so the old default id written
            // here is renamed a few lines later.
            foreach (Paragraph paragraph in root.Descendants<Paragraph>()
                .Where(p => p.ParagraphProperties?.ParagraphStyleId is null))
            {
                // Word leaves unstyled content on Normal, not the document default.
                if (defaultParagraphStyle is not null)
                    (paragraph.ParagraphProperties ??= new()).ParagraphStyleId = new() { Val = defaultParagraphStyle };
            }
            // Tables without a style get the default table style; an existing TableStyle is kept.
            foreach (Table table in root.Descendants<Table>())
            {
                if (defaultTableStyle is null)
                    continue;
                TableProperties properties = table.GetFirstChild<TableProperties>() ??
                    table.PrependChild(new TableProperties());
                properties.TableStyle ??= new() { Val = defaultTableStyle };
            }
            // Every element that names a style in its val attribute is rewritten; values with no
            // entry in the map are left as they are.
            foreach (OpenXmlElement element in root.Descendants().Where(e =>
                e is ParagraphStyleId or RunStyle or TableStyle or BasedOn or
                    NextParagraphStyle or LinkedStyle or StyleLink or NumberingStyleLink or
                    ParagraphStyleIdInLevel))
            {
                if (element.GetAttribute("val", element.NamespaceUri) is { Value: string value } attribute &&
                    identity.TryGetValue(value, out string? renamed))
                {
                    element.SetAttribute(new OpenXmlAttribute("w", "val", element.NamespaceUri, renamed));
                }
            }
        }
        // Each abstract numbering gets the first 8 hex digits of a new GUID, uppercased, so list
        // definitions from different inputs carry distinct nsids.
        if (part.NumberingDefinitionsPart?.Numbering is Numbering numbering)
        {
            foreach (AbstractNum abstractNum in numbering.Elements<AbstractNum>())
            {
                abstractNum.GetFirstChild<Nsid>()?.Remove();
                abstractNum.AddChild(new Nsid
                {
                    Val = Guid.NewGuid().ToString("N")[..8].ToUpperInvariant()
                }, throwOnError: true);
            }
        }
    }

    /// <summary>
    /// Copies each default child into the target only when the target has no child with the same
    /// local name and namespace, so the target's own values win. Example: defaults with rFonts and
    /// sz applied to a style with sz add only rFonts.
    /// </summary>
    static void AddDefaults(OpenXmlCompositeElement? defaults, OpenXmlCompositeElement target)
    {
        if (defaults is null)
            return;
        foreach (OpenXmlElement child in defaults.ChildElements)
        {
            if (!target.ChildElements.Any(e => e.LocalName == child.LocalName &&
                e.NamespaceUri == child.NamespaceUri))
            {
                target.AddChild(child.CloneNode(true), throwOnError: true);
            }
        }
    }

    /// <summary>
    /// Walks the part graph depth-first from the container, yielding each reachable part's root
    /// element once even when parts are shared. The seen set belongs to the returned sequence, so
    /// enumerating it a second time yields only the container's own root.
    /// </summary>
    static IEnumerable<OpenXmlPartRootElement> Roots(OpenXmlPartContainer container)
    {
        var seen = new HashSet<OpenXmlPart>();
        return Traverse(container);

        IEnumerable<OpenXmlPartRootElement> Traverse(OpenXmlPartContainer parent)
        {
            if (parent is OpenXmlPart current && current.RootElement is { } root)
                yield return root;
            foreach (var relationship in parent.Parts)
            {
                if (seen.Add(relationship.OpenXmlPart))
                    foreach (OpenXmlPartRootElement child in Traverse(relationship.OpenXmlPart))
                        yield return child;
            }
        }
    }

    /// <summary>
    /// With no styles part in the target, the source's whole part is added; otherwise styles with
    /// unseen ids are appended with Default cleared, so the target keeps its first default per
    /// type.
    /// </summary>
    static void CopyStyles(MainDocumentPart source, MainDocumentPart target)
    {
        Styles? styles = source.StyleDefinitionsPart?.Styles;
        if (styles is null)
            return;
        if (target.StyleDefinitionsPart is null)
        {
            target.AddPart(source.StyleDefinitionsPart!);
            return;
        }
        foreach (Style style in styles.Elements<Style>())
        {
            if (!target.StyleDefinitionsPart.Styles!.Elements<Style>()
                .Any(s => s.StyleId == style.StyleId))
            {
                var copy = (Style)style.CloneNode(true);
                copy.Default = null;
                target.StyleDefinitionsPart.Styles!.Append(copy);
            }
        }
    }

    /// <summary>
    /// Section breaks in document order: the body-level final section and those in paragraph
    /// properties; any nested deeper is skipped.
    /// </summary>
    static SectionProperties[] Sections(Body body) => body.Descendants<SectionProperties>()
        .Where(s => s.Parent is Body or ParagraphProperties)
        .ToArray();

    /// <summary>
    /// Sections is materialized before removing, so the removals do not disturb the loop. A
    /// paragraph-level break becomes a page break at that paragraph's end; the body-level section
    /// is removed without replacement.
    /// </summary>
    static void RemoveSections(Body body)
    {
        foreach (SectionProperties section in Sections(body))
        {
            if (section.Parent is ParagraphProperties { Parent: Paragraph paragraph })
            {
                paragraph.Append(new Run(new Break { Type = BreakValues.Page }));
            }
            section.Remove();
        }
    }

    /// <summary>
    /// Replaces the sections of an already merged output with sections rebuilt from the prepared
    /// copies by CopySection. In NewSection mode the copies' sections, taken in order, replace the
    /// output's sections one for one, and any count mismatch is reported as Damaged; e.g. copies
    /// with 2 and 1 sections need exactly 3 sections in the output. In PageBreak mode only the
    /// first copy is read: all sections are removed and its first section is appended as the final
    /// one.
    /// </summary>
    internal static void RestoreSections(
        string[] copies,
        string output,
        WordMergeMode mode,
        Action checkStopped)
    {
        using WordprocessingDocument document = WordprocessingDocument.Open(output, true);
        MainDocumentPart mergedPart = document.MainDocumentPart!;
        Body mergedBody = mergedPart.Document!.Body!;
        SectionProperties[] restorable = Sections(mergedBody);
        int used = 0;
        for (int i = 0; i < copies.Length; i++)
        {
            checkStopped();
            using WordprocessingDocument chunk = WordprocessingDocument.Open(copies[i], false);
            MainDocumentPart chunkPart = chunk.MainDocumentPart!;
            CopyStyles(chunkPart, mergedPart);
            SectionProperties[] sections = Sections(chunkPart.Document!.Body!);
            if (sections.Length == 0)
            {
                // A copy without sections still contributes one empty section, so it still
                // consumes one output section.
                sections = [new SectionProperties()];
            }
            if (mode == WordMergeMode.PageBreak)
            {
                SectionProperties copied = CopySection(chunkPart, mergedPart, sections[0]);
                RemoveSections(mergedBody);
                mergedBody.Append(copied);
                // Returns after the first copy, so later copies are not read and the final count
                // check is skipped.
                return;
            }
            for (int j = 0; j < sections.Length; j++)
            {
                if (used >= restorable.Length)
                    throw new OfficeException(OfficeErrorKind.Damaged, output);
                SectionProperties copied = CopySection(chunkPart, mergedPart, sections[j]);
                // Each input after the first starts its first section on a new page.
                if (i > 0 && j == 0)
                {
                    copied.GetFirstChild<SectionType>()?.Remove();
                    copied.AddChild(new SectionType { Val = SectionMarkValues.NextPage }, throwOnError: true);
                }
                SectionProperties target = restorable[used++];
                target.Parent!.ReplaceChild(copied, target);
            }
        }
        if (used != restorable.Length)
            throw new OfficeException(OfficeErrorKind.Damaged, output);
        checkStopped();
    }
}
