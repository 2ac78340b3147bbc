/*
 * Animates and renders a glowing tube along the bottom of a strip, with dashes flowing from a
 * center point and mirrored on both sides. Step advances time, smooths bass, level and beat from a
 * MusicFrame, eases the flow to a stop when playback halts, and returns true when a new frame
 * should be drawn. Draw then builds a frozen Drawing from that state. Blurred glow bitmaps are
 * cached and are cleared when the colours or the scale change. Draw stores its open flag, which
 * the next Step reads to mute beat reactions.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>Flowing neon dashes along the bottom of the strip, mirrored around the center. After a while, on a
/// strong beat, the flow reverses. When playback stops the flow slows to a standstill and the neon calms.</summary>
internal sealed class StripNeon
{
    /// <summary>
    /// Strip height; it bounds the clip of each wing and the bottom edge of the glow bitmaps.
    /// </summary>
    public const double H = 37;
    private const double TubeY = 35.4; // tube surface

    /// <summary>
    /// Each dash is 140 units lit, then 110 dark, so the pattern repeats every 250 units.
    /// </summary>
    private const double Lit = 140, Gap = 110, Period = Lit + Gap, Thick = 3;
    private const double Tube = 2, GlowThick = 9, Blur = 10, Margin = 16;
    private static readonly Color White = Colors.White;
    /// <summary>
    /// These values are smoothed toward their inputs in Step and read by Draw.
    /// </summary>
    private double _t, _bass, _level, _env, _flash; // _env = beat envelope
    private double _offset;
    private bool _open;
    private int _dir = 1;
    /// <summary>
    /// _turn eases toward _dir within -1..1; _nextTurn is the earliest time on _t at which a
    /// reversal may happen.
    /// </summary>
    private double _turn = 1, _nextTurn = 4, _since;

    // The strip colours; default is the original colour.
    private Color _a = Color.FromRgb(220, 230, 255), _b = Color.FromRgb(127, 166, 245);

    // グロー画像はスケールごとに作る
    private double _scale = 1;
    /// <summary>
    /// Slot 0 holds the glow for colour _a and slot 1 the glow for colour _b.
    /// </summary>
    private BitmapSource?[] _dashGlow = new BitmapSource?[2];

    /// <summary>
    /// Values that are non-positive or within 0.001 of the current scale are ignored; otherwise the
    /// cached glows are dropped so they are rendered again at the new pixel density.
    /// </summary>
    public double Scale { get => _scale; set { if (value > 0 && Math.Abs(value - _scale) > 0.001) { _scale = value; _dashGlow = new BitmapSource[2]; _tubeGlow = null; } } }

    public void SetColors(Color a, Color b)
    {
        (Color A, Color B) = Saturation(a) < 0.12 && Saturation(b) < 0.12
            ? (Color.FromRgb(220, 230, 255), Color.FromRgb(127, 166, 245)) // モノクロは元の色
            : (Vivid(a), Vivid(b));
        _a = A;
        _b = B;
        _dashGlow = new BitmapSource[2];
        _tubeGlow = null;
    }

    /// <summary>停止後、静止した最後のフレームを描き終えたら true。</summary>
    public bool Settled { get; private set; }

    /// <summary>
    /// Returns true when the caller should call Draw. When fake is set, the flow keeps a fixed
    /// speed and does not react to the frame.
    /// </summary>
    public bool Step(double dt, MusicFrame frame, bool playing, bool fake)
    {
        _since += dt;
        if (!playing)
        {
            // 0.6 秒かけて流れを止める
            _pause = Math.Min(1, _pause + dt / 0.6);
            // The fully paused frame was requested on the previous call, so this call marks the
            // strip settled and stops asking for frames.
            if (_drawnPaused)
            {
                Settled = true;
                return false;
            }

            // When _pause reaches 1, the throttle below is bypassed once, so the standstill frame
            // is drawn straight away.
            _drawnPaused = _pause >= 1;
        }
        else
        {
            _pause = Math.Max(0, _pause - dt / 0.6);
            _drawnPaused = false;
            Settled = false;
        }

        _t += dt;
        bool music = playing && !fake;
        // Exponential smoothing with a 100 ms time constant, independent of frame rate. For
        // example, at dt = 1/30 each step moves about 28% of the way to the target.
        _bass += ((music ? frame.Bass : 0) - _bass) * (1 - Math.Exp(-dt / 0.10));
        // Without music, the level idles toward 0.5 rather than 0.
        _level += ((music ? frame.Level : 0.5) - _level) * (1 - Math.Exp(-dt / 0.10));
        // The envelope jumps up to the beat value and then decays with a 250 ms time constant.
        _env = Math.Max(_env * Math.Exp(-dt / 0.25), music && !_open ? frame.Beat : 0); // パネルが出ている間は鳴らさない
        _flash = Math.Max(_flash * Math.Exp(-dt / 0.20), music && !_open && frame.Beat >= 0.8 ? 1 : 0); // 白フラッシュ
        // A reversal needs a strong beat (0.8 or more) at or after _nextTurn. The next reversal is
        // then allowed 4 to 10 seconds later.
        if (music && !_open && frame.Beat >= 0.8 && _t >= _nextTurn)
        {
            _dir = -_dir; // a strong beat, after a while, switches direction
            _nextTurn = _t + 4 + (6 * Random.Shared.NextDouble());
        }

        // Because _turn passes smoothly through zero, the dashes slow down, stop and then speed up
        // the other way.
        _turn += (_dir - _turn) * (1 - Math.Exp(-dt / 0.15));
        // Going backwards decelerates with a 150 ms time constant, then speeds up from 0 in that direction — no
        // U-turn impression. Along with it, the flowing speed changes with the music's current strength.
        _offset = ((_offset - (_turn * Speed(fake) * (1 - _pause) * dt)) % (2 * Period) + (2 * Period)) % (2 * Period);
        // Frames are throttled to 30 per second, or 15 when fake. The first paused frame skips the
        // throttle because Settled is still false.
        if (_since < 1d / (fake ? 15 : 30) && (!_drawnPaused || Settled))
        {
            return false;
        }

        _since = 0;
        return true;
    }

    private double Speed(bool fake)
    {
        if (!fake)
        {
            // Speed in units per second. For example, bass 0.5 with no envelope gives 60 + 250 =
            // 310, and a full envelope adds another 300.
            return 60 + (1000 * _bass * _bass) + (300 * _env); // 鳴ったときだけ走る——鳴っていなければ一定速
        }

        return 40;
    }

    private double _pause;

    private bool _drawnPaused;

    public Drawing Draw(double width, double center, double notch, (double Top, double Bottom)? lyrics, bool fake, bool open)
    {
        // This is recorded for the next Step, which mutes beat envelope, flash and reversals while
        // open is set.
        _open = open;
        double fade = open ? 0.35 : 1; // パネルが出たら後ろのネオンだけ薄く（文字に集中させる）
        double alpha = fake
            ? 0.6
            : 0.55 + (0.45 * _bass) + (0.2 * _env);
        double flow = fake ? 0.45 : 0.35 + (0.65 * _bass);
        double level = 0.55 + (0.45 * _level);
        // As _pause goes to 1, alpha is blended toward 0.5 and flow toward 0.3.
        alpha = (alpha + ((0.5 - alpha) * _pause)) * fade; // 0.6 秒で平静へ
        flow = (flow + ((0.3 - flow) * _pause)) * fade;
        level *= fade;

        var group = new DrawingGroup();
        using (DrawingContext dc = group.Open())
        {
            // If center does not lie strictly inside the width, an empty group is returned.
            if (width > 0 && center > 0 && center < width)
            {
                // A full flash moves each colour 35% of the way toward white.
                Color wa = Mix(_a, White, 0.35 * _flash); // ビートのピーク：白に寄せる
                Color wb = Mix(_b, White, 0.35 * _flash);
                Color ca = wa, cb = wb;

                // The tube: a gradient from the ends to the center, with its glow underneath.
                var tube = new LinearGradientBrush { MappingMode = BrushMappingMode.Absolute, StartPoint = new Point(0, 0), EndPoint = new Point(width, 0) };
                tube.GradientStops.Add(new GradientStop(Rgba(ca, level), 0));
                // The tube is colour a at both ends and colour b at the center point.
                tube.GradientStops.Add(new GradientStop(Rgba(cb, level), center / width));
                tube.GradientStops.Add(new GradientStop(Rgba(ca, level), 1));
                tube.Freeze();
                BitmapSource? tubeGlow = TubeGlow(width, center);
                if (tubeGlow != null)
                {
                    // The glow bitmap is padded by Margin on each side, so it is drawn shifted by
                    // -Margin to line up with the tube.
                    dc.DrawRectangle(Picture(tubeGlow, 0.5 * level), null, new Rect(-Margin, TubeY - (Tube / 2) - Margin, tubeGlow.Width, tubeGlow.Height));
                }

                dc.DrawRectangle(tube, null, new Rect(0, TubeY - (Tube / 2), width, Tube));

                BitmapSource? dash0 = DashGlow(0);
                Size dashSize = dash0 != null ? new Size(dash0.Width, dash0.Height) : default;
                Brush?[] dashGlow = [DashGlow(0) is { } d0 ? Picture(d0, flow) : null, (DashGlow(1) is { } d1) ? Picture(d1, flow) : null];

                foreach (int sign in new[] { -1, 1 })
                {
                    // The left wing spans 0 to center and the right wing spans center to width.
                    double half = sign < 0 ? center : width - center;
                    bool head = (sign < 0) == (_turn >= 0); // The wing on the running side has its bright head in the direction of travel
                    Brush[] bands = [Band(_a, alpha, head), Band(_b, alpha, head)];
                    dc.PushClip(new RectangleGeometry(new Rect(sign < 0 ? 0 : center, 0, half, H)));
                    // This is the first dash index that can reach the visible range plus the
                    // margin. For example, with _offset 300: floor((-300 - 140 - 16) / 250) = -2.
                    int start = (int)Math.Floor((-_offset - Lit - Margin) / Period);
                    for (int k = start; _offset + (k * Period) < half + Margin; k++) // The unit bar recurs evenly like a rail.
                    {
                        double cx = _offset + (k * Period);
                        // The right wing runs outward from center, and the left wing is its mirror
                        // image, ending cx before center.
                        double x = sign > 0 ? center + cx : center - cx - Lit;
                        // This parity stays non-negative for negative k, so the colours alternate
                        // a, b. Since _offset wraps at 2 * Period, the colour pattern stays
                        // continuous.
                        int s = ((k % 2) + 2) % 2;
                        Brush? glow = dashGlow[s];
                        if (glow != null)
                        {
                            dc.DrawRectangle(glow, null, new Rect(new Point(x - Margin, TubeY - (GlowThick / 2) - Margin), dashSize));
                        }

                        dc.DrawRoundedRectangle(bands[s], null, new Rect(x, TubeY - (Thick / 2), Lit, Thick), 1.5, 1.5);
                    }

                    dc.Pop();
                }
            }
        }

        // Glow bitmaps are drawn without smoothing when they are scaled.
        RenderOptions.SetBitmapScalingMode(group, BitmapScalingMode.NearestNeighbor);
        group.Freeze();
        return group;
    }

    /// <summary>One dash: transparent at the tail, bright and whitened towards the head.</summary>
    private static Brush Band(Color col, double alpha, bool headRight)
    {
        var brush = new LinearGradientBrush { StartPoint = new Point(headRight ? 0 : 1, 0.5), EndPoint = new Point(headRight ? 1 : 0, 0.5) };

        foreach (double u in new[] { 0, 0.2, 0.4, 0.6, 0.8, 0.9, 1 })
        {
            brush.GradientStops.Add(new GradientStop(Rgba(Mix(col, White, Math.Pow(u, 3) * 0.85), alpha * Math.Pow(u, 1.4)), u));
        }

        brush.Freeze();
        return brush;
    }

    private static Brush Picture(BitmapSource picture, double opacity)
    {
        var brush = new ImageBrush(picture) { Opacity = Math.Clamp(opacity, 0, 1) };
        brush.Freeze();
        return brush;
    }

    private BitmapSource? _tubeGlow;
    private (double W, double C, Color A, Color B) _tubeGlowFor;

    private BitmapSource? DashGlow(int i) =>
        _dashGlow[i] ??= Blurred(Lit, GlowThick, _scale, dc =>
            dc.DrawRoundedRectangle(Solid(Brighten(i == 0 ? _a : _b), 1), null, new Rect(0, 0, Lit, GlowThick), 4.5, 4.5));

    private BitmapSource? TubeGlow(double width, double center)
    {
        // The cache key has no scale because the Scale setter clears _tubeGlow directly.
        if (_tubeGlow == null || _tubeGlowFor != (width, center, _a, _b)) // Regenerate if the colour changes
        {
            var tube = new LinearGradientBrush { MappingMode = BrushMappingMode.Absolute, StartPoint = new Point(0, 0), EndPoint = new Point(width, 0) };
            tube.GradientStops.Add(new GradientStop(Brighten(_a), 0));
            tube.GradientStops.Add(new GradientStop(Brighten(_b), center / width));
            tube.GradientStops.Add(new GradientStop(Brighten(_a), 1));
            tube.Freeze();
            _tubeGlow = Blurred(width, Tube, _scale, dc => dc.DrawRectangle(tube, null, new Rect(0, 0, width, Tube)));
            _tubeGlowFor = (width, center, _a, _b);
        }

        return _tubeGlow;
    }

    private static BitmapSource? Blurred(double w, double h, double scale, Action<DrawingContext> draw)
    {
        try
        {
            var v = new DrawingVisual { Effect = new System.Windows.Media.Effects.BlurEffect { Radius = Blur, KernelType = System.Windows.Media.Effects.KernelType.Gaussian } };
            using (DrawingContext dc = v.RenderOpen())
            {
                dc.PushTransform(new TranslateTransform(Margin, Margin));
                draw(dc);
                dc.Pop();
            }

            // The pixel size is multiplied by scale and the DPI is 96 * scale, so the logical size
            // stays w + 2 * Margin wide. The height stops at the strip bottom, which cuts the glow
            // off below. For example, at scale 1.5 a dash glow is ceil(172 * 1.5) = 258 pixels
            // wide.
            var bmp = new RenderTargetBitmap((int)Math.Ceiling((w + (Margin * 2)) * scale), (int)Math.Ceiling((Margin + (h / 2) + (H - TubeY)) * scale), 96 * scale, 96 * scale, System.Windows.Media.PixelFormats.Pbgra32);
            bmp.Render(v);
            bmp.Freeze();
            return bmp;
        }
        catch (Exception)
        {
            // The glow is a cache — if rendering it fails, the flat strip remains
            return null;
        }
    }

    /// <summary>
    /// Each channel is multiplied by 1.5 and capped at 255.
    /// </summary>
    private static Color Brighten(Color c) => Color.FromRgb((byte)Math.Min(255, c.R * 1.5), (byte)Math.Min(255, c.G * 1.5), (byte)Math.Min(255, c.B * 1.5));

    private static Brush Solid(Color col, double alpha) { var b = new SolidColorBrush(Rgba(col, alpha)); b.Freeze(); return b; }

    /// <summary>
    /// Alpha is clamped to 0..1 before it is scaled to a byte.
    /// </summary>
    private static Color Rgba(Color c, double alpha) => Color.FromArgb((byte)Math.Round(255 * Math.Clamp(alpha, 0, 1)), c.R, c.G, c.B);
    private static Color Mix(Color a, Color b, double k) => Color.FromRgb((byte)Math.Round(a.R + ((b.R - a.R) * k)), (byte)Math.Round(a.G + ((b.G - a.G) * k)), (byte)Math.Round(a.B + ((b.B - a.B) * k)));

    private static (double H, double S, double L) ToHsl(Color c)
    {
        double r = c.R / 255d, g = c.G / 255d, b = c.B / 255d;
        double max = Math.Max(r, Math.Max(g, b)), min = Math.Min(r, Math.Min(g, b)), l = (max + min) / 2;
        if (max == min)
        {
            return (0, 0, l);
        }

        double d = max - min, s = l > 0.5 ? d / (2 - max - min) : d / (max + min);
        // The hue is found in 60-degree sectors, chosen by which channel is largest. The +6 keeps
        // red-dominant hues non-negative.
        double h = max == r ? ((g - b) / d) + (g < b ? 6 : 0) : max == g ? ((b - r) / d) + 2 : ((r - g) / d) + 4;
        return (h * 60, s, l);
    }

    private static Color FromHsl(double h, double s, double l)
    {
        static double F(double n, double h, double S, double L)
        {
            double k = (n + (h / 30)) % 12, a = S * Math.Min(L, 1 - L);
            return 255 * (L - (a * Math.Max(-1, Math.Min(k - 3, Math.Min(9 - k, 1)))));
        }

        // The R, G and B channels come from offsets n = 0, 8 and 4 of the standard HSL-to-RGB
        // formula.
        return Color.FromRgb((byte)Math.Round(F(0, h, s, l)), (byte)Math.Round(F(8, h, s, l)), (byte)Math.Round(F(4, h, s, l)));
    }

    private static double Saturation(Color c) => ToHsl(c).S;

    /// <summary>Keeps the hue, raises the saturation and clamps the lightness so that dull colours still glow.</summary>
    private static Color Vivid(Color c)
    {
        (double h, double s, double l) = ToHsl(c);
        // Saturation is raised to at least 0.72, and lightness is clamped to 0.62 through 0.72.
        return FromHsl(h, Math.Max(s, 0.72), Math.Min(0.72, Math.Max(0.62, l)));
    }
}
