namespace MeldeRio.Windows.App.Island;

using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;

/// <summary>
///     The card, drawn the way its idea is written down: a rectangle whose top corners have turned into a lily,
///     with a straight part below for the work to show itself on.
///     <para>
///         It comes out of the island as a drop on a thread, and goes back as a drop that merges into the island
///         rather than by running the opening motion backwards.
///     </para>
/// </summary>
internal sealed class DropCard
{
    /// <summary>How far the card reaches past the island's colour to either side.</summary>
    public const double SideRoom = 16;

    /// <summary>How far the neck climbs into the island.</summary>
    private const double NeckInset = 4;

    /// <summary>Between the island's bottom edge and the card's stalk.</summary>
    private const double Gap = 12;

    /// <summary>Gap between the window's top (and the island above it) and the card.</summary>
    public const double CardTop = 16;

    /// <summary>The card's lower corners.</summary>
    private const double CardRadius = 24;

    /// <summary>Low enough to show the drop's own rounded tail once the mouse comes close enough to leave it.</summary>
    private const double BottomRoom = 26;

    /// <summary>The radius of the drop before it grows into the card.</summary>
    private const double DropRadius = 20;

    /// <summary>The neck's length at which the thread reads as formed and the stopper comes off.</summary>
    private const double BreakGap = 10;

    /// <summary>How much of the shadow the card floats on.</summary>
    private const double ShadowOpacity = 0.25;

    /// <summary>Long enough to see the leading half-circle being pulled and the thread forming behind it.</summary>
    private const double EmergeSeconds = 0.42;

    private const double GrowSeconds = 0.5;

    /// <summary>The card-to-drop easing duration.</summary>
    private const double ShrinkSeconds = 0.2;

    private const double MergeSeconds = 0.42;
    private readonly Border _blob;
    private readonly FrameworkElement _card;
    private readonly double _cardWidth;
    private readonly double _minCardHeight;
    private readonly NeckShape _neck = new();
    private readonly DispatcherTimer _settleTimer;
    private readonly DropShadowEffect _shadow;
    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private readonly IDropHost _host;
    private readonly Window _window;

    private double _cardHeight;
    private Phase _phase = Phase.Hidden;
    private TimeSpan _phaseStart;
    private bool _subscribed;
    private bool _attached = true;

    private bool _broken;
    private double _brokenAt;

    /// <summary>The card has been handed back to the island, stopper or not.</summary>
    private bool _touched;

    /// <summary>Device pixels per window unit.</summary>
    private double _scale = 1;

    private bool _relayoutQueued;
    private Point _returnFrom;
    private double _returnSeconds;

    /// <param name="stage">The window's only child; the neck goes in on its own below the rest.</param>
    /// <param name="blob">Behind <paramref name="card" />, where the bottom part's colour sits and casts the shadow.</param>
    public DropCard(
        Window window,
        Canvas stage,
        Border blob,
        DropShadowEffect shadow,
        FrameworkElement card,
        IDropHost host,
        double minCardHeight = 160)
    {
        _window = window;
        _blob = blob;
        _shadow = shadow;
        _card = card;
        _cardWidth = card.Width;
        _host = host;
        _minCardHeight = _cardHeight = minCardHeight;
        stage.Children.Insert(0, _neck.Element);

        window.Width = _cardWidth + 2 * SideRoom;
        Canvas.SetLeft(card, SideRoom);
        Canvas.SetTop(card, CardTop);

        // The settle timer is started only when the card forms; 700 ms later the window stops
        // following the island, and it stays put until reopened or returned.
        _settleTimer = new DispatcherTimer(
            SettleTime,
            DispatcherPriority.Normal,
            (_, _) =>
            {
                _settleTimer.Stop();
                _attached = false;
            },
            window.Dispatcher);
        // The DispatcherTimer constructor that takes a callback starts the timer, so it is stopped
        // here until the card has formed.
        _settleTimer.Stop();
    }

    public event Action? Formed;

    public bool IsOpen => _phase != Phase.Hidden;
    public bool IsFormed => _phase == Phase.Open;
    public bool IsClosing => _phase is Phase.Shrink or Phase.Return or Phase.Merge;
    public bool IsOpening => _phase is Phase.Emerge or Phase.Grow;

