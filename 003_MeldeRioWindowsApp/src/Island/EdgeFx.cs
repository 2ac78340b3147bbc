/*
 * Drives an animated light effect around the island's outline, with a different look for each
 * theme ID. Layout builds the shapes for the current theme, size, notch and colours on two
 * canvases and caches them under a key. On each tick, Step reads the music frame and advances the
 * shared clocks, envelopes, meters and beat history, and Draw turns that state into opacities,
 * transforms and a few rebuilt geometries. Due limits how often a frame is drawn. Settled reports
 * when both fades have died out. Static helpers build outline geometry, point rings and path
 * strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using MeldeRio.Windows.App.Media;

namespace MeldeRio.Windows.App.Island
{
    /// <summary>
    /// The edge light show around the island, drawn on two canvases.
    ///
    /// Outer holds the glows that spill past the island's frame; Inner is clipped to the frame's outline
    /// and holds the tube, bolts, bars, meters, aurora, wave, bulbs, stars and heart trace. Each theme's
    /// shapes are built once per size in Layout; Step advances the clocks and Draw only writes opacities,
    /// transforms and the few geometries that change.
    /// </summary>
    internal sealed class EdgeFx
    {
        // Per theme: rise time to the peak and decay time constant of the beat envelope.
        private static readonly Dictionary<string, (double Rise, double Decay)> Envelopes = new()
        {
            [ThemeIds.Surf] = (0.03, 0.18), [ThemeIds.Ocean] = (0.08, 0.6), [ThemeIds.Fort] = (0, 0.2),
            [ThemeIds.Heartbeat] = (0.03, 0.28), [ThemeIds.Orbit] = (0.02, 0.42), [ThemeIds.Twinkle] = (0.12, 0.9),
            [ThemeIds.Aurora] = (0.01, 0.3), [ThemeIds.Bioluminescence] = (0.12, 0.6), [ThemeIds.Parading] = (0.02, 0.35),
            [ThemeIds.Comet] = (0.01, 0.45), [ThemeIds.Glow] = (0.02, 0.3)
        };

        /// <summary>
        /// Default tame colour and the tint for the ring, swell and band; the next three are the
        /// bolt and heart-trace inks.
        /// </summary>
        private static readonly Color Sky = Color.FromRgb(127, 166, 245);
        private static readonly Color BoltBlue = Color.FromRgb(127, 184, 255);
        private static readonly Color BoltWhite = Color.FromRgb(242, 248, 255);
        private static readonly Color Heart = Color.FromRgb(255, 92, 122);

        /// <summary>
        /// Pixels per second that a recorded beat scrolls left along the heart trace.
        /// </summary>
        private const double HeartSpeed = 110;

        /// <summary>
        /// One entry per bulb in strip order; Draw indexes it against _runner, so the order follows
        /// the outline.
        /// </summary>
        private readonly List<(Shape, double)> _bulbs = new();
        private readonly List<Shape> _stars = new();
        private readonly List<Shape> _bars = new();
        private readonly List<Shape> _cells = new();
        private readonly List<Canvas> _bolts = new();
        /// <summary>
        /// Recent beats as time and height, oldest first, at least 0.25 s apart; the heart trace
        /// and the pen lift read it.
        /// </summary>
        private readonly List<(double At, double Height)> _beats = new();
        /// <summary>
        /// Star index to flare strength; Step sets entries on beats and decays them each tick, and
        /// Draw adds them to the star's opacity and scale.
        /// </summary>
        private readonly Dictionary<int, double> _flares = new();

        private double _w;
        private double _h;
        private double _r;
        private bool _notch;
        private Image _glow;
        private Border _tube;
        private Path _streaks;
        private Canvas _aurora;
        private Ellipse _aurora1;
        private Ellipse _aurora2;
        private Canvas _wave;
        private TranslateTransform _waveBack;
        private TranslateTransform _waveFront;
        private Path _foam;
        private Ellipse _pen;

        private readonly RectangleGeometry _ringShape = new();
        private readonly RectangleGeometry _swellShape = new();
        private readonly SolidColorBrush _ringInk = new(Sky);
        private readonly SolidColorBrush _swellInk = new(Color.FromArgb(102, Sky.R, Sky.G, Sky.B));
        private readonly SolidColorBrush _tintInk = new(Sky);
        private readonly Pen _tintPen;
        private readonly GeometryDrawing _traceHalo = new(null, new Pen(new SolidColorBrush(Color.FromArgb(89, Heart.R, Heart.G, Heart.B)), 4)
        {
            LineJoin = PenLineJoin.Round,
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round
        }, Geometry.Empty);
        private readonly GeometryDrawing _traceLine = new(null, new Pen(new SolidColorBrush(Heart), 1.4) { LineJoin = PenLineJoin.Round }, Geometry.Empty);
        private readonly TranslateTransform _penLift = new();

        private double _env;
        private double _peak;
        private bool _rising;
        /// <summary>
        /// Held levels for four bands (bass, bass/mid blend, mid, treble), one per Surf bar.
        /// </summary>
        private readonly double[] _levels = new double[4];
        /// <summary>
        /// Lit cell counts for the meter (0 to 10) and its held peak cell; Draw compares columns
        /// against them.
        /// </summary>
        private int _vu;
        private int _vuPeak;
        private double _vuClock;
        private double _vuDrop;
        private double _hold;
        /// <summary>
        /// Starts well past the 0.42 s ring lifetime, so no ring shows before the first beat.
        /// </summary>
        private double _ringAge = 9;
        private double _flash;
        /// <summary>
        /// NaN means no strike has happened yet; Due and Draw both test for it.
        /// </summary>
        private double _strikeAt = double.NaN;
        private int _strikes;
        /// <summary>
        /// Index into _bolts of the edge currently struck; -1 matches no bolt.
        /// </summary>
        private int _boltEdge = -1;
        private double _auroraPhase;
        private double _waveX1;
        private double _waveX2;
        private double _waveLevel;
        private double _runner;
        private double _streak;
        private int _flareCount;
        private bool _boltCleared;
        private double _level;
        private double _bass;
        private double _treble;
        private bool _fake;

        public EdgeFx()
        {
            Outer = new Canvas
            {
                IsHitTestVisible = false
            };
            Inner = new Canvas
            {
                IsHitTestVisible = false
            };
            _sinceDraw = 1; // start ready
            _tintPen = new Pen(_tintInk, 4);
        }

        /// <summary>The layer that may paint outside the island's frame.</summary>
        public Canvas Outer
        {
            get;
        }

        /// <summary>The layer clipped to the island's outline.</summary>
        public Canvas Inner
        {
            get;
        }

        /// <summary>
        /// Band opacity that ShowBand copies onto both canvases.
        /// </summary>
        public double Visible
        {
            get;
            set;
        }
        private string _theme = ThemeIds.Off;
        private (Color Tame, Color Wild) _colors = (Sky, Color.FromRgb(181, 140, 255));
        /// <summary>
        /// Key of the last Layout; clearing it forces the next Layout call to rebuild.
        /// </summary>
        private string _laid;

        /// <summary>The effect ID; reassigning it invalidates the cached layout.</summary>
        public string Theme
        {
            get => _theme;
            set
            {
                if (_theme == value)
                {
                    return;
                }

                _theme = value;
                _laid = null;
            }
        }

        /// <summary>
        /// Tame and wild colours mixed into the shapes; a change only takes effect at the next
        /// Layout.
        /// </summary>
        public (Color Tame, Color Wild) Tones
        {
            get => _colors;
            set
            {
                if (_colors.Tame == value.Tame && _colors.Wild == value.Wild)
                {
                    return;
                }

                _colors = value;
                _laid = null;
            }
        }

        /// <summary>
        /// True only for themes that have an envelope entry, so Step's beat envelope always has
        /// rise and decay times.
        /// </summary>
        public bool Animates => _theme != ThemeIds.Off && Envelopes.ContainsKey(_theme);

        private double _sinceDraw;
        /// <summary>
        /// Whether a frame is due. The lightning theme draws at 60 Hz while a strike is showing and only
        /// once more to clear it; the other themes draw at 20 or 30 Hz.
        /// </summary>
        public bool Due(double dt)
        {
            // Time builds up even while Aurora is idle, so the first frame of a new strike is due
            // at once.
            _sinceDraw += dt;
            // With no strike, or a strike older than 0.4 s, the Aurora theme returns true once so
            // the faded bolts are drawn cleared. It then returns false until a strike is in
            // progress. BoltVisibility already reaches zero at 0.38 s.
            if (_theme == ThemeIds.Aurora && !_fake)
            {
                if (double.IsNaN(_strikeAt) || _t - _strikeAt > 0.4)
                {
                    if (_boltCleared)
                    {
                        return false;
                    }

                    _boltCleared = true;
                    return true;
                }
            }

            // A strike is in progress (or the theme is different), so the next idle spell will get
            // its clearing frame again.
            _boltCleared = false;

            // Rate in frames per second: 60 for the bolts, 20 for the slow drifting themes, 30 for
            // the rest.
            var hz = _theme == ThemeIds.Aurora
                ? 60
                : _theme is ThemeIds.Ocean or ThemeIds.Orbit or ThemeIds.Twinkle or ThemeIds.Parading or ThemeIds.Comet
                    ? 20
                    : 30;
            // The 2 ms slack lets a tick that lands a little early still count. At 30 Hz a frame
            // is due once 0.0313 s have built up rather than 0.0333 s.
            if (_sinceDraw < 1.0 / hz - 0.002)
            {
                return false;
            }

            // Resetting to zero, rather than subtracting the interval, drops any overshoot instead
            // of carrying it to the next frame.
            _sinceDraw = 0;
            return true;
        }

        /// <summary>True once both the playing and the idle fades have run out, so the timer may stop.</summary>
        public bool Settled => _on < 0.004 && _idle < 0.004;

        /// <summary>Back to silence.</summary>
        public void Reset()
        {
            _on = 0;
            // Idle returns to full, so Settled stays false until ten paused seconds have passed
            // again.
            _idle = 1;
            _paused = 0;
            _env = _peak = 0;
            _beats.Clear();
        }

        /// <summary>Lays the layers' children out for a window size; does nothing when nothing changed.</summary>
        public void Layout(double w, double h, double r, bool notch)
        {
            // Invariant culture keeps the key stable across locales. Changing any part of the
            // theme, size, radius, notch or colours forces a rebuild.
            var key = string.Create(CultureInfo.InvariantCulture, $"{_theme}|{w}|{h}|{r}|{notch}|{_colors}");
            if (key == _laid)
            {
                return;
            }

            (_laid, _w, _h, _r, _notch) = (key, w, h, r, notch);
            Outer.Children.Clear();
            Inner.Children.Clear();
            _bulbs.Clear();
            _stars.Clear();
            _bars.Clear();
            _cells.Clear();
            _bolts.Clear();
            _glow = null;
            _tube = null;
            _streaks = _foam = null;
            _aurora = _wave = null;
            _pen = null;

            // With the notch, glows may spill 60 px left, right and below but are cut at the top
            // edge, which sits under the notch.
            Outer.Clip = notch ? new RectangleGeometry(new Rect(-60, 0, w + 120, h + 60)) : null;
            // Everything on Inner is cropped to the island's own outline, so strokes drawn along
            // the outline show only their inner half.
            Inner.Clip = Outline(w, h, r, notch);
            var (tame, wild) = _colors;
            switch (_theme)
            {
                case ThemeIds.Ocean:
                    _glow = Glow(14, 5, tame);
                    break;
                case ThemeIds.Orbit:
                    _glow = Glow(12, 3, tame);
                    BuildTube(tame, wild);
                    break;
                case ThemeIds.Heartbeat:
                    // The swell fill and ring stroke are drawn into one image 16 px larger on each
                    // side; Around keeps the ring's 12 px growth plus its pen inside that margin.
                    Layer(Outer, new Rect(-16, -16, w + 32, h + 32), new GeometryDrawing(_swellInk, null, _swellShape),
                          new GeometryDrawing(null, new Pen(_ringInk, 2), _ringShape));
                    // The tint band is stroked along the outline itself; the clip removes its
                    // outer half, which is why Draw doubles the pen thickness.
                    Layer(Inner, new Rect(-10, -10, w + 20, h + 20), new GeometryDrawing(null, _tintPen, Outline(w, h, r, notch)));
                    break;

                case ThemeIds.Aurora:
                    _glow = Glow(10, 2, BoltBlue);
                    BuildBolts();
                    break;
                case ThemeIds.Surf:
                    BuildBars(tame, wild);
                    break;
                case ThemeIds.Fort:
                    BuildMeters();
                    break;
                case ThemeIds.Twinkle:
                    BuildAurora(tame, wild);
                    break;
                case ThemeIds.Bioluminescence:
                    BuildWave();
                    break;
                case ThemeIds.Parading:
                    BuildBulbs(tame, wild);
                    break;
                case ThemeIds.Comet:
                    BuildStars();
                    break;
                case ThemeIds.Glow:
                    // The strip's bounds match canvas coordinates, so HeartTrace can use absolute
                    // points such as y = h - 5.
                    Layer(Inner, new Rect(0, h - 20, w, 20), _traceHalo, _traceLine);
                    _pen = new Ellipse { Width = 4, Height = 4, Fill = Frozen(new SolidColorBrush(Heart)), RenderTransform = _penLift }; // the trace ends at w - r - 4
                    // Offsetting by half the 4 px size centres the dot on the trace's end point (w
                    // - r - 4, h - 5).
                    Canvas.SetLeft(_pen, w - r - 4 - 2);
                    Canvas.SetTop(_pen, h - 5 - 2);
                    Inner.Children.Add(_pen);
                    break;
            }
        }

        private double _t;
        /// <summary>
        /// Fade toward playing (0 to 1), fade toward long idle (1 to 0), and seconds since playback
        /// stopped.
        /// </summary>
        private double _on;
        private double _idle = 1;
        private double _paused;

        /// <summary>
        /// Advances every clock by the frame interval and takes this frame's music levels; called before Draw on the same tick.
        /// </summary>
        public void Step(double dt, MusicFrame frame, bool playing)
        {
            // Clock in seconds shared by the twinkle, strike age and beat times.
            var t = _t += dt;
            var level = playing ? frame.Level : 0;
            var bass = playing ? frame.Bass : 0;
            var mid = playing ? frame.Mid : 0;
            var treble = playing ? frame.Treble : 0;
            var beat = playing ? frame.Beat : 0;
            var fake = frame.Fake;

            // Eases toward 1 with a 0.1 s time constant while playing and toward 0 with 0.2 s when
            // stopped; Min(1, …) prevents overshoot on a long frame.
            _on += ((playing ? 1 : 0) - _on) * Math.Min(1, dt / (playing ? 0.1 : 0.2));
            _paused = playing ? 0 : _paused + dt;
            // Idle stays near 1 for the first ten paused seconds, then falls with a 0.13 s time
            // constant.
            _idle += ((_paused > 10 ? 0 : 1) - _idle) * Math.Min(1, dt / 0.13);

            // The beat envelope: rises to the peak over the theme's rise time, then decays.
            if (Envelopes.TryGetValue(_theme, out var env))
            {
                // Beats on frames marked fake are capped at 0.55, so they never reach the strike,
                // flash or large-spike thresholds through the envelope.
                var incoming = fake ? Math.Min(beat, 0.55) : beat;
                if (incoming > 0)
                {
                    _peak = Math.Max(incoming, _env); // a weak beat mid-decay cannot pull the level down
                    _rising = true;
                }

                if (_rising)
                {
                    // Linear rise: each tick adds dt/Rise of the peak, so the full peak is reached
                    // after Rise seconds. For Fort (rise 0) the envelope jumps straight to the
                    // peak.
                    _env = env.Rise > 0 ? Math.Min(_peak, _env + dt / env.Rise * _peak) : _peak;

                    // Once the peak is reached, the next tick starts the decay.
                    _rising = _env < _peak;
                }
                else
                {
                    // The time constant is a third of Decay, so after Decay seconds the envelope
                    // is at e^-3, about 5 %. For Ocean (0.6) that is 0.2 s per e-fold.
                    _env *= Math.Exp(-dt / (env.Decay / 3));
                }
            }
            // Four bands for the four Surf bars, low to high, with a bass/mid average as the
            // second.
            var raw = new[] { bass, (bass + mid) / 2, mid, treble };

            for (var i = 0; i < 4; i++)
            {
                // A 0.06 wobble at 7, 10, 13 and 16 rad/s keeps the bars moving in silence; fake
                // frames are scaled to 60 %.
                var instant = Math.Min(1, raw[i] * (fake ? 0.6 : 1) + 0.06 * Math.Sin(t * (7 + (i * 3))));
                // Peak-and-decay: a band jumps up at once but falls with a 60 ms time constant.
                _levels[i] = Math.Max(instant, _levels[i] * Math.Exp(-dt / 0.06));
            }

            // The meter updates 30 times a second: it jumps up, falls one cell per 50 ms and holds its peak.
            _vuClock += dt;
            if (_vuClock >= 1d / 30)
            {
                // Level maps to cells, scaled by _on and capped at ten. For example, level 0.5
                // while fully on gives floor(5.5) = 5 cells, and fake frames use ×6.
                var target = (int)Math.Min(10, Math.Floor(level * (fake ? 6 : 11) * _on));

                if (target >= _vu)
                {
                    _vu = target;
                }
                else if ((_vuDrop += _vuClock) >= 0.05)
                {
                    // The bar falls at most one cell per 50 ms of built-up drop time, never below
                    // the target.
                    _vu = Math.Max(target, _vu - 1);
                    _vuDrop = 0;
                }

                // A new peak is held for 0.4 s, then steps down one cell every 0.08 s until it
                // meets the bar.
                if (_vu >= _vuPeak)
                {
                    _vuPeak = _vu;
                    _hold = 0.4;
                }
                else if ((_hold -= _vuClock) <= 0)
                {
                    _vuPeak = Math.Max(_vu, _vuPeak - 1);
                    _hold = 0.08;
                }

                _vuClock = 0;
            }

            // Only real beats of 0.5 or more restart the Heartbeat ring; 0.8 or more also light
            // the Orbit flash for 60 ms.
            _ringAge = beat >= 0.5 && !fake ? 0 : _ringAge + dt;
            _flash = beat >= 0.8 && !fake ? 0.06 : _flash - dt;

            if (beat >= 0.6 && !fake)
            {
                _strikeAt = t;
                _strikes++;
                var edges = _notch ? 3 : 4; // the top stays dark under the notch

                // The edge rotates with each strike. Its index matches BuildBolts, which builds
                // "rbl" with the notch and "trbl" without, so the same count of edges is used.
                _boltEdge = _strikes % edges;
            }

            // One full aurora sweep takes 16 s at zero mid, sped up by the mid band and paused as
            // _on falls.
            _auroraPhase += dt / 16 * (1 + mid) * _on;
            // Streak position as a fraction of the perimeter: 0.10 laps per second in silence, up
            // to 0.35 at full level.
            _streak += dt * _on * (fake ? 0.08 : 0.10 + 0.25 * level);
            _waveX1 += dt * (22 + 20 * level) * _on * (fake ? 0.6 : 1);
            _waveX2 += dt * (30 + 24 * level) * _on * (fake ? 0.6 : 1);
            var wl = level * (fake ? 0.6 : 1);
            _waveLevel += (wl - _waveLevel) * Math.Min(1, dt / (wl > _waveLevel ? 0.12 : 0.20));
            // Bulb runner speed in bulbs per second: a flat 5.5 on fake frames, otherwise 13 to 49
            // with level. Parading adds up to 150 % more on the envelope.
            _runner += dt * _on * (fake ? 5.5 : (13 + 36 * level) * (1 + (1.5 * (_theme == ThemeIds.Parading ? _env : 0))));

            // Flares also fire on fake beats, but only at strength 0.5.
            if (beat >= 0.3)
            {
                _flareCount++;
                for (var k = 0; k < 5 && _stars.Count > 0; k++)
                {
                    // Five stars spread by strides of 7 and 5. For the first beat with 28 stars,
                    // indices 7, 12, 17, 22 and 27 flare.
                    _flares[(_flareCount * 7 + k * 5) % _stars.Count] = fake ? 0.5 : Math.Min(1, beat);
                }
            }

            // Loops over a copied key list while rewriting the values; entries decay with a 0.15 s
            // time constant and stay in the map.
            foreach (var key in _flares.Keys.ToList())
            {
                _flares[key] *= Math.Exp(-dt / 0.15);
            }

            // Beats closer than 0.25 s merge into the earlier one, which also keeps the heart
            // spikes from overlapping on the trace.
            if (beat >= 0.2 && (_beats.Count == 0 || t - _beats[^1].At > 0.25))
            {
                // The stored height is scaled by _on, so beats during a fade-in draw smaller
                // spikes.
                _beats.Add((t, (fake ? 0.5 : Math.Min(1, beat)) * _on));
            }

            _beats.RemoveAll(b => t - b.At >= 8); // keeps 8 s of beats
            _level = level;
            _bass = bass;
            _treble = treble;
            _fake = fake;
        }

        public void Draw(bool still = false)
        {
            // Draw first syncs band opacity, then writes only the current theme's shapes. When
            // still is true, most themes hide their moving parts and a few hold fixed opacities.
            ShowBand();
            var on = _on;
            var idle = _idle;
            // Level and envelope are pre-scaled by the playing fade, so every theme dims out
            // together when playback stops.
            var level = _level * on;
            var env = _env * on;
            switch (_theme)
            {
                case ThemeIds.Ocean:
                    if (_glow is null)
                    {
                        break;
                    }

                    // Blends a playing glow with a faint idle glow (0.12) that fades out after ten
                    // paused seconds.
                    _glow.Opacity = still ? 0.22 : (0.16 + 0.48 * env + 0.16 * level) * on + 0.12 * idle * (1 - on);
                    Scale(_glow, still ? 1 : 1 + (0.006 * env));
                    break;
                case ThemeIds.Orbit:
                    if (_tube is null || _glow is null || _streaks is null)
                    {
                        break;
                    }

                    // Accent runs 0.55 to 1 with level while playing, falling to 0.35 × idle when
                    // stopped.
                    var accent = (on * (0.55 + 0.45 * level)) + (0.35 * idle * (1 - on));
                    _tube.Opacity = still ? 0.7 : accent;
                    _streaks.Opacity = still ? 0 : Math.Min(1, accent * (_flash > 0 ? 1.5 : 1));

                    // Dash lengths are in multiples of the 1.5 px stroke, so perimeter / 1.5 turns
                    // the lap fraction into dash units; the negative offset moves the streaks
                    // forward.
                    _streaks.StrokeDashOffset = -_streak * Perimeter() / 1.5;
                    _glow.Opacity = still ? 0 : (0.30 + 0.30 * level + 0.40 * env) * on;
                    break;
                case ThemeIds.Heartbeat:
                    // The ring grows 12 px over 0.42 s while fading from 0.8 to nothing.
                    var age = Math.Min(1, _ringAge / 0.42);
                    Around(_ringShape, age * 12);
                    _ringInk.Opacity = still ? 0 : (1 - age) * 0.8 * on;
                    Around(_swellShape, env * 4);
                    _swellInk.Opacity = still ? 0 : env * 0.55 * on;
                    // Only the inner half of the band survives Inner's clip, so the visible width
                    // is 2 + 6 × bass pixels.
                    _tintPen.Thickness = 2 * (2 + 6 * _bass * on);
                    _tintInk.Opacity = still ? 0 : 0.22 * _bass * on;
                    break;

                case ThemeIds.Aurora:
                    if (_glow is null)
                    {
                        break;
                    }

                    // Real strikes use the flash curve; fake frames show only a soft glow capped
                    // at 0.3, with no bolt.
                    var lightning = double.IsNaN(_strikeAt) ? 0 : BoltVisibility(_t - _strikeAt);

                    _glow.Opacity = still ? 0 : (_fake ? Math.Min(0.3, _env) : lightning) * on * 0.7;
                    for (var i = 0; i < _bolts.Count; i++)
                    {
                        // Only the struck edge's bolt is shown; the others stay at zero.
                        _bolts[i].Opacity = !still && !_fake && i == _boltEdge ? lightning * on : 0;
                    }

                    break;
                case ThemeIds.Surf:
                    for (var i = 0; i < _bars.Count; i++)
                    {
                        // Each bar grows from its centre, between a quarter width at silence and
                        // full width at level 1.
                        var shown = _levels[i] * on;
                        ((ScaleTransform)_bars[i].RenderTransform).ScaleX = 0.25 + 0.75 * shown;
                        _bars[i].Opacity = still ? 0 : (0.30 + 0.70 * shown) * on;
                    }

                    break;
                case ThemeIds.Fort:
                    for (var i = 0; i < _cells.Count; i++)
                    {
                        // Both halves share the column index, so the meter is mirrored about the
                        // centre.
                        var column = i % 10;
                        // The peak cell shows white only when the bar is below it. Unlit cells
                        // rest at 0.14 while on, and Tag holds each cell's own green, amber or red
                        // brush to restore.
                        var lit = _vuPeak > 0 && column == _vuPeak - 1 && !(column < _vu);
                        _cells[i].Opacity = still ? 0 : column < _vu || lit ? 1 : 0.14 * on;
                        _cells[i].Fill = lit ? Brushes.White : (Brush)_cells[i].Tag;
                    }
                    break;

                case ThemeIds.Twinkle:
                    if (_aurora is null || _aurora1 is null || _aurora2 is null)
                    {
                        break;
                    }

                    // Phase is a 0-to-1 sawtooth; fwd is a triangle that runs up and then back
                    // down.
                    var phase = _auroraPhase % 1;
                    var fwd = _auroraPhase % 2 < 1 ? _auroraPhase % 1 : 1 - _auroraPhase % 1;

                    // Without the notch, the first blob slides along the top edge. With it, the
                    // blob moves down and up the left side between 0.2h and 0.9h, because the top
                    // is hidden.
                    Centre(_aurora1, _notch ? 0 : phase * _w, _notch ? (0.2 + 0.7 * fwd) * _h : 0);
                    // The second blob crosses the bottom edge in the opposite direction.
                    Centre(_aurora2, (1 - phase) * _w, _h);
                    _aurora.Opacity = still ? 0 : (0.55 + 0.30 * level + 0.30 * env) * on;
                    break;
                case ThemeIds.Bioluminescence:
                    if (_wave is null || _waveBack is null || _waveFront is null || _foam is null)
                    {
                        break;
                    }

                    // Offsets are taken modulo each wave's period, and the paths extend one period
                    // beyond both sides, so the shift loops without a visible jump.
                    _waveBack.X = -(_waveX1 % 90);
                    // The front layer runs from -70 to 0, drifting right while the back drifts
                    // left; the foam shares this transform.
                    _waveFront.X = (_waveX2 % 70) - 70;
                    ((ScaleTransform)_wave.RenderTransform).ScaleY = 0.35 + 0.65 * _waveLevel * on;
                    _wave.Opacity = still ? 0 : 1;
                    _foam.Opacity = 0.5 + 0.5 * env;
                    break;
                case ThemeIds.Parading:
                    var count = _bulbs.Count;
                    // Head is a fractional bulb position; the second runner trails half the strip
                    // behind it.
                    var head = count > 0 ? _runner % count : 0;
                    for (var i = 0; i < count; i++)
                    {
                        // Two runners on opposite sides of the strip.
                        var pulse = 0.0;
                        foreach (var at in new[] { head, (head + count / 2.0) % count })
                        {
                            var lead = ((at - i) % count + count) % count; // how long ago this light was at the head
                            var ahead = ((i - at) % count + count) % count; // how close the head is to it
                            // Within 1.2 bulbs ahead of a runner, brightness ramps up linearly;
                            // behind, it trails off as e^(-lead/4.5). With 40 bulbs and head 10.3,
                            // bulb 11 gets 0.42 and bulb 8 gets e^(-2.3/4.5) ≈ 0.60.
                            pulse = Math.Max(pulse, ahead < 1.2 ? (1.2 - ahead) / 1.2 : Math.Exp(-lead / 4.5));
                        }

                        // Real beats add up to 0.4 of envelope glow to every bulb.
                        var gently = Math.Min(1, pulse * on + (_fake ? 0 : 0.4 * _env * on));
                        _bulbs[i].Item1.Opacity = still ? 0.35 : 0.2 + 0.8 * gently * on + 0.12 * idle * (1 - on);
                        Scale(_bulbs[i].Item1, still ? 1 : 0.75 + (0.6 * gently));
                    }

                    break;
                case ThemeIds.Comet:
                    for (var i = 0; i < _stars.Count; i++)
                    {
                        var m = _flares.GetValueOrDefault(i);
                        var twinkle = 0.5 + 0.5 * Math.Sin(_t * (2 + i % 5 * 0.7) * (0.6 + _treble) + i * 2.1); // its own phase and speed, quickened by the treble
                        _stars[i].Opacity = still ? 0 : Math.Min(1, (0.3 + 0.5 * twinkle * (0.4 + 0.6 * _level) + m) * on);
                        Scale(_stars[i], 0.7 + 0.25 * twinkle + 0.9 * m);
                    }

                    break;

                case ThemeIds.Glow:
                    if (_pen is not null)
                    {
                        // The trace is rebuilt from the beat list on every frame; halo and line
                        // share one geometry.
                        _traceLine.Geometry = _traceHalo.Geometry = still ? Geometry.Empty : Geometry.Parse(HeartTrace());

                        // With no beats, a start time of -9 s puts the lift far in the past, so
                        // the dot rests.
                        var (At, X) = _beats.Count > 0 ? _beats[^1] : (-9, 0.0);
                        var since = _t - At;
                        // The dot rises 9 × height px over 60 ms after the latest beat, then
                        // returns over the next 60 ms. Height 1 at 30 ms gives 4.5 px.
                        var lifted = since < 0.06 ? 9 * X * since / 0.06 : since < 0.12 ? 9 * X * (1 - (since - 0.06) / 0.06) : 0.0;
                        _penLift.Y = -lifted;

                        _pen.Opacity = still ? 0 : on;
                    }
                    break;
            }
        }

        public void ShowBand()
        {
            // Skips the write when opacity already matches within 0.001.
            if (Math.Abs(Outer.Opacity - Visible) > 0.001)
            {
                Outer.Opacity = Inner.Opacity = Visible;
            }
        }

        /// <summary>
        /// Renders a blurred, rounded sheet once into a frozen bitmap, so each frame only changes
        /// the image's opacity and scale.
        /// </summary>
        private Image Glow(double blur, double spread, Color color)
        {
            // Padding leaves room for the blur's falloff. Ocean (blur 14, spread 5) gives pad 26
            // and a bitmap of (w + 52) × (h + 52).
            var pad = spread + blur * 1.5;
            var sheet = new Border
            {
                Width = _w + 2 * spread,
                Height = _h + 2 * spread,
                CornerRadius = Corners(_r + spread),
                Background = new SolidColorBrush(color),
                Effect = new BlurEffect { Radius = blur, KernelType = KernelType.Gaussian },
                Margin = new Thickness(pad - spread)
            };
            var size = new Size(_w + 2 * pad, _h + 2 * pad);
            // Measure and Arrange lay out the sheet, which has no parent, so RenderTargetBitmap
            // can draw it.
            sheet.Measure(size);
            sheet.Arrange(new Rect(size));
            var bitmap = new RenderTargetBitmap((int)Math.Ceiling(size.Width), (int)Math.Ceiling(size.Height), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(sheet);
            bitmap.Freeze();
            var image = new Image
            {
                Source = bitmap,
                Width = size.Width,
                Height = size.Height,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new ScaleTransform()
            };
            // Offsetting by the pad puts the sheet's own rectangle at -spread, so the glow
            // surrounds the frame evenly.
            Canvas.SetLeft(image, -pad);
            Canvas.SetTop(image, -pad);
            Outer.Children.Add(image);
            return image;
        }

        private void BuildTube(Color tame, Color wild)
        {
            // Tube border with a gradient that is tame at both ends and wild in the middle.
            _tube = new Border
            {
                Width = _w,
                Height = _h,
                CornerRadius = Corners(_r),
                BorderThickness = new Thickness(1.5),
                BorderBrush = Frozen(new LinearGradientBrush(new GradientStopCollection
                {
                    new GradientStop(tame, 0),
                    new GradientStop(wild, 0.5),
                    new GradientStop(tame, 1)
                }, 0))
            };
            var perimeter = Perimeter();
            // The streak path is inset by half the 1.5 px stroke and offset by 0.75, so it runs on
            // the tube border's centre line. The dashes are 6 % on and 44 % off, giving two
            // streaks per lap.
            _streaks = new Path
            {
                Data = Outline(_w - 1.5, _h - 1.5, Math.Max(0, _r - 0.75), _notch),
                Stroke = Frozen(new LinearGradientBrush(new GradientStopCollection
                {
                    new GradientStop(Colors.White, 0),
                    new GradientStop(wild, 1)
                }, 0)),
                StrokeThickness = 1.5,
                StrokeDashArray = new DoubleCollection { perimeter * 0.06 / 1.5, perimeter * 0.44 / 1.5 },
                StrokeDashCap = PenLineCap.Round
            };
            Canvas.SetLeft(_streaks, 0.75);
            Canvas.SetTop(_streaks, 0.75);
            Inner.Children.Add(_tube);
            Inner.Children.Add(_streaks);
        }

        private void BuildBolts()
        {
            // One bolt per visible side, in the order Step's _boltEdge expects; the top is left
            // out under the notch.
            var sides = _notch ? "rbl" : "trbl";
            for (var i = 0; i < sides.Length; i++)
            {
                // Each side gets its own seed (11, 18, 25, 32), so the bolts differ while staying
                // the same across rebuilds.
                var (trunk, branches) = BoltPath(sides[i], 11 + i * 7);
                var bolt = new Canvas { Opacity = 0 };
                bolt.Children.Add(Line(trunk, BoltBlue, 5, 0.35));
                bolt.Children.Add(Line(trunk, BoltWhite, 1.5, 1));
                bolt.Children.Add(Line(branches, BoltBlue, 2.5, 0.3));
                bolt.Children.Add(Line(branches, BoltWhite, 0.8, 0.9));
                Inner.Children.Add(bolt);
                _bolts.Add(bolt);
            }
        }

        private void BuildBars(Color tame, Color wild)
        {
            // Four bars span from r to w - r with three 8 px gaps. For w = 300 and r = 20, each
            // bar is 59 px wide.
            var width = (_w - 2 * _r - 24) / 4;
            var colors = new[] { tame, Mix(tame, wild, 1d / 3), Mix(tame, wild, 2d / 3), wild };
            for (var i = 0; i < 4; i++)
            {
                var bar = new Rectangle
                {
                    Width = width,
                    Height = 3,
                    RadiusX = 1.5,
                    RadiusY = 1.5,
                    Fill = Frozen(new SolidColorBrush(colors[i])),
                    RenderTransformOrigin = new Point(0.5, 0.5),
                    RenderTransform = new ScaleTransform()
                };
                Canvas.SetLeft(bar, _r + i * (width + 8));
                Canvas.SetTop(bar, _h - 7);
                Inner.Children.Add(bar);
                _bars.Add(bar);
            }
        }

        private void BuildMeters()
        {
            // Columns 0–5 are green, 6–7 amber and 8–9 red.
            static Color Cell(int i) => i >= 8
                ? Color.FromRgb(255, 69, 58)
                : i >= 6
                    ? Color.FromRgb(255, 176, 32)
                    : Color.FromRgb(48, 209, 88);

            var middle = _w / 2;
            for (var side = 0; side < 2; side++)
            {
                for (var column = 0; column < 10; column++)
                {
                    var brush = Frozen(new SolidColorBrush(Cell(column)));
                    var cell = new Rectangle { Width = 12, Height = 4, RadiusX = 1, RadiusY = 1, Fill = brush, Tag = brush };
                    // Cells are 12 px wide on a 14 px pitch, with column 0 nearest the middle on
                    // both sides, leaving a 14 px gap in the centre.
                    Canvas.SetLeft(cell, side == 0 ? middle - 7 - (column + 1) * 14 + 2 : middle + 7 + column * 14);
                    Canvas.SetTop(cell, _h - 9);
                    Inner.Children.Add(cell);
                    _cells.Add(cell);
                }
            }
        }

        private void BuildAurora(Color tame, Color wild)
        {
            // Large radial blobs fading to transparent at 70 % of their radius; their translate
            // transforms are moved by Centre.
            static Ellipse Blob(Color color) => new()
            {
                Width = 480,
                Height = 140,
                RenderTransform = new TranslateTransform(),
                Fill = Frozen(new RadialGradientBrush(new GradientStopCollection
                {
                    new GradientStop(color, 0),
                    new GradientStop(Color.FromArgb(0, color.R, color.G, color.B), 0.7)
                }))
            };

            _aurora1 = Blob(tame);
            _aurora2 = Blob(wild);
            // The clip removes an outline shrunk by 10 px, so the blobs show only in a 10 px band
            // inside the edge.
            _aurora = new Canvas
            {
                Clip = Frozen(new CombinedGeometry(GeometryCombineMode.Exclude, Outline(_w, _h, _r, _notch),
                    Shift(Outline(_w - 20, _h - 20, Math.Max(0, _r - 10), _notch), 10, 10)))
            };
            _aurora.Children.Add(_aurora1);
            _aurora.Children.Add(_aurora2);
            Inner.Children.Add(_aurora);
        }

        private void BuildWave()
        {
            _waveBack = new TranslateTransform();
            _waveFront = new TranslateTransform();
            // The filled back and front waves are scaled up from the bottom edge as one group in
            // Draw; the foam is the front curve's stroke only.
            var back = new Path
            {
                Data = Geometry.Parse(Sine(90, 3.5, _h - 9, true)),
                Fill = Frozen(new SolidColorBrush(Color.FromArgb(140, 30, 90, 138))),
                RenderTransform = _waveBack
            };
            var front = new Path
            {
                Data = Geometry.Parse(Sine(70, 3, _h - 6, true)),
                Fill = Frozen(new SolidColorBrush(Color.FromArgb(153, 46, 134, 193))),
                RenderTransform = _waveFront
            };
            _foam = new Path
            {
                Data = Geometry.Parse(Sine(70, 3, _h - 6, false)),
                Stroke = Frozen(new SolidColorBrush(Color.FromRgb(143, 211, 255))),
                StrokeThickness = 1.2,
                RenderTransform = _waveFront
            };
            _wave = new Canvas
            {
                Width = _w,
                Height = _h,
                RenderTransformOrigin = new Point(0.5, 1),
                RenderTransform = new ScaleTransform()
            };
            _wave.Children.Add(back);
            _wave.Children.Add(front);
            _wave.Children.Add(_foam);
            Inner.Children.Add(_wave);
        }

        private void BuildBulbs(Color tame, Color wild)
        {
            // A ring 4 px inside the edge, sampled about every 16 px; with the notch it is an open
            // strip with no wrap-around.
            var points = Spread(Ring(4), 16, !_notch);
            for (var i = 0; i < points.Count; i++)
            {
                // The colour goes from tame at the start, to wild halfway along, and back to tame
                // at the end.
                var color = Mix(tame, wild, 0.5 - 0.5 * Math.Cos((double)i / points.Count * 2 * Math.PI));
                var bulb = new Ellipse
                {
                    Width = 3.6,
                    Height = 3.6,
                    Fill = Frozen(new SolidColorBrush(color)),
                    RenderTransformOrigin = new Point(0.5, 0.5),
                    RenderTransform = new ScaleTransform()
                };
                Canvas.SetLeft(bulb, points[i].X - 1.8);
                Canvas.SetTop(bulb, points[i].Y - 1.8);
                Inner.Children.Add(bulb);
                _bulbs.Add((bulb, 1));
            }
        }

        private void BuildStars()
        {
            // Gap is a 28th of the ring, so Spread always picks 28 spots.
            var ring = Ring(6);
            // Closed spacing means the last spot does not repeat the first.
            var points = Spread(ring, ring.Count / 28d, true);
            for (var i = 0; i < points.Count; i++)
            {
                var (x, y) = points[i];
                // Spots near the top right (the last 190 px of width and the top 14 px) are
                // skipped, so _stars can hold fewer than 28 and the star indices stay contiguous.
                if (x > _w - 190 && y < 14)
                {
                    continue;
                }

                // Size (1.8 to 4.0) and a ±1.5 px jitter come from Hash, so the stars look the
                // same on every rebuild.
                var size = 1.8 + Hash(i + 3) * 2.2;
                var cx = x + (Hash(i) - 0.5) * 3;
                var cy = y + (Hash(i + 9) - 0.5) * 3;
                var star = new Path
                {
                    Data = Geometry.Parse(Star(cx, cy, size)),
                    Fill = Brushes.White,
                    RenderTransform = new ScaleTransform(1, 1, cx, cy)
                };
                Inner.Children.Add(star);
                _stars.Add(star);
            }
        }

        private static Geometry Outline(double w, double h, double r, bool notch)
        {
            // Sizes are clamped at zero so that callers' insets on small windows cannot produce
            // negative rectangles.
            var rounded = new RectangleGeometry(new Rect(0, 0, Math.Max(0, w), Math.Max(0, h)), r, r);
            // With the notch, a square top half is unioned in, so only the bottom corners are
            // rounded.
            Geometry outline = notch
                ? new CombinedGeometry(GeometryCombineMode.Union, rounded, new RectangleGeometry(new Rect(0, 0, Math.Max(0, w), Math.Max(0, h) / 2)))
                : rounded;
            outline.Freeze();
            return outline;
        }

        private static Geometry Shift(Geometry geometry, double x, double y)
        {
            // Outline returns frozen geometry, which cannot take a transform, so a clone is
            // shifted instead.
            var shifted = geometry.Clone();
            shifted.Transform = new TranslateTransform(x, y);
            return shifted;
        }

        /// <summary>
        /// With the notch, only the bottom two corners are rounded, matching Outline.
        /// </summary>
        private CornerRadius Corners(double r) => _notch ? new CornerRadius(0, 0, r, r) : new CornerRadius(r);

        /// <summary>
        /// Straight sides plus the corner arcs. With the notch, the top edge is left out: 2(h - r)
        /// + (w - 2r) + πr.
        /// </summary>
        private double Perimeter() => _notch
            ? 2 * _h + _w - 4 * _r + Math.PI * _r
            : 2 * (_w + _h) - 8 * _r + 2 * Math.PI * _r;

        private List<(double X, double Y)> Ring(double inset)
        {
            var pts = new List<(double X, double Y)>();
            var w = _w;
            var h = _h;
            var r = _r;
            // Arc radius for the inset path; the arcs share the outline's corner centres.
            var rr = Math.Max(0, r - inset);

            // Adds one point per pixel of length, without the end point, so consecutive segments
            // join without duplicates.
            void Line(double x0, double y0, double x1, double y1)
            {
                var length = Math.Sqrt((x1 - x0) * (x1 - x0) + (y1 - y0) * (y1 - y0));
                for (var s = 0.0; s < length; s++)
                {
                    pts.Add((x0 + (x1 - x0) * s / length, y0 + (y1 - y0) * s / length));
                }
            }

            // Sweeps from angle a0 to a1 about the centre, one point per pixel of arc length
            // (angle × rr).
            void Arc(double cx, double cy, double a0, double a1)
            {
                var length = Math.Abs(a1 - a0) * rr;
                for (var s = 0.0; s < length; s++)
                {
                    var angle = a0 + (a1 - a0) * s / length;
                    pts.Add((cx + Math.Cos(angle) * rr, cy + Math.Sin(angle) * rr));
                }
            }

            // Open path: down the right side, along the bottom, and up the left side.
            if (_notch)
            {
                Line(w - inset, 0, w - inset, h - r);
                Arc(w - r, h - r, 0, Math.PI / 2);
                Line(w - r, h - inset, r, h - inset);
                Arc(r, h - r, Math.PI / 2, Math.PI);
                Line(inset, h - r, inset, 0);
            }
            else
            {
                // Closed path clockwise from the top-left, with all four corners.
                Line(r, inset, w - r, inset);
                Arc(w - r, r, -Math.PI / 2, 0);
                Line(w - inset, r, w - inset, h - r);
                Arc(w - r, h - r, 0, Math.PI / 2);
                Line(w - r, h - inset, r, h - inset);
                Arc(r, h - r, Math.PI / 2, Math.PI);
                Line(inset, h - r, inset, r);
                Arc(r, r, Math.PI, 3 * Math.PI / 2);
            }

            return pts;
        }

        private static List<(double X, double Y)> Spread(List<(double X, double Y)> pts, double gap, bool closed)
        {
            // At least four samples, about one every gap points along the ring.
            var count = Math.Max(4, (int)Math.Round(pts.Count / gap));
            // Closed rings divide by count so the samples do not reach the start again; open
            // strips divide by count - 1 so the last sample lands on the end, clamped to the last
            // index.
            var step = (double)pts.Count / (closed ? count : count - 1);
            return Enumerable.Range(0, count).Select(i => pts[Math.Min(pts.Count - 1, (int)Math.Round(i * step))]).ToList();
        }

        private static double Hash(double k)
        {
            // Fractional part of a scaled sine: a deterministic value in [0, 1) for each k.
            var v = Math.Sin(k * 127.1 + 311.7) * 43758.5453;
            return v - Math.Floor(v);
        }

        /// <summary>
        /// Rounds to 0.1 px and uses invariant culture so the path strings always use '.' as the
        /// decimal mark.
        /// </summary>
        private static string F(double v) => (Math.Round(v * 10) / 10).ToString(CultureInfo.InvariantCulture);

        private static string Star(double x, double y, double s)
        {
            // Four tips at distance s and four inner points at 0.28 s, giving a four-pointed
            // sparkle path.
            var a = s;
            var b = s * 0.28;
            return $"M{F(x)},{F(y - a)} L{F(x + b)},{F(y - b)} L{F(x + a)},{F(y)} L{F(x + b)},{F(y + b)} L{F(x)},{F(y + a)} L{F(x - b)},{F(y + b)} L{F(x - a)},{F(y)} L{F(x - b)},{F(y - b)} Z";
        }

        private (string Trunk, string Branches) BoltPath(char side, int seed)
        {
            var w = _w;
            var h = _h;
            var r = _r;
            // At maps a distance along the side and a depth inward to canvas points 2 px in from
            // that edge.
            var horizontal = side is 'b' or 't';
            // Bolt length is capped at 220 px on horizontal sides and 160 px on vertical ones, and
            // shrinks on small windows.
            var length = horizontal ? Math.Min(220, w - 2 * r - 20) : Math.Min(160, h - 2 * r - 10);
            var span = horizontal ? w : h;
            // Start is random within the space left after the corners and margins; Max(0, …) pins
            // it when the side is too short.
            var start = r + 10 + Hash(seed) * Math.Max(0, span - 2 * r - 20 - length);

            (double X, double Y) At(double u, double d) => side switch
            {
                'b' => (start + u, h - 2 - d),
                't' => (start + u, 2 + d),
                'l' => (2 + d, start + u),
                _ => (w - 2 - d, start + u)
            };

            var along = 0.0;
            var depth = 3.0;
            var step = 0;
            var first = At(0, depth);
            var trunk = new StringBuilder("M" + F(first.X) + "," + F(first.Y));
            var branches = new StringBuilder();
            while (along < length)
            {
                step++;
                // Each step advances 6 to 16 px; depth does a random walk of up to ±3 px, clamped
                // between 0.5 and 7.5 px inward.
                along += 6 + Hash(seed * 7 + step) * 10;
                depth = Math.Max(0.5, Math.Min(7.5, depth + (Hash(seed * 3 + step) - 0.5) * 6));
                var point = At(Math.Min(along, length), depth);
                trunk.Append($" L{F(point.X)},{F(point.Y)}");
                // On steps 1, 4, 7 and so on, a short fork shoots 5 to 11 px further along, 3 px
                // deeper or shallower.
                if (step % 3 == 1)
                {
                    var tip = At(Math.Min(along, length) + 5 + Hash(step + seed) * 6,
                        Math.Max(0.5, Math.Min(7.5, depth + (Hash(step * 5) > 0.5 ? 3 : -3))));
                    branches.Append($" M{F(point.X)},{F(point.Y)} L{F(tip.X)},{F(tip.Y)}");
                }
            }

            // When there are no forks, "M0,0" still gives Geometry.Parse a valid path.
            return (trunk.ToString(), branches.Length > 0 ? branches.ToString() : "M0,0");
        }

        /// <summary>
        /// Flash curve over a strike's age in seconds: full for 60 ms, a dip to 0.15 until 0.1 s,
        /// full again until 0.16 s, then a linear fade to zero at 0.38 s.
        /// </summary>
        private static double BoltVisibility(double age)
        {
            if (age < 0)
            {
                return 0;
            }

            if (age < 0.06)
            {
                return 1;
            }

            if (age < 0.1)
            {
                return 0.15;
            }

            if (age < 0.16)
            {
                return 1;
            }

            if (age < 0.38)
            {
                return 1 - (age - 0.16) / 0.22;
            }

            return 0;
        }

        private string Sine(double period, double amplitude, double baseline, bool fill)
        {
            var path = new StringBuilder("M" + F(-period) + "," + F(baseline));
            // Samples every 4 px from one period before the left edge to one period past the
            // right, so the translated wave always covers the width.
            for (var x = -period; x <= _w + period; x += 4)
            {
                path.Append($" L{F(x)},{F(baseline - amplitude * Math.Sin(x / period * 2 * Math.PI))}");
            }

            if (!fill)
            {
                return path.ToString();
            }

            // The fill version closes the curve 2 px below the bottom edge.
            return path.Append($" L{F(_w + period)},{F(_h + 2)} L{F(-period)},{F(_h + 2)} Z").ToString();
        }

        private string HeartTrace()
        {
            // The trace runs from just inside the left corner to w - r - 4 along y = h - 5.
            var x0 = _r + 6;
            var x1 = _w - _r - 4;
            var y = _h - 5;
            var path = new StringBuilder("M" + F(x0) + "," + F(y));
            var reached = x0;
            // A beat of age a seconds sits at x1 - 110a, so a 1 s old beat is 110 px left of the
            // end. Beats more than 14 px past the start are dropped, and the rest are ordered left
            // to right.
            var beats = _beats
                .Select(b => (X: x1 - (_t - b.At) * HeartSpeed, b.Height))
                .Where(q => q.X > x0 - 14)
                .OrderBy(q => q.X);
            foreach (var (x, height) in beats)
            {
                // Draws a flat line up to each complex; it skips the flat piece if the previous
                // complex already reached this far.
                if (x - 6 > reached)
                {
                    path.Append($" L{F(x - 6)},{F(y)}");
                }

                // Dip 1.5, spike up 9 × height, dip 2.5, back to baseline, then a small bump of 2
                // × height, ending 11 px past the beat.
                path.Append($" L{F(x - 4)},{F(y + 1.5)} L{F(x - 1)},{F(y - 9 * height)} L{F(x + 2)},{F(y + 2.5)} L{F(x + 5)},{F(y)} L{F(x + 8)},{F(y - 2 * height)} L{F(x + 11)},{F(y)}");
                reached = x + 11;
            }

            // A fresh beat's complex can run past x1; the closing line is added only when the
            // trace stopped short of it.
            if (reached < x1)
            {
                path.Append($" L{F(x1)},{F(y)}");
            }

            return path.ToString();
        }

        /// <summary>
        /// Builds a stroked, round-capped path with a frozen brush; the bolts stack two of these
        /// per part (a wide faint blue and a thin bright white).
        /// </summary>
        private Path Line(string data, Color color, double thickness, double opacity) => new()
        {
            Data = Geometry.Parse(data),
            Stroke = Frozen(new SolidColorBrush(color)),
            StrokeThickness = thickness,
            Opacity = opacity,
            StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round,
            StrokeLineJoin = PenLineJoin.Round
        };

        private void Around(RectangleGeometry shape, double by)
        {
            // Grows the rectangle by the same amount on every side and its corner radius with it,
            // so the ring stays concentric with the frame.
            shape.Rect = new Rect(-by, -by, _w + 2 * by, _h + 2 * by);
            shape.RadiusX = shape.RadiusY = _r + by;
        }

        private static void Layer(Canvas host, Rect area, params Drawing[] parts)
        {
            var group = new DrawingGroup();
            // The transparent rectangle fixes the drawing's bounds to the area, so Stretch.Fill
            // maps drawing coordinates one-to-one onto the canvas however the geometries change.
            group.Children.Add(new GeometryDrawing(Brushes.Transparent, null, new RectangleGeometry(area)));
            foreach (var part in parts)
            {
                group.Children.Add(part);
            }

            var image = new Image
            {
                Source = new DrawingImage(group),
                Width = area.Width,
                Height = area.Height,
                Stretch = Stretch.Fill
            };
            Canvas.SetLeft(image, area.X);
            Canvas.SetTop(image, area.Y);
            host.Children.Add(image);
        }

        private static void Scale(UIElement element, double scale)
        {
            // The cast requires the element to have been built with a ScaleTransform, as the glow,
            // bulbs and stars are.
            var transform = (ScaleTransform)element.RenderTransform;
            transform.ScaleX = transform.ScaleY = scale;
        }

        private static void Centre(FrameworkElement element, double x, double y)
        {
            var transform = (TranslateTransform)element.RenderTransform;
            // Moves the element so its centre lands on (x, y); it needs a TranslateTransform and a
            // set Width and Height.
            transform.X = x - element.Width / 2;
            transform.Y = y - element.Height / 2;
        }

        /// <summary>
        /// Linear blend of each channel, with t = 0 giving a and 1 giving b; the result is opaque.
        /// </summary>
        private static Color Mix(Color a, Color b, double t) => Color.FromRgb(
            (byte)Math.Round(a.R + (b.R - a.R) * t),
            (byte)Math.Round(a.G + (b.G - a.G) * t),
            (byte)Math.Round(a.B + (b.B - a.B) * t));

        private static T Frozen<T>(T freezable) where T : Freezable
        {
            // Freezing makes brushes and geometries read-only so they can be shared across the
            // shapes without change tracking.
            freezable.Freeze();
            return freezable;
        }
    }
}
