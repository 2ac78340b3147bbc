/*
 * Drives one button's content through idle, waiting, progress, done and failed looks, each set by
 * one public call. The constructor stacks four overlapping faces in one grid cell, with a label
 * beside them, and then calls Reset. Each public call picks a face through Look, sets the label
 * text and calls Slide. Slide decides from the shared busy flag and the hover and focus state
 * whether the label should be open. Done starts a timer whose tick calls Reset, and the other
 * state calls stop that timer first.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using System.Windows.Threading;
using MeldeRio.Windows.App.Design;
using MeldeRio.Windows.App.Infrastructure;

namespace MeldeRio.Windows.App.Island;

// An action's face: its glyph, its spinner, its progress ring or its tick, exactly one showing at any time. On a labelled
// button the label slides open while the action is busy, hovered or focused, and slides shut otherwise.
internal sealed class GlassAction
{
    private readonly Button _button;
    private readonly Geometry _icon;
    private readonly string _label;
    private readonly bool _labelled;
    private readonly Path _glyph;
    private readonly ContentControl _spinner = new();
    private readonly Grid _ring = new() { Width = 15, Height = 15 };
    private readonly Path _arc = new() { StrokeThickness = 2, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round };
    private readonly Path _tick;
    private readonly TextBlock _text;
    /// <summary>
    /// _busy holds the label open without hover or focus. _open remembers the last state Slide
    /// applied, so animations start only when that state changes.
    /// </summary>
    private bool _busy, _open;
    /// <summary>
    /// Cancelling this in Reset, Wait, Progress and Fail keeps a pending restore from wiping out a
    /// newer state.
    /// </summary>
    private readonly DispatcherTimer _restore = new();

    public GlassAction(Button button, Geometry icon, string label, bool labelled)
    {
        _button = button;
        _icon = icon;
        _label = label;
        _labelled = labelled;
        _glyph = new Path { Data = icon, Width = 15, Height = 15, Stretch = Stretch.Uniform };
        _glyph.SetBinding(Shape.FillProperty, new Binding(Appearance.OwnerForeground) { Source = button });
        _spinner.Style = (Style)button.FindResource(SpinnerStyles.Spinner);
        _spinner.Width = _spinner.Height = 15;
        var track = new Ellipse { StrokeThickness = 2, Opacity = 0.25 };
        track.SetBinding(Shape.StrokeProperty, new Binding(Appearance.OwnerForeground) { Source = button });
        _arc.SetResourceReference(Shape.StrokeProperty, GlassActionBrushKeys.ProgressArc);
        _ring.Children.Add(track);
        _ring.Children.Add(_arc);
        _tick = new Path { Data = Geometry.Parse("M 3.5 7.8 L 6.4 10.7 L 11.5 4.2"), Width = 15, Height = 15, Stretch = Stretch.Uniform,
            StrokeThickness = 3, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round };
        _tick.SetResourceReference(Shape.StrokeProperty, GlassActionBrushKeys.DoneTick);
        // MaxWidth 0 and Opacity 0 start the label shut, matching _open's initial false; Slide
        // animates only these two values and the margin.
        _text = new TextBlock { FontSize = 12, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center, MaxWidth = 0, Opacity = 0 };
        _text.SetBinding(TextBlock.ForegroundProperty, new Binding(Appearance.OwnerForeground) { Source = button });
        button.Content = new StackPanel
        {
            Orientation = Orientation.Horizontal,
            Children = { new Grid { Children = { _glyph, _spinner, _ring, _tick } }, _text }
        };
        // The automation name stays the fixed label, even when Wait, Progress, Done or Fail change
        // the visible text.
        AutomationProperties.SetName(button, label);
        // Unlabelled buttons skip these hooks; their Slide never opens anyway, because _labelled
        // is false.
        if (labelled)
        {
            button.MouseEnter += (_, _) => Slide(); button.MouseLeave += (_, _) => Slide();
            button.GotKeyboardFocus += (_, _) => Slide(); button.LostKeyboardFocus += (_, _) => Slide();
        }
        _restore.Tick += (_, _) => Reset();
        Reset();
    }

    /// <summary>
    /// True clears the local values so the button's style applies again; false sets dynamic
    /// resource references, so theme changes still reach the button.
    /// </summary>
    public bool OnPicture { set { if (value) { _button.ClearValue(Control.BackgroundProperty); _button.ClearValue(Control.ForegroundProperty); _button.ClearValue(Control.BorderThicknessProperty); } else { _button.SetResourceReference(Control.BackgroundProperty, GlassActionBrushKeys.OffPictureBackground); _button.SetResourceReference(Control.ForegroundProperty, GlassActionBrushKeys.OffPictureText); _button.BorderThickness = new Thickness(0); } } }

    public void Reset()
    {
        _restore.Stop();
        _busy = false;
        Look(glyph: true);
        _text.Text = _label;
        // Fail replaced the foreground with a resource reference, so it is cleared and the owner
        // binding restored.
        _text.ClearValue(TextBlock.ForegroundProperty);
        _text.SetBinding(TextBlock.ForegroundProperty, new Binding(Appearance.OwnerForeground) { Source = _button });
        Slide();
    }

    public void Wait(string label)
    {
        _restore.Stop();
        _busy = true;
        Look(spinner: true);
        _text.Text = label;
        Slide();
    }

    public void Progress(double value, string label)
    {
        _restore.Stop();
        _busy = true;
        Look(ring: true);
        // Out-of-range input is clamped first: 1.4 draws a full circle and -0.2 an empty arc.
        _arc.Data = Arc(Math.Clamp(value, 0, 1));
        _text.Text = label;
        Slide();
    }

    public void Done(string label, TimeSpan showFor)
    {
        // After showFor the timer's tick calls Reset, which returns the button to its glyph.
        _busy = true;
        Look(tick: true);
        _text.Text = label;
        Slide();
        _restore.Interval = showFor;
        _restore.Start();
    }

    public void Fail(string label)
    {
        _restore.Stop();
        // Without its own message, Fail just tints the original label and lets hover or focus
        // decide whether it opens.
        _busy = !string.IsNullOrEmpty(label);
        Look(glyph: true);
        _text.Text = !string.IsNullOrEmpty(label) ? label : _label;
        _text.SetResourceReference(TextBlock.ForegroundProperty, GlassActionBrushKeys.Failure);
        Slide();
    }

    private void Look(bool glyph = false, bool spinner = false, bool ring = false, bool tick = false)
    {
        _glyph.Visibility = glyph ? Visibility.Visible : Visibility.Collapsed;
        _spinner.Visibility = spinner ? Visibility.Visible : Visibility.Collapsed;
        _ring.Visibility = ring ? Visibility.Visible : Visibility.Collapsed;
        _tick.Visibility = tick ? Visibility.Visible : Visibility.Collapsed;
        // Only the tick pops, and only when motion is enabled.
        if (!tick || !Motion.Enabled) return;
        _tick.RenderTransformOrigin = new(0.5, 0.5);
        // A fresh transform each time makes every Done pop again from zero scale.
        var pop = new ScaleTransform();
        _tick.RenderTransform = pop;
        pop.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(0, 1, 350, Motion.Pop));
        pop.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(0, 1, 350, Motion.Pop));
    }

    // Opens the label while the action is busy, hovered or focused and closes it otherwise: the width animates and the
    // label fades along with it.
    private void Slide()
    {
        // Empty text never opens, even while busy.
        var open = _labelled && (_busy || _button.IsMouseOver || _button.IsKeyboardFocusWithin) && _text.Text.Length > 0;
        if (open == _open) return;
        _open = open;
        // Opening eases to a 210 cap over 400 ms and closing takes 300 ms; with motion off the
        // duration is 0, so the change is instant.
        _text.BeginAnimation(FrameworkElement.MaxWidthProperty, Motion.To(open ? 210 : 0, Motion.Enabled ? (open ? 400 : 300) : 0, open ? Motion.SpringSoft : Motion.EaseOut));
        // The fade starts 80 ms late when opening, so the text appears after the width has begun
        // to grow.
        _text.BeginAnimation(UIElement.OpacityProperty, Motion.To(open ? 1 : 0, Motion.Enabled ? 200 : 0, delay: open ? 80 : 0));
        _text.Margin = new Thickness(open ? 6 : 0, 0, 0, 0);
    }

    private static Geometry Arc(double value)
    {
        // At a full turn the arc's start and end points coincide, and an ArcSegment between equal
        // points draws nothing, so a whole circle is returned instead.
        if (value >= 0.999) return new EllipseGeometry(new Point(7.5, 7.5), 6.5, 6.5);
        var angle = value * 2 * Math.PI;
        // The arc starts at the top, (7.5, 1), and runs clockwise: 0.25 gives an angle of π/2, so
        // it ends at (14, 7.5).
        var end = new Point(7.5 + 6.5 * Math.Sin(angle), 7.5 - 6.5 * Math.Cos(angle));
        var figure = new PathFigure { StartPoint = new Point(7.5, 1), IsClosed = false };
        // Past half a turn the large-arc flag is needed, so that 0.75 sweeps 270 degrees rather
        // than 90.
        figure.Segments.Add(new ArcSegment(end, new Size(6.5, 6.5), 0, value > 0.5, SweepDirection.Clockwise, true));
        return new PathGeometry([figure]);
    }
}