    public void Open(bool activate = true)
    {
        new WindowInteropHelper(_window)
            .EnsureHandle();

        var target = PresentationSource.FromVisual(_window)?.CompositionTarget;
        if (target != null)
        {
            // Scale is floored at 0.5 because every anchor coordinate is divided by it; a zero or
            // tiny value would throw the window off screen.
            _scale = Math.Max(0.5, target.TransformToDevice.M11);
        }

        _broken = false;
        _touched = false;
        _attached = true;
        Enter(Phase.Emerge);
        if (!Motion.Enabled)
        {
            Enter(Phase.Grow);
            // Back-dating by GrowSeconds makes the first FrameGrow see progress 1 and run its
            // completion block at once.
            _phaseStart -= TimeSpan.FromSeconds(GrowSeconds);
        }

        Relayout();
        Reposition();
        DrawDrop(IslandEdge, 0, 0);
        _window.Show();
        if (activate)
        {
            _window.Activate();
        }

        Subscribe();
    }

    public void BeginClose()
    {
        if (_phase == Phase.Hidden || IsClosing)
        {
            return;
        }

        _settleTimer.Stop();
        _touched = false;
        if (!Motion.Enabled)
        {
            Cancel();
            return;
        }

        // Clearing the running fade-in animation is needed before the shadow's local value of 0
        // can take effect.
        _shadow.BeginAnimation(DropShadowEffect.OpacityProperty, null);
        _shadow.Opacity = 0;
        Enter(Phase.Shrink);
        Subscribe();
    }

    public void Cancel()
    {
        if (_phase == Phase.Hidden)
        {
            return;
        }

        // Hiding here skips the merge, so DetailMerged is never raised on this path.
        _phase = Phase.Hidden;
        Unsubscribe();
        _settleTimer.Stop();
        _attached = true;
        _neck.Hide();
        _window.Hide();
        _host.DetailClosed();
    }

    /// <summary>Lets the window rest where it settled instead of moving with the island any more.</summary>
    public void Detach()
    {
        _settleTimer.Stop();
        _attached = false;
    }

    /// <summary>Keeps the card directly under the island.</summary>
    public void Reposition()
    {
        if (_phase == Phase.Hidden || !_attached)
        {
            return;
        }

        // The window follows the island's anchor every frame while attached, so the neck stays
        // joined as the island moves.
        var position = AnchoredPosition();
        _window.Left = position.X;
        _window.Top = position.Y;
    }

    /// <summary>Where the window goes to hang the card under the island, in the same coordinate frame as the card.</summary>
    private Point AnchoredPosition()
    {
        var anchor = _host.DetailAnchor();
        return new Point(
            anchor.BottomCenter.X / _scale - _window.Width / 2,
            anchor.BottomCenter.Y / _scale - NeckInset);
    }

    /// <summary>The centre of the island's bottom edge, where the drop is released from.</summary>
    private Point IslandEdge => new(_window.Width / 2, NeckInset);

    /// <summary>
    ///     Runs once the card's content has been laid out at its final width: until now
    ///     <see cref="Relayout" /> could only ask for its height, because a multi-line status line is taller in a
    ///     narrow window than in a wide one.
    /// </summary>
    public void QueueRelayout()
    {
        if (_relayoutQueued || _phase == Phase.Hidden)
        {
            return;
        }

        _relayoutQueued = true;
        // Loaded priority runs after layout, so the content is measured at its final width; the
        // flag collapses repeated requests into one pass.
        _window.Dispatcher.BeginInvoke(
            DispatcherPriority.Loaded,
            () =>
            {
                _relayoutQueued = false;
                if (_phase != Phase.Hidden)
                {
                    Relayout();
                }
            });
    }

    private void Relayout()
    {
        // Height is NaN rather than the minimum height, or a second pass that remeasures would treat
        // the previous pass's own result as the chosen size and never shrink again.
        _card.Height = double.NaN;
        _card.Measure(new Size(_cardWidth, double.PositiveInfinity));
        var wanted = Math.Ceiling(_card.DesiredSize.Height);

        // Past what the screen holds the content stops fitting; the panel scrolls from here.
        var bounds = OverlayNative.WorkAreaAt(_host.DetailAnchor().BottomCenter);
        // While attached the card may reach down to the work area's bottom below the window's
        // anchored top; once detached the window can be anywhere, so the whole work area height is
        // the limit.
        var available = _attached
            ? bounds.Bottom / _scale - (AnchoredPosition().Y + CardTop) - Gap
            : bounds.Height / _scale - CardTop - BottomRoom - Gap;

        // The minimum height wins over the space available, so on a short screen the card can run
        // past the work area.
        _cardHeight = Math.Max(_minCardHeight, Math.Min(wanted, available));
        _card.Height = _cardHeight;
        _window.Height = CardTop + _cardHeight + BottomRoom;

        // In the other phases the frame handlers draw the shape themselves each frame.
        if (_phase == Phase.Open)
        {
            DrawCard(_cardWidth, _cardHeight, CardRadius);
        }
    }

