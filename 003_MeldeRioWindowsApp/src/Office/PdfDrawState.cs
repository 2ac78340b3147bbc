/*
 * Converts points between the zoomed view, in WPF device-independent units, and PDF page points,
 * and builds, measures and moves annotation marks. FromView and ToView are inverses: they scale by
 * zoom and PointsPerDip, undo or apply the page's combined rotation through PageGeometry, and
 * remove or add the page origin. Create turns a captured point list into a mark and returns null
 * for strokes that collapse to nothing.
 */
using System.Windows;

using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pdf.Annotations;

namespace MeldeRio.Windows.App.Office;

internal static class PdfDrawState
{
    /// <summary>
    /// 96 device-independent units per inch against 72 points per inch gives 0.75 points per unit.
    /// For example, 100 units at zoom 2 become 100 * 0.75 / 2 = 37.5 points.
    /// </summary>
    internal const double PointsPerDip = 0.75;

    internal static PointF FromView(PageSlot page, Point point, double zoom)
    {
        // Rotation is the sum of the page's stored rotation and the user's extra rotation, so both
        // are undone together.
        var raw = PageGeometry.FromView(page.ViewBox, page.OriginalRotation + page.Rotation,
            new PointF((float)(point.X * PointsPerDip / zoom), (float)(point.Y * PointsPerDip / zoom)));
        return new PointF(raw.X + page.Origin.X, raw.Y + page.Origin.Y);
    }

    internal static Point ToView(PageSlot page, PointF point, double zoom)
    {
        var local = PageGeometry.ToView(page.ViewBox, page.OriginalRotation + page.Rotation,
            new PointF(point.X - page.Origin.X, point.Y - page.Origin.Y));
        return new Point(local.X * zoom / PointsPerDip, local.Y * zoom / PointsPerDip);
    }

    internal static Point Constrain(PdfDrawTool tool, Point start, Point end, bool shift)
    {
        // Without Shift the pointer position is used unchanged.
        if (!shift) return end;
        var dx = end.X - start.X;
        var dy = end.Y - start.Y;
        if (tool is PdfDrawTool.Rectangle or PdfDrawTool.Ellipse)
        {
            // Rectangles and ellipses become squares sized by the larger delta, with each sign
            // kept. For example, dx 30 and dy -10 give an end 30 right and 30 up of start.
            var size = Math.Max(Math.Abs(dx), Math.Abs(dy));
            return new Point(start.X + Math.CopySign(size, dx), start.Y + Math.CopySign(size, dy));
        }
        if (tool is PdfDrawTool.Line or PdfDrawTool.Arrow)
        {
            // Lines and arrows snap to the nearest multiple of 45 degrees and keep their length.
            // For example, dx 10 and dy 9 give 0.733 rad / 0.785 ≈ 0.93, which rounds to 1, so the
            // result is 45 degrees with length ≈ 13.45.
            var angle = Math.Round(Math.Atan2(dy, dx) / (Math.PI / 4)) * Math.PI / 4;
            var length = Math.Sqrt(dx * dx + dy * dy);
            return new Point(start.X + Math.Cos(angle) * length, start.Y + Math.Sin(angle) * length);
        }
        return end;
    }

    internal static PdfMark? Create(PdfDrawTool tool, IReadOnlyList<PointF> points, System.Drawing.Color color, double thickness)
    {
        // The empty check must come first, because Bounds calls Min on the points and Min throws
        // on an empty sequence.
        if (points.Count == 0) return null;
        var start = points[0];
        var end = points[^1];
        // Thickness is given in view units, so it is converted to points like the coordinates.
        var width = thickness * PointsPerDip;
        var rect = Bounds(points);
        // A single pen point is doubled so the stroke still has two points. The highlighter uses
        // four times the width and 0.38 instead of 1 as the last argument. Zero-area rectangles or
        // ellipses, and lines whose ends coincide, yield null.
        return tool switch
        {
            PdfDrawTool.Pen or PdfDrawTool.Highlighter => new InkMark(
                [points.Count == 1 ? [start, start] : points.ToArray()],
                color, tool == PdfDrawTool.Highlighter ? width * 4 : width, tool == PdfDrawTool.Highlighter ? 0.38 : 1),
            PdfDrawTool.Rectangle when rect.Width > 0 && rect.Height > 0 => new RectMark(rect, color, width, 1),
            PdfDrawTool.Ellipse when rect.Width > 0 && rect.Height > 0 => new EllipseMark(rect, color, width, 1),
            PdfDrawTool.Line or PdfDrawTool.Arrow when start != end => new LineMark(start, end, color, width, 1, tool == PdfDrawTool.Arrow),
            _ => null
        };
    }

    /// <summary>
    /// Blank or whitespace-only text yields no mark. Otherwise the mark gets a fixed 11.25.
    /// </summary>
    internal static TextMark? Text(RectF rect, string text, System.Drawing.Color color) =>
        string.IsNullOrWhiteSpace(text) ? null : new TextMark(rect, text, 11.25, color);

    /// <summary>
    /// Builds the axis-aligned box from the smallest and largest X and Y values.
    /// </summary>
    internal static RectF Bounds(IEnumerable<PointF> points)
    {
        var values = points.ToArray();
        var x1 = values.Min(p => p.X);
        var y1 = values.Min(p => p.Y);
        return new RectF(x1, y1, values.Max(p => p.X) - x1, values.Max(p => p.Y) - y1);
    }

    /// <summary>
    /// A line or ink mark gets a box around its points. Any other mark type throws.
    /// </summary>
    internal static RectF Bounds(PdfMark mark) => mark switch
    {
        RectMark rect => rect.Rect,
        EllipseMark ellipse => ellipse.Rect,
        TextMark text => text.Rect,
        LineMark line => Bounds([line.Start, line.End]),
        InkMark ink => Bounds(ink.Strokes.SelectMany(s => s)),
        _ => throw new ArgumentOutOfRangeException(nameof(mark))
    };

    internal static PdfMark Move(PdfMark mark, PointF delta)
    {
        // A zero delta returns the same instance. Any other delta yields a shifted copy through
        // with-expressions.
        if (delta == default) return mark;
        PointF Point(PointF p) => new(p.X + delta.X, p.Y + delta.Y);
        RectF RectPoint(RectF r) => r with { X = r.X + delta.X, Y = r.Y + delta.Y };
        return mark switch
        {
            RectMark rect => rect with { Rect = RectPoint(rect.Rect) },
            EllipseMark ellipse => ellipse with { Rect = RectPoint(ellipse.Rect) },
            TextMark text => text with { Rect = RectPoint(text.Rect) },
            LineMark line => line with { Start = Point(line.Start), End = Point(line.End) },
            InkMark ink => ink with { Strokes = ink.Strokes.Select(s => (IReadOnlyList<PointF>)s.Select(Point).ToArray()).ToArray() },
            _ => throw new ArgumentOutOfRangeException(nameof(mark))
        };
    }
}
