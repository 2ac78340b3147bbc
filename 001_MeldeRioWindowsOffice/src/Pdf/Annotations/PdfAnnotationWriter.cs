/*
 * Converts mark records into PDF annotation dictionaries on a page and back again. Each annotation
 * gets a form XObject as its normal appearance. Add, Remove, List and Flatten all find annotations
 * through Owned, which only matches entries whose /T equals Author and whose /NM is not blank. Add
 * freezes the mark, writes keys shared by all subtypes and then subtype-specific keys, builds the
 * appearance, and appends a reference to /Annots. Flatten paints each selected appearance into the
 * page content and then deletes the annotation through Remove. Read reverses Add's encoding,
 * including the /RD insets and the font size in /DA.
 */
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Text;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using MeldeRio.Windows.Office.Fonts;

namespace MeldeRio.Windows.Office.Pdf.Annotations;

/// <summary>Writes, deletes, lists, and flattens Galmelin-owned PDF annotations.</summary>
public static class PdfAnnotationWriter
{
    /// <summary>
    /// A "0." prefix followed by 324 optional digits gives fixed-point text with trailing zeros
    /// dropped and never an exponent, which PDF content operands do not allow; for example, 0.00001
    /// prints as "0.00001" rather than "1E-05".
    /// </summary>
    private static readonly string NumberFormat = "0." + new string('#', 324);

    /// <summary>
    /// Written to /T on every annotation Add creates; Owned recognises annotations by this exact
    /// value.
    /// </summary>
    private const string Author = "Galmelin";