    private void Enter(Phase phase)
    {
        _phase = phase;
        _phaseStart = _clock.Elapsed;
    }

    private void Subscribe()
    {
        if (!_subscribed)
        {
            _subscribed = true;
            CompositionTarget.Rendering += OnFrame;
        }
    }

    private void Unsubscribe()
    {
        if (_subscribed)
        {
            _subscribed = false;
            CompositionTarget.Rendering -= OnFrame;
        }
    }

    public void Dispose()
    {
        Unsubscribe();
    }

    // ===== frames =====

    private void OnFrame(object? sender, EventArgs e)
    {
        var t = (_clock.Elapsed - _phaseStart).TotalSeconds;
        Reposition();
        switch (_phase)
        {
            case Phase.Emerge: FrameEmerge(t); break;
            case Phase.Grow: FrameGrow(t); break;
            case Phase.Shrink: FrameShrink(t); break;
            case Phase.Return: FrameReturn(t); break;
            case Phase.Merge: FrameMerge(t); break;
            default: Unsubscribe(); break;
        }
    }

    /// <summary>Half of the island's flat bottom, in window units.</summary>
    private double HalfFlat => _host.DetailAnchor().HalfFlat / _scale;

    /// <summary>
    ///     The half-circle blob getting pulled straight down like gum off a finger, with the thread stretching out
    ///     behind until it has worn too thin and the whole thing lets go at once.
    /// </summary>
    private void FrameEmerge(double t)
    {
        var progress = Math.Min(1, t / EmergeSeconds);
        var edge = IslandEdge;

        const double start = 32;
        // Gap overshoots to 1.3 × 32 = 41.6 at 60% progress, then eases back to 32 at the end,
        // which gives the pull a small recoil.
        var quantity = progress < 0.6
            ? 1.3 * Smooth(progress / 0.6)
            : 1.3 - 0.3 * EaseOut((progress - 0.6) / 0.4);
        var gap = start * quantity;
        var union = Smooth(progress / 0.35);

        var center = new Point(edge.X, edge.Y + gap);
        double stretch;
        var drain = 0d;
        double rx, ry;
        bool hasNeck;
        if (!_broken)
        {
            // Thickness is the stretch of neck between the island edge and the top of the drop:
            // with gap 41.6 and a fully formed drop of radius 20 it is 21.6, past BreakGap.
            var thickness = gap - DropRadius * union;
            var releasedness = Math.Clamp(thickness / BreakGap, 0d, 1d);
            stretch = 1 + 0.3 * releasedness;
            drain = 1 - Smooth(releasedness);
            // The stopper comes off only after the first 0.2 of the emerge progress and once the
            // neck is longer than BreakGap; _broken then stays set for the rest of this open, so
            // the neck is never rebuilt and DetailSnapped fires once.
            if (progress > ShrinkSeconds && thickness > BreakGap)
            {
                _broken = true;
                _brokenAt = t;
                _host.DetailSnapped();
            }
        }
        else
        {
            // After the break the vertical stretch decays from 1.3 toward 1 with a time constant
            // of about 0.11 s, so the drop settles its wobble rather than snapping round.
            stretch = 1 + 0.3 * Math.Exp(-(t - _brokenAt) * 9);
        }

        // Dividing rx by √stretch while multiplying ry by stretch keeps rx·ry, and so the drop's
        // area, unchanged as it lengthens.
        rx = DropRadius * union / Math.Sqrt(stretch);
        ry = DropRadius * union * stretch;
        hasNeck = !_broken && union > 0.04 && _neck.Build(
            new Point(0, 0),
            0,
            1,
            center,
            rx,
            ry,
            edge,
            new Vector(0, 1),
            HalfFlat,
            drain,
            DropRadius,
            NeckInset);
        Shade(hasNeck, drain);
        DrawDrop(center, rx, ry);

        if (progress >= 1)
        {
            Enter(Phase.Grow);
        }
    }

