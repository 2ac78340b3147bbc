using System.Windows;
using System.Windows.Media;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// Draws the marks over the frozen capture, in the image's device-pixel space.
/// <para>
/// The committed items are cached as one {DrawingGroup}: while a stroke is in progress
/// only the draft re-renders, so a busy screenshot costs nothing per frame. The cache is
/// invalidated whenever the host's screen DPI changes, because the group is vector and
/// would otherwise rasterize to whatever scale it was first drawn at.
/// </para>
/// </summary>
internal sealed class AnnotationLayer : FrameworkElement
{
    IReadOnlyList<Annotation> _items = Array.Empty<Annotation>();
    Annotation? _draft;
    Drawing? _committed;
    double _committedDpi;

    public void SetItems(IReadOnlyList<Annotation> items)
    {
        _items = items;
        _committed = null;
        InvalidateVisual();
    }

    public void SetDraft(Annotation? draft)
    {
        _draft = draft;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        var dpi = VisualTreeHelper.GetDpi(this).PixelsPerDip;

        // Rebuilt when the items change (SetItems clears the cache) or when the DPI changes, since
        // text inside is laid out for a specific pixels-per-dip value.
        if (_committed is null || _committedDpi != dpi)
        {
            _committed = BuildCommitted(dpi);
            _committedDpi = dpi;
        }

        drawingContext.DrawDrawing(_committed);

        if (_draft is not null)
        {
            // The draft is drawn last, on top of everything committed, and is never cached.
            AnnotationRenderer.Draw(drawingContext, _draft, dpi);
        }
    }

    DrawingGroup BuildCommitted(double pixelsPerDip)
    {
        var group = new DrawingGroup();
        using (var dc = group.Open())
        {
            foreach (var annotation in _items)
            {
                AnnotationRenderer.Draw(dc, annotation, pixelsPerDip);
            }
        }
        group.Freeze();
        return group;
    }
}
