/*
 * Shows a pet in a borderless, transparent, topmost overlay window that pops out of an anchor
 * rectangle supplied by the host, sits beside it, wanders across the screens and goes back in.
 * Callers steer it through SetGoal and DockNow. Evaluate turns the current goal and Phase into the
 * next phase. On each WPF render tick, OnFrame runs that phase's Frame method, which computes
 * position, bubble stretch, pet scale and halo into fields that Present then writes to the
 * transforms and the window position. The anchor delegate is read again on every frame, so the pet
 * follows an anchor that moves or resizes. The render subscription lasts from StartEmerge until
 * the window hides, and the events report the emerge, snap, return and dock moments to the host.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace MeldeRio.Windows.App.Island;

internal sealed class PetCompanionWindow : Window
{
    /// <summary>
    /// Design-unit lengths for the 140-unit canvas. Where they meet screen coordinates they are
    /// multiplied by K, the window scale times the anchor size.
    /// </summary>
    private const double BubbleSize = 40;
    private const double PetSize = 30;
    private const double WindowSize = 140;
    private const double SlotGap = 10;
    private const double SlotDown = 20;
    private const double TopClear = 8;
    private const double NeckInset = 5;
    private const double MinMouth = 12;
    private const double BreakGap = 17;
    /// <summary>
    /// Resting opacity of the bubble shadow. Present lowers it while the neck is drawn.
    /// </summary>
    private const double BubbleShadow = 0.35;
    private const double EmergeSeconds = 0.9;
    private const double ReturnSeconds = 0.7;
    private const double HopSeconds = 0.75;
    /// <summary>
    /// Besides timing the bubble shrink, this value also serves as a plain 0.3 factor: the extra
    /// fattening when the neck snaps, how far the pet tucks into the anchor on return, and the
    /// linear share of the hop curve parameter.
    /// </summary>
    private const double LeaveBubbleSeconds = 0.3;
    /// <summary>
    /// Each poke raises the grow target by 0.15, up to 1.8. Three seconds after the last poke it
    /// falls by 0.35 per second back to 1, so a target of 1.3 takes about 0.86 s to settle.
    /// </summary>
    private const double GrowStep = 0.15;
    private const double MaxGrow = 1.8;
    private const double ShrinkRate = 0.35;
    private static readonly TimeSpan ShrinkDelay = TimeSpan.FromSeconds(3);

    /// <summary>
    /// Read on every frame and at transitions; Bounds, Size, CornerRadius and Morphing of the
    /// result drive the whole layout.
    /// </summary>
    private readonly Func<PetAnchor> _anchor;
    private readonly NeckShape _neck;
    private readonly Ellipse _bubble;
    private readonly DropShadowEffect _shadow;
    private readonly ScaleTransform _stretch;
    private readonly RotateTransform _rotate;
    private readonly PetView _pet;
    private readonly ScaleTransform _petScale;
    private readonly ScaleTransform _sizeScale;
    private readonly DropShadowEffect _halo;
    private readonly Stopwatch _clock;
    /// <summary>
    /// Taken in StartEmerge. Enter and Present pass it to the native calls, so they depend on an
    /// emerge having run first.
    /// </summary>
    private IntPtr _handle;
    /// <summary>
    /// Native window width over 140, at least 0.5. For example, a 280-pixel window gives 2.
    /// </summary>
    private double _scale = 1;
    private double _size = 1;
    private Phase _phase = Phase.Hidden;
    private TimeSpan _phaseStart;
    private TimeSpan _last;
    private PetGoal _goal;
    private PetStyle _style = PetStyle.Roaming;
    private bool _subscribed;
    /// <summary>
    /// Window centre in screen coordinates. Every Frame method rewrites it, and Present moves the
    /// window there.
    /// </summary>
    private Point _pos;
    /// <summary>
    /// Start point of the hop arc, captured when a roam ends.
    /// </summary>
    private Point _from;
    /// <summary>
    /// Bubble scale along and across the rotated direction given by _angle. Zero hides the bubble.
    /// </summary>
    private double _along = 1;
    private double _across = 1;
    private double _angle;
    private double _petScaleValue = 1;
    private double _haloOpacity;
    /// <summary>
    /// Neck progress handed to NeckShape.Build. Present also uses it to fade the shadow.
    /// </summary>
    private double _progress;
    private bool _neckOn;
    /// <summary>
    /// Set once the neck snaps during emerge. _brokenAt, measured in phase seconds, times the
    /// wobble that follows.
    /// </summary>
    private bool _broken;
    private double _brokenAt;
    /// <summary>
    /// One-shot flags for a single return, so Touched and Arrived fire once each. Evaluate clears
    /// them before each return.
    /// </summary>
    private bool _touched;
    private bool _docked;
    private RoamMode _roamMode;
    private TimeSpan _roamUntil;
    private TimeSpan _chaseUntil;
    private Point _roamTarget;
    private Vector _velocity;
    private double _growTarget = 1;
    private double _grow = 1;
    private TimeSpan _pokedAt;
    /// <summary>
    /// True while the goal is Docked but the anchor is still morphing, so Returning is raised once
    /// and not on every frame of waiting.
    /// </summary>
    private bool _homing;

    public PetCompanionWindow(Func<PetAnchor> anchor) {
        _anchor = anchor;
        _neck = new NeckShape();
        _shadow = new DropShadowEffect { BlurRadius = SlotGap, ShadowDepth = 2, Opacity = BubbleShadow };
        // Starts at zero so the bubble stays invisible until the first Present sets a real
        // stretch.
        _stretch = new ScaleTransform(0, 0);
        _rotate = new RotateTransform(0);
        _pet = new PetView { Width = PetSize, Height = PetSize };
        _petScale = new ScaleTransform(1, 1);
        _sizeScale = new ScaleTransform(1, 1);
        _halo = new DropShadowEffect {
            Color = Colors.White,
            BlurRadius = 8,
            ShadowDepth = 0,
            Opacity = 0
        };
        _clock = Stopwatch.StartNew();

        WindowStyle = WindowStyle.None;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        ShowActivated = false;
        ResizeMode = ResizeMode.NoResize;
        Width = Height = WindowSize;
        WindowStartupLocation = WindowStartupLocation.Manual;

        _bubble = new Ellipse {
            Width = BubbleSize, Height = BubbleSize,
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = new TransformGroup { Children = { _stretch, _rotate } },
            Effect = _shadow
        };
        _bubble.SetResourceReference(Shape.FillProperty, "casc");
        // The 40-unit bubble at 50 and the 30-unit pet at 55 both centre on 70, the middle of the
        // canvas, where the size transform also has its origin.
        Canvas.SetLeft(_bubble, 50);
        Canvas.SetTop(_bubble, 50);

        _pet.RenderTransformOrigin = new Point(0.5, 0.5);
        _pet.RenderTransform = _petScale;
        _pet.Effect = _halo;
        _pet.IsHitTestVisible = true;
        _pet.Cursor = System.Windows.Input.Cursors.Hand;
        // Clicks count only while roaming, because Enter makes the window click-through in every
        // other phase. Each click bumps the grow target and restarts the shrink delay.
        _pet.MouseLeftButtonDown += (_, e) => {
            if (_phase != Phase.Roam) {
                return;
            }
            _growTarget = Math.Min(MaxGrow, _growTarget + GrowStep);
            _pokedAt = _clock.Elapsed;
            e.Handled = true;
        };
        Canvas.SetLeft(_pet, 55);
        Canvas.SetTop(_pet, 55);

        Canvas host = new() { Width = WindowSize, Height = WindowSize,
            RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = _sizeScale };
        host.Children.Add(_neck.Element);
        host.Children.Add(_bubble);
        host.Children.Add(_pet);
        Content = host;

        // The native handle exists only once the source is initialized, which is why the overlay
        // setup waits for this event.
        SourceInitialized += (_, _) => OverlayNative.MakeOverlay(new System.Windows.Interop.WindowInteropHelper(this).Handle, true, false);
    }

    /// <summary>
    /// Departed fires at emerge start, Snapped when the neck breaks, Returning once when docking is
    /// requested from Beside, Touched on the first return frame, and Arrived near the end of a
    /// return or on DockNow.
    /// </summary>
    public event Action? Departed;
    public event Action? Returning;
    public event Action? Arrived;
    public event Action? Touched;
    public event Action? Snapped;

    /// <summary>
    /// Also true during the return animation, until the window hides.
    /// </summary>
    public bool IsAway => _phase != Phase.Hidden;

    public void SetGoal(PetGoal goal) {
        _goal = goal;
        // A Docked goal keeps the previous style, so the pet keeps its mood while it heads home.
        if (goal != PetGoal.Docked) _style = goal == PetGoal.Beside ? PetStyle.Attached : PetStyle.Roaming;
        if (_phase != Phase.Hidden) ApplyStyle();
        Evaluate();
    }

    public void Celebrate() => _pet.Celebrate();

    public void BobToBeat(double strength) => _pet.BobToBeat(strength);

    /// <summary>
    /// Skips the return animation. Arrived is raised only if the pet was out; a second call does
    /// nothing.
    /// </summary>
    public void DockNow() {
        _goal = PetGoal.Docked;
        if (_phase == Phase.Hidden) return;
        _phase = Phase.Hidden;
        _homing = false;
        Unsubscribe();
        Hide();
        Arrived?.Invoke();
    }

    /// <summary>
    /// Called from SetGoal and from the Beside, Roam and end-of-animation frames, so a goal change
    /// made mid-animation takes effect once that animation finishes.
    /// </summary>
    private void Evaluate() {
        switch (_phase) {
            case Phase.Hidden:
                if (_goal != PetGoal.Docked) StartEmerge();
                break;
            case Phase.Beside:
                if (_goal == PetGoal.Docked) {
                    if (!_homing) { _homing = true; Returning?.Invoke(); }
                    // While the anchor is morphing, the pet stays beside it, and FrameBeside
                    // retries on the next frame.
                    if (_anchor().Morphing) break;
                    _homing = false;
                    Enter(Phase.Return);
                    _touched = false;
                    _docked = false;
                } else if (_goal == PetGoal.Roam)
                    Enter(Phase.LeaveBubble);
                break;
            case Phase.Roam:
                // Any goal other than Roam sends the pet hopping back to the slot from where it
                // stands now.
                if (_goal == PetGoal.Roam) break;
                _from = _pos;
                Enter(Phase.Hop);
                break;
        }
    }

    private void Enter(Phase phase) {
        _phase = phase;
        _phaseStart = _clock.Elapsed;
        // Only the roaming pet catches mouse input; every other phase lets clicks through.
        OverlayNative.SetClickThrough(_handle, phase != Phase.Roam);
    }

    private void StartEmerge() {
        _handle = OverlayNative.Handle(this);
        // If the size cannot be read, the previous _scale is kept.
        if (OverlayNative.TryGetSize(_handle, out Size size)) _scale = Math.Max(0.5, size.Width / WindowSize);
        _broken = false;
        _homing = false;
        _neckOn = false;
        // Everything starts collapsed, so the emerge animation grows the bubble and pet from
        // nothing.
        _along = _across = 0;
        _petScaleValue = 0;
        _haloOpacity = 0;
        _grow = _growTarget = 1;
        _pet.Walking = false;
        ApplyStyle();
        PetAnchor anchor = _anchor();
        _size = anchor.Size;
        // The pet starts at the attach point on the anchor's left edge, not at the slot.
        _pos = Line(anchor).From;
        OverlayNative.CenterOn(_handle, _pos, focus: true);
        Enter(Phase.Emerge);
        Show();
        OverlayNative.CenterOn(_handle, _pos, focus: true);
        Subscribe();
        Departed?.Invoke();
    }

    private void ApplyStyle() => _pet.Mood = _style == PetStyle.Attached ? PetMood.Resting : PetMood.Happy;

    /// <summary>
    /// The flag stops a double subscription. Resetting _last keeps the first dt small.
    /// </summary>
    private void Subscribe() {
        if (_subscribed) return;
        _subscribed = true;
        _last = _clock.Elapsed;
        CompositionTarget.Rendering += OnFrame;
    }

    private void Unsubscribe() {
        if (!_subscribed) return;
        _subscribed = false;
        CompositionTarget.Rendering -= OnFrame;
    }

    protected override void OnClosed(EventArgs e) {
        _phase = Phase.Hidden;
        Unsubscribe();
        base.OnClosed(e);
    }

    /// <summary>
    /// Unsubscribes lazily if a frame arrives after hiding.
    /// </summary>
    private void OnFrame(object? sender, EventArgs e) {
        if (_phase == Phase.Hidden) { Unsubscribe(); return; }
        TimeSpan now = _clock.Elapsed;
        // dt is clamped to 1–50 ms, so a two-second stall advances the smoothing and roaming as if
        // only 0.05 s had passed.
        double dt = Math.Clamp((now - _last).TotalSeconds, 0.001, 0.05);
        _last = now;
        double t = (now - _phaseStart).TotalSeconds;
        PetAnchor anchor = _anchor();
        _size = anchor.Size;
        // Cleared on each frame; only a phase that draws the neck sets it again, and Present hides
        // the neck otherwise.
        _neckOn = false;
        switch (_phase) {
            case Phase.Emerge: FrameEmerge(anchor, t); break;
            case Phase.Beside: FrameBeside(anchor, dt); break;
            case Phase.Return: FrameReturn(anchor, t); break;
            case Phase.Hop: FrameHop(anchor, t); break;
            case Phase.LeaveBubble: FrameLeaveBubble(t); break;
            case Phase.Roam: FrameRoam(now, dt); break;
        }
        // A return that finishes this frame has already hidden the window, so nothing is
        // presented.
        if (_phase != Phase.Hidden) Present();
    }

    /// <summary>
    /// The slot lies 30·K left of the anchor. With scale 1 and size 1, an anchor at top 0 over a
    /// work area starting at 0 gives Y = max(20, 28) = 28, while an anchor at top 100 gives
    /// max(120, 28) = 120.
    /// </summary>
    private Point Slot(PetAnchor anchor) => new(anchor.Bounds.Left - PetSize * K,
        SlotY(anchor.Bounds.Top, Math.Min(WorkAreaOf(anchor).Top, anchor.Bounds.Top) / _scale, _scale, _size));

    /// <summary>
    /// The work area of the screen under the anchor's centre.
    /// </summary>
    private static Rect WorkAreaOf(PetAnchor anchor) =>
        OverlayNative.WorkAreaAt(new Point(anchor.Bounds.Left + anchor.Bounds.Width / 2, anchor.Bounds.Top + anchor.Bounds.Height / 2));

    // The slot hangs under the chip's edge at rest. On a wide island that edge is the
    // notch's, which sits at the top of the screen, so hanging a slot under it puts the
    // pet above the work area. Let it drop to just under the work area instead; on the
    // ordinary island the chip's own bottom is below that floor, so it changes nothing.
    internal static double SlotY(double islandTop, double workTop, double scale, double size)
        => Math.Max(islandTop + SlotDown * scale * size, (workTop + TopClear + SlotDown * size) * scale);

    /// <summary>
    /// Attach point is 5·K inside the left edge. Y is kept at least 4·K from the top and bottom; an
    /// anchor shorter than 8·K pins it to top + 4·K.
    /// </summary>
    private Point EdgeFor(PetAnchor anchor, double y) {
        double top = anchor.Bounds.Top + 4 * K;
        double bottom = Math.Max(top, anchor.Bounds.Bottom - 4 * K);
        return new Point(anchor.Bounds.Left + NeckInset * K, Math.Clamp(y, top, bottom));
    }

    /// <summary>
    /// Direction and distance from the attach point to the slot. For example, an attach point at
    /// (100, 28) and a slot at (70, 28) give direction (−1, 0) and distance 30.
    /// </summary>
    private (Point From, Vector Dir, double Dist) Line(PetAnchor anchor) {
        Point slot = Slot(anchor);
        Point attach = EdgeFor(anchor, slot.Y);
        Vector delta = slot - attach;
        double distance = delta.Length;
        // A distance of 1 or less, or NaN, falls back to pointing left with length 1, so the
        // division never blows up.
        return !(distance > 1) ? (attach, new Vector(-1, 0), 1) : (attach, delta / distance, distance);
    }

    private void FrameEmerge(PetAnchor anchor, double t) {
        double k = Math.Min(1.0, t / EmergeSeconds);
        (Point from, Vector dir, double line) = Line(anchor);
        double drop = SlotDown * K;
        // The reach overshoots to 1.4 times the line by 60% of the emerge, then eases back to
        // exactly 1 at the end.
        double stretch = k < 0.6 ? 1.4 * Smooth(k / 0.6) : 1.4 - 0.4 * EaseOut((k - 0.6) / 0.4);
        double length = line * stretch;
        // The bubble reaches full size after 35% of the emerge, while the reach is still
        // stretching.
        double arrive = Smooth(k / 0.35);
        _pos = from + dir * length;
        double fatten;
        if (!_broken) {
            double stretchGap = length - drop * arrive;
            double travel = Math.Clamp(stretchGap / (BreakGap * K), 0, 1);
            fatten = 1 + LeaveBubbleSeconds * travel;
            _progress = 1 - Smooth(travel);
            // The k > 0.2 guard keeps the neck from snapping in the very first frames. A short
            // line that never stretches 17·K past the drop never snaps, and the neck simply
            // disappears on entering Beside.
            if (k > 0.2 && stretchGap > BreakGap * K) {
                _broken = true;
                _brokenAt = t;
                Snapped?.Invoke();
            }
        } else {
            // After the snap, the extra fattening of up to 0.3 decays with rate 9, wobbling the
            // bubble back to round.
            fatten = 1 + LeaveBubbleSeconds * Math.Exp(-(t - _brokenAt) * 9);
            _progress = 0;
        }
        _along = arrive * fatten;
        _across = arrive / Math.Sqrt(fatten);
        _angle = Math.Atan2(dir.Y, dir.X) * 180 / Math.PI;
        _petScaleValue = arrive;
        _haloOpacity = 0;
        // The neck is built only while intact and once the bubble is visibly grown.
        if (!_broken && arrive > 0.04) _neckOn = _neck.Build(_pos, WindowSize, K, _pos, drop * _across, drop * _along, from, dir, Mouth(anchor, drop * _across), _progress, drop, 6 * K);
        // Evaluate runs right away, so a goal that changed during the emerge is acted on without
        // waiting a frame.
        if (k >= 1) { Enter(Phase.Beside); Evaluate(); }
    }

    private void FrameBeside(PetAnchor anchor, double dt) {
        Point slot = Slot(anchor);
        // Exponential follow at rate 16. At 60 fps, dt ≈ 0.0167 covers about 23% of the remaining
        // gap per frame, independent of frame rate.
        double follow = 1 - Math.Exp(-dt * 16);
        _pos = new Point(_pos.X + (slot.X - _pos.X) * follow, _pos.Y + (slot.Y - _pos.Y) * follow);
        _along = _across = 1;
        _angle = 0;
        _petScaleValue = 1;
        _haloOpacity = 0;
        _progress = 0;
        Evaluate();
    }

    private void FrameReturn(PetAnchor anchor, double t) {
        double k = Math.Min(1.0, t / ReturnSeconds);
        (Point from, Vector dir, double line) = Line(anchor);
        double drop = SlotDown * K;
        double gap = SlotGap * K;
        // Swells to 1.1 at 40% of the return and back to 1 by 80%.
        double crest = 1 + 0.1 * Math.Sin(Math.PI * Math.Min(1.0, k / 0.8));
        // Stays at 1 until 40%, then shrinks to 0.05 by 85%.
        double arrive = 1 - 0.95 * Smooth((k - 0.4) / 0.45);
        _along = crest * arrive;
        _across = arrive / Math.Sqrt(crest);
        double dropLength = drop * _along;
        // When the smoothing ends, the pet centre sits 0.3·drop behind the anchor's left edge,
        // along the attach direction. At that point dropLength + rise equals −0.3·drop.
        double rise = k < 0.55
            ? gap * (1 - 0.6 * Smooth(k / 0.55))
            : gap * 0.4 + (-(LeaveBubbleSeconds * drop) - dropLength - gap * 0.4) * Smooth((k - 0.55) / 0.4);
        Point mouth = new(anchor.Bounds.Left, from.Y);
        _pos = mouth + dir * (dropLength + rise);
        _angle = Math.Atan2(dir.Y, dir.X) * 180 / Math.PI;
        _petScaleValue = arrive;
        _haloOpacity = 0;
        // Dividing by the duration makes the neck progress complete at about 70% of the return.
        _progress = Smooth(k / ReturnSeconds);
        _neckOn = _neck.Build(_pos, WindowSize, K, _pos, drop * _across, dropLength, from, dir, Mouth(anchor, drop * _across), _progress, drop, 6 * K);
        if (!_touched) {
            _touched = true;
            Touched?.Invoke();
        }
        // Arrived fires at 80%, before the window hides, so the host can react while the last of
        // the tuck plays.
        if (!_docked && k >= 0.8) {
            _docked = true;
            Arrived?.Invoke();
        }
        // After hiding, Evaluate may start a new emerge at once if the goal left Docked during the
        // return.
        if (k >= 1) {
            _phase = Phase.Hidden;
            Unsubscribe();
            Hide();
            if (!_docked) Arrived?.Invoke();
            Evaluate();
        }
    }

    private void FrameHop(PetAnchor anchor, double t) {
        double k = Math.Min(1.0, t / HopSeconds);
        Point target = Slot(anchor);
        // 0.7·Smooth(k) + 0.3·k runs from 0 to 1, giving an eased hop that still moves at the
        // start.
        double stretch = ReturnSeconds * Smooth(k) + LeaveBubbleSeconds * k;
        Vector run = target - _from;
        // The control point sits above the higher endpoint by a quarter of the run plus 70·K
        // (screen Y grows downward), so longer hops arc higher.
        Point control = new((_from.X + target.X) / 2, Math.Min(_from.Y, target.Y) - (0.25 * run.Length + 70 * K));
        _pos = Bezier(_from, control, target, stretch);
        Vector tangent = BezierTangent(_from, control, target, stretch);
        if (tangent.LengthSquared > 0.000001) _angle = Math.Atan2(tangent.Y, tangent.X) * 180 / Math.PI;
        double arrive = Smooth(k / 0.55);
        double beat = Math.Sin(Math.PI * k);
        _along = arrive * (1 + 0.2 * beat);
        _across = arrive / (1 + 0.12 * beat);
        // A pet enlarged by pokes shrinks back to 1 while the bubble re-forms around it.
        _petScaleValue = 1 + (_grow - 1) * (1 - arrive);
        _haloOpacity = 1 - arrive;
        _progress = 0;
        _pet.Walking = false;
        // Clearing the grow here means the next roam starts at normal size.
        if (k >= 1) { _grow = _growTarget = 1; Enter(Phase.Beside); Evaluate(); }
    }

    private void FrameLeaveBubble(double t) {
        double k = Math.Min(1.0, t / LeaveBubbleSeconds);
        double scale = 1 - Smooth(k);
        _along = _across = scale;
        _angle = 0;
        _petScaleValue = 1;
        _haloOpacity = Smooth(k);
        _progress = 0;
        // The pet idles for 1.2 s before choosing its first move.
        if (k >= 1) {
            Enter(Phase.Roam);
            _roamMode = RoamMode.Idle;
            _roamUntil = _clock.Elapsed + TimeSpan.FromSeconds(1.2);
            _velocity = default;
            _pet.Walking = false;
        }
    }

    private void FrameRoam(TimeSpan now, double dt) {
        _along = _across = 0;
        _angle = 0;
        // The shrink starts only once three seconds have passed since the last poke. _grow then
        // chases the target at rate 10 for a smooth change.
        if (now - _pokedAt > ShrinkDelay) _growTarget = Math.Max(1, _growTarget - ShrinkRate * dt);
        _grow += (_growTarget - _grow) * (1 - Math.Exp(-dt * 10));
        _petScaleValue = _grow;
        _haloOpacity = 1;
        _progress = 0;
        List<Rect> areas = RoamAreas();
        double margin = 15 * K;
        double speed = K;
        switch (_roamMode) {
            case RoamMode.Idle:
                _velocity *= Math.Exp(-dt * 10);
                if (now >= _roamUntil) {
                    // Each idle timeout gives a 30% chance of following the cursor for 6–12 s;
                    // otherwise the pet walks to a random point on a random screen.
                    if (Random.Shared.NextDouble() < 0.3) {
                        _roamMode = RoamMode.Chase;
                        _chaseUntil = now + TimeSpan.FromSeconds(6 + Random.Shared.NextDouble() * 6);
                    } else {
                        Rect area = areas[Random.Shared.Next(areas.Count)];
                        _roamMode = RoamMode.Walk;
                        _roamTarget = ClampToRow(areas, new Point(
                            area.Left + Random.Shared.NextDouble() * area.Width,
                            area.Top + Random.Shared.NextDouble() * area.Height), margin);
                    }
                }
                break;
            case RoamMode.Walk: {
                Vector to = _roamTarget - _pos;
                double distance = to.Length;
                // Within 8·K of the target counts as arrived, followed by an idle of 1.5–4.5 s.
                if (distance < 8 * speed) {
                    _roamMode = RoamMode.Idle;
                    _roamUntil = now + TimeSpan.FromSeconds(1.5 + Random.Shared.NextDouble() * 3);
                    break;
                }
                // Slows near the target. At 45·K or more away it runs at the full 130·K; at 15·K
                // it runs at 65·K; the pace never drops below a quarter.
                double max = 130 * speed * Math.Min(1, 0.25 + distance / (60 * speed));
                SteerTo(to / distance * max, dt, 6);
                break;
            }
            case RoamMode.Chase:
                // A failed cursor read ends the chase the same way a timeout does.
                if (!OverlayNative.TryGetCursor(out Point cursor) || now >= _chaseUntil) {
                    _roamMode = RoamMode.Idle;
                    _roamUntil = now + TimeSpan.FromSeconds(1.5);
                    break;
                }
                // Aims at a point 46·K right of and 40·K below the cursor. It stops within 30·K
                // and otherwise moves at 3.2 times the gap, up to 360·K.
                Vector ahead = new Point(cursor.X + 46 * speed, cursor.Y + BubbleSize * speed) - _pos;
                double gap = ahead.Length;
                double pace = gap < PetSize * speed ? 0 : Math.Min(360 * speed, gap * 3.2);
                SteerTo(gap > 0.5 ? ahead / gap * pace : default, dt, 9);
                break;
        }
        // Position is clamped after integrating, so the pet cannot leave the trimmed work areas
        // even when velocity points outward.
        _pos += _velocity * dt;
        _pos = ClampToRow(areas, _pos, margin);
        bool moving = _velocity.Length > 14 * speed;
        _pet.Walking = moving;
        // The facing changes only while horizontal speed exceeds 8·K, so the last direction holds
        // while the pet slows to a stop.
        if (Math.Abs(_velocity.X) > 8 * speed) _pet.Facing = _velocity.X;
        Evaluate();
    }

    /// <summary>
    /// Blends velocity toward the desired value with weight 1 − e^(−dt·sharpness), which gives the
    /// same response at any frame rate.
    /// </summary>
    private void SteerTo(Vector desired, double dt, double sharpness) {
        double turn = 1 - Math.Exp(-dt * sharpness);
        _velocity += (desired - _velocity) * turn;
    }

    /// <summary>
    /// Uses each screen's WinForms working area, with the top 90·_scale trimmed away and the height
    /// kept at least 1.
    /// </summary>
    private List<Rect> RoamAreas() =>
        System.Windows.Forms.Screen.AllScreens.Select(s => {
            System.Drawing.Rectangle area = s.WorkingArea;
            double top = area.Top + 90 * _scale;
            return new Rect(area.Left, top, area.Width, Math.Max(1, area.Bottom - top));
        }).ToList();

    /// <summary>
    /// Expects at least one area, since Min throws on an empty list. X is clamped to the combined
    /// horizontal span inset by the margin; the outer Max keeps the range valid when that span is
    /// narrower than two margins.
    /// </summary>
    internal static Point ClampToRow(IReadOnlyList<Rect> areas, Point point, double margin) {
        double x = Math.Clamp(point.X, areas.Min(a => a.Left) + margin, Math.Max(areas.Min(a => a.Left) + margin, areas.Max(a => a.Right) - margin));
        // Picks the area nearest in X, with right edges exclusive. With screens spanning 0–1920
        // and 1920–3840, x = 1920 scores 1 for the first and 0 for the second, so the second
        // screen's vertical limits apply.
        Rect area = areas.MinBy(a => x < a.Left ? a.Left - x : x >= a.Right ? x - a.Right + 1 : 0);
        return new Point(x, Math.Clamp(point.Y, area.Top, Math.Max(area.Top, area.Bottom - margin)));
    }

    private void Present() {
        if (!_neckOn) _neck.Hide();
        // While the neck is drawn, the shadow fades out completely once progress reaches one
        // third.
        _shadow.Opacity = BubbleShadow * (1 - (_neckOn ? Math.Min(1, _progress * 3) : 0));
        _stretch.ScaleX = Math.Max(0.0, _along);
        _stretch.ScaleY = Math.Max(0.0, _across);
        _rotate.Angle = _angle;
        _sizeScale.ScaleX = _sizeScale.ScaleY = _size;
        double pop = Math.Max(0, _petScaleValue);
        _petScale.ScaleX = _petScale.ScaleY = pop;
        _halo.Opacity = Math.Clamp(_haloOpacity, 0, 1) * 0.85;
        // Moves without focus; only StartEmerge centres with focus.
        OverlayNative.CenterOn(_handle, _pos, focus: false);
    }

    /// <summary>
    /// Combined scale used for every screen-space length. For example, scale 2 and size 0.8 give
    /// 1.6.
    /// </summary>
    private double K => _scale * _size;

    /// <summary>
    /// The neck mouth is half the drop, at least 1.5·K, but never wider than the flat part of the
    /// anchor edge.
    /// </summary>
    private double Mouth(PetAnchor anchor, double dropHalf)
        => Math.Min(NeckFlat(anchor), Math.Max(1.5 * K, dropHalf));

    /// <summary>
    /// The straight edge height left after the corner radius, plus 6·K, at least 12·K. For example,
    /// height 36 with radius 18 at K = 1 gives 12.
    /// </summary>
    private double NeckFlat(PetAnchor anchor)
        => Math.Max(MinMouth * K, Math.Max(0, anchor.Bounds.Height / 2 - anchor.CornerRadius) + 6 * K);

    /// <summary>
    /// Smoothstep on the clamped input: Smooth(0.5) = 0.5, with zero slope at both ends.
    /// </summary>
    private static double Smooth(double t) {
        t = Math.Clamp(t, 0, 1);
        return t * t * (3 - 2 * t);
    }

    /// <summary>
    /// Quadratic ease-out on the clamped input: EaseOut(0.5) = 0.75.
    /// </summary>
    private static double EaseOut(double t) {
        t = Math.Clamp(t, 0, 1);
        return 1 - (1 - t) * (1 - t);
    }

    /// <summary>
    /// Quadratic Bezier from a to c through control b, evaluated at t.
    /// </summary>
    private static Point Bezier(Point a, Point b, Point c, double t) {
        double m = 1 - t;
        return new Point(m * m * a.X + 2 * m * t * b.X + t * t * c.X, m * m * a.Y + 2 * m * t * b.Y + t * t * c.Y);
    }

    /// <summary>
    /// Derivative of the curve above; only its direction is used, for the hop angle.
    /// </summary>
    private static Vector BezierTangent(Point a, Point b, Point c, double t)
        => 2 * (1 - t) * (b - a) + 2 * t * (c - b);

    /// <summary>
    /// Hidden is the default. Emerge leads to Beside, and from there either Return back to Hidden
    /// or LeaveBubble to Roam, which goes to Hop and then Beside.
    /// </summary>
    private enum Phase { Hidden, Emerge, Beside, Return, Hop, LeaveBubble, Roam }

    private enum RoamMode { Idle, Walk, Chase }
}
