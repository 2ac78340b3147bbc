using System.Windows;
using System.Windows.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The mark of the agent behind a session (Claude or Codex), drawn in a small disc; it turns
/// slowly while the agent is at work.
/// </summary>
internal sealed class AgentLogo : FrameworkElement
{
    /// <summary>Claude's burst: eight rounded rays around the centre, on a 24 by 24 grid.</summary>
    private static readonly Geometry ClaudeMark = Frozen(Burst());

    /// <summary>Codex's mark: a prompt chevron and a cursor bar, on the same grid.</summary>
    private static readonly Geometry CodexMark = Frozen(Geometry.Parse("M 6,7.5 L 11,12 L 6,16.5 M 12.5,17 L 18,17"));

    private static readonly Brush ClaudeInk = Frozen(new SolidColorBrush(Color.FromRgb(0xD9, 0x77, 0x57)));
    private static readonly Brush CodexInk = Frozen(new SolidColorBrush(Color.FromRgb(0xF4, 0xF4, 0xF5)));
    private static readonly Brush Disc = Frozen(new SolidColorBrush(Color.FromArgb(0x26, 0xFF, 0xFF, 0xFF)));

    private string? _agent;
    private bool _spinning;
    private double _angle;
    private TimeSpan _last;

    public AgentLogo()
    {
        Width = Height = 18;
        Unloaded += (_, _) => Spin(false);
        Loaded += (_, _) => Spin(_spinning);
    }

    /// <summary>The agent id (<c>claude</c> or <c>codex</c>); any other agent shows Claude's mark, as its label does.</summary>
    public string? Agent
    {
        get => _agent;
        set { if (value != _agent) { _agent = value; InvalidateVisual(); } }
    }

    /// <summary>The mark turns while the agent works.</summary>
    public bool Spinning
    {
        get => _spinning;
        set
        {
            if (value == _spinning) return;
            _spinning = value;
            if (!value) _angle = 0;
            Spin(value && IsLoaded);
            InvalidateVisual();
        }
    }

    protected override void OnRender(DrawingContext dc)
    {
        double d = Math.Min(ActualWidth, ActualHeight);
        if (d <= 0) return;
        var centre = new Point(ActualWidth / 2, ActualHeight / 2);
        dc.DrawEllipse(Disc, null, centre, d / 2, d / 2);
        bool codex = string.Equals(_agent, "codex", StringComparison.OrdinalIgnoreCase);
        double scale = d / 24 * 0.8;
        dc.PushTransform(new TranslateTransform(centre.X - 12 * scale, centre.Y - 12 * scale));
        dc.PushTransform(new ScaleTransform(scale, scale));
        dc.PushTransform(new RotateTransform(_angle, 12, 12));
        if (codex) dc.DrawGeometry(null, new Pen(CodexInk, 2.2) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round, LineJoin = PenLineJoin.Round }, CodexMark);
        else dc.DrawGeometry(ClaudeInk, null, ClaudeMark);
        dc.Pop();
        dc.Pop();
        dc.Pop();
    }

    private void Spin(bool on)
    {
        CompositionTarget.Rendering -= OnFrame;
        _last = TimeSpan.Zero;
        if (on && SystemParameters.ClientAreaAnimation) CompositionTarget.Rendering += OnFrame;
    }

    private void OnFrame(object? sender, EventArgs e)
    {
        var now = ((RenderingEventArgs)e).RenderingTime;
        if (_last != TimeSpan.Zero) _angle = (_angle + (now - _last).TotalSeconds * 90) % 360;
        _last = now;
        InvalidateVisual();
    }

    private static Geometry Burst()
    {
        var group = new GeometryGroup();
        for (int i = 0; i < 8; i++)
        {
            var ray = new RectangleGeometry(new Rect(10.6, 2, 2.8, 9), 1.4, 1.4)
            {
                Transform = new RotateTransform(i * 45, 12, 12),
            };
            group.Children.Add(ray);
        }
        group.FillRule = FillRule.Nonzero;
        return group;
    }

    private static T Frozen<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }
}
