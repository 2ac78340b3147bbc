using System.Windows;
using System.Windows.Media.Animation;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>A cubic-bezier timing function as a WPF easing.</summary>
/// <remarks>
/// WPF has no general cubic-bezier easing. WPF's animation clock samples progress directly, so
/// this easing solves the sampled progress for the curve's parameter by bisection and then
/// samples y; EasingMode applies around it as usual.
/// </remarks>
public sealed class CubicBezierEase : EasingFunctionBase
{
    /// <summary>
    /// EaseIn makes WPF pass time straight to EaseInCore, so the curve runs exactly as given unless
    /// a caller changes the mode.
    /// </summary>
    public CubicBezierEase() => EasingMode = EasingMode.EaseIn;

    public CubicBezierEase(double x1, double y1, double x2, double y2) : this()
    {
        X1 = x1; Y1 = y1; X2 = x2; Y2 = y2;
    }

    public static readonly DependencyProperty X1Property = DependencyProperty.Register(nameof(X1), typeof(double), typeof(CubicBezierEase));
    public static readonly DependencyProperty Y1Property = DependencyProperty.Register(nameof(Y1), typeof(double), typeof(CubicBezierEase));
    /// <summary>
    /// Defaults of x1=y1=0 and x2=y2=1 make an unset instance the linear curve.
    /// </summary>
    public static readonly DependencyProperty X2Property = DependencyProperty.Register(nameof(X2), typeof(double), typeof(CubicBezierEase), new PropertyMetadata(1.0));
    public static readonly DependencyProperty Y2Property = DependencyProperty.Register(nameof(Y2), typeof(double), typeof(CubicBezierEase), new PropertyMetadata(1.0));

    public double X1 { get => (double)GetValue(X1Property); set => SetValue(X1Property, value); }
    public double Y1 { get => (double)GetValue(Y1Property); set => SetValue(Y1Property, value); }
    public double X2 { get => (double)GetValue(X2Property); set => SetValue(X2Property, value); }
    public double Y2 { get => (double)GetValue(Y2Property); set => SetValue(Y2Property, value); }

    // EasingMode supplies the standard EaseIn/EaseOut/EaseInOut surface around this curve.
    protected override double EaseInCore(double normalizedTime) => Evaluate(X1, Y1, X2, Y2, normalizedTime);

    /// <summary>Inverts the bezier's x() by bisection (x is monotonic on [0,1] for these curves),
    /// then returns y() — exactly cubic-bezier(x1,y1,x2,y2).</summary>
    internal static double Evaluate(double x1, double y1, double x2, double y2, double x)
    {
        // Endpoints are pinned so an overshooting curve still starts at exactly 0 and ends at
        // exactly 1.
        if (x <= 0) return 0;
        if (x >= 1) return 1;
        double lo = 0, hi = 1, t = x;
        // Thirty halvings shrink the interval to about 1e-9 of the curve's parameter, well under
        // what a frame can show.
        for (int i = 0; i < 30; i++)
        {
            t = (lo + hi) / 2;
            // The bisection relies on x() rising with t; a non-monotonic x curve would pick one of
            // several matching points.
            if (Bezier(x1, x2, t) < x) lo = t; else hi = t;
        }
        // y is not clamped, so a y1 above 1 returns values past 1 mid-curve; that is the
        // overshoot.
        return Bezier(y1, y2, t);
    }

    /// <summary>One axis of a Bezier curve with endpoints 0 and 1: B(t)=3P1t(1-t)²+3P2t²(1-t)+t³.</summary>
    private static double Bezier(double a, double b, double t)
    {
        double u = 1 - t;
        return 3 * a * u * u * t + 3 * b * u * t * t + t * t * t;
    }

    /// <summary>
    /// Freezable cloning needs a fresh instance of this type; the dependency property values are
    /// copied by the base class.
    /// </summary>
    protected override Freezable CreateInstanceCore() => new CubicBezierEase();
}

/// <summary>
/// One vocabulary for the app's own UI motion. The easing names and durations are
/// contract: a surface animates through these values or not at all.
/// </summary>
public static class Motion
{
    /// <summary>
    /// The one toggle: motion runs while the client-area-animation setting is on, and
    /// always in a remote session. These read `SystemParameters` at each call, so a toggle at
    /// runtime takes effect on the next trigger.
    /// </summary>
    public static bool Enabled => SystemParameters.ClientAreaAnimation || SystemParameters.IsRemoteSession;

    public static Duration Ms(double milliseconds) => new(TimeSpan.FromMilliseconds(milliseconds));

    /// <summary>
    /// Caps an animation's frame rate at 30 per second — every motion this app
    /// animates on its own tokens is a state change between two static frames, and
    /// 60 Hz buys nothing the eye registers.
    /// </summary>
    public static T Ambient<T>(T timeline) where T : Timeline
    {
        Timeline.SetDesiredFrameRate(timeline, 30);
        return timeline;
    }

    /// <summary>One easing step to <paramref name="to"/> — the island's open/close trigger.</summary>
    public static DoubleAnimation To(double to, double milliseconds, IEasingFunction? ease = null, double delay = 0)
    {
        // With motion off, duration and delay both drop to zero, so the property jumps straight to
        // its end value.
        var animation = new DoubleAnimation(to, Enabled ? Ms(milliseconds) : Ms(0))
        {
            EasingFunction = ease,
        };
        animation.BeginTime = TimeSpan.FromMilliseconds(Enabled ? delay : 0);
        return animation;
    }

