using System.Drawing;

namespace MeldeRio.Windows.Office.Pdf.Annotations;

/// <summary>A run of text drawn in a declared font size, with no stroke width and full opacity.</summary>
public sealed record TextMark(RectF Rect, string Text, double FontSize, Color Color) : PdfMark(Color, 0, 1);
