/*
 * Hosts a single DrawingVisual as this element's only visual child and replaces its content with
 * whatever Drawing is passed to Show, ignoring mouse hit tests.
 */
using System.Windows;
using System.Windows.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>A WPF element that shows one Drawing.</summary>
internal sealed class DrawingHost : FrameworkElement
{
    private readonly DrawingVisual _visual = new();

    public DrawingHost()
    {
        IsHitTestVisible = false;
        AddVisualChild(_visual);
    }

    protected override int VisualChildrenCount => 1;

    public void Show(Drawing? drawing)
    {
        using DrawingContext dc = _visual.RenderOpen();
        // RenderOpen discards the previous content, so passing null leaves the host empty.
        if (drawing != null)
        {
            dc.DrawDrawing(drawing);
        }
    }

    protected override Visual GetVisualChild(int index) => _visual;
}
