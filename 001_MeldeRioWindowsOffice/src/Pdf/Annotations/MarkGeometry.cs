/*
 * Validates PDF annotation marks, computes their stroke-padded bounding boxes and hit-tests points
 * against them, and converts points between view and page coordinates under page rotation. Freeze
 * checks the shared fields, then each kind's geometry, then the bounds from Bounds, and returns a
 * copy whose stroke lists are read-only arrays for ink. Hit widens the caller's radius by half the
 * stroke width and tests every shape except text as polylines through the shared point-to-segment
 * Distance. PageGeometry's FromView and ToView are inverses for each rotation that is a multiple
 * of 90 degrees.
 */
namespace MeldeRio.Windows.Office.Pdf.Annotations;
internal static class MarkGeometry
{
    internal static PdfMark Freeze(PdfMark mark)
    {
        ArgumentNullException.ThrowIfNull(mark);
        ArgumentException.ThrowIfNullOrWhiteSpace(mark.Nm);
        // Text marks are exempt from the positive-width rule because Bounds ignores their width,
        // but every kind still needs a finite width.
        if (!double.IsFinite(mark.Width) || mark is not TextMark && mark.Width <= 0) throw new ArgumentOutOfRangeException(nameof(mark), "Stroke width must be positive and finite.");
        if (!double.IsFinite(mark.Opacity) || mark.Opacity < 0 || mark.Opacity > 1) throw new ArgumentOutOfRangeException(nameof(mark), "Opacity must be between zero and one.");
        switch (mark)
        {
            case InkMark ink:
                ArgumentNullException.ThrowIfNull(ink.Strokes, "ink.Strokes");
                if (ink.Strokes.Count == 0 || ink.Strokes.Any(s => s is null || s.Count == 0)) throw new ArgumentException("Ink requires nonempty strokes.", nameof(mark));
                foreach (var p in ink.Strokes.SelectMany(s => s)) Validate(p);
                // Copies each stroke into its own read-only array, so later changes to the
                // caller's lists cannot alter the frozen mark.
                mark = ink with { Strokes = Array.AsReadOnly(ink.Strokes.Select(s => (IReadOnlyList<PointF>)Array.AsReadOnly(s.ToArray())).ToArray()) }; break;
            case LineMark line: Validate(line.Start); Validate(line.End); break;
            case TextMark text: ArgumentNullException.ThrowIfNull(text.Text, "text.Text"); if (!double.IsFinite(text.FontSize) || text.FontSize <= 0) throw new ArgumentOutOfRangeException(nameof(mark)); Validate(text.Rect); break;
            case RectMark rect: Validate(rect.Rect); break;
            case EllipseMark ellipse: Validate(ellipse.Rect); break;
            default: throw new ArgumentException("Unknown PDF mark type.", nameof(mark));
        }
        // This final check catches far edges that overflow to infinity. A single-point ink stroke
        // or a zero-length line still passes, because Bounds pads a zero extent to at least .001.
        Validate(Bounds(mark));
        return mark;
    }
    /// <summary>
    /// Text uses its rect unchanged. Every other kind is padded by half the stroke width on each
    /// side, so rect (10,20,100,50) with width 4 becomes (8,18,104,54). Line bounds include the
    /// arrowhead points.
    /// </summary>
    internal static RectF Bounds(PdfMark mark)
    {
        var r = mark switch { RectMark m => m.Rect, EllipseMark m => m.Rect, TextMark m => m.Rect, InkMark ink => Bounds(ink.Strokes.SelectMany(s => s)), LineMark l => Bounds(new[] { l.Start, l.End }.Concat(Arrow(l))), _ => throw new ArgumentException("Unknown PDF mark type.", nameof(mark)) };
        if (mark is TextMark) return r;
        var p = (float)(mark.Width / 2);
        return new RectF(r.X - p, r.Y - p, Math.Max(.001f, r.Width + 2 * p), Math.Max(.001f, r.Height + 2 * p));
    }
    /// <summary>
    /// Needs at least one point. Freeze guarantees this for ink, and lines always pass two.
    /// </summary>
    private static RectF Bounds(IEnumerable<PointF> points)
    {
        var p = points.ToArray();
        var x = p.Min(p => p.X); var y = p.Min(p => p.Y);
        return new RectF(x, y, p.Max(p => p.X) - x, p.Max(p => p.Y) - y);
    }
    /// <summary>
    /// Gives two barb points set back from End by max(6, 4 × width), at ±30° from the line's
    /// direction. Start (0,0), End (10,0) and width 1 give length 6 and points near (4.80,3) and
    /// (4.80,-3). The result is empty when ArrowEnd is off or the line has no length, since its
    /// direction would be undefined.
    /// </summary>
    internal static PointF[] Arrow(LineMark line) => line.ArrowEnd && line.Start != line.End
        ? new[] { Math.Atan2(line.End.Y - line.Start.Y, line.End.X - line.Start.X) - Math.PI / 6, Math.Atan2(line.End.Y - line.Start.Y, line.End.X - line.Start.X) + Math.PI / 6 }
            .Select(a => { var length = Math.Max(6, line.Width * 4); return new PointF((float)(line.End.X - length * Math.Cos(a)), (float)(line.End.Y - length * Math.Sin(a))); }).ToArray() : Array.Empty<PointF>();
    /// <summary>
    /// Lines, rectangles, ellipses and ink are hit only near their outline. Text is hit anywhere
    /// inside its rect or within radius of it, with no stroke-width allowance.
    /// </summary>
    internal static bool Hit(PdfMark mark, PointF point, double radius)
    {
        var tolerance = radius + mark.Width / 2;
        return mark switch
        {
            InkMark m => m.Strokes.Any(s => Stroke(s, point, tolerance)),
            LineMark m => Stroke(new[] { m.Start, m.End }, point, tolerance) || Arrow(m) is { Length: 2 } a && Stroke(new[] { a[0], m.End, a[1] }, point, tolerance),
            RectMark m => Stroke(Corners(m.Rect), point, tolerance),
            EllipseMark m => Ellipse(m.Rect, point, tolerance),
            TextMark m => TextBox(m.Rect, point, radius),
            _ => false
        };
    }
    /// <summary>
    /// The fifth point repeats the first, closing the outline.
    /// </summary>
    private static PointF[] Corners(RectF r) => new[] { new PointF(r.X, r.Y), new(r.X + r.Width, r.Y), new(r.X + r.Width, r.Y + r.Height), new(r.X, r.Y + r.Height), new(r.X, r.Y) };
    private static bool TextBox(RectF rect, PointF point, double radius)
    {
        var clamped = new PointF(Math.Clamp(point.X, rect.X, rect.X + rect.Width), Math.Clamp(point.Y, rect.Y, rect.Y + rect.Height));
        return Distance(clamped, clamped, point) <= radius;
    }
    /// <summary>
    /// Approximates the ellipse with 128 segments. Because i runs to 128, the last point repeats
    /// the first at angle 2π.
    /// </summary>
    private static bool Ellipse(RectF r, PointF p, double tolerance) => Stroke(Enumerable.Range(0, 129).Select(i => new PointF((float)(r.X + r.Width / 2f + r.Width / 2f * Math.Cos(i * Math.PI / 64)), (float)(r.Y + r.Height / 2f + r.Height / 2f * Math.Sin(i * Math.PI / 64)))).ToArray(), p, tolerance);
    /// <summary>
    /// A single point is tested as a dot, and an empty list is never hit.
    /// </summary>
    private static bool Stroke(IReadOnlyList<PointF> points, PointF p, double tolerance)
    {
        if (points.Count == 1) return Distance(points[0], points[0], p) <= tolerance;
        for (var i = 1; i < points.Count; i++) if (Distance(points[i - 1], points[i], p) <= tolerance) return true;
        return false;
    }
    /// <summary>
    /// Projects p onto segment ab and clamps t to [0,1], so the nearest point stays on the segment.
    /// When a equals b, t is 0, which avoids dividing by zero. For a (0,0), b (10,0) and p (13,4),
    /// t clamps from 1.3 to 1 and the result is 5.
    /// </summary>
    private static double Distance(PointF a, PointF b, PointF p) { double dx = b.X - a.X; double dy = b.Y - a.Y; var t = dx == 0 && dy == 0 ? 0 : Math.Clamp(((p.X - a.X) * dx + (p.Y - a.Y) * dy) / (dx * dx + dy * dy), 0, 1); return Math.Sqrt(Math.Pow(p.X - a.X - t * dx, 2) + Math.Pow(p.Y - a.Y - t * dy, 2)); }
    internal static void Validate(PointF p) { if (!float.IsFinite(p.X) || !float.IsFinite(p.Y)) throw new ArgumentOutOfRangeException(nameof(p)); }
    /// <summary>
    /// Also rejects rects whose far edge overflows to infinity even though their origin and size
    /// are finite.
    /// </summary>
    private static void Validate(RectF r) { Validate(new PointF(r.X, r.Y)); if (!float.IsFinite(r.Width) || !float.IsFinite(r.Height) || r.Width <= 0 || r.Height <= 0 || !float.IsFinite(r.X + r.Width) || !float.IsFinite(r.Y + r.Height)) throw new ArgumentOutOfRangeException(nameof(r)); }
}
/// <summary>
/// Record-struct value equality lets Arrow compare Start and End with !=.
/// </summary>
public readonly record struct PointF(float X, float Y);
public readonly record struct RectF(float X, float Y, float Width, float Height);
public static class PageGeometry
{
    /// <summary>
    /// Rotation may be any multiple of 90, including negatives. At 0 degrees only y is flipped
    /// against the page height, so with height 800, view (100,50) maps to (100,750).
    /// </summary>
    public static PointF FromView(SizeF pageSize, int rotation, PointF viewPoint)
    {
        Validate(pageSize, rotation, viewPoint);
        var (x, y) = viewPoint;
        return Normalize(rotation) switch
        {
            0 => new PointF(x, pageSize.Height - y),
            90 => new PointF(y, x),
            180 => new PointF(pageSize.Width - x, y),
            _ => new PointF(pageSize.Width - y, pageSize.Height - x),
        };
    }
    /// <summary>
    /// Cases 0, 90 and 180 are self-inverse and match FromView, while 270 swaps which dimension
    /// each coordinate is subtracted from. For size 600×800 at 270, page (50,100) gives view
    /// (700,550), and FromView maps that back to (50,100).
    /// </summary>
    public static PointF ToView(SizeF pageSize, int rotation, PointF pagePoint)
    {
        Validate(pageSize, rotation, pagePoint);
        var (x, y) = pagePoint;
        return Normalize(rotation) switch
        {
            0 => new PointF(x, pageSize.Height - y),
            90 => new PointF(y, x),
            180 => new PointF(pageSize.Width - x, y),
            _ => new PointF(pageSize.Height - y, pageSize.Width - x),
        };
    }
    /// <summary>
    /// Adding 360 before the second remainder maps negatives into 0..359, so -90 becomes 270.
    /// </summary>
    private static int Normalize(int rotation) => ((rotation % 360) + 360) % 360;
    private static void Validate(SizeF size, int rotation, PointF point)
    {
        if (!float.IsFinite(size.Width) || !float.IsFinite(size.Height) || size.Width <= 0 || size.Height <= 0) throw new ArgumentOutOfRangeException(nameof(size));
        // Checked before normalizing. The C# remainder keeps the sign, so -90 % 90 is 0 and
        // passes.
        if (rotation % 90 != 0) throw new ArgumentOutOfRangeException(nameof(rotation));
        if (!float.IsFinite(point.X) || !float.IsFinite(point.Y)) throw new ArgumentOutOfRangeException(nameof(point));
    }
}
