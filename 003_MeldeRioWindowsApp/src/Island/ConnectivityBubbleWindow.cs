using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// A transparent, click-through overlay window that plays the connectivity bubble next to the pet.
/// On connecting, the bubble grows at its slot beside the pet, holds, then slides back into the pet's
/// edge and finishes. On disconnecting, it emerges from the edge with a neck that stretches until it
/// snaps, holds, then shrinks away.
/// </summary>
internal sealed class ConnectivityBubbleWindow : Window
{
    /// <summary>
    /// One phase at a time, advanced by the compositor clock.
    /// </summary>
    private enum Phase { Hidden, Grow, Hold, Return, Emerge, Shrink }

    private const double BubbleSize = 38; // dp
    private const double IconSize = 24;   // dp
    private const double WindowSize = 140; // dp: room for the bubble + margin

    private const double SlotGap = 10;    // dp
    private const double SlotDown = 20;   // dp
    private const double NeckInset = 5;  // dp
    private const double MinMouth = 12;  // dp
    private const double BreakGap = 17;  // dp

    private const double BubbleShadow = 0.35;

    /// <summary>
    /// Phase durations, in seconds.
    /// </summary>
    private const double GrowSeconds = 0.5;
    private const double HoldSeconds = 1.2;
    private const double ReturnSeconds = 0.7;
    private const double EmergeSeconds = 0.9;
    private const double ShrinkSeconds = 0.4;
    private const double UpdateHoldSeconds = 2.4;

    private static readonly Brush ConnectedBrush = Frozen(34, 197, 94);
    private static readonly Brush DisconnectedBrush = Frozen(239, 68, 68);
    private static readonly Brush UpdateBrush = Frozen(59, 130, 246);

    private readonly Func<PetAnchor> _anchor;
    private readonly NeckShape _neck;
    private readonly Ellipse _bubble;
    private readonly DropShadowEffect _shadow;
    private readonly ScaleTransform _stretch;
    private readonly RotateTransform _rotate;
    private readonly Grid _icon;
    private readonly Path _glyph;
    private readonly Line _slash;
    private readonly ScaleTransform _iconScale;
    private readonly Stopwatch _clock;
    private IntPtr _handle;
    private double _scale;
    private Phase _phase;
    private TimeSpan _phaseStart;
    private bool _connecting;
    private double _hold;
    private bool _subscribed;
    private bool _broken;
    private double _brokenAt;
    private bool _touched;
    private Point _pos;
    private double _along;
    private double _across;
    private double _angle;
    private double _iconValue;
    private double _progress;
    private bool _neckOn;

