using System.Drawing;

namespace MeldeRio.Windows.Office.Pdf.Annotations;

/// <summary>A rectangle outline (annotation <c>Square</c>).</summary>
public sealed record RectMark(RectF Rect, Color Color, double Width = 2, double Opacity = 1) : PdfMark(Color, Width, Opacity);

/// <summary>An ellipse outline (annotation <c>Circle</c>).</summary>
public sealed record EllipseMark(RectF Rect, Color Color, double Width = 2, double Opacity = 1) : PdfMark(Color, Width, Opacity);