    /// <summary>The drop grows into the card: width, height and corner radius ease from the drop's to the card's.</summary>
    private void FrameGrow(double t)
    {
        var rawProgress = Math.Min(1, t / GrowSeconds);

        var bulge = Smooth(rawProgress / 0.85) + 0.035 * Math.Sin(Math.PI * Math.Clamp((rawProgress - 0.55) / 0.45, 0, 1));
        var spread = Smooth((rawProgress - 0.12) / 0.88);
        // The drop's width and height run on different curves: width starts at once and overshoots
        // by a small sine bump after 55% progress, while height only starts at 12%, so the drop
        // widens before it lengthens.
        var width = Lerp(DropRadius * 2, _cardWidth, bulge);
        var height = Lerp(DropRadius * 2, _cardHeight, spread);
        var radius = Lerp(DropRadius, CardRadius, Smooth(rawProgress));
        Shade(false, 0);
        _shadow.Opacity = 0;
        DrawCard(width, height, radius);
        _card.Opacity = Smooth((rawProgress - 0.45) / 0.55);

        if (rawProgress >= 1)
        {
            Enter(Phase.Open);
            // The open card needs no per-frame work, so rendering stops until BeginClose
            // subscribes again.
            Unsubscribe();
            _settleTimer.Start();
            _host.DetailOpened();
            DrawCard(_cardWidth, _cardHeight, CardRadius);
            _card.Opacity = 1;
            _shadow.BeginAnimation(
                DropShadowEffect.OpacityProperty,
                new DoubleAnimation(0, ShadowOpacity, ShadowIn));
            Formed?.Invoke();
        }
    }

    /// <summary>The card shrinks back into a drop.</summary>
    private void FrameShrink(double t)
    {
        var raw = Math.Min(1, t / ShrinkSeconds);
        _shadow.Opacity = 0;

        var progress = Smooth(raw);
        _card.Opacity = 1 - Smooth(raw / 0.5);
        DrawCard(
            Lerp(_cardWidth, DropRadius * 2, progress),
            Lerp(_cardHeight, DropRadius * 2, progress),
            Lerp(CardRadius, DropRadius, progress));

        if (raw < 1)
        {
            return;
        }

        _returnFrom = new Point(_window.Left, _window.Top);
        // Under 2 units of travel the window is treated as already home and goes straight to the
        // merge.
        var distance = (AnchoredPosition() - _returnFrom).Length;
        if (distance < 2)
        {
            _attached = true;
            Enter(Phase.Merge);
            return;
        }

        _attached = false;
        // Return time is 0.28 s plus distance/2500, capped at 0.6 s: 500 units take 0.48 s, 800
        // units or more take 0.6 s.
        _returnSeconds = 0.28 + Math.Min(0.32, distance / 2500);
        Enter(Phase.Return);
    }

    /// <summary>Eased quadratic path toward the island. The radii do not read its state.</summary>
    private void FrameReturn(double t)
    {
        var progress = Math.Min(1, t / _returnSeconds);
        var end = AnchoredPosition();
        // The control point sits below the end, by at least 1.5 drop radii, so the path swoops up
        // into the island from beneath.
        var control = new Point(end.X, end.Y + Math.Max(DropRadius * 1.5, 0.4 * (_returnFrom.Y - end.Y)));

        // The weights 0.75 and ShadowOpacity (0.25) sum to 1, so the eased progress still runs
        // from 0 to 1, mixing a smooth curve with a linear share.
        var easedProgress = 0.75 * Smooth(progress) + ShadowOpacity * progress;
        var inverse = 1 - easedProgress;
        _window.Left = inverse * inverse * _returnFrom.X + 2 * inverse * easedProgress * control.X + easedProgress * easedProgress * end.X;
        _window.Top = inverse * inverse * _returnFrom.Y
            + 2 * inverse * easedProgress * control.Y
            + easedProgress * easedProgress * end.Y;

        var breathing = Math.Sin(Math.PI * progress);
        var anchor = IslandEdge;
        Shade(false, 0);
        DrawDrop(new Point(anchor.X, anchor.Y + Gap + DropRadius), DropRadius / (1 + 0.18 * breathing), DropRadius * (1 + 0.3 * breathing));
        if (progress >= 1)
        {
            _attached = true;
            Reposition();
            Enter(Phase.Merge);
        }
    }