    public static string Add(PdfPage page, PdfMark mark)
    {
        ArgumentNullException.ThrowIfNull(page);
        // Everything after this line uses the frozen mark, including the Nm checked for duplicates
        // and returned at the end.
        mark = MarkGeometry.Freeze(mark);
        // Names only have to be unique among owned annotations; an entry from another author with
        // the same /NM does not block the add.
        if (Owned(page).Any(a => a.Elements.GetString("/NM") == mark.Nm))
            throw new ArgumentException("An annotation with this name already exists on the page.", nameof(mark));
        var document = page.Owner;
        var bounds = MarkGeometry.Bounds(mark);
        var annotation = new PdfDictionary(document);
        annotation.Elements.SetName("/Type", "/Annot");
        annotation.Elements.SetName("/Subtype", mark switch
        {
            InkMark => "/Ink",
            RectMark => "/Square",
            EllipseMark => "/Circle",
            LineMark => "/Line",
            TextMark => "/FreeText",
            _ => throw new ArgumentException("Unknown mark type.", nameof(mark))
        });
        // /Rect uses the same bounds that become the appearance BBox size, so Flatten later finds
        // a scale of 1; for bounds (10, 20, 30, 40), BBox is 0 0 30 40 and the translation is (10,
        // 20).
        annotation.Elements.SetRectangle("/Rect", Rectangle(bounds));
        // PDF colour components run from 0 to 1, so each byte is divided by 255; 128 becomes about
        // 0.502, and Read restores 128 by rounding.
        annotation.Elements["/C"] = Numbers(
            document,
            mark.Color.R / 255.0, mark.Color.G / 255.0, mark.Color.B / 255.0);
        annotation.Elements.SetReal("/CA", mark.Opacity);
        annotation.Elements["/BS"] = new PdfDictionary(document)
        {
            Elements = { ["/W"] = new PdfReal(mark.Width), ["/S"] = new PdfName("/S") }
        };
        annotation.Elements.SetString("/NM", mark.Nm);
        annotation.Elements.SetDateTime("/M", DateTime.UtcNow);
        annotation.Elements.SetString("/T", Author);
        // Annotation flag 4 is the Print bit.
        annotation.Elements.SetInteger("/F", 4);
        annotation.Elements.SetReference("/P", page);
        switch (mark)
        {
            case InkMark ink:
                annotation.Elements["/InkList"] = new PdfArray(document,
                    ink.Strokes.Select(s => (PdfItem)Numbers(document, s.SelectMany(p => new[] { (double)p.X, p.Y }).ToArray())).ToArray());
                // Multiply blending is used only for translucent ink, matching the blend mode
                // chosen in Appearance.
                if (ink.Opacity < 1)
                    annotation.Elements.SetName("/BM", "/Multiply");
                break;
            case RectMark rect:
                WriteRectDifferences(rect.Rect);
                break;
            case EllipseMark ellipse:
                WriteRectDifferences(ellipse.Rect);
                break;
            case LineMark line:
                annotation.Elements["/L"] = Numbers(document, line.Start.X, line.Start.Y, line.End.X, line.End.Y);
                // The start of the line never has an ending; only the end gets an open arrow, and
                // Read checks index 1 for it.
                annotation.Elements["/LE"] = new PdfArray(document,
                    new PdfName("/None"),
                    new PdfName(line.ArrowEnd ? "/OpenArrow" : "/None"));
                break;
            case TextMark text:
                annotation.Elements["/Contents"] = new PdfString(text.Text, PdfStringEncoding.Unicode);
                // Q 0 means left-justified text.
                annotation.Elements.SetInteger("/Q", 0);
                break;
        }

        // /RD holds the insets from /Rect to the shape: left, bottom, right, top; with bounds X=8,
        // Width=24 and a shape at X=10, Width=20, both side insets are 2, and Read's RectF
        // recovers X=10, Width=20.
        void WriteRectDifferences(RectF rect)
        {
            annotation.Elements["/RD"] = Numbers(document,
                rect.X - bounds.X,
                rect.Y - bounds.Y,
                bounds.X + bounds.Width - rect.X - rect.Width,
                bounds.Y + bounds.Height - rect.Y - rect.Height);
        }

        // The appearance must exist before the FreeText fix-up, because the font dictionaries read
        // below come from its resources.
        var normalAppearance = Appearance(document, mark, bounds);

        if (mark is TextMark textMarkForFont)
        {
            var resources = normalAppearance.Elements.GetDictionary("/Resources");
            var fonts = resources!.Elements.GetDictionary("/Font");
            // Only the first font resource is used; if there is no font dictionary, the add fails
            // here before anything is attached to the page.
            var resourceName = fonts?.Elements.Keys.FirstOrDefault() ?? throw new InvalidDataException("FreeText appearance has no embedded font.");
            var compositeFont = fonts!.Elements.GetDictionary(resourceName)!;
            var subsetName = compositeFont.Elements.GetName("/BaseFont");
            // Keeps the subset tag up to and including '+' and replaces the rest with a fixed
            // name, so "XYZ+Other" becomes "XYZ+" followed by that name; if there is no '+',
            // IndexOf gives -1 and only the fixed name remains.
            var properName = subsetName[..(subsetName.IndexOf('+') + 1)] + "BeVietnamPro-SemiBold";
            compositeFont.Elements.SetName("/BaseFont", properName);
            // The same name is written to the composite font, its descendant and the descriptor so
            // all three agree.
            var descendantFont = compositeFont.Elements.GetArray("/DescendantFonts")!.Elements.GetDictionary(0)!;
            descendantFont.Elements.SetName("/BaseFont", properName);
            descendantFont.Elements.GetDictionary("/FontDescriptor")!.Elements.SetName("/FontName", properName);
            // The resource name, size and colour match the appearance; invariant formatting keeps
            // '.' as the decimal separator so FontSize can parse the value before Tf.
            annotation.Elements.SetString("/DA", System.FormattableString.Invariant(
                $"{resourceName} {textMarkForFont.FontSize} Tf {mark.Color.R / 255.0} {mark.Color.G / 255.0} {mark.Color.B / 255.0} rg"));
        }

        annotation.Elements["/AP"] = new PdfDictionary(document)
        {
            Elements = { ["/N"] = normalAppearance.Reference }
        };
        // Registering the annotation as an indirect object gives it the Reference that is appended
        // to /Annots below.
        document.Internals.AddObject(annotation);

        // If the page has no /Annots yet, a new array is created and stored back by the assignment
        // that follows.
        var annots = page.Elements.GetArray("/Annots") ?? new PdfArray(document);
        annots.Elements.Add(annotation.Reference);
        page.Elements["/Annots"] = annots;
        return mark.Nm;
    }

