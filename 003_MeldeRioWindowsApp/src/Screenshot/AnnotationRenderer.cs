using System.Windows;
using System.Windows.Media;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// Draws annotations in image device pixels. Export and preview render through this and
/// nothing else, which is what makes the edit WYSIWYG instead of parallel implementations
/// that slowly disagree.
/// </summary>
internal static class AnnotationRenderer
{
    /// <summary>Marker is this many brushes wide — the fixed transparency is what makes it marker.</summary>
    public const double MarkerWidthFactor = 4;

    /// <summary>
    /// 102 of 255 is about 40 percent opacity.
    /// </summary>
    public const byte MarkerAlpha = 102;   // 40 percent, over the pixels underneath

    /// <summary>Text height in DIPs, from its pen width: 10 plus 3 per unit of width, so
    /// the width menu sizes text as everything else. The one formula for preview and export.</summary>
    public static double TextSize(double thickness)
    {
        // For example, a thickness of 4 gives text 22 DIPs high.
        return 10 + thickness * 3;
    }

    public static void Draw(DrawingContext dc, Annotation annotation, double pixelsPerDip)
    {
        var points = annotation.Points;
        if (points.Count == 0)
        {
            return;
        }

        switch (annotation.Kind)
        {
            case AnnotationKind.Pen:
                DrawPolyline(dc, points, Solid(annotation.Color), annotation.Thickness, PenLineCap.Round);
                break;

            case AnnotationKind.Marker:
                DrawPolyline(dc, points,
                    Solid(Color.FromArgb(MarkerAlpha, annotation.Color.R, annotation.Color.G, annotation.Color.B)),
                    annotation.Thickness * MarkerWidthFactor,
                    PenLineCap.Flat);
                break;

            case AnnotationKind.MosaicBrush when annotation.Mosaic is { } mosaic:
                // The frozen pixelation of the first pixel down, stroked: whatever is
                // painted under becomes that, cells and jitter and all. Round caps and
                // joins so the stroke's seams hide like any round pen's.
                DrawPolyline(dc, points, mosaic, annotation.Thickness * Mosaic.BrushWidthFactor, PenLineCap.Round);
                break;

            case AnnotationKind.MosaicBox when points.Count > 1 && annotation.Mosaic is { } mosaic:
                // A Rect from two corners normalises itself, so dragging in any direction works.
                dc.DrawRectangle(mosaic, null, new Rect(points[0], points[^1]));
                break;

            case AnnotationKind.Line when points.Count > 1:
                dc.DrawLine(MakePen(annotation.Color, annotation.Thickness, PenLineCap.Round), points[0], points[^1]);
                break;

            case AnnotationKind.Arrow when points.Count > 1:
                DrawArrow(dc, points[0], points[^1], annotation.Color, annotation.Thickness);
                break;

            case AnnotationKind.Rectangle when points.Count > 1:
                dc.DrawRectangle(null, MakePen(annotation.Color, annotation.Thickness, PenLineCap.Flat),
                    new Rect(points[0], points[^1]));
                break;

            case AnnotationKind.Text when !string.IsNullOrEmpty(annotation.Text):
                // pixelsPerDip keeps the text as sharp as the rest of the image: DrawingVisual
                // renders at 96 DPI no matter what the context it draws into runs at.
                var text = new FormattedText(
                    annotation.Text,
                    System.Globalization.CultureInfo.CurrentUICulture,
                    FlowDirection.LeftToRight,
                    new Typeface(CaptureExporter.ImageTypeface),
                    TextSize(annotation.Thickness),
                    Freeze(new SolidColorBrush(annotation.Color)),
                    pixelsPerDip);
                dc.DrawText(text, points[0]);
                break;
        }
    }

    static void DrawPolyline(DrawingContext dc, IReadOnlyList<Point> points, Brush brush, double thickness, PenLineCap cap)
    {
        // A single point, such as a click with no drag, has no segment to stroke, so it is drawn
        // as a dot the width of the pen.
        if (points.Count == 1)
        {
            dc.DrawEllipse(brush, null, points[0], thickness / 2, thickness / 2);
            return;
        }

        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            ctx.BeginFigure(points[0], false, false);
            for (var i = 1; i < points.Count; i++)
            {
                ctx.LineTo(points[i], true, true);
            }
        }
        geometry.Freeze();

        dc.DrawGeometry(null, MakePen(brush, thickness, cap), geometry);
    }

    static void DrawArrow(DrawingContext dc, Point from, Point to, Color color, double thickness)
    {
        var delta = to - from;
        var length = delta.Length;
        // Under one pixel there is no direction to take, and dividing by the length would blow up.
        if (length < 1)
        {
            return;
        }

        var direction = delta / length;
        var perpendicular = new Vector(-direction.Y, direction.X);

        // The head grows with the stroke but never outweighs short arrows.
        var head = Math.Min(length, Math.Max(12, thickness * 4.5));
        var halfWidth = head * 0.45;
        var back = to - direction * head;

        // The shaft stops 60 percent of the head short of the tip, so its round cap stays hidden
        // inside the head instead of poking past the point.
        dc.DrawLine(MakePen(color, thickness, PenLineCap.Round), from, to - direction * (head * 0.6));

        var headGeometry = new StreamGeometry();
        using (var ctx = headGeometry.Open())
        {
            // A filled, closed triangle with no stroke, so the tip stays sharp rather than rounded
            // by a pen.
            ctx.BeginFigure(to, true, true);
            ctx.LineTo(back + perpendicular * halfWidth, false, false);
            ctx.LineTo(back - perpendicular * halfWidth, false, false);
        }
        headGeometry.Freeze();

        dc.DrawGeometry(Freeze(new SolidColorBrush(color)), null, headGeometry);
    }

    static Pen MakePen(Color color, double thickness, PenLineCap cap)
    {
        return MakePen(Solid(color), thickness, cap);
    }

    static Pen MakePen(Brush brush, double thickness, PenLineCap cap)
    {
        var pen = new Pen(brush, thickness)
        {
            StartLineCap = cap,
            EndLineCap = cap,
            LineJoin = PenLineJoin.Round,
        };
        pen.Freeze();
        return pen;
    }

    static SolidColorBrush Solid(Color color) => Freeze(new SolidColorBrush(color));

    static T Freeze<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }
}
