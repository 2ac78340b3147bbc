using System.Drawing;

namespace MeldeRio.Windows.Office.Pdf.Annotations;

/// <summary>Freehand ink: one or more strokes, each a run of points.</summary>
public sealed record InkMark(IReadOnlyList<IReadOnlyList<PointF>> Strokes, Color Color, double Width, double Opacity = 1)
    : PdfMark(Color, Width, Opacity);
