/*
 * Drives a music-reactive visualizer by animating WPF layers held in MusicFxParts. Step advances
 * time-based state from each MusicFrame: the fade level, beat envelope, bar heights, VU cells,
 * ripple, flash, bolt seed, wave swells, star flares, heartbeat list and the marquee and orbit
 * phases. Draw then turns that state into transforms, opacities and geometries for the current
 * theme, so Step should run before Draw in each frame. The Theme, Palette and Cover setters only
 * raise a dirty flag, and the next Draw calls ShowLayers to rebuild visibility and brushes first.
 * Static helpers build frozen geometry for the bolt, wave and heart trace, and points along a
 * rounded-rectangle perimeter.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>岛的音乐动效: 按主题驱动各渲染层, 颜色取自调色板与封面两色; 这里只管速度与曲线, 不重排布局.</summary>
internal sealed partial class MusicFx(MusicFxParts parts)
{
    /// <summary>
    /// Scroll speed of the heart trace in pixels per second; HeartPath maps x to time with it, and
    /// Step expires beats after 404 / 110 ≈ 3.67 seconds.
    /// </summary>
    private const double HeartSpeed = 110;

    private readonly MusicFxParts _parts = parts;
    /// <summary>
    /// Four bar heights in 0..1; they jump up to a new value at once and decay with a 0.06 second
    /// time constant.
    /// </summary>
    private readonly double[] _bars = new double[4];
    /// <summary>
    /// Start time and strength of each rolling wave bump; Step drops an entry once it is 0.9
    /// seconds old.
    /// </summary>
    private readonly List<(double At, double Beat)> _swells = [];
    private string _theme = Neon;
    private MusicFxPalette _palette = MusicFxPalette.Dark;
    private (Color A, Color B) _cover = (Colors.MediumPurple, Colors.Orange);
    private MusicFrame _frame;
    private double _t;
    /// <summary>
    /// Fade level from 0 to 1 that multiplies nearly every visual output; Settled reads it to tell
    /// when the effect has faded out.
    /// </summary>
    private double _on;
    private double _target;
    /// <summary>
    /// Seconds left after Restart before _on may start rising; while it is positive, beats are also
    /// zeroed.
    /// </summary>
    private double _delay;
    /// <summary>
    /// Shaped beat level; attack climbs toward _envPeak while _envUp is set, then release decays it
    /// exponentially.
    /// </summary>
    private double _env;
    private double _envPeak;
    private bool _envUp;
    /// <summary>
    /// Number of lit VU cells, 0..8; _peak is the held peak cell count, where -1 means none yet.
    /// </summary>
    private int _vu;
    private int _peak = -1;
    /// <summary>
    /// The VU values DrawVu last painted; the start values -1 and -2 never match a real _vu, so the
    /// first paint always happens.
    /// </summary>
    private int _shownVu = -1;
    private int _shownPeak = -2;
    /// <summary>
    /// Seconds the VU peak stays in place before it starts falling.
    /// </summary>
    private double _hold;
    /// <summary>
    /// Collects dt so the VU meter steps at a fixed 30 Hz whatever the frame rate is.
    /// </summary>
    private double _vuClock;
    private double _vuDrop;
    /// <summary>
    /// Seconds since the last strong real beat; 9 starts the ripple fully grown, so it is
    /// invisible.
    /// </summary>
    private double _ring = 9;
    /// <summary>
    /// Countdown that keeps the neon tube on its bright brush while it stays above zero.
    /// </summary>
    private double _flash;
    /// <summary>
    /// Time of the last PetBeat event; -9 lets the first qualifying beat fire at once.
    /// </summary>
    private double _petAt = -9;
    /// <summary>
    /// Time of the last bolt strike; -9 puts BoltVisibility past its fade, so nothing shows before
    /// a real strike.
    /// </summary>
    private double _boltAt = -9;
    private double _waveLevel;
    /// <summary>
    /// Seconds since the last real draw; starting at 1 keeps the first Draw from being throttled.
    /// </summary>
    private double _sinceDraw = 1;
    /// <summary>
    /// Seed for the bolt shape; Step cycles it through 1..997 on each strong beat.
    /// </summary>
    private int _seed = 1;
    /// <summary>
    /// Counts qualifying beats so that only every other non-real beat adds a swell.
    /// </summary>
    private int _waveCount;
    private bool _dirtyTheme = true;
    private bool _wanted;
    private double _orbit;
    /// <summary>
    /// Marquee head position in bulb units, kept in 0..60.
    /// </summary>
    private double _marquee = 12.4;
    /// <summary>
    /// Inner size the rim bulbs and stars were last laid out for, so LayOutRim can skip unchanged
    /// sizes.
    /// </summary>
    private Size _rimFor;
    /// <summary>
    /// Extra brightness per star slot; beats set four slots and Step decays all of them with a 0.15
    /// second time constant.
    /// </summary>
    private readonly double[] _starFlare = new double[18];
    private int _starTurn;
    private readonly List<(double At, double Beat)> _heartBeats = [];
    private bool _dirtyBolt = true;
    /// <summary>
    /// One frozen brush per VU cell, indexed by cell position in DrawVu.
    /// </summary>
    private Brush[] _cellBrushes = CellColors.Select(c => Frozen(new SolidColorBrush(c))).ToArray();
    private Brush _peakBrush = Brushes.White;
    private Brush _fill2Brush = Brushes.Transparent;
    private Brush _tubeBrush = Brushes.Transparent;
    private Brush _tubeBright = Brushes.Transparent;

    /// <summary>
    /// Raised at most once per 0.32 seconds, when a beat of at least 0.3 arrives, with the beat
    /// strength capped at 1.
    /// </summary>
    public event Action<double>? PetBeat;

    public string Theme
    {
        get => _theme;
        set
        {
            // Unknown theme names fall back to Neon, and only an actual change marks the layers
            // dirty.
            string id = MusicThemes.Find(value)?.Id ?? Neon;
            if (id != _theme) { _theme = id; _dirtyTheme = true; }
        }
    }

    public MusicFxPalette Palette
    {
        get => _palette;
        set
        {
            if (value != _palette) { _palette = value; _dirtyTheme = true; }
        }
    }

    public (Color A, Color B) Cover
    {
        get => _cover;
        set
        {
            if (value.A != _cover.A || value.B != _cover.B) { _cover = value; _dirtyTheme = true; }
        }
    }

    /// <summary>
    /// The None theme counts as not animating; every other theme id does.
    /// </summary>
    public bool Animates => _theme != None;

    /// <summary>
    /// True once playback is not wanted and the fade level has dropped below 0.004; Draw stops
    /// throttling in this state.
    /// </summary>
    public bool Settled => !_wanted && _on < 0.004;

    /// <summary>
    /// Resets per-session state so the effect fades in again from zero after delay seconds; the
    /// theme, palette and cover stay as they are.
    /// </summary>
    public void Restart(double delay)
    {
        _on = 0;
        _target = 0;
        _wanted = true;
        _delay = delay;
        _env = 0;
        _envUp = false;
        Array.Clear(_bars);
        _swells.Clear();
        _vu = 0;
        _peak = -1;
        _waveLevel = 0;
        _ring = 9;
        _flash = 0;
        _boltAt = -9;
        Array.Clear(_starFlare);
        _heartBeats.Clear();
    }

    /// <param name="dt">距上一帧的秒数; <c>frame.Fake</c> 是真实音频的替身.</param>
    public void Step(double dt, MusicFrame frame, bool playing, bool leaving = false)
    {
        // _t is the effect clock that all beat times (_boltAt, swells, heart beats, _petAt) are
        // measured against.
        _t += dt;
        _sinceDraw += dt;
        _delay -= dt;
        _wanted = playing && !leaving;
        // The target is 1 once playing and past the delay. While waiting out the delay it equals
        // _on, so the level holds still. It is 0 when stopped or leaving.
        _target = _wanted && _delay <= 0 ? 1 : _wanted ? _on : 0;
        // 赶出去比放上来快
        double tau = _target > _on ? 0.1 : leaving ? 0.04 : 0.2;
        // Exponential approach toward the target. With dt 0.016 and tau 0.1, each frame closes 16%
        // of the gap; when leaving, tau 0.04 closes 40%.
        _on += (_target - _on) * Math.Min(1, dt / tau);
        if (_target == 0 || _delay > 0) frame = frame with { Beat = 0 };   // 关掉/还没开始时敲击也得静下来
        _frame = frame;

        bool fake = frame.Fake;
        // Attack and release times come from the Envelopes table keyed by the current theme id.
        var e = Envelopes[_theme];
        (double atk, double rel) = e;
        double beat = fake ? Math.Min(frame.Beat, 0.55) : frame.Beat;     // 假拍子压低
        if (beat > 0) { _envPeak = Math.Max(beat, _env); _envUp = true; }        // 新的敲击: 重新抬
        // Attack rises linearly toward the latched peak at _envPeak per atk seconds; atk of 0 (Retro)
        // jumps straight to the peak. A new beat takes the larger of the beat and the current
        // envelope, so a weaker beat never pulls the envelope down.
        if (_envUp) { _env = atk > 0 ? Math.Min(_envPeak, _env + dt / atk * _envPeak) : _envPeak; _envUp = _env < _envPeak; }
        else _env *= Math.Exp(-dt / (rel / 3));

        // Maps the frame to the four bars: bass, the bass-mid average, mid, and treble.
        double[] s = [frame.Bass, (frame.Bass + frame.Mid) / 2, frame.Mid, frame.Treble];
        for (int i = 0; i < _bars.Length; i++)
        {
            double target = Math.Clamp(s[i] * (fake ? 0.6 : 1)
                + 0.06 * Math.Sin(_t * (7 + i * 3)), 0, 1);   // 抖动
            _bars[i] = Math.Max(target, _bars[i] * Math.Exp(-dt / 0.06)); // 急攻慢放
        }
        // VU 走固定 30 帧/秒节拍
        _vuClock += dt;
        // Runs at most once per Step, so after a long dt a single update covers all the
        // accumulated time.
        if (_vuClock >= 1.0 / 30)
        {
            // Cells lit for this level. For example, level 0.5 at full fade gives floor(4.5) = 4,
            // and anything from level 8/9 up is capped at 8.
            int cells = Math.Min(8, (int)Math.Floor(frame.Level * 9 * _on));
            if (cells >= _vu) _vu = cells;                          // 上升整格到位
            else if ((_vuDrop += _vuClock) >= 0.05) { _vu = Math.Max(cells, _vu - 1); _vuDrop = 0; }   // 回落一格一步
            // A new high resets a 0.4 second hold. After that the peak falls one cell each 0.08
            // seconds while it stays above _vu.
            if (_vu >= _peak) { _peak = _vu; _hold = 0.4; }
            else if ((_hold -= _vuClock) <= 0) { _peak = Math.Max(_vu, _peak - 1); _hold = 0.08; }
            _vuClock = 0;
        }
        // The ripple restarts only on real beats of at least 0.5; otherwise its age grows without
        // limit.
        _ring = frame.Beat >= 0.5 && !fake ? 0 : _ring + dt;    // 涟漪环 (只认真实节拍)
        // A real beat of 0.8 or more lights the tube for 0.06 seconds; below that the countdown
        // keeps falling below zero.
        _flash = frame.Beat >= 0.8 && !fake ? 0.06 : _flash - dt;
        // A strong real beat stamps the strike time and picks the next seed in 1..997, so Draw
        // rebuilds the bolt shape.
        if (frame.Beat >= 0.6 && !fake) { _boltAt = _t; _seed = _seed % 997 + 1; _dirtyBolt = true; }
        if (frame.Beat >= 0.3)
        {
            // The 0.32 second gap limits the PetBeat rate even when beats arrive every frame.
            if (_t - _petAt > 0.32) { _petAt = _t; PetBeat?.Invoke(Math.Min(1, frame.Beat)); }
            // 一个波从左卷到右: 真实节拍全记, 替身节拍隔一拍一道
            _waveCount++;
            if (!fake || _waveCount % 2 == 1) _swells.Add((_t, fake ? 0.5 : Math.Min(1, frame.Beat)));
            _starTurn++;
            // Lights four slots spaced 5 apart, with the start moving 7 slots per beat. For turn 1
            // the slots are 7, 12, 17 and 22 mod 18 = 4.
            for (int k = 0; k < 4; k++) _starFlare[(_starTurn * 7 + k * 5) % _starFlare.Length] = fake ? 0.5 : Math.Min(1, frame.Beat);   // 四颗星一闪
        }
        for (int k = 0; k < _starFlare.Length; k++) _starFlare[k] *= Math.Exp(-dt / 0.15);
        // Heart beats need at least 0.2 strength and at least 0.25 seconds since the previous
        // entry, so close beats do not stack.
        if (frame.Beat >= 0.2 && (_heartBeats.Count == 0 || _t - _heartBeats[^1].At > 0.25))
            _heartBeats.Add((_t, fake ? 0.5 : Math.Min(1, frame.Beat)));
        // Drops beats old enough to have scrolled past the trace window, which lasts 404 pixels at
        // HeartSpeed.
        _heartBeats.RemoveAll(b => _t - b.At >= 404 / HeartSpeed);
        // 跑马灯: 两个亮点绕 60 盏灯的环
        _marquee = (_marquee + dt * 60 * _on * (fake ? 0.09 : (0.22 + 0.6 * frame.Level) * (1 + 1.5 * _env))) % 60;
        // Removed at 0.9 seconds, which matches the (t − At) / 0.9 progress in Draw, so a swell's
        // progress stays below 1.
        _swells.RemoveAll(s => _t - s.At >= 0.9);
        double lv = frame.Level * (fake ? 0.6 : 1);
        _waveLevel += (lv - _waveLevel) * Math.Min(1, dt / (lv > _waveLevel ? 0.12 : 0.2)); // 快起慢落
        // 光带绕环的相位, 速度由低音给出
        _orbit = (_orbit + dt * _on * (0.12 + 2.4 * frame.Bass * frame.Bass * (fake ? 0.4 : 1))) % 1;
    }

    /// <summary>按当前主题画一帧; 逐帧在动的主题限到约 30 帧/秒.</summary>
    /// <param name="force">跳过限速, 立即重画.</param>
    public void Draw(Size size, CornerRadius radius, Size inner, bool force = false)
    {
        // Only themes in Thirty are throttled: a call is skipped when under 1/31 seconds have
        // passed since the last draw, unless forced or settled. _sinceDraw resets only when a draw
        // goes ahead.
        if (!force && Thirty.Contains(_theme) && _sinceDraw < 1.0 / 31 && !Settled) return;
        _sinceDraw = 0;
        // After the layers are rebuilt, the shown VU values are invalidated so DrawVu repaints its
        // cells with the new brushes.
        if (_dirtyTheme) { ShowLayers(); _dirtyTheme = false; _shownVu = -1; _shownPeak = -2; }
        double on = _on;
        // Level, bass and pulse are pre-multiplied by the fade, so every theme dims together as it
        // fades.
        double lv = _frame.Level * on, bass = _frame.Bass * on, pulse = _env * on;   // pulse = 包络成形后的拍子

        double w = size.Width, h = size.Height;
        // The background copy matches the full size with no outset.
        Place(_parts.BgCopy, w, h, radius, 0);
        _parts.BgFill.CornerRadius = _parts.BgTint.CornerRadius = radius;

        // Breathe scales with level and pulse; at lv = pulse = on = 1 it reaches 1.04. Drop peaks
        // at 1.05 on a full pulse, and other themes stay at 1.
        double scale = _theme switch { Breathe => 1 + (lv * 0.025 + pulse * 0.015) * on, Drop => 1 + 0.05 * pulse * on, _ => 1 };
        var bgScale = (ScaleTransform)_parts.BgCopy.RenderTransform;
        bgScale.ScaleY = bgScale.ScaleX = scale;
        // Only Bolt computes a flicker value, from the time since the last strike.
        double flicker = _theme == Bolt ? BoltVisibility(_t - _boltAt) : 0;   // 闪电: 明暗二态
        // Tint opacity: Drop follows bass, capped at 0.14. Bolt follows the flicker, and on
        // non-real frames also a small envelope glow, because non-real frames never set _boltAt.
        double tint = _theme switch { Drop => bass * 0.14 * on, Bolt => (flicker * 0.6 + (_frame.Fake ? Math.Min(0.3, _env) * on * 0.4 : 0)) * on, _ => 0 };
        _parts.BgTint.Opacity = _parts.InnerTint.Opacity = tint;
        double iw = inner.Width, ih = inner.Height;
        _parts.InnerTint.Width = iw; _parts.InnerTint.Height = ih;

        switch (_theme)
        {
            case Breathe: // 呼吸光圈
                // Blur, spread and opacity of the glow all grow with the pulse, so the halo
                // breathes outward on beats.
                Glow(w, h, radius, 4 + 8 * pulse, 1 + 3 * pulse, (0.18 + 0.5 * pulse + 0.15 * lv) * on);
                ((ScaleTransform)_parts.Dot.RenderTransform).ScaleY = ((ScaleTransform)_parts.Dot.RenderTransform).ScaleX = 1 + lv * 0.8 * on;
                _parts.Dot.Opacity = 0.55 + 0.45 * lv;
                break;
            case Neon:   // 荧光管 + 绕行光带
                Glow(w, h, radius, 4 + 6 * lv + 4 * pulse, 0, (0.3 + 0.5 * pulse) * on);
                // The tube sits 1 pixel outside the shape. Its opacity keeps a 0.35 floor of the
                // fade so the tube stays faintly visible while fading.
                Place(_parts.Tube, w, h, radius, 1); _parts.Tube.Opacity = (0.55 + 0.45 * lv) * (0.35 + 0.65 * on);
                _parts.Tube.BorderBrush = _flash > 0 ? _tubeBright : _tubeBrush;      // 强拍时管子闪亮
                // Bands run on a rectangle grown by 1 pixel per side; DrawBands shifts its points
                // by −1 so they line up with the tube's outset.
                DrawBands(w + 2, h + 2, ExpandCorners(radius, 1), bass, on);
                break;
            case Bolt:   // 闪电
                Glow(w, h, radius, 10, 0, flicker * 0.5 * on);
                // Bolt geometry is rebuilt only when a new seed arrived or ShowLayers marked it
                // dirty, not on every frame.
                if (_dirtyBolt)
                {
                    var (main, twigs) = BoltPaths(_seed, iw, ih);
                    _parts.BoltGlow.Data = _parts.BoltCore.Data = main;
                    _parts.TwigGlow.Data = _parts.TwigCore.Data = twigs;
                    _dirtyBolt = false;
                }
                _parts.Bolt.Opacity = flicker * on;
                break;
            case Drop:   // 涟漪环, 0.42 秒扩完
                // The ring grows 14 pixels outward over 0.42 seconds and fades from 0.8 to 0 as it
                // grows.
                double grown = Math.Min(1, _ring / 0.42);
                Place(_parts.Ring, w, h, radius, grown * 14);
                _parts.Ring.Opacity = (1 - grown) * 0.8 * on;
                break;
            case Aurora: // 两团软色块相向漂移
                // p runs through 0..2 over 16 seconds and folds into a triangle x going 0 → 1 → 0;
                // for example p = 1.5 gives x = 0.5. sx scales a 360-wide layout to the inner
                // width.
                double p = (_t / 8 + _frame.Mid * 0.04) % 2, x = p < 1 ? p : 2 - p, sx = iw / 360;
                Canvas.SetLeft(_parts.Aurora1, (-40 + x * 240) * sx);
                Canvas.SetLeft(_parts.Aurora2, (200 - x * 220) * sx);
                _parts.Aurora2.Opacity = _parts.Aurora1.Opacity = Math.Min(1, (0.5 + 0.3 * lv + 0.25 * pulse) * on * _palette.AuroraK);
                break;
            case Wave:   // 流波, 起落跟着音量走
                // Each swell is passed as its progress from 0 to 1 over 0.9 seconds, with its
                // strength scaled by the fade.
                var wp = WavePaths(_t, _waveLevel * on, _swells.Select(s => ((_t - s.At) / 0.9, s.Beat * on)), iw, ih);
                _parts.WaveBack.Data = wp.Back; _parts.WaveFront.Data = wp.Front; _parts.WaveCrest.Data = wp.Crest;
                break;
            case Retro:  // 逐格敲出来, 顶端的峰停一会再落
                DrawVu();
                break;
            case Marquee:  // 跑马灯沿内容区外圈走
                LayOutRim(iw, ih);
                DrawMarquee(on);
                break;
            case Spark:  // 繁星闪烁
                LayOutRim(iw, ih);
                DrawSparkle(lv, on);
                break;
            case Pulse:  // 心电图
                // The trace draws the stored beats with their strengths scaled by the fade; the
                // returned Y places the pen dot at the trace's newest point.
                var heart = HeartPath(_t, _heartBeats.Select(b => (b.At, b.Beat * on)), iw);
                _parts.HeartGlow.Data = _parts.HeartLine.Data = heart.Line;
                Canvas.SetLeft(_parts.HeartPen, iw - 10); Canvas.SetTop(_parts.HeartPen, heart.Y - 2);
                _parts.Heart.Opacity = 0.35 + 0.65 * on;
                _parts.Heart.Width = iw; _parts.Heart.Height = ih;
                break;
        }

        // Retro hides the equalizer, and None keeps the fixed RestBars heights set in ShowLayers, so
        // neither is scaled here.
        if (_theme != None && _theme != Retro && _parts.Eq.Visibility == Visibility.Visible)
            for (int i = 0; i < _parts.Bars.Length; i++)
                ((ScaleTransform)_parts.Bars[i].RenderTransform).ScaleY = 0.22 + 0.78 * _bars[i] * on;
        // The inner host is sized last, after every theme branch has run.
        _parts.Inner.Width = iw; _parts.Inner.Height = ih;
    }

    /// <summary>两道光带沿外缘绕行, 越往前越亮越白.</summary>
    private void DrawBands(double w, double h, CornerRadius radius, double bass, double on)
    {
        // Each band covers 24% of the perimeter at zero bass and 36% at full bass.
        double arc = 0.24 + 0.12 * bass;                    // 光带长度占周长的比例
        // Perimeter takes a single radius, so the larger right-hand corner radius is used for
        // every corner.
        double r = Math.Max(radius.TopRight, radius.BottomRight);
        for (int k = 0; k < _parts.Bands.Length; k++)
        {
            // The bands sit half a perimeter apart, so they circle opposite each other.
            double from = _orbit + k * 0.5;
            var pts = new Point[15];
            for (int j = 0; j <= 14; j++)
            {
                // Fifteen points give fourteen segments; ShowLayers graded each segment's color
                // and opacity by its index.
                var pt = Perimeter(from + arc * j / 14, w, h, r);
                pts[j] = new Point(pt.X - 1, pt.Y - 1);
            }
            for (int j = 0; j < 14; j++)
            {
                ((LineGeometry)_parts.BandSegments[k][j].Data).StartPoint = pts[j];
                ((LineGeometry)_parts.BandSegments[k][j].Data).EndPoint = pts[j + 1];
            }
            // The glow is one polyline through the same points, built and frozen fresh on each
            // draw.
            var geo = new StreamGeometry();
            using (var dc = geo.Open()) { dc.BeginFigure(pts[0], false, false); dc.PolyLineTo(pts.Skip(1).ToList(), true, true); }
            geo.Freeze();
            _parts.BandGlows[k].Data = geo;
            _parts.BandGlows[k].Opacity = 0.35 + 0.65 * bass;
            _parts.Bands[k].Opacity = (0.55 + 0.45 * bass) * on;
        }
    }

    /// <summary>跑马灯: 每盏灯的亮度由两个亮点的距离与拍子包络给出, 熄灭时保留 MarqueeOff 的底亮.</summary>
    private void DrawMarquee(double on)
    {
        var p = _parts;
        double off = _palette.MarqueeOff;
        // Non-real frames get no shared flash; real beats brighten every bulb by up to 0.4 ×
        // envelope.
        double beatFlash = _frame.Fake ? 0 : 0.4 * _env * on;   // 拍子让全部灯一起亮一下
        for (int i = 0; i < p.Bulbs.Length; i++)
        {
            double g = Math.Min(1, MarqueeGlow(i, _marquee) * on + beatFlash);
            // Opacity never drops below the palette's off level; g lifts it the rest of the way to
            // 1.
            p.Bulbs[i].Opacity = off + (1 - off) * g;
            var s = (ScaleTransform)p.Bulbs[i].RenderTransform; s.ScaleX = s.ScaleY = 0.75 + 0.6 * g;
        }
    }

    /// <summary>灯和星按内容区大小沿外圈摆放, 尺寸不变就不再动.</summary>
    private void LayOutRim(double iw, double ih)
    {
        // Positions depend only on the inner size, so equal sizes skip the layout work.
        if (_rimFor == new Size(iw, ih)) return;
        _rimFor = new Size(iw, ih);
        var p = _parts;
        for (int i = 0; i < p.Bulbs.Length; i++)
        {
            // Bulbs are evenly spaced along a rounded rim inset 3 pixels with corner radius 16;
            // the +3 turns inset coordinates back into canvas coordinates.
            var pt = Perimeter((double)i / p.Bulbs.Length, iw - 6, ih - 6, 16);
            Canvas.SetLeft(p.Bulbs[i], pt.X + 3 - 1.6);
            Canvas.SetTop(p.Bulbs[i], pt.Y + 3 - 1.6);
        }
        for (int i = 0; i < p.Stars.Length; i++)
            Canvas.SetLeft(p.Stars[i], MusicFxParts.StarSpots[i].Item1 * iw / 360);
    }

    /// <summary>第 i 盏灯的亮度: 取两个相隔 30 盏的亮点中较近的那个, 拖尾随距离衰减.</summary>
    internal static double MarqueeGlow(int i, double head)
    {
        double glow = 0;
        foreach (double h in new[] { head, head + 30 })
        {
            // d is how far head h is ahead of bulb i, wrapped into 0..60. For head 10.5 and bulb
            // 10, d = 0.5 and the trail gives e^(−0.5/4.5) ≈ 0.89.
            double d = ((h - i) % 60 + 60) % 60;
            // The second term lights bulbs up to 1.2 units ahead of the head. For head 10.5 and
            // bulb 11, d = 59.5 and the glow is 1 − 0.5 / 1.2 ≈ 0.58.
            glow = Math.Max(glow, Math.Max(Math.Exp(-d / 4.5), Math.Max(0, 1 - (60 - d) / 1.2)));
        }
        return glow;
    }

    /// <summary>闪烁星光: 每颗星有自己的闪烁周期, 高音加快, 节拍让几颗星闪一下.</summary>
    private void DrawSparkle(double lv, double on)
    {
        for (int i = 0; i < _parts.Stars.Length; i++)
        {
            var s = _parts.Stars[i];
            // Each star's rate is (2 + (i mod 5) × 0.7) radians per second, scaled by 0.6 +
            // treble. The phase offset i × 2.1 keeps stars out of step.
            double twinkle = 0.5 + 0.5 * Math.Sin(_t * (2 + i % 5 * 0.7) * (0.6 + _frame.Treble) + i * 2.1);
            double flare = _starFlare[i];
            // A flare adds directly on top of the twinkle, so a beat can drive a star to full
            // opacity even at zero level.
            s.Opacity = Math.Min(1, (0.15 + 0.45 * twinkle * (0.4 + 0.6 * lv)) * (0.3 + 0.7 * on) + flare);
            var t = (ScaleTransform)s.RenderTransform; t.ScaleX = t.ScaleY = 0.7 + 0.25 * twinkle + 0.9 * flare;
        }
    }

    /// <summary>心电图折线: 从 x=36 到 宽-8, 每 2 格一点, 以 HeartSpeed 格/秒向左滚动; 同时返回末点的纵坐标.</summary>
    internal static (Geometry Line, double Y) HeartPath(double t, IEnumerable<(double At, double Beat)> beats, double width)
    {
        const double top = 30;
        var list = beats.ToList();
        double xMax = width - 8;
        var pts = new List<Point>();
        double y = top;
        // Samples every 2 pixels from x = 36 to width − 8. The right end is the current time t,
        // and each pixel further left is 1 / HeartSpeed seconds earlier.
        for (double x = 36; x <= xMax + 0.01; x += 2)
        {
            // With width 200, xMax is 192, so x = 36 maps to t − 156/110, about 1.42 seconds ago.
            double time = t - (xMax - x) / HeartSpeed;      // 这一格对应的时刻
            y = top;                                        // 基线
            // Spikes from overlapping beats add together, each scaled by its strength; larger y is
            // lower on screen.
            foreach (var b in list) y += HeartSpike(time - b.At) * b.Beat;
            pts.Add(new Point(x, y));
        }
        var geo = new StreamGeometry();
        using (var dc = geo.Open()) { dc.BeginFigure(pts[0], false, false); dc.PolyLineTo(pts.Skip(1).ToList(), true, true); }
        geo.Freeze();
        return (geo, y);
    }

    /// <summary>一次心跳在节拍后 u 秒处的偏移.</summary>
    internal static double HeartSpike(double u) => u switch
    {
        < 0 => 0,
        < 0.025 => 2 * u / 0.025,
        < 0.055 => 2 - 13 * (u - 0.025) / 0.03,   // +2 降到 -11
        < 0.085 => -11 + 15 * (u - 0.055) / 0.03, // -11 升回 +4
        < 0.11 => 4 - 4 * (u - 0.085) / 0.025,    // 回到基线
        > 0.2 and < 0.36 => -2.5 * Math.Sin(Math.PI * (u - 0.20) / 0.16),
        _ => 0,
    };

    /// <summary>圆角矩形外缘上按周长比例 s 取点, 从上边左端起顺时针.</summary>
    internal static Point Perimeter(double s, double w, double h, double r)
    {
        // The radius is clamped to half the shorter side, so the straight edges never get a
        // negative length.
        r = Math.Min(r, Math.Min(w, h) / 2);
        double top = w - 2 * r, side = h - 2 * r, arc = Math.PI * r / 2;
        // Only the fractional part of s is used, so s = 1.25 lands on the same point as 0.25.
        double d = (s - Math.Floor(s)) * (2 * top + 2 * side + 4 * arc);
        Point At(double cx, double cy, double from, double t) =>
            new(cx + r * Math.Cos(from + t * Math.PI / 2), cy + r * Math.Sin(from + t * Math.PI / 2));
        (double Len, Func<double, Point> At)[] edges =
        {
            (top, t => new Point(r + t * top, 0)),
            (arc, t => At(w - r, r, -Math.PI / 2, t)),
            (side, t => new Point(w, r + t * side)),
            (arc, t => At(w - r, h - r, 0, t)),
            (top, t => new Point(w - r - t * top, h)),
            (arc, t => At(r, h - r, Math.PI / 2, t)),
            (side, t => new Point(0, h - r - t * side)),
            (arc, t => At(r, r, Math.PI, t)),
        };
        foreach (var (len, f) in edges)
        {
            // Zero-length edges are skipped unless d is already 0. Example: w 100, h 40, r 10
            // gives a perimeter of about 262.8; s = 0.5 walks past top, arc and side and ends at
            // (90, 40), opposite the start (10, 0).
            if (d <= len || (len <= 0 && d <= 0)) return f(len > 0 ? d / len : 0);
            d -= len;
        }
        // Reached when rounding leaves d slightly past the last edge; it returns the starting
        // point.
        return new Point(r, 0);
    }

    static void Place(FrameworkElement element, double w, double h, CornerRadius radius, double by)
    {
        // The element grows by 'by' on every side and is shifted by −by, so it stays centered on
        // the original box.
        Canvas.SetLeft(element, -by); Canvas.SetTop(element, -by);
        element.Width = w + 2 * by; element.Height = h + 2 * by;
        if (element is Border b) b.CornerRadius = ExpandCorners(radius, by);
    }

    /// <summary>
    /// Only rounded corners grow with the outset; square corners stay square.
    /// </summary>
    static CornerRadius ExpandCorners(CornerRadius r, double by) => new(
        r.TopLeft > 0 ? r.TopLeft + by : 0, r.TopRight > 0 ? r.TopRight + by : 0,
        r.BottomRight > 0 ? r.BottomRight + by : 0, r.BottomLeft > 0 ? r.BottomLeft + by : 0);

    void Glow(double w, double h, CornerRadius radius, double blur, double spread, double alpha)
    {
        Place(_parts.Glow, w, h, radius, spread);
        ((BlurEffect)_parts.Glow.Effect).Radius = blur * 1.5;
        _parts.Glow.Opacity = Math.Clamp(alpha, 0, 1);
    }

    void DrawVu()
    {
        // Cell fills are rewritten only when the lit count or the peak changed since the last
        // paint.
        if (_vu == _shownVu && _peak == _shownPeak) return;
        _shownVu = _vu; _shownPeak = _peak;
        for (int i = 0; i < _parts.Cells.Length; i++)
            _parts.Cells[i].Fill = i < _vu ? _cellBrushes[i] : i == _peak - 1 && _peak > _vu ? _peakBrush : _fill2Brush;
    }

    /// <summary>换主题/换配色: 设置各渲染层的可见性与画刷, 配色从调色板与封面两色读出.</summary>
    void ShowLayers()
    {
        var p = _parts;
        string t = _theme;
        var pal = _palette;
        var sky = Frozen(new SolidColorBrush(pal.Sky));
        p.BgFill.Background = Frozen(new SolidColorBrush(pal.Bg));
        var bg = t == Bolt ? pal.BoltBg : pal.Sky;
        p.BgTint.Background = p.InnerTint.Background = Frozen(new SolidColorBrush(bg));
        // Tints start hidden; Draw sets their opacity on each frame.
        p.BgTint.Opacity = p.InnerTint.Opacity = 0;

        p.Glow.Visibility = Visible(t is Breathe or Neon or Bolt);
        p.Glow.Background = Frozen(new SolidColorBrush(t is Neon or Breathe ? _cover.A : t == Bolt ? pal.BoltGlow : pal.Sky));
        p.Glow.Opacity = 0;
        p.Ring.Visibility = Visible(t == Drop);
        p.Ring.BorderBrush = sky;
        p.Ring.Opacity = 0;

        p.Tube.Visibility = Visible(t == Neon);
        for (int i = 0; i < p.Bands.Length; i++)
        {
            var c = i == 0 ? _cover.A : _cover.B;
            p.Bands[i].Visibility = Visible(t == Neon);
            p.BandGlows[i].Stroke = Frozen(new SolidColorBrush(Brighten(c)));
            for (int j = 0; j < 14; j++)
            {
                // Segments blend toward white by ((j+1)/14)³ × 0.85: the last segment reaches
                // 0.85, while j = 6 gets only about 0.11.
                var to = System.Math.Pow((j + 1) / 14.0, 3) * 0.85;   // 越往前越白
                var seg = p.BandSegments[i][j];
                seg.Stroke = Frozen(new SolidColorBrush(Color.FromRgb((byte)(c.R + (255 - c.R) * to), (byte)(c.G + (255 - c.G) * to), (byte)(c.B + (255 - c.B) * to))));
                // Opacity also rises along the band, so the tail fades out and the head is solid.
                seg.Opacity = Math.Pow((j + 1) / 14.0, 1.4);
            }
        }
        // Both tube brushes run horizontally from cover A to cover B; the bright version uses the
        // colors brightened by 1.5×.
        _tubeBrush = Frozen(new LinearGradientBrush(_cover.A, _cover.B, 0));
        _tubeBright = Frozen(new LinearGradientBrush(Brighten(_cover.A), Brighten(_cover.B), 0));

        bool aur = t == Aurora;
        p.Aurora1.Visibility = p.Aurora2.Visibility = Visible(aur);
        p.Aurora1.Fill = Blob(_cover.A);
        p.Aurora2.Fill = Blob(_cover.B);
        // The aurora blobs get a fixed top here; Draw only moves them horizontally.
        Canvas.SetTop(p.Aurora1, -26); Canvas.SetTop(p.Aurora2, -26);

        bool wave = t == Wave;
        p.WaveBack.Visibility = p.WaveFront.Visibility = p.WaveCrest.Visibility = Visible(wave);
        p.WaveBack.Fill = Frozen(new SolidColorBrush(pal.WaveBack));
        p.WaveFront.Fill = Frozen(new SolidColorBrush(pal.WaveFront));
        p.WaveCrest.Stroke = Frozen(new SolidColorBrush(pal.WaveCrest));

        bool bolt = t == Bolt;
        var glow = Frozen(new SolidColorBrush(pal.BoltGlow));
        var core = Frozen(new SolidColorBrush(pal.BoltCore));
        p.BoltGlow.Stroke = p.TwigGlow.Stroke = glow;
        p.BoltCore.Stroke = p.TwigCore.Stroke = core;
        p.Bolt.Visibility = Visible(bolt);
        // Marking the bolt dirty makes the next Bolt draw build its paths, even if the seed has
        // not changed.
        p.Bolt.Opacity = 0; _dirtyBolt = true;

        p.Marquee.Visibility = Visible(t == Marquee);
        ((DropShadowEffect)p.Marquee.Effect).Color = _cover.A;
        for (int i = 0; i < p.Bulbs.Length; i++)   // 灯色沿环在封面两色之间渐变
        {
            // The cosine weight makes bulb 0 pure cover A and the bulb halfway round pure cover B,
            // blending smoothly both ways around.
            double r = 0.5 + 0.5 * Math.Cos(2 * Math.PI * i / p.Bulbs.Length);
            p.Bulbs[i].Fill = Frozen(new SolidColorBrush(Mix(_cover.A, _cover.B, r)));
        }

        p.Sparkle.Visibility = Visible(t == Spark);
        ((DropShadowEffect)p.Sparkle.Effect).Color = pal.SparkGlow;
        var starFill = Frozen(new SolidColorBrush(pal.Spark));
        foreach (var s in p.Stars) s.Fill = starFill;

        bool heart = t == Pulse;
        p.Heart.Visibility = Visible(heart);
        p.HeartGlow.Stroke = Frozen(new SolidColorBrush(pal.HeartGlow));
        p.HeartLine.Stroke = p.HeartPen.Fill = Frozen(new SolidColorBrush(pal.Heart));
        // The equalizer is shown for every theme except Breathe, Retro, Aurora, Wave and Pulse.
        p.Eq.Visibility = Visible(t is not (Breathe or Retro or Aurora or Wave or Pulse));
        p.Vu.Visibility = Visible(t == Retro);           // VU 接班时均衡条让出来
        p.Dot.Visibility = Visible(t == Breathe);
        p.Dot.Fill = sky;
        _fill2Brush = Frozen(new SolidColorBrush(pal.Fill2));
        _peakBrush = Frozen(new SolidColorBrush(pal.Peak));
        // The bar brush is chosen per theme; Eq overrides it per bar in the loop below.
        Brush bar = t switch
        {
            None => Frozen(new SolidColorBrush(pal.Light ? Color.FromRgb(91, 107, 128) : Color.FromRgb(161, 161, 170))),
            Neon or Marquee => Frozen(new LinearGradientBrush(_cover.A, _cover.B, new Point(0.5, 1), new Point(0.5, 0))),
            Bolt => pal.Light ? core : glow,
            Spark => Frozen(new SolidColorBrush(pal.Light ? pal.Spark : pal.SparkGlow)),
            _ => sky,
        };
        for (int i = 0; i < p.Bars.Length; i++)
        {
            // Eq grades the four bars from cover B to cover A; index 0 gives Mix weight 0, so
            // pure B.
            p.Bars[i].Fill = t == Eq ? Frozen(new SolidColorBrush(Mix(_cover.B, _cover.A, i / (double)(p.Bars.Length - 1)))) : bar;
            ((ScaleTransform)p.Bars[i].RenderTransform).ScaleY = t == None ? RestBars[i] : 0.22;   // 静态主题用固定高度
        }

        // Only Bolt, Aurora and Pulse get the text shadow effect; other themes clear it to null.
        var ink = bolt || aur || heart ? new DropShadowEffect   // 亮背景的主题给文字加一圈底色阴影
        {
            Color = pal.Bg, ShadowDepth = 0, BlurRadius = 7, Opacity = 1, RenderingBias = RenderingBias.Performance,
        } : null;
        if (p.Title is { })
            p.Title.Effect = ink;
        if (p.Artist is { })
        {
            p.Artist.Effect = ink;
            if (aur)
                p.Artist.Foreground = Frozen(new SolidColorBrush(pal.Light ? Color.FromArgb(204, 11, 28, 49) : Color.FromArgb(204, 244, 244, 245)));
            else
                p.Artist.SetResourceReference(TextBlock.ForegroundProperty, "AstralMutedBrush");
        }
    }

    /// <summary>
    /// A radial gradient that fades from the color to the same color at zero alpha.
    /// </summary>
    static Brush Blob(Color c) => Frozen(new RadialGradientBrush(c, Color.FromArgb(0, c.R, c.G, c.B)));
    static Visibility Visible(bool on) => on ? Visibility.Visible : Visibility.Collapsed;
    /// <summary>
    /// Weight a goes to x and 1 − a to y, so a = 1 returns x.
    /// </summary>
    static Color Mix(Color x, Color y, double a) => Color.FromRgb(
        (byte)Math.Round(x.R * a + y.R * (1 - a)), (byte)Math.Round(x.G * a + y.G * (1 - a)), (byte)Math.Round(x.B * a + y.B * (1 - a)));
    static Color Lit(int rgb) => Color.FromRgb((byte)(rgb >> 16), (byte)(rgb >> 8), (byte)rgb);
    /// <summary>
    /// Each channel is multiplied by 1.5 and capped at 255.
    /// </summary>
    static Color Brighten(Color c) => Color.FromRgb((byte)Math.Min(255, c.R * 1.5), (byte)Math.Min(255, c.G * 1.5), (byte)Math.Min(255, c.B * 1.5));
    /// <summary>
    /// Freezes the object in place and returns it, so brushes and geometries can be built inline.
    /// </summary>
    static T Frozen<T>(T brush) where T : Freezable { brush.Freeze(); return brush; }

    /// <summary>闪电的明暗节奏: 亮 0.06 秒 · 暗 0.04 秒 · 再亮 0.06 秒 · 0.22 秒渐隐.</summary>
    internal static double BoltVisibility(double t) => t switch
    {
        < 0 => 0,
        < 0.06 => 1,
        < 0.1 => 0.15,
        < 0.16 => 0.9,
        _ => Math.Max(0, 0.9 * (1 - (t - 0.16) / 0.22)),
    };

    /// <summary>
    /// A deterministic hash in 0..1 built from the fractional part of a scaled sine; the same k and
    /// seed always give the same value, so a bolt is reproducible from its seed.
    /// </summary>
    static double Rand(int k, int seed) { double v = Math.Sin(k * 91.7 + seed * 47.3) * 43758.5453; return v - Math.Floor(v); }

    /// <summary>按种子生成闪电: 主干从左到右折线前进, 带至多两条侧枝; 另一几何里是主干上长出的细枝.</summary>
    internal static (Geometry Main, Geometry Twigs) BoltPaths(int seed, double width, double height)
    {
        double bottom = height - 3;
        // The bolt starts 4–18 pixels from the left edge, at a height that keeps 8 pixels of
        // margin above and below.
        double x = 4 + Rand(1, seed) * 14;
        double y = 8 + Rand(2, seed) * (height - 16);
        // The first target height mirrors the start about the middle, so the bolt tends to cross
        // the area diagonally.
        double tgt = height - y;
        int k = 3;
        var main = new List<Point> { new(x, y) };
        var twigs = new List<(double X, double Y, int K)>();
        while (x < width - 10)
        {
            // Steps 3–14 pixels right. Each draw from Rand advances k, so every decision uses a
            // fresh value.
            x += 3 + Rand(k++, seed) * 11;
            if (Rand(k++, seed) > 0.8) tgt = 5 + Rand(k++, seed) * (height - 10);
            bool jag = Rand(k++, seed) > 0.78;
            // The step eases 25% toward the target. Jagged steps (about 22%) jitter ±8 pixels and
            // normal steps ±2.5, clamped to 3..bottom.
            y = Math.Clamp(y + (tgt - y) * 0.25 + (Rand(k++, seed) - 0.5) * (jag ? 16 : 5), 3, bottom);
            main.Add(new Point(x, y));
            // At most two side branches: the first after x 80, the second after x 210, each with a
            // 40% chance per step. The current k seeds that branch's own values.
            if (twigs.Count < 2 && x > 80 + twigs.Count * 130 && Rand(k++, seed) > 0.6)
                twigs.Add((x, y, k));
        }
        var geo = new StreamGeometry();
        using (var dc = geo.Open())
        {
            dc.BeginFigure(main[0], false, false);
            dc.PolyLineTo(main.Skip(1).ToList(), true, true);
            foreach (var (tx, ty, tk) in twigs)   // 侧枝朝中线方向伸出
            {
                // A side branch bends toward the vertical middle over four steps of 4–11 pixels
                // right.
                int dir = ty > height / 2 ? -1 : 1;
                double x2 = tx, y2 = ty;
                dc.BeginFigure(new Point(x2, y2), false, false);
                for (int j = 0; j < 4; j++)
                {
                    x2 += 4 + Rand(tk + j * 3, seed) * 7;
                    y2 = Math.Clamp(y2 + dir * (2 + Rand(tk + j * 3 + 1, seed) * 5), 2, height - 2);
                    dc.LineTo(new Point(x2, y2), true, true);
                }
            }
        }
        var branches = new StreamGeometry();
        using (var dc = branches.Open())
        {
            // A twig starts a new open figure; it leans right 70% of the time, and about 20% of
            // its steps move backward at half the rate.
            Point Twig(Point from, int dir, int steps, int k)
            {
                int lean = Rand(k + 99, seed) > 0.3 ? 1 : -1;
                double x2 = from.X, y2 = from.Y;
                dc.BeginFigure(from, false, false);
                for (int j = 0; j < steps; j++)
                {
                    x2 += lean * (3 + Rand(k + j, seed) * 5);
                    y2 = Math.Clamp(y2 + dir * (1 + Rand(k + j + 7, seed) * 4) * (Rand(k + j + 3, seed) > 0.2 ? 1 : -0.5), 1, height - 1);
                    dc.LineTo(new Point(x2, y2), true, true);
                }
                return new Point(x2, y2);
            }
            // From the third main point onward, each point has a 32% chance to sprout a twig, up
            // to 13 twigs. There is a 40% chance of a second twig growing from the end of the
            // first.
            for (int count = 0, j = 2; j < main.Count && count < 13; j++)
            {
                if (Rand(200 + j, seed) > 0.32) continue;
                var at = main[j];
                int dir = Rand(300 + j, seed) > 0.5 ? 1 : -1;
                // If an 8 pixel move would leave the 2..height − 2 band, the twig is turned the
                // other way.
                if (at.Y + dir * 8 > height - 2 || at.Y + dir * 8 < 2) dir = -dir;
                var end = Twig(at, dir, 2 + (int)Math.Floor(Rand(400 + j, seed) * 3), 500 + j * 11);
                count++;
                if (Rand(600 + j, seed) > 0.6) Twig(end, end.Y > height / 2 ? -1 : 1, 2, 700 + j * 13);
            }
        }
        geo.Freeze(); branches.Freeze();
        return (geo, branches);
    }

    /// <summary>流动河: 两层正弦波, x 每 4 格一点; 每个涌起 (At 为 0→1 的进度) 是一个从左卷到右的鼓包.
    /// 返回两层填充与前层的波峰线.</summary>
    internal static (Geometry Back, Geometry Front, Geometry Crest) WavePaths(double t, double level, IEnumerable<(double At, double Beat)> swells, double width, double height)
    {
        Geometry Fill(List<Point> line)
        {
            var geo = new StreamGeometry();
            using (var dc = geo.Open())
            {
                // Each layer is a closed, filled figure: the wave line plus the bottom-right and
                // bottom-left corners.
                dc.BeginFigure(line[0], true, true);
                dc.PolyLineTo(line.Skip(1).Append(new Point(width, height)).Append(new Point(0, height)).ToList(), false, true);
            }
            geo.Freeze();
            return geo;
        }
        var ws = swells.ToList();
        var back = new List<Point>();
        var front = new List<Point>();
        for (double x = 0; x <= width + 0.1; x += 4)
        {
            double bulge = 0;
            foreach (var s in ws)
            {
                // A swell's center travels from 30 pixels left of the area to 30 pixels past its
                // right edge as its progress goes from 0 to 1.
                double cx = -30 + s.At * (width + 60);          // 鼓包中心从左外侧走到右外侧
                // A Gaussian bump 28 pixels wide. Its height is 7 × beat and shrinks to 40% by the
                // end; at progress 0.5 with full beat, the center rises 4.9 pixels.
                bulge += 7 * s.Beat * (1 - s.At * 0.6) * Math.Exp(-Math.Pow((x - cx) / 28, 2));
            }
            // The back layer rests 13 pixels above the bottom, with wavelength 90, amplitude 1.5 +
            // 4 × level, and 60% of the bulge; y is floored at 6 so it never leaves the top.
            back.Add(new Point(x, Math.Max(6, height - 13 - (1.5 + 4 * level) * Math.Sin(x / 90 * 2 * Math.PI - t * 2.2) - bulge * 0.6)));
            // The front layer rests 10 pixels up, with wavelength 70, a faster phase in the
            // opposite direction, and the full bulge; its line also forms the crest stroke.
            front.Add(new Point(x, Math.Max(6, height - 10 - (1 + 3 * level) * Math.Sin(x / 70 * 2 * Math.PI + t * 2.9 + 1.3) - bulge)));
        }
        var crest = new StreamGeometry();
        using (var dc = crest.Open())
        {
            dc.BeginFigure(front[0], false, false);
            dc.PolyLineTo(front.Skip(1).ToList(), true, true);
        }
        crest.Freeze();
        return (Fill(back), Fill(front), crest);
    }

    /// <summary>各主题的节拍包络: (起音秒数, 回落秒数).</summary>
    private static readonly Dictionary<string, (double Atk, double Rel)> Envelopes = new()
    {
        [None]    = (0.03, 0.2),
        [Eq]      = (0.03, 0.18),
        [Breathe] = (0.08, 0.6),
        [Retro]   = (0, 0.2),
        [Drop]    = (0.03, 0.28),
        [Neon]    = (0.02, 0.42),
        [Aurora]  = (0.12, 0.9),
        [Bolt]    = (0.01, 0.3),
        [Wave]    = (0.12, 0.6),
        [Marquee] = (0.02, 0.35),
        [Spark]   = (0.01, 0.45),
        [Pulse]   = (0.02, 0.3),
    };

    /// <summary>
    /// Draw throttles only these themes; all other themes redraw on every call.
    /// </summary>
    static readonly HashSet<string> Thirty = [Eq, Retro, Aurora, Marquee, Spark];   // 逐帧在动的主题, 限到约 30 帧/秒

    /// <summary>
    /// Fixed bar heights for the None theme, applied once in ShowLayers, because Draw does not
    /// scale bars for None.
    /// </summary>
    static readonly double[] RestBars = [0.5, 0.8, 0.6, 0.35];

    /// <summary>
    /// Eight colors, one per VU cell, so there is a color for every count that _vu can reach.
    /// </summary>
    static readonly Color[] CellColors = [Lit(0x30D158), Lit(0x30D158), Lit(0x30D158), Lit(0x30D158),
        Lit(0x30D158), Lit(0xFFB020), Lit(0xFFB020), Lit(0xFF453A)];

}
