using System.Drawing;

namespace MeldeRio.Windows.Office.Pdf.Annotations;

/// <summary>The common part of every page mark: its colour, stroke width and opacity, and a name (<c>NM</c>)
/// that is fresh for each new mark.</summary>
public abstract record PdfMark(Color Color, double Width, double Opacity)
{
    /// <summary>The mark's unique name, a new GUID unless set.</summary>
    public string Nm { get; init; } = Guid.NewGuid().ToString("N");
}