    public ConnectivityBubbleWindow(Func<PetAnchor> anchor)
    {
        _anchor = anchor;
        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        ShowActivated = false;
        ResizeMode = ResizeMode.NoResize;
        Width = WindowSize;
        Height = WindowSize;
        WindowStartupLocation = WindowStartupLocation.Manual;
        IsHitTestVisible = false; // unclickable

        _clock = Stopwatch.StartNew();
        _neck = new NeckShape();
        _shadow = new DropShadowEffect { BlurRadius = SlotGap, ShadowDepth = 2, Opacity = BubbleShadow };
        _stretch = new ScaleTransform(0, 0);
        _rotate = new RotateTransform(0);
        _iconScale = new ScaleTransform(0, 0);
        _hold = HoldSeconds;
        _scale = 1;

        _bubble = new Ellipse
        {
            Width = BubbleSize,
            Height = BubbleSize,
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = new TransformGroup { Children = { _stretch, _rotate } },
            Effect = _shadow,
        };
        _bubble.SetResourceReference(Shape.FillProperty, pelbera.byw.aCZ());
        Canvas.SetLeft(_bubble, 51);
        Canvas.SetTop(_bubble, 51);

        _glyph = new Path { Width = BreakGap, Height = BreakGap, Stretch = Stretch.Uniform, HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        _slash = new Line { X1 = 4, Y1 = SlotDown, X2 = SlotDown, Y2 = 4, Stroke = DisconnectedBrush, StrokeThickness = 2.2, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round };
        _icon = new Grid
        {
            Width = IconSize,
            Height = IconSize,
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = _iconScale,
            Children = { _glyph, _slash },
        };
        Canvas.SetLeft(_icon, 58);
        Canvas.SetTop(_icon, 58);

        // Neck behind the bubble, icon on top.
        var root = new Canvas { Width = WindowSize, Height = WindowSize };
        root.Children.Add(_neck.Element);
        root.Children.Add(_bubble);
        root.Children.Add(_icon);
        Content = root;

        SourceInitialized += (_, _) => OverlayNative.MakeOverlay(new WindowInteropHelper(this).Handle, clickThrough: true, activatable: false);
    }

    /// <summary>Fires once when the returning bubble first meets the pet's edge.</summary>
    public event Action? Touched;

    /// <summary>Fires when the emerging bubble's neck breaks away from the pet's edge.</summary>
    public event Action? Snapped;

    /// <summary>
    /// Fires once the gesture is over and the window is hidden.
    /// </summary>
    public event Action? Finished;

    /// <summary>True while a gesture has not finished.</summary>
    public bool IsPlaying => _phase != Phase.Hidden;

    /// <summary>
    /// Plays <paramref name="change"/>. False when a gesture is already running.
    /// </summary>
    public bool Play(ConnectivityChange change) => Play(Icons.Get(
            change.Kind == ConnectivityKind.Wifi ? pelbera.byw.acA() : pelbera.byw.aCz()),
        change.Connected ? ConnectedBrush : DisconnectedBrush,
        merge: change.Connected,
        hold: HoldSeconds);

    /// <summary>
    /// Plays the update gesture: the merging bubble with a longer hold. False when a gesture is already running.
    /// </summary>
    public bool PlayUpdate() => Play(Icons.Get(pelbera.byw.aca()),
        UpdateBrush,
        merge: true,
        hold: UpdateHoldSeconds);

    private bool Play(Geometry glyph, Brush fill, bool merge, double hold)
    {
        // Only one gesture runs at a time. A second request is refused rather than queued or
        // restarted.
        if (IsPlaying) return false;

        _handle = OverlayNative.Handle(this);
        // The overlay is laid out in dp, so the scale is the window's real pixel width over its dp
        // width. A 280 px window gives 2. The floor of 0.5 keeps a small size report from
        // shrinking every offset below half.
        if (OverlayNative.TryGetSize(_handle, out var size)) _scale = Math.Max(0.5, size.Width / WindowSize);
        _connecting = merge;
        _hold = hold;
        // Every per-gesture flag and animated value is reset here, so nothing left over from the
        // last run or a cancelled one leaks into the first frame.
        _broken = false;
        _touched = false;
        _neckOn = false;
        _along = _across = _iconValue = _progress = _angle = 0;
        _glyph.Data = glyph;
        _glyph.Fill = fill;
        _slash.Visibility = merge ? Visibility.Hidden : Visibility.Visible;

        var anchor = _anchor();
        // A merging bubble starts at its slot beside the pet. An emerging one starts on the pet's
        // edge.
        _pos = merge ? Slot(anchor) : Route(anchor).From;
        // Transforms are applied and the window is placed before Show, so the first visible frame
        // is already at the start point. It is placed again once it has been shown.
        Present();
        OverlayNative.CenterOn(_handle, _pos, size: true);

        Enter(merge ? Phase.Grow : Phase.Emerge);
        Show();
        OverlayNative.CenterOn(_handle, _pos, size: true);
        // Subscribe is guarded, so repeated plays never attach the frame handler twice.
        Subscribe();
        return true;
    }

    /// <summary>
    /// Tears the gesture down without playing its ending and without raising <see cref="Finished"/>.
    /// </summary>
    public void Cancel()
    {
        // Only the window is torn down here. Touched, Snapped and Finished are not raised.
        if (_phase == Phase.Hidden) return;
        _phase = Phase.Hidden;
        Unsubscribe();
        Hide();
    }

    private void Enter(Phase phase)
    {
        _phase = phase;
        _phaseStart = _clock.Elapsed;
    }

    // ---- clock ----

    private void Subscribe()
    {
        if (_subscribed) return;
        _subscribed = true;
        CompositionTarget.Rendering += OnFrame;
    }

    private void Unsubscribe()
    {
        if (!_subscribed) return;
        _subscribed = false;
        CompositionTarget.Rendering -= OnFrame;
    }

    protected override void OnClosed(EventArgs e)
    {
        // Stops further frame callbacks after the window closes. The handler is static-event based
        // and would otherwise keep firing.
        _phase = Phase.Hidden;
        Unsubscribe();
        base.OnClosed(e);
    }

    private void OnFrame(object? sender, EventArgs e)
    {
        // If the gesture ended between frames, this detaches instead of drawing.
        if (_phase == Phase.Hidden)
        {
            Unsubscribe();
            return;
        }
        var elapsed = (_clock.Elapsed - _phaseStart).TotalSeconds;
        var anchor = _anchor();
        // The neck stays hidden unless the current phase rebuilds it this frame.
        _neckOn = false;

        switch (_phase)
        {
            case Phase.Grow: FrameGrow(anchor, elapsed); break;
            case Phase.Hold: FrameHold(anchor, elapsed); break;
            case Phase.Return: FrameReturn(anchor, elapsed); break;
            case Phase.Emerge: FrameEmerge(anchor, elapsed); break;
            case Phase.Shrink: FrameShrink(anchor, elapsed); break;
        }

        // A phase that finished this frame has already hidden the window, so nothing is presented.
        if (_phase != Phase.Hidden) Present();
    }

    // ---- geometry ----

    /// <summary>
    /// The bubble's resting place: just right of the pet, <see cref="SlotDown"/> below its top
    /// (at most half the pet's height down).
    /// </summary>
    private Point Slot(PetAnchor anchor)
    {
        // The drop below the top is capped at half the pet's height. At scale 1 with a 30 dp pet,
        // that gives 15 rather than 20.
        var second = Math.Min(SlotDown * _scale, anchor.Bounds.Height / 2);
        return new Point(anchor.Bounds.Right + 29 * _scale, anchor.Bounds.Top + second);
    }

    /// <summary>
    /// The point on the pet's right edge at height <paramref name="y"/>, inset slightly and clamped
    /// away from the top and bottom corners.
    /// </summary>
    private Point EdgeFor(PetAnchor anchor, double y)
    {
        var first = anchor.Bounds.Top + 4 * _scale;
        // The Max keeps last at or above first. Math.Clamp throws when min exceeds max, which
        // happens for a pet shorter than 8 scaled dp.
        var last = Math.Max(first, anchor.Bounds.Bottom - 4 * _scale);
        return new Point(anchor.Bounds.Right - NeckInset * _scale, Math.Clamp(y, first, last));
    }

    private (Point From, Vector Direction, double Distance) Route(PetAnchor anchor)
    {
        var slot = Slot(anchor);
        var from = EdgeFor(anchor, slot.Y);
        var leg = slot - from;
        var length = leg.Length;
        // The negated test also treats a NaN length as degenerate.
        if (!(length > 1))
            // Degenerate route: fall back to a unit step to the right.
            return (from, new Vector(1, 0), 1);
        return (from, leg / length, length);
    }

    /// <summary>
    /// The neck's mouth half-width at the pet's edge: the bubble's half-size, at least 1.5 dp, and never
    /// wider than the edge's flat run.
    /// </summary>
    private double Mouth(PetAnchor anchor, double dropHalf) => Math.Min(NeckFlat(anchor), Math.Max(1.5 * _scale, dropHalf));

    /// <summary>
    /// The flat run of the pet's edge available to the neck, at least <see cref="MinMouth"/>.
    /// </summary>
    private double NeckFlat(PetAnchor anchor) => Math.Max(MinMouth * _scale, Math.Max(0, anchor.Bounds.Height / 2 - anchor.CornerRadius) + 3 * _scale);

    // ---- phases ----

    /// <summary>
    /// The bubble grows from a speck to full size at its slot, the icon following a little later.
    /// </summary>
    private void FrameGrow(PetAnchor anchor, double t)
    {
        var p = Math.Min(1.0, t / GrowSeconds);
        _pos = Slot(anchor);
        _angle = 0;
        _along = _across = EaseOutBack(p);
        // The icon stays at 0 until 45% of the grow, then eases in over the remaining 55%.
        // EaseOutBack briefly overshoots 1.
        _iconValue = EaseOutBack((p - 0.45) / 0.55);
        if (p >= 1) Enter(Phase.Hold);
    }

    private void FrameHold(PetAnchor anchor, double t)
    {
        _pos = Slot(anchor);
        _angle = 0;
        _progress = 0;
        // A faint breath so the bubble never goes perfectly still.
        _along = _across = 1.0 + 0.035 * Math.Sin(t * 2 * Math.PI / 1.1);
        _iconValue = 1;
        // Connecting or update gestures merge back into the pet. Disconnects shrink away at the
        // slot.
        if (t >= _hold) Enter(_connecting ? Phase.Return : Phase.Shrink);
    }

    /// <summary>
    /// The bubble slides back into the pet's edge while shrinking, the neck drawn between them.
    /// </summary>
    private void FrameReturn(PetAnchor anchor, double t)
    {
        var p = Math.Min(1.0, t / ReturnSeconds);
        var (from, direction, _) = Route(anchor);
        var dia = 19 * _scale;
        var offset = SlotGap * _scale;
        // A shallow bump in size, then a shrink down to a small dot by the end.
        var grow = 1.0 + 0.1 * Math.Sin(Math.PI * Math.Min(1.0, p / 0.8));
        var shrink = 1.0 - 0.95 * Smooth((p - ShrinkSeconds) / 0.45);
        _along = grow * shrink;
        // Dividing by the square root of grow narrows the bubble as it lengthens, so it squashes
        // rather than just inflating.
        _across = shrink / Math.Sqrt(grow);
        var mouthX = dia * _along;
        var neck = p < 0.55
            ? offset * (1 - 0.6 * Smooth(p / 0.55))
            : offset * ShrinkSeconds + (-(0.3 * dia) - mouthX - offset * ShrinkSeconds) * Smooth((p - 0.55) / ShrinkSeconds);
        var edge = new Point(anchor.Bounds.Right, from.Y);
        _pos = edge + direction * (mouthX + neck);
        _angle = Math.Atan2(direction.Y, direction.X) * 180 / Math.PI;
        _iconValue = shrink;
        _progress = Smooth(p / ReturnSeconds);
        _neckOn = _neck.Build(
            center: _pos, side: WindowSize, scale: _scale,
            spark: _pos, sparkHalf: dia * _across, mouthHalf: mouthX,
            edge: from, dir: direction, mouth: Mouth(anchor, dia * _across),
            progress: _progress, dia: dia, flat: 6 * _scale);
        // Touched is raised on the first Return frame only. _touched is reset per play.
        if (!_touched)
        {
            _touched = true;
            Touched?.Invoke();
        }
        // Finish hides the window before raising Finished.
        if (p >= 1) Finish();
    }

    /// <summary>
    /// The bubble is flung out of the pet's edge to its slot, the neck stretching behind it until it
    /// snaps; after the snap the bubble wobbles briefly.
    /// </summary>
    private void FrameEmerge(PetAnchor anchor, double t)
    {
        var p = Math.Min(1.0, t / EmergeSeconds);
        var (from, direction, distance) = Route(anchor);
        var dia = 19 * _scale;
        const double crossover = 0.6;
        // The bubble overshoots to 1.4 times the route length at 60% of the phase, then eases back
        // to exactly the slot by the end.
        var extent = p < crossover
            ? 1.4 * Smooth(p / crossover)
            : 1.4 - 0.4 * EaseOut((p - crossover) / 0.4);
        var mouthX = distance * extent;
        var grow = Smooth(p / 0.35);
        _pos = from + direction * mouthX;
        double stretch;
        if (!_broken)
        {
            // Gap is how far the bubble's near side has pulled clear of the edge. The neck
            // stretches until that gap passes BreakGap.
            var gap = mouthX - dia * grow; // the bubble's near side, measured from the edge
            var pull = Math.Clamp(gap / (BreakGap * _scale), 0.0, 1.0);
            stretch = 1.0 + 0.3 * pull;
            _progress = 1.0 - Smooth(pull);
            // The snap also waits until 20% of the phase has passed, so an early jump can never
            // break the neck at once. At scale 1, it breaks past 17 dp.
            if (p > 0.2 && gap > BreakGap * _scale)
            {
                _broken = true;
                _brokenAt = t;
                Snapped?.Invoke();
            }
        }
        else
        {
            // After the snap, the stretch decays quickly. At 0.1 s it is about 1 + 0.3 × 0.41 ≈
            // 1.12.
            stretch = 1.0 + 0.3 * Math.Exp(-(t - _brokenAt) * 9);
            _progress = 0;
        }
        _along = grow * stretch;
        // Width shrinks by the square root of the stretch, keeping the blob roughly constant in
        // area as it lengthens.
        _across = grow / Math.Sqrt(stretch);
        _angle = Math.Atan2(direction.Y, direction.X) * 180 / Math.PI;
        _iconValue = Smooth((p - 0.3) / 0.5);
        // No neck is drawn while the bubble is still a speck, or after it has snapped.
        if (!_broken && grow > 0.04)
            _neckOn = _neck.Build(
                center: _pos, side: WindowSize, scale: _scale,
                spark: _pos, sparkHalf: dia * _across, mouthHalf: dia * _along,
                edge: from, dir: direction, mouth: Mouth(anchor, dia * _across),
                progress: _progress, dia: dia, flat: 6 * _scale);
        // An emerged bubble rests at its slot, then Hold sends it to Shrink.
        if (p >= 1) Enter(Phase.Hold);
    }

    private void FrameShrink(PetAnchor anchor, double t)
    {
        var p = Math.Min(1.0, t / ShrinkSeconds);
        var scale = 1.0 - Smooth(p); // the bubble and the icon shrink together
        _pos = Slot(anchor);
        _angle = 0;
        _along = _across = scale;
        _iconValue = scale;
        if (p >= 1) Finish();
    }

    private void Finish()
    {
        _phase = Phase.Hidden;
        Unsubscribe();
        Hide();
        Finished?.Invoke();
    }

    // ---- rasterization ----

    private void Present()
    {
        if (!_neckOn)
        {
            _neck.Hide();
        }
        // The shadow fades while the neck is drawn.
        _shadow.Opacity = BubbleShadow * (1 - (_neckOn ? Math.Min(1, _progress * 3) : 0));
        // Scales are floored at 0, so no computed value can mirror the bubble or icon.
        _stretch.ScaleX = Math.Max(0, _along);
        _stretch.ScaleY = Math.Max(0, _across);
        _rotate.Angle = _angle;
        var icon = Math.Max(0, _iconValue);
        _iconScale.ScaleX = _iconScale.ScaleY = icon;

        // During frames the window is only moved and never resized.
        OverlayNative.CenterOn(_handle, _pos, size: false);
    }

    private static Brush Frozen(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        // Frozen brushes are immutable, so these shared static instances can be used by any window
        // without change tracking.
        brush.Freeze();
        return brush;
    }

    private static double Smooth(double t)
    {
        t = Math.Clamp(t, 0.0, 1.0);
        // Smoothstep, with input clamped to 0..1. It is flat at both ends, and 0.5 maps to 0.5.
        return t * t * (3 - 2 * t);
    }

    private static double EaseOut(double t)
    {
        t = Math.Clamp(t, 0.0, 1.0);
        return 1 - (1 - t) * (1 - t);
    }

    private static double EaseOutBack(double t)
    {
        t = Math.Clamp(t, 0.0, 1.0);
        const double c = 2.2;
        var u = t - 1;
        // Back-style ease. It is 0 at t=0 and 1 at t=1, and rises above 1 just before the end.
        return 1 + (c + 1) * u * u * u + c * u * u;
    }
}
