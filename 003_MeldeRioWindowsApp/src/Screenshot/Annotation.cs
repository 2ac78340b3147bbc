using System.Windows;
using System.Windows.Media;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// One mark on a screenshot. Points are in the image's device pixels, which is the only
/// space the renderer ever draws in, so the edit matches what {CaptureExporter} writes
/// and no undo records anything true only at the current window size.
/// </summary>
internal sealed record Annotation(
    AnnotationKind Kind,
    Color Color,
    double Thickness,
    IReadOnlyList<Point> Points,
    string? Text = null,
    Brush? Mosaic = null)     // the frozen pixelation, only for the two Mosaic kinds
{
    /// <summary>Everything bar the straight tools trails its pointer.</summary>
    public bool Freehand => Kind is AnnotationKind.Pen or AnnotationKind.Marker or AnnotationKind.MosaicBrush;
}