    /// <summary>From an explicit value to <paramref name="to"/>.</summary>
    public static DoubleAnimation FromTo(double from, double to, double milliseconds, IEasingFunction? ease = null, double delay = 0)
    {
        var animation = new DoubleAnimation(from, to, Enabled ? Ms(milliseconds) : Ms(0))
        {
            EasingFunction = ease,
        };
        animation.BeginTime = TimeSpan.FromMilliseconds(Enabled ? delay : 0);
        return animation;
    }

    /// <summary>
    /// One looping cycle of key frames, each an (at, value) pair with <c>at</c> a share of the
    /// cycle from 0 to 1; the cycle starts after <paramref name="begin"/>. Two loops begun half a
    /// cycle apart run in turn (the sleeping pet's two z's).
    /// </summary>
    public static DoubleAnimationUsingKeyFrames Keyframes(TimeSpan begin, params (double At, double Value)[] frames)
    {
        var animation = new DoubleAnimationUsingKeyFrames
        {
            Duration = new Duration(Cycle),
            BeginTime = begin,
            RepeatBehavior = RepeatBehavior.Forever,
        };
        foreach (var (at, value) in frames)
        {
            animation.KeyFrames.Add(new LinearDoubleKeyFrame(value, KeyTime.FromPercent(at)));
        }
        return animation;
    }

    /// <summary>The length of one <see cref="Keyframes"/> cycle.</summary>
    private static readonly TimeSpan Cycle = TimeSpan.FromMilliseconds(2400);

    /// <summary>
    /// A damped spring (unit mass) to <paramref name="to"/>: it runs until the swing has decayed
    /// to about 2%, overshooting and settling as often as the damping lets it. Null while motion
    /// is off.
    /// </summary>
    public static DoubleAnimation? Spring(double to, double stiffness, double damping)
    {
        if (!Enabled) return null;
        double omega = Math.Sqrt(stiffness);
        double zeta = damping / (2 * omega);
        double decay = zeta * omega;
        // The envelope e^(-decay*t) falls to e^-4 (about 2%) by the end.
        double seconds = 4 / decay;
        double ringing = zeta < 1 ? omega * Math.Sqrt(1 - zeta * zeta) * seconds / (2 * Math.PI) : 0;
        return new DoubleAnimation(to, new Duration(TimeSpan.FromSeconds(seconds)))
        {
            EasingFunction = new ElasticEase
            {
                EasingMode = EasingMode.EaseOut,
                Oscillations = (int)Math.Round(ringing),
                Springiness = 4,
            },
        };
    }

    // The named, reviewable motion curves: SpringIsland and Bounce are the two lift curves,
    // with the soft companion between them.

    /// <summary>
    /// Light overshoot (1.08) — the companion curve between <see cref="SpringIsland"/> and
    /// <see cref="Bounce"/>, for surfaces that should mostly settle.
    /// </summary>
    public static readonly CubicBezierEase SpringSoft = Frozen(new(0.3, 1.08, 0.5, 1));

    /// <summary>
    /// Spring-like curve that overshoots past 1 (1.25) before settling — the island's lift and catch.
    /// </summary>
    public static readonly CubicBezierEase SpringIsland = Frozen(new(0.32, 1.25, 0.5, 1));

    /// <summary>
    /// The same shape at a stronger spring: y overshoots more (1.45). Carries the play catch.
    /// </summary>
    public static readonly CubicBezierEase Bounce = Frozen(new(0.34, 1.45, 0.64, 1));

    /// <summary>Overshoot 1.6 — the large-panel lift.</summary>
    public static readonly CubicBezierEase Pop = Frozen(new(0.34, 1.6, 0.64, 1));

    /// <summary>Overshoot 1.3 — a row's lift and return.</summary>
    public static readonly CubicBezierEase RowIn = Frozen(new(0.34, 1.3, 0.64, 1));

    /// <summary>Monotone out — overshoot would read as jitter at staggered rows.</summary>
    public static readonly CubicBezierEase ListIn = Frozen(new(0.2, 0.8, 0.2, 1));

    /// <summary>General-purpose quick ease-out.</summary>
    public static readonly CubicBezierEase EaseOut = Frozen(new(0.2, 0.7, 0.2, 1));

    /// <summary>Ease-in-out for non-interactive state changes.</summary>
    public static readonly CubicBezierEase Standard = Frozen(new(0.4, 0, 0.2, 1));

    // The whole app agrees on these — a screen that picks its own number stands out the moment
    // someone watches the app run.
    public static readonly Duration D200 = Ms(!Enabled ? 0 : 200);
    /// <summary>
    /// These are read once when the type initialises, unlike Enabled; toggling the setting at
    /// runtime does not change them.
    /// </summary>
    public static readonly Duration D250 = Ms(!Enabled ? 0 : 250);
    public static readonly Duration D300 = Ms(!Enabled ? 0 : 300);
    public static readonly Duration D350 = Ms(!Enabled ? 0 : 350);
    public static readonly Duration D400 = Ms(!Enabled ? 0 : 400);
    public static readonly Duration D450 = Ms(!Enabled ? 0 : 450);
    public static readonly Duration D600 = Ms(!Enabled ? 0 : 600);

    private static CubicBezierEase Frozen(CubicBezierEase ease)
    {
        // Frozen resources are safe to share across every bound element and UI thread.
        ease.Freeze();
        // Freezing makes each shared curve read-only; setting X1 on one of these afterwards
        // throws.
        return ease;
    }
}
