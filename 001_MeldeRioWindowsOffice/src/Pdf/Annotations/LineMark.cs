using System.Drawing;

namespace MeldeRio.Windows.Office.Pdf.Annotations;

/// <summary>A straight segment, optionally with an arrowhead at <see cref="End"/> (annotation <c>Line</c>,
/// <c>LE</c>).</summary>
public sealed record LineMark(PointF Start, PointF End, Color Color, double Width = 2, double Opacity = 1, bool ArrowEnd = false)
    : PdfMark(Color, Width, Opacity);