    /// <summary>
    /// Returns false when no owned annotation has this name; removes only the first match and only
    /// from /Annots. An entry with no indirect reference is removed as the dictionary itself.
    /// </summary>
    public static bool Remove(PdfPage page, string nm)
    {
        ArgumentNullException.ThrowIfNull(page);
        ArgumentException.ThrowIfNullOrWhiteSpace(nm);
        var annotation = Owned(page).FirstOrDefault(a => a.Elements.GetString("/NM") == nm);
        return annotation is not null
            && page.Elements.GetArray("/Annots")!.Elements
                .Remove((PdfItem?)annotation.Reference ?? annotation);
    }

    /// <summary>
    /// Any owned annotation with a subtype that Read does not handle makes the whole listing throw.
    /// </summary>
    public static IReadOnlyList<PdfMark> List(PdfPage page)
    {
        ArgumentNullException.ThrowIfNull(page);
        return Array.AsReadOnly(Owned(page).Select(Read).ToArray());
    }

    /// <summary>Paints selected normal appearances into content. Unselected annotations remain interactive.</summary>
    public static void Flatten(PdfPage page, IEnumerable<string>? nms = null)
    {
        ArgumentNullException.ThrowIfNull(page);
        // A null nms selects every owned annotation; an empty sequence selects none. Names are
        // compared ordinally.
        var selected = nms?.ToHashSet(StringComparer.Ordinal);
        // The final ToArray runs every check before the page is changed, so one invalid appearance
        // throws without flattening any annotation.
        var appearances = Owned(page)
            .Where(a => selected is null || selected.Contains(a.Elements.GetString("/NM")))
            .ToArray()
            .Select(annotation =>
            {
                var appearance = annotation.Elements.GetDictionary("/AP")?.Elements.GetDictionary("/N")
                    ?? throw new InvalidDataException("Annotation has no normal appearance.");
                if (appearance is not { Stream: not null } || appearance.Elements.GetName("/Subtype") != "/Form")
                    throw new InvalidDataException("Annotation appearance is not a form stream.");

                var rect = annotation.Elements.GetRectangle("/Rect");
                var bbox = appearance.Elements.GetRectangle("/BBox");
                var matrix = appearance.Elements.GetArray("/Matrix");
                if (matrix is not null && matrix.Elements.Count != 6)
                    throw new InvalidDataException("Invalid appearance matrix.");
                // When /Matrix is absent the identity matrix is used.
                var m = matrix is null
                    ? new[] { 1.0, 0, 0, 1, 0, 0 }
                    : Enumerable.Range(0, 6).Select(matrix.Elements.GetReal).ToArray();
                if (m.Any(v => !double.IsFinite(v)))
                    throw new InvalidDataException("Invalid appearance matrix.");
                // Each BBox corner is mapped with [a b c d e f] as x' = a·x + c·y + e and y' = b·x
                // + d·y + f, and the axis-aligned box around the results is what gets fitted to
                // /Rect.
                var corners = new[] { (X: bbox.X1, Y: bbox.Y1), (X: bbox.X1, Y: bbox.Y2), (X: bbox.X2, Y: bbox.Y1), (X: bbox.X2, Y: bbox.Y2) }
                    .Select(p => (
                        X: m[0] * p.X + m[2] * p.Y + m[4],
                        Y: m[1] * p.X + m[3] * p.Y + m[5]))
                    .ToArray();
                var minX = corners.Min(p => p.X);
                var minY = corners.Min(p => p.Y);
                // Example: with an identity matrix, a BBox 30 wide and a /Rect 60 wide give scaleX
                // 2 and translateX = rect.X1. A zero-width box produces infinity or NaN, which the
                // check below rejects.
                var scaleX = rect.Width / (corners.Max(p => p.X) - minX);
                var scaleY = rect.Height / (corners.Max(p => p.Y) - minY);
                var translateX = rect.X1 - scaleX * minX;
                var translateY = rect.Y1 - scaleY * minY;
                if (!double.IsFinite(scaleX) || !double.IsFinite(scaleY)
                    || scaleX <= 0 || scaleY <= 0
                    || !double.IsFinite(translateX) || !double.IsFinite(translateY))
                    throw new InvalidDataException("Invalid appearance bounds.");

                // A GUID-based name will not collide with XObject names already in the page
                // resources.
                var name = "/Galmelin" + Guid.NewGuid().ToString("N");
                // The cm operator maps the form into /Rect; q and Q keep that transform from
                // reaching later content.
                var content = $"q\n{Number(scaleX)} 0 0 {Number(scaleY)} {Number(translateX)} {Number(translateY)} cm\n{name} Do\nQ\n";
                return (annotation, appearance, name, content);
            })
            .ToArray();
        // The page's own content is wrapped in q/Q once, so any transformation or graphics state
        // it leaves active does not apply to the flattened marks painted after it.
        if (appearances.Length > 0)
        {
            page.Contents.PrependContent().CreateStream(Encoding.ASCII.GetBytes("q\n"));
            page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes("Q\n"));
        }
        foreach (var (annotation, appearance, name, content) in appearances)
        {
            // The /XObject dictionary is created if missing and stored back, so the new name is
            // always registered on the page.
            var resources = (PdfDictionary)page.Resources;
            var xObjects = resources.Elements.GetDictionary("/XObject") ?? new PdfDictionary(page.Owner);
            resources.Elements["/XObject"] = xObjects;
            // A direct appearance dictionary has to become an indirect object before a reference
            // to it can be placed in the resources.
            if (appearance.Reference is null)
                page.Owner.Internals.AddObject(appearance);
            xObjects.Elements[name] = appearance.Reference;
            // Appended after the closing Q, so each mark paints in the default graphics state, in
            // /Annots order.
            page.Contents.AppendContent().CreateStream(Encoding.ASCII.GetBytes(content));
            // The annotation is removed once its appearance is in the content, so the mark is not
            // drawn twice.
            Remove(page, annotation.Elements.GetString("/NM"));
        }
    }

    /// <summary>
    /// Draws the mark with XGraphics on a temporary page sized to the bounds, then turns that
    /// page's content and resources into a form XObject with a BBox of the same size.
    /// </summary>
    private static PdfDictionary Appearance(PdfDocument document, PdfMark mark, RectF bounds)
    {
        PdfPage appearancePage = new(document)
        {
            Width = XUnit.FromPoint(bounds.Width),
            Height = XUnit.FromPoint(bounds.Height)
        };
        using (var graphics = XGraphics.FromPdfPage(appearancePage))
        {
            XColor color = XColor.FromArgb(mark.Color.R, mark.Color.G, mark.Color.B);
            XPen pen = new(color, mark.Width) { LineCap = XLineCap.Round, LineJoin = XLineJoin.Round };
            // Converts page coordinates, with y upward, into the temporary page's top-left origin;
            // with bounds (10, 20, 30, 40), point (15, 50) becomes (5, 10).
            XPoint Point(PointF p) => new(p.X - bounds.X, bounds.Height - (p.Y - bounds.Y));
            // Flips a rectangle the same way, so its top edge sits at bounds.Height minus its
            // bottom offset minus its height.
            XRect Rect(RectF r) => new(r.X - bounds.X, bounds.Height - (r.Y - bounds.Y) - r.Height, r.Width, r.Height);
            switch (mark)
            {
                case InkMark ink:
                    foreach (var stroke in ink.Strokes)
                    {
                        // A one-point stroke is drawn as a filled disc the width of the pen,
                        // centred on the point, instead of being passed to DrawLines.
                        if (stroke.Count == 1)
                        {
                            var p = Point(stroke[0]);
                            graphics.DrawEllipse(new XSolidBrush(color), p.X - mark.Width / 2, p.Y - mark.Width / 2, mark.Width, mark.Width);
                        }
                        else
                            graphics.DrawLines(pen, stroke.Select(Point).ToArray());
                    }
                    break;
                case RectMark rect:
                    graphics.DrawRectangle(pen, Rect(rect.Rect));
                    break;
                case EllipseMark ellipse:
                    graphics.DrawEllipse(pen, Rect(ellipse.Rect));
                    break;
                case LineMark line:
                    graphics.DrawLine(pen, Point(line.Start), Point(line.End));
                    {
                        var arrow = MarkGeometry.Arrow(line);
                        // The arrowhead is drawn only when Arrow returns exactly two points; it
                        // runs from one point through the line end to the other.
                        if (arrow is { Length: 2 })
                            graphics.DrawLines(pen, [Point(arrow[0]), Point(line.End), Point(arrow[1])]);
                    }
                    break;
                case TextMark text:
                    OfficeFontResolver.EnsureInstalled();
                    // Unicode font encoding embeds a composite font with /DescendantFonts, which
                    // is the structure Add edits afterwards.
                    XFont font = new("Be Vietnam Pro", text.FontSize, XFontStyleEx.Regular, new XPdfFontOptions(PdfFontEncoding.Unicode));
                    DrawText(graphics, text.Text, font, new XSolidBrush(color), Rect(text.Rect));
                    break;
            }
        }

        var appearance = new PdfDictionary(document);
        appearance.Elements.SetName("/Type", "/XObject");
        appearance.Elements.SetName("/Subtype", "/Form");
        appearance.Elements.SetInteger("/FormType", 1);
        appearance.Elements.SetRectangle("/BBox", new PdfRectangle(new XRect(0, 0, bounds.Width, bounds.Height)));
        // The temporary page's resources hold the fonts the content refers to, so the form reuses
        // that dictionary.
        appearance.Elements["/Resources"] = appearancePage.Resources;

        var graphicsState = new PdfDictionary(document);
        // Stroke (/CA) and fill (/ca) opacity are both set, because marks are drawn with pens and
        // with brushes.
        graphicsState.Elements.SetReal("/CA", mark.Opacity);
        graphicsState.Elements.SetReal("/ca", mark.Opacity);
        graphicsState.Elements.SetName("/BM", mark is InkMark && mark.Opacity < 1 ? "/Multiply" : "/Normal");
        // This dictionary is the same one assigned to /Resources above, so /GalmelinGS reaches the
        // form even though it is added afterwards.
        appearancePage.Resources.Elements["/ExtGState"] = new PdfDictionary(document)
        {
            Elements = { ["/GalmelinGS"] = graphicsState }
        };
        byte[] content = appearancePage.Contents.CreateSingleContent().Stream.UnfilteredValue;
        // The content is wrapped in q, gs and Q so the opacity covers everything drawn and does
        // not leak into the surrounding content.
        appearance.CreateStream(Encoding.ASCII.GetBytes("q\n/GalmelinGS gs\n")
            .Concat(content)
            .Concat(Encoding.ASCII.GetBytes("\nQ\n"))
            .ToArray());
        document.Internals.AddObject(appearance);
        return appearance;
    }

    /// <summary>
    /// Clips to the rectangle, then wraps words greedily; each line is drawn from the top-left
    /// corner, and y advances by the font height.
    /// </summary>
    private static void DrawText(XGraphics graphics, string text, XFont font, XBrush brush, XRect rect)
    {
        graphics.IntersectClip(rect);
        var y = rect.Y;
        void DrawLine(string line)
        {
            // An empty line is drawn as a space, so it still uses one line of height.
            graphics.DrawString(line.Length == 0 ? " " : line, font, brush, new XPoint(rect.X, y), XStringFormats.TopLeft);
            y += font.GetHeight();
        }

        // CRLF and lone CR are both turned into LF, so each kind of line break starts a new
        // paragraph.
        foreach (var paragraph in text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n'))
        {
            var current = "";
            var first = true;
            foreach (var word in paragraph.Split(' '))
            {
                var candidate = first ? word : current + " " + word;
                first = false;
                // A line breaks only when it already holds a word, so a single word wider than the
                // rectangle still gets its own line and is clipped.
                if (current.Length > 0 && graphics.MeasureString(candidate, font).Width > rect.Width)
                {
                    DrawLine(current);
                    current = word;
                }
                else
                    current = candidate;
            }
            DrawLine(current);
        }
    }

    /// <summary>
    /// /Annots entries are resolved, entries that are not dictionaries are skipped, and a page
    /// without /Annots yields an empty sequence.
    /// </summary>
    private static IEnumerable<PdfDictionary> Owned(PdfPage page) =>
        (page.Elements.GetArray("/Annots")?.Elements.Select(PdfStructure.Resolve).OfType<PdfDictionary>()
         ?? Enumerable.Empty<PdfDictionary>())
        .Where(a => a.Elements.GetString("/T") == Author && !string.IsNullOrWhiteSpace(a.Elements.GetString("/NM")));

    private static PdfMark Read(PdfDictionary annotation)
    {
        var e = annotation.Elements;
        var c = e.GetArray("/C")!;
        // Each component is clamped to 0 to 1 before scaling, so out-of-range values still give
        // valid bytes.
        int Channel(int i) => (int)Math.Round(Math.Clamp(c.Elements.GetReal(i), 0, 1) * 255);
        var color = System.Drawing.Color.FromArgb(Channel(0), Channel(1), Channel(2));
        // When /BS/W or /CA is missing, width and opacity both default to 1.
        var width = e.GetDictionary("/BS")?.Elements.GetReal("/W") ?? 1;
        var opacity = e.ContainsKey("/CA") ? e.GetReal("/CA") : 1;
        var rect = e.GetRectangle("/Rect");
        var rd = e.GetArray("/RD");
        double Inset(int i) => rd?.Elements.GetReal(i) ?? 0;
        RectF RectF() => new((float)(rect.X1 + Inset(0)), (float)(rect.Y1 + Inset(1)),
            (float)(rect.Width - Inset(0) - Inset(2)), (float)(rect.Height - Inset(1) - Inset(3)));
        var mark = e.GetName("/Subtype") switch
        {
            "/Ink" => (PdfMark)new InkMark(e.GetArray("/InkList")!.Elements.Select(item =>
            {
                PdfArray stroke = (PdfArray)PdfStructure.Resolve(item);
                // A trailing odd value in a stroke array is ignored by the integer division.
                return Array.AsReadOnly(Enumerable.Range(0, stroke.Elements.Count / 2)
                    .Select(i => new PointF((float)stroke.Elements.GetReal(i * 2), (float)stroke.Elements.GetReal(i * 2 + 1)))
                    .ToArray());
            }).ToArray(), color, width, opacity),
            "/Square" => new RectMark(RectF(), color, width, opacity),
            "/Circle" => new EllipseMark(RectF(), color, width, opacity),
            "/Line" => Line(),
            "/FreeText" => new TextMark(RectF(), e.GetString("/Contents"), FontSize(e.GetString("/DA")), color),
            _ => throw new InvalidDataException("Unsupported Galmelin annotation type.")
        };
        LineMark Line()
        {
            var line = e.GetArray("/L")!;
            var start = new PointF((float)line.Elements.GetReal(0), (float)line.Elements.GetReal(1));
            var end = new PointF((float)line.Elements.GetReal(2), (float)line.Elements.GetReal(3));
            var endings = e.GetArray("/LE");
            return new LineMark(start, end, color, width, opacity,
                ArrowEnd: endings?.Elements.GetName(1) == "/OpenArrow");
        }
        // The stored /NM is copied onto the mark before freezing, so List returns the same names
        // that Remove and Flatten accept.
        return MarkGeometry.Freeze(mark with { Nm = e.GetString("/NM") });
    }

    /// <summary>
    /// Splits on whitespace and parses the token before the first "Tf"; "{name} 12 Tf 1 0 0 rg"
    /// gives 12. It throws if there is no Tf or Tf is the first token.
    /// </summary>
    private static double FontSize(string da)
    {
        var parts = da.Split((char[]?)null, StringSplitOptions.RemoveEmptyEntries);
        var index = Array.IndexOf(parts, "Tf");
        return index > 0 && double.TryParse(parts[index - 1], NumberStyles.Float, CultureInfo.InvariantCulture, out var size)
            ? size
            : throw new InvalidDataException("FreeText annotation has no font size.");
    }

    private static PdfArray Numbers(PdfDocument document, params double[] values) =>
        new(document, values.Select(v => (PdfItem)new PdfReal(v)).ToArray());

    /// <summary>
    /// Uses NumberFormat so the operands in the cm line never use exponent notation.
    /// </summary>
    private static string Number(double value) =>
        value.ToString(NumberFormat, CultureInfo.InvariantCulture);

    private static PdfRectangle Rectangle(RectF rect) =>
        new(new XRect(rect.X, rect.Y, rect.Width, rect.Height));
}
