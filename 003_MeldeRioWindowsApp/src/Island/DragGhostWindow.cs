using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

//  The floating card shown while something is dragged inside the island's result area: either a
//  stack of the pictures being moved (press-gesture reorder) or the dragged thing's own label
//  (drag-to-send). It is topmost, non-activating, off the taskbar and not hit-testable.
#pragma warning disable CA1001 // The window is owned by its Island for its whole life.
internal sealed class DragGhostWindow : Window
#pragma warning restore CA1001
{
    const double Thumb = 64;
    const double Step = 6;
    const int MaxShown = 3;
    const double CardWidth = 220;
    const double Offset = 14;

    nint _handle;

    public DragGhostWindow()
    {
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        ShowActivated = false;
        ResizeMode = ResizeMode.NoResize;
        SizeToContent = SizeToContent.WidthAndHeight;
        WindowStartupLocation = WindowStartupLocation.Manual;
        IsHitTestVisible = false;
        Opacity = 0.75;

        // Interop flags go on once the native handle exists; SourceInitialized is the first point
        // where it does.
        SourceInitialized += (_, _) => OverlayNative.MakeOverlay(new WindowInteropHelper(this).Handle,
            true, false);
    }

    //  The press-gesture ghost: the moving picture, with a count bubble when more are moving along.
    public void Begin(IReadOnlyList<ImageSource?> pictures)
    {
        // At most three thumbnails are drawn; a single picture gives shown = 1, so the canvas is
        // 64+22 by 64+18.
        var shown = Math.Min(MaxShown, pictures.Count);
        var canvas = new Canvas
        {
            Width = Thumb + (shown - 1) * Step + 22,
            Height = Thumb + (shown - 1) * Step + 18
        };

        //  Back of the stack first, the top of it last (= drawn on top), each further back one offset down-right.
        for (var i = shown - 1; i >= 0; i--)
        {
            var thumb = new Border
            {
                Width = Thumb,
                Height = Thumb,
                CornerRadius = new CornerRadius(10),
                BorderThickness = new Thickness(2),
                BorderBrush = Brushes.White,
                Background = pictures[i] is { } picture
                    ? new ImageBrush(picture) { Stretch = Stretch.UniformToFill }
                    : Brushes.Gray,
                Effect = Shadow()
            };
            // Picture i sits i×6 px down-right. The loop goes from the back, so index 0 is added
            // last and ends up on top.
            Canvas.SetLeft(thumb, 4 + i * Step);
            Canvas.SetTop(thumb, 10 + i * Step);
            canvas.Children.Add(thumb);
        }

        // The badge shows the full count, which can be higher than the three thumbnails drawn.
        if (pictures.Count > 1)
        {
            var badge = new Border
            {
                MinWidth = 22,
                Height = 22,
                Padding = new Thickness(6, 0, 6, 0),
                CornerRadius = new CornerRadius(11),
                Child = new TextBlock
                {
                    Text = pictures.Count.ToString(CultureInfo.CurrentCulture),
                    Foreground = Brushes.White,
                    FontSize = 12,
                    FontWeight = FontWeights.SemiBold,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center
                }
            };
            badge.SetResourceReference(Border.BackgroundProperty, ThemeKeys.Accent);
            // At x = 56 the badge overlaps the top thumbnail's right edge. It has no Top, so it
            // stays at the canvas top, above the thumbs' 10 px inset.
            Canvas.SetLeft(badge, 56);
            canvas.Children.Add(badge);
        }

        Present(canvas);
    }

    //  The drag-to-send ghost: the source's own symbol and label (a board part has no preview picture).
    public void Begin(Geometry glyph, string text)
    {
        var icon = new Path
        {
            Data = glyph,
            Width = 16,
            Height = 16,
            Stretch = Stretch.Uniform,
            VerticalAlignment = VerticalAlignment.Top,
            Margin = new Thickness(0, 1, 8, 0)
        };
        icon.SetResourceReference(Shape.FillProperty, ThemeKeys.TextPrimary);
        var label = new TextBlock
        {
            Text = text,
            FontSize = 12,
            TextWrapping = TextWrapping.Wrap,
            TextTrimming = TextTrimming.CharacterEllipsis,
            MaxHeight = 34
        };
        label.SetResourceReference(TextBlock.ForegroundProperty, ThemeKeys.TextSecondary);
        var card = new Border
        {
            MaxWidth = CardWidth,
            Margin = new Thickness(4, 4, 10, 10),
            Padding = new Thickness(10, 8, 12, 8),
            CornerRadius = new CornerRadius(12),
            BorderThickness = new Thickness(1.5),
            Effect = Shadow(),
            Child = new DockPanel
            {
                Children = { icon, label }
            }
        };
        card.SetResourceReference(Border.BackgroundProperty, "SurfaceBrush");
        card.SetResourceReference(Border.BorderBrushProperty, ThemeKeys.Accent);
        Present(card);
    }

    //  Called from GiveFeedback while the ghost is up: track the cursor, then swap the system's
    //  forbidden cursor for a plain arrow over our own window, where a refused drop is just a no-op.
    public void Feedback(GiveFeedbackEventArgs e)
    {
        // Without the cursor position, there is nothing to move the ghost to and no window to
        // test.
        if (!OverlayNative.TryGetCursor(out var cursor)) return;

        if (_handle != IntPtr.Zero && OverlayNative.TryGetSize(_handle, out var size))
        {
            // Offset is in DIPs but the native move uses physical pixels. At 150% scaling, 14
            // becomes 21.
            var offset = Offset * VisualTreeHelper.GetDpi(this).DpiScaleX;
            // CenterOn takes a centre, so half the size is added to put the top-left corner offset
            // down-right of the cursor.
            OverlayNative.CenterOn(_handle,
                new Point(cursor.X + offset + size.Width / 2, cursor.Y + offset + size.Height / 2),
                true);
        }
        // Only when the drop is refused and the cursor is over one of this app's windows;
        // elsewhere the system cursor stays.
        if (e.Effects == DragDropEffects.None && OverlayNative.IsOwnWindowAt(cursor))
        {
            e.UseDefaultCursors = false;
            Mouse.SetCursor(Cursors.Arrow);
            e.Handled = true;
        }
    }

    public void End()
    {
        Hide();
        // Dropping the content frees the pictures; the next Begin rebuilds it.
        Content = null;
    }

    void Present(UIElement content)
    {
        Content = content;
        // EnsureHandle creates the native window before Show, so Feedback can move it straight
        // away.
        _handle = new WindowInteropHelper(this).EnsureHandle();
        Left = Top = -10000;   // Offscreen until the first move — never a flash at the corner.
        Show();
    }

    static DropShadowEffect Shadow() => new() { BlurRadius = 8, ShadowDepth = 1, Opacity = 0.35 };
}
