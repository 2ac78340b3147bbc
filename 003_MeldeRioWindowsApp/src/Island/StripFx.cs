/*
 * Animates the two side strips of the island: a right and a left Canvas both sit at a centre x,
 * and each gets a StripHalf whose length runs from that centre to its edge of the strip. Layout
 * and SetTheme call Build, which clears every visual and lets the chosen theme method add shapes,
 * register per-half updaters in _steps and install a beat handler. Step runs every tick. It
 * smooths the energy values, fades Root's opacity, fires the beat handler on beat frames while
 * playing, and runs the updaters at the theme's frame budget, right half before left. Theme state
 * shared by both halves lives in closure variables. The neon theme draws through StripNeon into a
 * DrawingHost instead.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Media;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// 灵动岛两侧的实时音效动画栏:左右各一半,按主题构建图形,
/// 随音乐能量与节拍推进;霓虹主题交给 StripNeon 绘制。
/// </summary>
internal sealed class StripFx
{
    /// <summary>
    /// Strip height in DIPs. It sets Root.Height and several shape heights, and it is passed as the
    /// bolt height.
    /// </summary>
    const double H = 37;
    readonly Canvas _right;
    readonly Canvas _left;
    /// <summary>
    /// These stay unassigned until Build runs with a positive width and a theme other than Off.
    /// Updaters only exist after that, so Step never reaches them earlier.
    /// </summary>
    StripHalf _rightHalf, _leftHalf;
    string _theme = "";
    StripColors _colors = StripColors.Default;
    double _width, _center;

    /// <summary>
    /// Seconds accumulated since the updaters last ran. It is handed to them as elapsed and then
    /// reset.
    /// </summary>
    double _since;
    /// <summary>
    /// Animation clock for the sine and cosine motion in the themes. It stops advancing while
    /// Settled, which freezes every periodic effect.
    /// </summary>
    double _t;
    double _amp, _bass, _mid, _treble;
    double _opacity;
    double _restFor;     // 已静止秒数;settled 判定需稳定 >0.6s
    /// <summary>
    /// Counts beats seen while playing. Only the Sparkle theme reads it, to vary how many stars
    /// flare.
    /// </summary>
    int _beats;
    /// <summary>
    /// Per-theme updaters. Each is invoked once per frame budget with the right half and then the
    /// left half, so any shared value decayed inside the right-half call is already decayed when
    /// the left half reads it.
    /// </summary>
    readonly List<Action<StripHalf, double>> _steps = new();
    readonly StripNeon _neon;
    readonly DrawingHost _neonHost;
    /// <summary>
    /// Set by the theme builder. Build resets it to null, so themes without beat reactions simply
    /// ignore beats.
    /// </summary>
    Action<double, bool>? _onBeat;

    public StripFx(Canvas right, Canvas left)
    {
        _right = right; _left = left;
        _neon = new StripNeon();
        _neonHost = new DrawingHost();
        // Children are added left, right, then the neon host, so the neon drawing renders above
        // both halves.
        Root.Children.Add(_left);
        Root.Children.Add(_right);
        Root.Children.Add(_neonHost);
    }

    /// <summary>
    /// Clips to its own bounds, so the oversized glow and ellipse shapes of several themes never
    /// spill past the strip.
    /// </summary>
    public Canvas Root { get; } = new() { ClipToBounds = true };
    public bool Settled { get; private set; }   // 已静止

    /// <summary>各 theme 的帧预算。</summary>
    internal static int Fps(string theme) => theme is StripThemes.Retro or StripThemes.Drop or StripThemes.Bolt ? 30 : 20;

    /// <summary>
    /// Read only when the neon theme draws.
    /// </summary>
    public double NotchWidth { get; set; } = 202;

    /// <summary>当前句两端 x(局部坐标)。</summary>
    public (double Left, double Right)? Lyrics { get; set; }

    public void Layout(double width, double center)
    {
        // A negative width becomes 0 and the centre is kept inside [0, width], so neither half can
        // get a negative length.
        width = Math.Max(0, width);
        center = Math.Clamp(center, 0, width);
        // A rebuild happens only when the width changes by more than half a DIP or the longer half
        // changes by more than 40. Example: width 400 with centre 200 has a longer half of 200.
        // Moving the centre to 230 gives max(230, 170) = 230, a difference of 30, so the canvases
        // just move and the halves keep the lengths from the last Build.
        bool moved = Math.Abs(width - _width) > .5 || Math.Abs(Math.Max(center, width - center)
                                                              - Math.Max(_center, _width - _center)) > 40;
        _width = width; _center = center;
        Root.Width = width; Root.Height = H;
        Canvas.SetLeft(_right, center);
        Canvas.SetLeft(_left, center);
        // Build relies on _width and _center being stored first.
        if (moved) Build();
    }

    public void SetTheme(string theme, StripColors colors)
    {
        // Same theme and same colours are a no-op, so calling this every frame does not rebuild
        // the visuals.
        if (theme == _theme && colors == _colors) return;
        _theme = theme;
        _colors = colors;
        Build();
    }

    public void Step(double dt, MusicFrame frame, StripPlay play, bool dim)
    {
        if (_theme == StripThemes.Off) { Root.Opacity = 0; Settled = true; return; }
        // Synthetic frames and disabled motion are both treated as fake. In that case the bands
        // follow the overall level instead of real spectrum data, and beats cannot count as
        // accents.
        bool fake = frame.Fake || !Motion.Enabled;

        if (_theme == StripThemes.Neon)
        {
            // Fades linearly to 1 while paused or playing and to 0 when stopped, taking 0.8 s for
            // the full range.
            _opacity = Approach(_opacity, play == StripPlay.Stopped ? 0 : 1, dt, .8);
            Root.Opacity = _opacity;
            if (play == StripPlay.Stopped) { Settled = _opacity <= 0; return; }
            // The neon picture is redrawn only when StripNeon.Step reports true. The DPI scale is
            // refreshed just before each redraw.
            if (_neon.Step(dt, frame, play == StripPlay.Playing, fake))
            {
                _neon.Scale = VisualTreeHelper.GetDpi(_neonHost).PixelsPerDip;
                _neonHost.Show(_neon.Draw(_width, _center, NotchWidth, Lyrics, fake, dim));
            }
            Settled = _neon.Settled;
            return;
        }

        // While playing fake frames, the target is a slow pulse between 0.24 and 0.32 with a
        // period of 2.4 s. Real playback uses frame.Level, and any other state holds a low 0.08.
        double target = play == StripPlay.Playing
            ? fake ? .32 * (.75 + .25 * Math.Sin(_t * Math.PI * 2 / 2.4)) : frame.Level
            : .08;   // 未播放时低能量
        _amp = Follow(_amp, target, dt);
        // Bass, mid and treble follow the real bands only for real playback. Otherwise they track
        // _amp, so the themes still move evenly.
        _bass = Follow(_bass, play == StripPlay.Playing && !fake ? frame.Bass : _amp, dt);
        _mid = Follow(_mid, play == StripPlay.Playing && !fake ? frame.Mid : _amp, dt);
        _treble = Follow(_treble, play == StripPlay.Playing && !fake ? frame.Treble : _amp, dt);

        // 外观透明度:暂停 .38,停止 0,播放按 Strength,Dim 时 .3/.35
        double shown = play switch
        {
            StripPlay.Paused => .38,
            StripPlay.Stopped => 0,
            _ => dim ? (_colors.Strength < 1 ? .3 : .35) : _colors.Strength,
        };
        // Opacity moves linearly at 1/0.6 per second. Example: with dt 0.05 the step is about
        // 0.083, so fading from 1 to 0.38 takes about 8 ticks.
        _opacity = Approach(_opacity, shown, dt, .6);
        Root.Opacity = _opacity;
        // This resets to zero on every playing tick, so Settled can only become true after 0.6 s
        // without playback.
        _restFor = play == StripPlay.Playing ? 0 : _restFor + dt;
        // 未播放且静止超过 0.6s,透明度收敛后停止推进
        Settled = play != StripPlay.Playing && _restFor > .6 && Math.Abs(_opacity - shown) < .01;
        // Once settled, neither the clock, nor the beats, nor the updaters advance, which leaves
        // the last drawn frame in place.
        if (Settled) return;

        _t += dt;
        _since += dt;
        // A beat counts as an accent only for real playback, without dim, when its strength is
        // above 0.6.
        bool dimmed = play == StripPlay.Playing && !fake && !dim && frame.Beat > .6;
        if (play == StripPlay.Playing && frame.Beat > 0)
        { _beats += 1; Beat(frame.Fake ? Math.Min(frame.Beat, .55) : frame.Beat, dimmed); }

        // The frame budget gate. At 20 fps with 60 Hz ticks (dt about 0.0167), the updaters run
        // every third tick and receive elapsed of about 0.05.
        if (_since < 1.0 / Fps(_theme)) return;
        foreach (var s in _steps) { s(_rightHalf, _since); s(_leftHalf, _since); }
        _since = 0;
    }

    /// <summary>
    /// Exponential smoothing that rises fast (time constant 0.05 s) and falls slowly (0.45 s).
    /// Example: a rise with dt 0.05 covers 1 − e^−1, about 63% of the gap, while a fall covers only
    /// about 10.5%.
    /// </summary>
    static double Follow(double value, double target, double dt)
        => value + (target - value) * (1 - Math.Exp(-dt / (target > value ? .05 : .45)));
    static double Approach(double value, double target, double dt, double seconds)
    {
        double step = dt / seconds;
        // Snaps to the target once it is within one step, so the value can reach the target
        // exactly, which the settled test depends on.
        return Math.Abs(target - value) <= step ? target : value + Math.Sign(target - value) * step;
    }

    void Beat(double strength, bool accent) => _onBeat?.Invoke(strength, accent);

    void Build()
    {
        _right.Children.Clear();
        _left.Children.Clear();
        _steps.Clear();
        _onBeat = null;
        // Clears the neon picture so a theme switch away from neon leaves nothing drawn behind.
        _neonHost.Show(null);
        // With zero width or the Off theme, nothing is built and _steps stays empty.
        if (_width <= 0 || _theme == StripThemes.Off) return;
        // The right half runs from the centre to the right edge and the left half from 0 to the
        // centre. The true flag marks the left half.
        _rightHalf = new StripHalf(_right, _width - _center, false);
        _leftHalf = new StripHalf(_left, _center, true);
        switch (_theme)
        {
            case StripThemes.EQ: BuildEq(); break;
            case StripThemes.Retro: BuildVu(); break;
            case StripThemes.Breathe: BuildBreathe(); break;
            case StripThemes.Wave: BuildWave(); break;
            case StripThemes.Drop: BuildDrop(); break;
            case StripThemes.Marquee: BuildMarquee(); break;
            case StripThemes.Bolt: BuildBolt(); break;
            case StripThemes.Heart: BuildHeart(); break;
            // Neon gets no shapes and no updaters; only its colours are passed on.
            case StripThemes.Neon: _neon.SetColors(_colors.A, _colors.B); break;
            case StripThemes.Aurora: BuildAurora(); break;
            case StripThemes.Sparkle: BuildSparkle(); break;
        }
        // Runs every updater once with zero elapsed so the new shapes start in their rest pose
        // rather than at their construction defaults.
        foreach (var s in _steps) { s(_rightHalf, 0); s(_leftHalf, 0); }
    }

    // --- 构建工具 ---
    static T Add<T>(StripHalf half, T element, double x, double y) where T : UIElement
    {
        // The order in which children are appended matters: the VU updater finds its peak block by
        // child index.
        Canvas.SetLeft(element, x);
        Canvas.SetTop(element, y);
        half.Canvas.Children.Add(element);
        return element;
    }
    static SolidColorBrush Brush(Color color, double alpha = 1)
        => Frozen(new SolidColorBrush(Color.FromArgb((byte)Math.Round(color.A * alpha), color.R, color.G, color.B)));
    static T Frozen<T>(T freezable) where T : Freezable { freezable.Freeze(); return freezable; }

    static Color Mix(Color a, Color b, double t)
        => Color.FromArgb((byte)Math.Round(a.A + (b.A - a.A) * t), (byte)Math.Round(a.R + (b.R - a.R) * t),
            (byte)Math.Round(a.G + (b.G - a.G) * t), (byte)Math.Round(a.B + (b.B - a.B) * t));
    /// <summary>
    /// Replaces the alpha with 255 × alpha and ignores the colour's original alpha.
    /// </summary>
    static Color Fade(Color c, double alpha) => Color.FromArgb((byte)Math.Round(255 * alpha), c.R, c.G, c.B);

    // --- theme: EQ(竖向频谱条) ---
    void BuildEq()
    {
        // Builds a horizontally repeating pattern 4 DIPs wide: 2 solid and 2 transparent. Each bar
        // therefore shows vertical stripes.
        Brush Stripes(Color q) => Frozen(new LinearGradientBrush
        {
            MappingMode = BrushMappingMode.Absolute, StartPoint = new(0, 0), EndPoint = new(4, 0),
            SpreadMethod = GradientSpreadMethod.Repeat,
            GradientStops = { new(q, 0), new(q, .5), new(Fade(q, 0), .5), new(Fade(q, 0), 1) },
        });
        // Shared by both halves. Accents set it to 1 and other beats raise it to 0.3 × strength.
        double hit = 0;   // 节拍冲击,约 0.45s 衰减

        foreach (StripHalf half in new[] { _rightHalf, _leftHalf })
        {
            var bars = new List<(ScaleTransform T, double Phase)>();
            // Bars start 104 DIPs from the centre and repeat every 24, so a 22-wide bar leaves a 2
            // DIP gap. A half shorter than 104 gets no bars.
            for (double x = 104; x < half.Length; x += 24)
            {
                // The scale origin y = 20 is the bottom edge of the 20-high bar, so bars grow
                // upward from an initial 10%.
                var t = new ScaleTransform(1, .1, 0, 20);
                var bar = Add(half, new Rectangle { Width = 22, Height = 20, Fill = Stripes(Mix(_colors.A, _colors.B, x / half.Length)), RenderTransform = t }, x, 17);
                // Phase is x × 0.37 wrapped to one turn, so neighbouring bars breathe out of step.
                bars.Add((t, x * .37 % (Math.PI * 2)));
                half.Parts["b" + bars.Count] = bar;
            }
            half.Parts["bars"] = bars;
        }
        _onBeat = (strength, accent) => hit = accent ? 1 : Math.Max(hit, .3 * strength);
        _steps.Add((half, elapsed) =>
        {
            var bars = half.Get<List<(ScaleTransform T, double Phase)>>("bars");
            for (int i = 0; i < bars.Count; i++)
            {
                // Band goes from 0 at the bar nearest the centre to 1 at the outermost. A single
                // bar uses band 0.
                double band = bars.Count < 2 ? 0 : (double)i / (bars.Count - 1);
                // Interpolates bass→mid over the inner half and mid→treble over the outer half.
                // Example with 5 bars: bar 1 has band 0.25, so level = bass + (mid − bass) × 0.5.
                double level = band < .5 ? _bass + (_mid - _bass) * band * 2 : _mid + (_treble - _mid) * ((band - .5) * 2);
                double breath = .72 + .28 * Math.Sin(_t * (5 + i % 5) + bars[i].Phase);
                // The clamp keeps the energy part within [0.1, 1]. The beat kick is added after
                // the clamp and weighted toward the inner bars, so it can push a bar up to 1.25.
                double peak = Math.Clamp(.1 + level * _amp * 1.5 * breath, .1, 1)
                              + hit * .25 * (1 - band);
                bars[i].T.ScaleY = peak;
            }
            half.Canvas.Opacity = hit > .5 ? 0.9 : _amp > .8 ? .75 : .55;
            // Decays linearly to zero over 0.45 s, counted once per frame during the right-half
            // call.
            if (!half.Left) hit = Math.Max(0, hit - elapsed / .45);
        });
    }

    // --- theme: VU(线性仪表,DrawingBrush 段格 + 峰值保持) ---
    void BuildVu()
    {
        // 段格纹:每 13 宽一格,10 宽实心 + 3px 间隔
        DrawingBrush segments = Frozen(new DrawingBrush
        {
            TileMode = TileMode.Tile,
            Viewport = new Rect(0, 0, 13, 5), ViewportUnits = BrushMappingMode.Absolute,
            Viewbox = new Rect(0, 0, 13, 5), ViewboxUnits = BrushMappingMode.Absolute,
            Drawing = new GeometryDrawing(Brushes.Black, null, new RectangleGeometry(new Rect(0, 0, 10, 5))),
        });
        // Both halves use the same segment mask. The gradient maps green, yellow and red to the
        // first 55%, the next 25% and the last 20% of the track.
        foreach (StripHalf half in new[] { _rightHalf, _leftHalf })
        {
            // Never narrower than one 13-DIP segment, even when the half is shorter than 112.
            double maxWidth = Math.Max(13, half.Length - 112);
            var gradient = Frozen(new LinearGradientBrush
            {
                StartPoint = new(0, 0), EndPoint = new(1, 0),
                GradientStops =
                {
                    new(Color.FromRgb(52, 199, 89), 0),
                    new(Color.FromRgb(52, 199, 89), .55),
                    new(Color.FromRgb(255, 214, 10), .55),
                    new(Color.FromRgb(255, 214, 10), .8),
                    new(Color.FromRgb(255, 69, 58), .8),
                    new(Color.FromRgb(255, 69, 58), 1),
                },
            });
            // Three stacked rectangles: a faint unlit track, a lit copy clipped by the lit
            // geometry, and a single red peak block.
            var track = Add(half, new Rectangle { Width = maxWidth, Height = 5, Fill = gradient,
                OpacityMask = segments, Opacity = .14 }, 104, 28);
            // Only the width of this clip changes per frame, which reveals whole segments of the
            // lit copy.
            var lit = new RectangleGeometry(new Rect(0, 0, 0, 5));   // 点亮段
            var fill = Add(half, new Rectangle { Width = maxWidth, Height = 5, Fill = gradient,
                OpacityMask = segments, Opacity = .9, Clip = lit }, 104, 28);
            var tip = new TranslateTransform();
            var peak = Add(half, new Rectangle
            {
                Width = 10, Height = 5, Fill = Brush(Color.FromRgb(255, 69, 58)), RenderTransform = tip,
            }, 104, 28);
            // Peak and hold values are boxed doubles in Parts, so the updater reads them and
            // writes fresh values back each frame.
            half.Parts["vu"] = lit; half.Parts["vuTip"] = tip; half.Parts["vuMax"] = maxWidth;
            half.Parts["vuPeak"] = 0.0; half.Parts["vuHold"] = 0.0;
        }
        _steps.Add((half, elapsed) =>
        {
            double maxWidth = half.Get<double>("vuMax");
            int count = (int)Math.Floor(maxWidth / 13);
            // The left half reads 3% lower and wobbles ±10% at 7.3 rad/s, with a phase offset, so
            // the two meters don't move in lockstep.
            double level = Math.Clamp(_amp * (half.Left ? .97 : 1) * (.9 + .1 * Math.Sin(_t * 7.3 + (half.Left ? 1 : 0))), 0, 1);
            // Example: with 20 segments and level 0.5, round(9.5) = 10. At level 1 it gives
            // round(19) = 19.
            double segments = Math.Round(level * .95 * count);   // 95% 系数 + 四舍五入
            half.Get<RectangleGeometry>("vu").Rect = new Rect(0, 0, segments * 13, 5);
            double peak = half.Get<double>("vuPeak");
            double hold = half.Get<double>("vuHold") + elapsed;
            if (segments >= peak) { peak = segments; hold = 0; }
            else if (hold > .6) peak = Math.Max(segments, peak - 1);
            half.Parts["vuPeak"] = peak; half.Parts["vuHold"] = hold;
            // Places the peak block on the last segment the peak reached, so peak 1 sits at x 0.
            half.Get<TranslateTransform>("vuTip").X = Math.Max(0, peak - 1) * 13;
            // Index 2 is the peak block because of the add order above. It is hidden when no
            // segment has been reached.
            half.Canvas.Children[2].Opacity = peak > 0 ? 1 : 0;   // 段序 track, fill, peak
        });
    }

    // --- theme: Breathe(径向光晕呼吸 + 节拍水波) ---
    void BuildBreathe()
    {
        // Both brushes are frozen and shared by the two halves.
        var glow = Frozen(new RadialGradientBrush(Fade(_colors.A, .7), Colors.Transparent));
        var wave = Frozen(new LinearGradientBrush(new GradientStopCollection
        { new(Fade(_colors.A, .55), 0), new(Colors.Transparent, .7) }, 0));
        double wavePos = 0;
        foreach (StripHalf half in new[] { _rightHalf, _leftHalf })
        {
            var glowT = new ScaleTransform(.55, 1, 0, 0);
            // A 900×77 glow offset to −320/−20 extends past the 37-high strip, so Root's clipping
            // shows only its middle. It scales horizontally from its left edge.
            half.Parts["glow"] = Add(half, new Rectangle { Width = 900, Height = 77, Fill = glow, RenderTransform = glowT }, -320, -20);
            half.Parts["glowT"] = glowT;
            var waveT = new ScaleTransform(.3, 1, 0, 0);
            half.Parts["wave"] = Add(half, new Rectangle { Width = 700, Height = H, Fill = wave, RenderTransform = waveT, Opacity = 0 }, 0, 0);
            half.Parts["waveT"] = waveT;
        }
        // An accent or a beat above 0.3 restarts the ripple at full position. Weaker beats leave
        // it running.
        _onBeat = (strength, accent) => wavePos = accent || strength > .3 ? 1 : wavePos;
        _steps.Add((half, elapsed) =>
        {
            half.Get<ScaleTransform>("glowT").ScaleX = .55 + .45 * Math.Min(1, _amp * 1.2);
            half.Get<Rectangle>("glow").Opacity = .2 + .35 * _amp;
            // At a beat the ripple starts narrow (scale 0.3) and widens to 1.4 while its opacity
            // falls with wavePos × 0.6 × _amp.
            half.Get<ScaleTransform>("waveT").ScaleX = .3 + 1.1 * (1 - wavePos);
            half.Get<Rectangle>("wave").Opacity = wavePos * .6 * _amp;
            // Decayed during the left-half call, after both halves have read the same value. It
            // runs out in 0.9 s.
            if (half.Left) wavePos = Math.Max(0, wavePos - elapsed / .9);
        });
    }

    // --- theme: Drop(低音辉光 + 重拍扫光) ---
    void BuildDrop()
    {
        // A vertical gradient (angle 90) that is brightest at the bottom edge and transparent
        // above 15%.
        var glowStops = new GradientStopCollection { new(Fade(_colors.Sky, .8), 1), new(Colors.Transparent, .15) };
        var glowB = Frozen(new LinearGradientBrush(glowStops, 90));
        var sweepStops = new GradientStopCollection
        {
            new(Colors.Transparent, 0), new(Mix(Fade(_colors.Sky, .9), Colors.White, .3), .7), new(Colors.Transparent, 1),
        };
        var sweep = Frozen(new LinearGradientBrush(sweepStops, 0));
        // glowTarget is the glow level, rise is the remaining time of a glow build, run is sweep
        // progress from 0 to 1 (1 means idle), and runAmp is the energy captured when the sweep
        // started.
        double glowTarget = 0, rise = 0, run = 1, runAmp = 0;
        foreach (StripHalf half in new[] { _rightHalf, _leftHalf })
        {
            half.Parts["glow"] = Add(half, new Rectangle { Width = half.Length, Height = H, Fill = glowB, Opacity = 0 }, 0, 0);
            var warpT = new TranslateTransform();
            half.Parts["warpT"] = warpT;
            half.Parts["warp"] = Add(half, new Rectangle { Width = 60, Height = H, Fill = sweep, RenderTransform = warpT, Opacity = 0 }, 92, 0);
        }
        _onBeat = (strength, accent) =>
        {
            // A beat with enough bass, or any accent, opens a 0.06 s window during which the glow
            // climbs.
            if (_bass > .35 || accent) rise = .06;
            if (accent) { runAmp = _amp; run = 0; }
        };
        _steps.Add((half, elapsed) =>
        {
            if (!half.Left)
            {
                // Climbs to full in 0.06 s while the window is open and then falls over 0.4 s. The
                // shared values are updated only in the right-half call.
                glowTarget = rise > 0 ? Math.Min(1, glowTarget + elapsed / .06) : Math.Max(0, glowTarget - elapsed / .4);
                rise = Math.Max(0, rise - elapsed);
                run = Math.Min(1, run + elapsed / .5);
            }
            half.Get<Rectangle>("glow").Opacity = glowTarget * .55 * _amp;
            // run 线性归一,位移用 EaseOut 缓动
            double eased = Motion.EaseOut.Ease(run);
            // The sweep starts at x 92 and moves by Length − 92, so its left edge ends at the
            // outer end of the half.
            half.Get<TranslateTransform>("warpT").X = eased * (half.Length - 92);
            // Fades in proportion to the remaining run from the energy captured at the accent, and
            // is hidden once the run completes.
            half.Get<Rectangle>("warp").Opacity = run >= 1 ? 0 : runAmp * (1 - run);
        });
    }

    // --- theme: Aurora(两团极光椭圆慢速漂移,节拍 bloom) ---
    void BuildAurora()
    {
        double bloom = 0;
        foreach (StripHalf half in new[] { _rightHalf, _leftHalf })
        {
            var ta = new TranslateTransform();
            var tb = new TranslateTransform();
            // 两团大椭圆(620×100)各带 ta/tb 平移
            half.Parts["a"] = Add(half, new Ellipse { Width = 620, Height = 100,
                Fill = Frozen(new RadialGradientBrush(Fade(_colors.A, .85), Colors.Transparent)), RenderTransform = ta }, 40, -30);
            half.Parts["b"] = Add(half, new Ellipse { Width = 620, Height = 100,
                Fill = Frozen(new RadialGradientBrush(Fade(_colors.B, .8), Colors.Transparent)), RenderTransform = tb }, 420, -30);
            half.Parts["ta"] = ta; half.Parts["tb"] = tb;
        }
        // Beats only raise bloom to their strength. They never lower it.
        _onBeat = (strength, accent) => bloom = Math.Max(bloom, strength);
        _steps.Add((half, elapsed) =>
        {
            // Cosine easing gives ta a back-and-forth between −120 and 160 with an 18 s period. tb
            // moves the opposite way with a 26 s period, so the two blobs drift out of phase.
            half.Get<TranslateTransform>("ta").X = -120 + 280 * (.5 - .5 * Math.Cos(Math.PI * _t / 9));
            half.Get<TranslateTransform>("tb").X = 160 - 280 * (.5 - .5 * Math.Cos(Math.PI * _t / 13));
            // 亮度:.22 底 + 能量跟随 + bloom 冲击(0.5s 衰减)
            double glow = .22 + .25 * _amp + bloom * (.13 + .15 * _amp);
            half.Get<Ellipse>("a").Opacity = half.Get<Ellipse>("b").Opacity = glow;
            // Decays over 0.5 s in the left-half call, after both halves have used it.
            if (half.Left) bloom = Math.Max(0, bloom - elapsed / .5);
        });
    }

    // --- theme: Bolt(重拍时左右交替绘制折线闪电 + 冲击闪光) ---
    void BuildBolt()
    {
        static Path Stroke(Brush brush, double width, double opacity)
            => new() { Stroke = brush, StrokeThickness = width, Opacity = opacity,
                StrokeLineJoin = PenLineJoin.Round, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round };

        // side picks the half of the latest bolt. since starts at 9 and flash at 1, so nothing is
        // visible before the first accent.
        bool side = false;
        double since = 9;   // 上一次闪电后已过秒数
        double flash = 1;   // 冲击闪光计时(秒)
        int seed = 0;
        var white = Brush(_colors.Bolt);
        var scenic = Brush(_colors.Sky);
        foreach (StripHalf half in new[] { _rightHalf, _leftHalf })
        {
            // Four strokes: a wide faint glow under a white core for the main path, then the same
            // pair for the light path.
            half.Parts[StripThemes.Bolt] = Add(half, new Canvas { Opacity = 0, Children = { Stroke(scenic, 5, .35), Stroke(white, 1.5, 1), Stroke(scenic, 2.5, .3), Stroke(white, .8, .9) } }, 92, 0);
            half.Parts["flash"] = Add(half, new Rectangle { Width = half.Length, Height = H,
                Fill = Brushes.White, Opacity = 0 }, 0, 0);
        }
        _onBeat = (strength, accent) =>
        {
            if (!accent) return;   // 仅重拍触发
            // The seed cycles 1…997 and wraps back to 1, so each accent requests a different bolt
            // shape.
            side = !side; since = 0; flash = 0; seed = seed % 997 + 1;
            StripHalf drawn = side ? _rightHalf : _leftHalf;
            // Bolt length is the half's length beyond 92, clamped to [40, 600].
            var (body, light) = MusicFx.BoltPaths(seed, Math.Clamp(drawn.Length - 92, 40, 600), H);
            var children = drawn.Get<Canvas>(StripThemes.Bolt).Children;
            ((Path)children[0]).Data = ((Path)children[1]).Data = body;
            ((Path)children[2]).Data = ((Path)children[3]).Data = light;
        };
        _steps.Add((half, elapsed) =>
        {
            if (!half.Left) { since += elapsed; flash += elapsed; }
            // Only the half holding the latest bolt shows its bolt, with opacity derived from the
            // time since the strike. The other half is fully transparent.
            half.Get<Canvas>(StripThemes.Bolt).Opacity = half == (side ? _rightHalf : _leftHalf) ? MusicFx.BoltVisibility(since) : 0;
            // 冲击闪光:20ms 升 / 80ms 降,峰值 0.1
            double flashMs = flash * 1000;
            // Example at 30 fps: the first updater run after an accent sees about 33 ms, giving 1
            // − 13/80 ≈ 0.84. That run may never catch the exact peak.
            double flashIntensity = flashMs < 20 ? flashMs / 20 : flashMs < 100 ? 1 - (flashMs - 20) / 80 : 0;
            // Drawn on both halves, so every accent briefly lightens the whole strip.
            half.Get<Rectangle>("flash").Opacity = flashIntensity * 0.1 * _amp;
        });
    }

    // --- theme: Wave(两层圆拱波浪横向平移 + 节拍光雾扩散) ---
    void BuildWave()
    {
        // 圆拱 pattern:中心在底边的扁椭圆,sky 填充,横向平铺
        DrawingBrush Arc(double w, double h, double alpha)
        {
            // 半径 w/2,纵向半径 0.62h
            var geo = new EllipseGeometry(new Point(w / 2, h), w / 2, h * 0.62);
            var brush = new DrawingBrush(new GeometryDrawing(Brush(_colors.Sky, alpha), null, geo))
            { TileMode = TileMode.Tile, Viewport = new Rect(0, 0, w, h),
              ViewportUnits = BrushMappingMode.Absolute, Viewbox = new Rect(0, 0, w, h),
              ViewboxUnits = BrushMappingMode.Absolute };
            brush.Freeze(); return brush;
        }
        // The back row uses larger, fainter arches than the front row.
        var back = Arc(80, 16, .45);
        var front = Arc(56, 11, .75);
        var glow = Frozen(new RadialGradientBrush(Mix(Fade(_colors.Sky, .7), Colors.White, .1), Colors.Transparent)
        {
            Center = new(.5, 1), GradientOrigin = new(.5, 1), RadiusX = .5, RadiusY = 1,
        });
        // swell at 1 means no glow is travelling. Beats restart it from 0.
        double backX = 0, frontX = 0, swell = 1, swellAmp = 0;   // swell 初始 1:无扩散
        foreach (StripHalf half in new[] { _rightHalf, _leftHalf })
        {
            var tBack = new TranslateTransform();
            var tFront = new TranslateTransform();
            var tGlow = new TranslateTransform();
            // These are 400 wider and start 200 to the left, so shifting them by up to one tile
            // never exposes an edge.
            Add(half, new Rectangle { Width = half.Length + 400, Height = 16, Fill = back,
                RenderTransform = tBack }, -200, 21);
            Add(half, new Rectangle { Width = half.Length + 400, Height = 11, Fill = front,
                RenderTransform = tFront }, -200, 26);
            half.Parts["glow"] = Add(half, new Rectangle { Width = 180, Height = 24, Fill = glow,
                RenderTransform = tGlow, Opacity = 0 }, 60, 13);
            half.Parts["backX"] = tBack; half.Parts["frontX"] = tFront; half.Parts["glowX"] = tGlow;
        }
        // A new swell needs a beat above 0.3 and a previous swell at least 60% done, which is 0.72
        // s of its 1.2 s run.
        _onBeat = (strength, accent) => { if (strength > .3 && swell >= .6) { swellAmp = _amp; swell = 0; } };
        _steps.Add((half, elapsed) =>
        {
            if (!half.Left)
            {
                // The back row advances one 80-DIP tile every 3 / (0.5 + amp) s. That is about
                // 13.3 DIP/s at zero energy and 40 at full. Wrapping by the tile width keeps the
                // motion seamless.
                backX = (backX + elapsed * 80 / (3 / (.5 + _amp))) % 80;
                frontX = (frontX + elapsed * 56 / (2 / (.5 + _amp))) % 56;
                swell = Math.Min(1, swell + elapsed / 1.2);
            }
            half.Get<TranslateTransform>("backX").X = backX;
            // Negated, so the front row scrolls opposite to the back row.
            half.Get<TranslateTransform>("frontX").X = -frontX;
            // The swell glow travels with ease-out up to the smaller of 640 and the half's length.
            half.Get<TranslateTransform>("glowX").X = Motion.EaseOut.Ease(swell) * Math.Min(640, half.Length);
            half.Get<Rectangle>("glow").Opacity = swell >= 1 ? 0 : swellAmp * (1 - swell);
        });
    }

    // --- theme: Marquee(跑马灯 + 重拍快闪) ---
    void BuildMarquee()
    {
        var bulb = Brush(_colors.Bulb);
        // Lit bulbs use the plain bulb colour when Strength is below 1, and otherwise a fixed warm
        // colour.
        var bulbOn = Brush(_colors.Strength < 1 ? _colors.Bulb : Color.FromRgb(255, 244, 200));
        var halo = Frozen(new RadialGradientBrush(Fade(Color.FromRgb(255, 216, 107), .8), Colors.Transparent));
        double offset = 0, flash = 0;
        foreach (StripHalf half in new[] { _rightHalf, _leftHalf })
        {
            var bulbs = new List<(Ellipse Dot, Ellipse Hot, Ellipse Halo, double Dist)>();
            // Bulbs every 12 DIPs from x 102. Each has a halo, a dim dot and a lit dot, added in
            // that order so the halo sits underneath.
            for (double x = 102; x < half.Length; x += 12)
            {
                var haloBulb = Add(half, new Ellipse { Width = 9, Height = 9, Fill = halo, Opacity = 0 }, x - 4.5, 27.5);
                var dot = Add(half, new Ellipse { Width = 3.2, Height = 3.2, Fill = bulb, Opacity = .25 }, x - 1.6, 30.4);
                var hot = Add(half, new Ellipse { Width = 3.2, Height = 3.2, Fill = bulbOn, Opacity = 0 }, x - 1.6, 30.4);
                bulbs.Add((dot, hot, haloBulb, x - 102));
            }
            half.Parts["bulbs"] = bulbs;
        }
        _onBeat = (strength, accent) => flash = accent ? 1 : flash;
        _steps.Add((half, elapsed) =>
        {
            if (!half.Left)
            {
                // The chase moves one 600-DIP cycle every 3.6 / (0.4 + amp) s. The flash decays
                // over 0.15 s. Both are shared values updated in the right-half call.
                offset = (offset + elapsed * 600 / (3.6 / (.4 + _amp))) % 600;
                flash = Math.Max(0, flash - elapsed / .15);
            }
            // 按整灯(12dip)量化:轨道平移到整灯才跳变
            double phase = Math.Floor(offset / 12) * 12;
            // 恒亮底灯(dot .25)+ 重拍快闪(+.5 × amp)
            double flashOn = .25 + .5 * _amp * flash;
            foreach (var bulb in half.Get<List<(Ellipse Dot, Ellipse Hot, Ellipse Halo, double Dist)>>("bulbs"))
            {
                // Double modulo keeps u in [0, 600) for a negative difference. Example: Dist 24
                // with phase 60 gives (−36 + 600) % 600 = 564.
                double u = ((bulb.Dist - phase) % 600 + 600) % 600;   // 环绕取模
                double run = MarqueeRun(u);
                bulb.Dot.Opacity = flashOn;
                bulb.Hot.Opacity = run;
                bulb.Halo.Opacity = run * .6;
            }
        });
    }

    /// <summary>跑马灯亮度 0..1:两段全亮区,两侧各 40dip 渐变。</summary>
    internal static double MarqueeRun(double u)
    {
        static double Run(double a, double start, double end)   // 两侧各 40dip 渐变
        {
            // Outside [start − 40, end + 40] the light is off. Inside, it ramps up over 40 DIPs,
            // stays at 1 up to end, then ramps down.
            if (a < start - 40 || a > end + 40) return 0;
            if (a < start) return (a - (start - 40)) / 40;
            return a <= end ? 1 : 1 - (a - end) / 40;
        }
        // Two lit runs, 40–90 and 340–390, so two chases are always on the 600-DIP loop. Example:
        // u = 20 gives 0.5, u = 70 gives 1, and u = 564 gives 0.
        return Math.Max(Run(u, 40, 90), Run(u, 340, 390));
    }

    // --- theme: Sparkle(星点闪烁 + 节拍 pop) ---
    void BuildSparkle()
    {
        var star = Geometry.Parse("M3.5 0C3.8 2.4 4.4 3 7 3.25 4.4 3.5 3.8 4.1 3.5 6.5 3.2 4.1 2.6 3.5 0 3.25 2.6 3 3.2 2.4 3.5 0Z");
        star.Freeze();
        var starBrush = Brush(_colors.Star);
        // Vertical positions cycled across the stars, so neighbouring stars sit at different
        // heights.
        double[] lanes = { 9, 22, 14, 27, 11, 19, 25, 8 };
        // flare at 1 means no flare is active, and flared is how many stars the next flare
        // affects.
        double flare = 1;
        int flared = 5;
        foreach (StripHalf half in new[] { _rightHalf, _leftHalf })
        {
            var stars = new List<(Path Path, ScaleTransform T, double Phase)>();
            int i = 0;
            for (double x = 110; x < half.Length; x += 60)
            {
                // Scaling about (3.5, 3.5), the centre of the 7×7 star, makes stars pulse in
                // place.
                var t = new ScaleTransform(.6, .6, 3.5, 3.5);
                var path = Add(half, new Path { Data = star, Fill = starBrush, Width = 7, Height = 7, RenderTransform = t }, x - 3.5, lanes[i % lanes.Length] - 3.5);
                stars.Add((path, t, (i * .37) % 1));
                i++;
            }
            half.Parts["stars"] = stars;
        }
        _onBeat = (strength, accent) =>
        {
            // Beats above 0.3 restart the flare. flared becomes 4, 5 or 6 depending on the beat
            // count.
            if (strength > .3) { flare = 0; flared = 4 + _beats % 3; }
        };
        _steps.Add((half, elapsed) =>
        {
            // Recovers to 1 over 0.5 s in the right-half call.
            if (!half.Left) flare = Math.Min(1, flare + elapsed / .5);
            var stars = half.Get<List<(Path Path, ScaleTransform T, double Phase)>>("stars");
            for (int n = 0; n < stars.Count; n++)
            {
                // A 0–1 twinkle with a 1.4 s period, offset per star by its phase.
                double wave = .5 - .5 * Math.Cos(Math.PI * 2 * (_t / 1.4 + stars[n].Phase));
                double silence = Math.Max(_treble, _amp * .6);
                double pop = .6 + .4 * wave;
                double opacity = .25 + .2 * silence + wave * (.25 + .2 * silence);
                // The innermost flared/2 + 1 stars flare, so flared 4 and 5 both give 3 stars and
                // 6 gives 4. At flare 0 they reach scale 1 + 0.8 × amp and opacity 1.
                if (n < flared / 2 + 1 && flare < 1)
                {
                    pop = Math.Max(pop, .6 + (1 + .8 * _amp - .6) * (1 - flare));
                    opacity = Math.Max(opacity, 1 - .65 * flare);
                }
                stars[n].T.ScaleX = stars[n].T.ScaleY = pop;
                stars[n].Path.Opacity = opacity;
            }
        });
    }

    // --- theme: Heart(节拍发出心形,沿线流动) ---
    void BuildHeart()
    {
        var heart = Geometry.Parse("M3.5 6.1C2.6 5.3 .8 3.8 .8 1.9 .8 .9 1.6 .3 2.5 .3c.5 0 .8.2 1 .5.2-.3.5-.5 1-.5.9 0 1.7.6 1.7 1.6 0 1.9-1.8 3.4-2.7 4.2Z");
        heart.Freeze();
        var heartBrush = Brush(_colors.Sky);
        foreach (StripHalf half in new[] { _rightHalf, _leftHalf })
        {
            // A thin baseline from x 96 along which the hearts travel.
            Add(half, new Rectangle { Width = Math.Max(0, half.Length - 96), Height = 1.5, Fill = Brush(_colors.Sky, .3) }, 96, 25);
            var pool = new List<(Path Path, TranslateTransform T)>();
            // A fixed pool of 12 heart paths per half, which caps how many hearts can be visible
            // at once.
            for (int y = 0; y < 12; y++)
            {
                var t = new TranslateTransform();
                pool.Add((Add(half, new Path { Data = heart, Stroke = heartBrush, StrokeThickness = 1.6, StrokeLineJoin = PenLineJoin.Round, RenderTransform = t, Opacity = 0 }, 96, 13), t));
            }
            half.Parts["pool"] = pool;
            // Each half keeps the distance travelled by each active heart, oldest first.
            half.Parts["starts"] = new List<double>();
        }
        _onBeat = (strength, accent) =>
        {
            foreach (StripHalf half in new[] { _rightHalf, _leftHalf })
            {
                var starts = half.Get<List<double>>("starts");
                // A new heart starts at 0 only when fewer than 12 are active and the newest one
                // has moved more than 30 DIPs, so at 140 DIP/s hearts are at least about 0.21 s
                // apart.
                if (starts.Count < 12 && (starts.Count == 0 || starts[^1] > 30)) starts.Add(0);
            }
        };
        _steps.Add((half, elapsed) =>
        {
            var starts = half.Get<List<double>>("starts");
            var pool = half.Get<List<(Path Path, TranslateTransform T)>>("pool");
            // Every heart moves 140 DIP/s.
            for (int i = 0; i < starts.Count; i++) starts[i] += elapsed * 140;
            // Hearts past 75% of the half are dropped. RemoveAll keeps the order, so pool slot i
            // always shows the i-th oldest heart.
            starts.RemoveAll(x => x > half.Length * .75);
            for (int i = 0; i < pool.Count; i++)
            {
                if (i < starts.Count)
                {
                    pool[i].T.X = starts[i];
                    double fadeStart = half.Length * .4;
                    // Fully opaque up to 40% of the length, then fading linearly. Example with
                    // length 300: the fade starts at 120 and a heart at 225 has opacity 1 −
                    // 105/106 ≈ 0.01 just before it is removed.
                    pool[i].Path.Opacity = starts[i] < fadeStart ? 1 : Math.Max(0, 1 - (starts[i] - fadeStart) / (half.Length * .35 + 1));
                }
                else pool[i].Path.Opacity = 0;
            }
        });
    }

    /// <summary>
    /// Per-side state: the canvas, the side's length fixed at build time, the left flag, and a
    /// string-keyed bag of theme parts.
    /// </summary>
    sealed class StripHalf
    {
        public StripHalf(Canvas canvas, double length, bool left)
        {
            Canvas = canvas; Length = length; Left = left;
            Parts = new();
        }
        public Canvas Canvas { get; }
        public double Length { get; }
        public bool Left { get; }
        public Dictionary<string, object> Parts { get; }
        /// <summary>
        /// Casts the stored object to the requested type. A missing key or a wrong type throws, so
        /// the keys written by a builder must match those read by its updater.
        /// </summary>
        public T Get<T>(string key) => (T)Parts[key];
    }
}
