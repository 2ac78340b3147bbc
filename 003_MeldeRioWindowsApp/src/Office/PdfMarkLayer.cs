/*
 * Draws PDF annotation marks over one page at a given zoom, mapping page coordinates to view
 * coordinates through PdfDrawState.ToView. The static helpers build one view-space geometry per
 * mark, and both OnRender and Hit use it, so what is drawn and what can be clicked share a single
 * shape. Text marks are drawn differently: a transform maps local page units onto the view, and
 * the text is clipped to the mark's rectangle.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using pelbera;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pdf.Annotations;

namespace MeldeRio.Windows.App.Office;

internal sealed class PdfMarkLayer(
    PageSlot page, IEnumerable<PdfMark> marks, double zoom) : FrameworkElement
{
    internal static readonly FontFamily AnnotationFont = new(
        new Uri(pelbera.Resources.st.aQ()), pelbera.Resources.st.yA());

    internal static SolidColorBrush Brush(System.Drawing.Color color)
    {
        // The color's alpha is dropped; transparency comes only from the mark's Opacity, pushed in
        // OnRender.
        return new SolidColorBrush(Color.FromRgb(color.R, color.G, color.B));
    }

    internal static Rect ViewBounds(PageSlot page, PdfMark mark, double zoom)
    {
        // Rect built from two corner points takes their minimum and maximum, so it has a positive
        // size even if ToView flips an axis.
        RectF r = PdfDrawState.Bounds(mark);
        return new Rect(
            PdfDrawState.ToView(page, new PointF(r.X, r.Y), zoom),
            PdfDrawState.ToView(page, new PointF(r.X + r.Width, r.Y + r.Height), zoom));
    }

    internal static Geometry Geometry(PageSlot page, PdfMark mark, double zoom)
    {
        if (mark is RectMark or TextMark) return new RectangleGeometry(ViewBounds(page, mark, zoom));
        if (mark is EllipseMark) return new EllipseGeometry(ViewBounds(page, mark, zoom));
        // Ink and line marks become open, unfilled polylines; any other mark type yields an empty
        // geometry.
        var g = new StreamGeometry();
        // Disposing the context when the method exits closes it and commits the figures into g.
        using var ctx = g.Open();
        Point V(PointF p) => PdfDrawState.ToView(page, p, zoom);
        void Poly(IEnumerable<PointF> points)
        {
            var v = points.Select(V).ToArray();
            // Each point list needs at least one point, because v[0] starts the figure.
            ctx.BeginFigure(v[0], false, false);
            ctx.PolyLineTo(v.Skip(1).ToArray(), true, false);
        }
        if (mark is InkMark ink)
            foreach (var s in ink.Strokes) Poly(s);
        if (mark is LineMark line)
        {
            Poly([line.Start, line.End]);
            // A zero-length line has no direction, so no arrowhead is added.
            if (line.ArrowEnd && line.Start != line.End)
            {
                // Barb length is four times the width, but never less than 6 page units; width 1
                // gives 6 and width 2 gives 8.
                double atan2 = Math.Atan2(line.End.Y - line.Start.Y, line.End.X - line.Start.X), length = Math.Max(6, line.Width * 4);
                PointF Head(double a) => new((float)(line.End.X - length * Math.Cos(a)), (float)(line.End.Y - length * Math.Sin(a)));
                // The two barbs run back from the end at 30 degrees either side of the line's
                // direction.
                Poly([Head(atan2 - Math.PI / 6), line.End, Head(atan2 + Math.PI / 6)]);
            }
        }
        return g;
    }

    internal static bool Hit(PageSlot page, PdfMark mark, Point point, double zoom)
    {
        Geometry g = Geometry(page, mark, zoom);
        // Rectangles, ellipses and text hit anywhere inside. Every mark also hits near its
        // outline, using the drawing pen's thickness plus 8 view units.
        return mark is RectMark or EllipseMark or TextMark && g.FillContains(point)
            || g.StrokeContains(new Pen(Brushes.Black, mark.Width * zoom / 0.75 + 8), point);
    }

    protected override void OnRender(DrawingContext dc)
    {
        foreach (var mark in marks)
        {
            var brush = Brush(mark.Color);
            dc.PushOpacity(mark.Opacity);
            if (mark is TextMark t)
            {
                RectF r = t.Rect;
                // The origin is the rectangle corner at (X, Y+Height); x and y are the view-space
                // steps for one page unit along X and one unit of decreasing Y.
                Point o = PdfDrawState.ToView(page, new PointF(r.X, r.Y + r.Height), zoom);
                Vector x = PdfDrawState.ToView(page, new PointF(r.X + 1, r.Y + r.Height), zoom) - o, y = PdfDrawState.ToView(page, new PointF(r.X, r.Y + r.Height - 1), zoom) - o;
                // Text laid out in local page units is placed on the view by this matrix, which
                // also carries the zoom.
                dc.PushTransform(new MatrixTransform(new Matrix(x.X, x.Y, y.X, y.Y, o.X, o.Y)));
                // The clip is in local units, so text outside the mark's width and height is cut
                // off.
                dc.PushClip(new RectangleGeometry(new Rect(0, 0, r.Width, r.Height)));
                var text = new FormattedText(t.Text, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                    new Typeface(AnnotationFont, FontStyles.Normal, FontWeights.SemiBold, FontStretches.Normal), t.FontSize, brush, VisualTreeHelper.GetDpi(this).PixelsPerDip)
                {
                    MaxTextWidth = Math.Max(0.01, r.Width),
                    MaxTextHeight = Math.Max(0.01, r.Height)
                };
                dc.DrawText(text, default);
                // Pops the clip, then the transform, in the reverse order of pushing.
                dc.Pop();
                dc.Pop();
            }
            else
            {
                // Dividing by 0.75 converts the width from points to 96-dpi pixels before zooming.
                var pen = new Pen(brush, mark.Width * zoom / 0.75)
                {
                    StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round
                };
                dc.DrawGeometry(null, pen, Geometry(page, mark, zoom));
                // A stroke whose points all match draws a zero-length line, which shows nothing,
                // so a dot with the pen's diameter is drawn in its place.
                if (mark is InkMark ink)
                    foreach (var stroke in ink.Strokes.Where(s => s.All(p => p == s[0])))
                        dc.DrawEllipse(brush, null, PdfDrawState.ToView(page, stroke[0], zoom), pen.Thickness / 2, pen.Thickness / 2);
            }
            // Matches the PushOpacity made for this mark.
            dc.Pop();
        }
    }
}