    /// <summary>
    ///     A small breath then a 95% sag with the neck coming up short to meet it; the card is handed back on the
    ///     first frame, and the window hides once the motion ends.
    /// </summary>
    private void FrameMerge(double t)
    {
        var progress = Math.Min(1, t / MergeSeconds);
        var edge = IslandEdge;
        var radius = DropRadius;
        var breathe = 1 + 0.1 * Math.Sin(Math.PI * Math.Min(1, progress / 0.8));
        var quantity = 1 - 0.95 * Smooth((progress - 0.4) / 0.45);
        var stretch = breathe * quantity;
        // Here quantity scales rx and then is multiplied by radius where it is used, unlike the
        // emerge phase where rx is already in units.
        var rx = quantity / Math.Sqrt(breathe);
        var ry = radius * stretch;

        // In the second half the gap goes negative, pulling the drop's centre up past the island
        // edge so it disappears into the island.
        var gap = progress < 0.55
            ? Gap * (1 - 0.6 * Smooth(progress / 0.55))
            : Gap * 0.4 + ((-0.3 * radius) - ry - Gap * 0.4) * Smooth((progress - 0.55) / 0.4);
        var center = new Point(edge.X, edge.Y + ry + gap);
        var union = Smooth(progress / 0.7);

        var hasNeck = _neck.Build(new Point(0, 0), 0, 1, center, radius * rx, ry, edge, new Vector(0, 1), HalfFlat, union, radius, NeckInset);
        Shade(hasNeck, union);
        DrawDrop(center, radius * rx, ry);

        // DetailMerged runs once, on the first merge frame, before the shape has visibly joined;
        // _touched is cleared on each open and on each close.
        if (!_touched)
        {
            _touched = true;
            _host.DetailMerged();
        }

        if (progress >= 1)
        {
            _phase = Phase.Hidden;
            Unsubscribe();
            _neck.Hide();
            _window.Hide();
            _host.DetailClosed();
        }
    }

    // ===== drawing =====

    private void Shade(bool neck, double progress)
    {
        if (!neck)
        {
            _neck.Hide();
        }

        // With a neck drawn, the shadow fades out three times as fast as the neck's progress, so
        // it is gone by progress 1/3.
        _shadow.Opacity = ShadowOpacity * (1 - (neck ? Math.Min(1, progress * 3) : 0));
    }

    /// <summary>The floating blob itself.</summary>
    private void DrawDrop(Point center, double rx, double ry)
    {
        rx = Math.Max(0, rx);
        ry = Math.Max(0, ry);
        _blob.Width = 2 * rx;
        _blob.Height = 2 * ry;
        _blob.CornerRadius = new CornerRadius(Math.Min(rx, ry));
        Canvas.SetLeft(_blob, center.X - rx);
        Canvas.SetTop(_blob, center.Y - ry);
        // Whenever the blob is drawn as a drop the card content is hidden; only DrawCard paths
        // reveal it again.
        _card.Opacity = 0;
    }

    /// <summary>The card: its own content, cut to the shape's current width and height. The content is clipped rather than
    ///     re-laid-out, which is what lets the card start out the width the island was and grow.</summary>
    private void DrawCard(double width, double height, double radius)
    {
        width = Math.Max(0, width);
        height = Math.Max(0, height);
        // The radius is capped at half the shorter side, or the rounded rectangle would be asked
        // for corners that overlap.
        radius = Math.Min(radius, Math.Min(width, height) / 2);
        var x = (_window.Width - width) / 2;
        _blob.Width = width;
        _blob.Height = height;
        _blob.CornerRadius = new CornerRadius(radius);
        Canvas.SetLeft(_blob, x);
        Canvas.SetTop(_blob, CardTop);
        // The card sits its own content in a column that is centred in this Canvas, so width = content the window would give it;
        // the clip below reveals only what currently fits.
        _card.Clip = new RectangleGeometry(new Rect(x - SideRoom, 0, width, height), radius, radius);
    }

    // ===== math =====

    private static double Lerp(double from, double to, double k)
    {
        return from + (to - from) * k;
    }

    private static double Smooth(double t)
    {
        t = Math.Clamp(t, 0, 1);
        return t * t * (3 - 2 * t);
    }

    private static double EaseOut(double t)
    {
        t = Math.Clamp(t, 0, 1);
        return 1 - (1 - t) * (1 - t);
    }

    /// <summary>How long the card's shadow takes to fade in once it has formed.</summary>
    private static readonly Duration ShadowIn = new(TimeSpan.FromMilliseconds(350));

    private static readonly TimeSpan SettleTime = TimeSpan.FromMilliseconds(700);

    private enum Phase
    {
        Hidden,
        Emerge,
        Grow,
        Open,
        Shrink,
        Return,
        Merge,
    }
}
