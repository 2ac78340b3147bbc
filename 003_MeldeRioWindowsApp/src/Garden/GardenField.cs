/*
 * Draws a fixed 400×254 garden canvas of 32 plot cells in four rows of eight over a ground image,
 * and animates overlays for thirst, watering, sparkle and a falling seed. Draw rebuilds every
 * cell's sprite from a page of plots and records which cell waits for a click and which one is
 * growing. Animate reads those recorded indices on each tick, so the thirst and watering overlays
 * depend on a prior Draw. Only the waiting cell is hit-testable, and its clicks raise
 * WaitingClicked. SetGround swaps the background and can cross-fade from the previous image held
 * in a second Image underneath.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;

namespace MeldeRio.Windows.App.Garden;

internal sealed class GardenField : Canvas {
    public const double FieldW = 400, FieldH = 254;
    private const double Plot = 40, StepX = 45, LoopMs = 125;
    /// <summary>
    /// Rows 0 and 2 start at x 12 and rows 1 and 3 at 34.5, which staggers alternate rows;
    /// RowBottom gives the soil line of each of the four rows.
    /// </summary>
    private static readonly double[] RowX = [12, 34.5], RowBottom = [104, 150, 196, 242];
    /// <summary>
    /// Height above the soil line of a tree's top for each growth stage 0 to 5; Animate clamps the
    /// stage into this range before indexing.
    /// </summary>
    private static readonly double[] TreeTop = [14, 22, 30, 44, 62, 66];
    /// <summary>
    /// The ground is 400×266.7, taller than the 254 field, so the canvas clip trims its bottom;
    /// _groundBefore starts transparent and only holds the previous image during a fade.
    /// </summary>
    private readonly Image _ground = new() { Width = FieldW, Height = FieldW * 2 / 3.0, Stretch = Stretch.Fill },
        _groundBefore = new() { Width = FieldW, Height = FieldW * 2 / 3.0, Stretch = Stretch.Fill, Opacity = 0 };
    private readonly List<Cell> _cells = [];
    private readonly Grid _ring;
    private readonly Ellipse _seed;
    private readonly bool _decorated;
    private readonly Image _thirst = Overlay(24, GardenSprites.Thirst()), _water = Overlay(46, GardenSprites.Watering()),
        _sparkle = Overlay(46, GardenSprites.Sparkle());
    private readonly TranslateTransform _thirstLift = new(), _waterMove = new(), _seedFall = new();
    private readonly RotateTransform _waterTip = new();
    private readonly ScaleTransform _sparkleScale = new();
    private string? _groundShown;
    /// <summary>
    /// -1 means no cell; Draw resets both indices before each pass.
    /// </summary>
    private int _current = -1, _waiting = -1, _currentStage;

    public GardenField(double corner = 20, bool decorated = true) {
        _decorated = decorated;
        Width = FieldW;
        Height = FieldH;
        Clip = new RectangleGeometry(new Rect(0, 0, FieldW, FieldH), corner, corner);
        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.HighQuality);
        Children.Add(_groundBefore);
        Children.Add(_ground);
        var accent = Color.FromRgb(36, 87, 197);
        _ring = new() {
            Width = 61, Height = 29, IsHitTestVisible = false, Visibility = Visibility.Collapsed,
            Effect = new DropShadowEffect { BlurRadius = 10, ShadowDepth = 0, Opacity = 0.35, Color = accent },
            Children = { new Ellipse { Stroke = new SolidColorBrush(accent), StrokeThickness = 1.5 },
                new Ellipse { Stroke = Brushes.White, StrokeThickness = 2, Margin = new Thickness(1.5) } }
        };
        Children.Add(_ring);
        // 32 cells fill exactly four rows of eight, the most SoilAt can index since RowBottom has
        // four entries.
        for (var i = 0; i < 32; i++) {
            var cell = new Cell(i);
            var (x, y) = SpriteAt(i);
            SetLeft(cell.Box, x);
            SetTop(cell.Box, y);
            // The handler compares against _waiting at click time, so it follows whatever the
            // latest Draw chose rather than the state at construction.
            cell.Box.MouseLeftButtonUp += (_, e) => {
                if (cell.Index == _waiting) {
                    e.Handled = true;
                    WaitingClicked?.Invoke();
                }
            };
            Children.Add(cell.Box);
            _cells.Add(cell);
        }
        _seed = new Ellipse {
            Width = 9, Height = 7, IsHitTestVisible = false, Visibility = Visibility.Collapsed,
            Fill = new RadialGradientBrush(Color.FromRgb(217, 160, 102), Color.FromRgb(139, 90, 43)) {
                GradientOrigin = new Point(.35, .35), Center = new Point(.35, .35)
            }
        };
        _thirst.RenderTransform = _thirstLift;
        _water.RenderTransform = new TransformGroup { Children = { _waterTip, _waterMove } };
        _water.RenderTransformOrigin = new Point(.7, .6);
        _sparkle.RenderTransform = _sparkleScale;
        _sparkle.RenderTransformOrigin = new Point(.5, .5);
        _seed.RenderTransform = _seedFall;
        // Added after all cells so the overlays render above every plot.
        foreach (UIElement e in new UIElement[] { _thirst, _water, _sparkle, _seed })
            Children.Add(e);
    }

    public event Action? WaitingClicked;

    /// <summary>
    /// Row is index / 8 and column index % 8; index 9 gives row 1, x = 34.5 + 20 + 1 × 45 = 99.5, y
    /// = 150.
    /// </summary>
    public static (double X, double Y) SoilAt(int index)
        => (RowX[index / 8 % 2] + 20 + index % 8 * StepX, RowBottom[index / 8]);

    public static (double X, double Y) SpriteAt(int index) {
        var (x, y) = SoilAt(index);
        // Moves from the soil point to the sprite's top-left, placing the sprite's bottom about
        // 2.9 px below the soil line.
        return (x - 26, y + Plot / 14 - GardenSprites.SpriteH);
    }

    public void SetGround(string ground, bool fade = false) {
        // Repeating the same ground key neither reloads nor restarts a fade.
        if (_groundShown == ground)
            return;
        var before = _ground.Source;
        _groundShown = ground;
        _ground.Source = GardenSprites.Ground(ground);
        // A fade needs an earlier image: the old one stays opaque underneath while the new one
        // animates from 0 to 1 over 300 ms.
        if (fade && before is not null) {
            _groundBefore.Source = before;
            _groundBefore.Opacity = 1;
            _ground.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(300))
                { EasingFunction = new CubicEase { EasingMode = EasingMode.EaseIn } });
        } else
            _groundBefore.Source = null;
    }

    public void Draw(IReadOnlyList<Plot> page, int current, Func<string, string> shown,
        int landing = -1, bool own = true) {
        // Both indices are recomputed from scratch, so a cell absent from the new page can no
        // longer be waiting or current.
        _current = _waiting = -1;
        for (var i = 0; i < _cells.Count; i++) {
            var plot = page is not null && i < page.Count ? page[i] : null;
            var c = _cells[i];
            // The landing cell shows a bare plot with no sway, badge or click target, whatever the
            // page holds there.
            if (i == landing) {
                c.Sway = false;
                c.Show(GardenSprites.EmptyPlot(), false, false);
                continue;
            }
            // A cell waits only when the view is the user's own, the slot is null or empty, and it
            // is the current index.
            var waiting = own && plot is null or { State: PlotState.Empty } && i == current;
            var growing = plot?.State == PlotState.Growing && i == current;
            // Sway applies to growing plots past stage 0 with zero wilt, and to bloomed plots.
            c.Sway = plot is { State: PlotState.Growing, Stage: > 0, Wilt: 0 }
                or { State: PlotState.Bloomed };
            var empty = plot is null or { State: PlotState.Empty } && !waiting;
            // Waiting cells show the empty plot, empty or missing plots show the dimmed future
            // plot, and anything else shows the species sprite.
            c.Show(waiting ? GardenSprites.EmptyPlot() : empty || plot is null
                    ? GardenSprites.FuturePlot()
                    : GardenSprites.Plot(plot, shown(plot.Species)),
                empty, waiting && _decorated);
            if (waiting)
                _waiting = i;
            else if (growing) {
                _current = i;
                _currentStage = plot!.Stage;
            }
        }
        // The ring appears only on decorated, own fields with a growing current plot.
        _ring.Visibility = _decorated && own && _current >= 0 ? Visibility.Visible : Visibility.Collapsed;
        if (_current >= 0) {
            var (x, y) = SoilAt(_current);
            SetLeft(_ring, x - 27 - 3.5);
            SetTop(_ring, y - 20 - 3.5);
            // Reinserting the ring just before the current cell's box draws it above earlier cells
            // but beneath that cell's sprite.
            Children.Remove(_ring);
            Children.Insert(Children.IndexOf(_cells[_current].Box), _ring);
        }
    }

    public void NamePlot(int index, string name)
        => System.Windows.Automation.AutomationProperties.SetName(_cells[index].Box, name);

    public void Animate(double ms, bool motion, FieldEffects fx) {
        // Time is floored to 125 ms steps, so 380 ms becomes 375 and motion advances at eight
        // steps per second.
        var loop = Math.Floor(ms / LoopMs) * LoopMs;
        // rise eases 0 to 1 and back over 1600 ms; at loop 800 it peaks at 1.
        var rise = motion ? (1 - Math.Cos(loop / 1600 * 2 * Math.PI)) / 2 : 0;
        foreach (var c in _cells) {
            // Each index shifts the sway phase by 137 ms, so neighbouring plots do not move in
            // step.
            c.Turn.Angle = motion && c.Sway ? Sway(loop + c.Index * 137) : 0;
            if (c.Badge.Visibility == Visibility.Visible) {
                c.BadgeLift.Y = -3 * rise;
                c.Dashes.Opacity = motion ? .45 + .55 * rise : 1;
            }
        }
        // Without a current plot soil is (0, 0), but the thirst and watering overlays stay
        // collapsed in that case.
        var soil = _current >= 0 ? SoilAt(_current) : default;
        var top = soil.Y - TreeTop[Math.Clamp(_currentStage, 0, 5)];
        Place(_thirst, fx.Thirsty && _current >= 0, soil.X + 4, top - 22);
        _thirstLift.Y = -3 * rise;
        // Watering runs 1500 ms mapped to 0 to 1; later values hide the can.
        double? watering = fx.Watering is { } w && _current >= 0 && w < 1500 ? w / 1500 : null;
        Place(_water, watering is not null, soil.X - 2, top - 26);
        if (watering is { } wa) {
            // In the first 15% the can slides in from (10, -8), between .15 and .35 it tips to -22
            // degrees, and after .8 it sinks 4 px while fading.
            var go = motion && wa < .15 ? 1 - wa / .15 : 0;
            _waterTip.Angle = !motion || wa < .15 ? 0 : wa < .35 ? -22 * EaseOut((wa - .15) / .2) : -22;
            _waterMove.X = 10 * go;
            _waterMove.Y = -8 * go + (motion && wa > .8 ? 4 * (wa - .8) / .2 : 0);
            // Without motion the can only fades in over the first 20% and out over the last 20%.
            _water.Opacity = motion
                ? wa < .15 ? wa / .15 : wa < .8 ? 1 : 1 - (wa - .8) / .2
                : wa > .2 && wa < .8 ? 1 : wa <= .2 ? wa / .2 : (1 - wa) / .2;
        }
        // Sparkle gives two 600 ms pulses within 1200 ms; 900 ms maps to 0.5.
        double? sparkling = fx.Sparkle is { } s && fx.SparklePlot >= 0 && s < 1200 ? s % 600 / 600 : null;
        var reach = fx.SparklePlot < 0 ? default : SoilAt(fx.SparklePlot);
        Place(_sparkle, sparkling is not null, reach.X - 23, reach.Y - TreeTop[5] - 8);
        if (sparkling is { } k) {
            // With motion the scale grows from .6 to 1.1 at mid-pulse, then shrinks to .8, while
            // opacity rises and falls around the same midpoint.
            _sparkleScale.ScaleX = _sparkleScale.ScaleY = !motion ? 1 : k < .5 ? .6 + .5 * k / .5 : 1.1 - .3 * (k - .5) / .5;
            _sparkle.Opacity = k < .5 ? k / .5 : 1 - (k - .5) / .5;
        }
        // The seed drops over 420 ms; the offset -46 × (1 − f³) is -40.25 at f = .5 and reaches 0
        // at landing.
        double? dropping = fx.Seed is { } d && fx.SeedPlot >= 0 && d < 420 ? d / 420 : null;
        var land = fx.SeedPlot < 0 ? default : SoilAt(fx.SeedPlot);
        Place(_seed, dropping is not null, land.X - 4.5, land.Y - 16);
        if (dropping is { } f) {
            _seedFall.Y = motion ? -46 * (1 - f * f * f) : 0;
            // With motion the seed is fully opaque after 20% of the fall; otherwise it simply
            // fades in.
            _seed.Opacity = motion ? Math.Min(1, f / .2) : f;
        }
    }

    /// <summary>
    /// A 2400 ms triangle wave, eased by cosine, gives an angle between -2 and +2 degrees; 600 ms
    /// gives u = .5 and angle 0.
    /// </summary>
    private static double Sway(double ms) {
        var s = ms % 2400 / 1200;
        var u = s <= 1 ? s : 2 - s;
        return -2 + 4 * (1 - Math.Cos(u * Math.PI)) / 2;
    }

    /// <summary>
    /// Cubic ease-out: fast start, slowing as t approaches 1.
    /// </summary>
    private static double EaseOut(double t) => 1 - Math.Pow(1 - t, 3);

    /// <summary>
    /// Position is set only while shown, so a hidden element keeps its last coordinates.
    /// </summary>
    private static void Place(FrameworkElement element, bool shown, double x, double y) {
        element.Visibility = shown ? Visibility.Visible : Visibility.Collapsed;
        if (shown) {
            SetLeft(element, x);
            SetTop(element, y);
        }
    }

    private static Image Overlay(double width, ImageSource source)
        => new() {
            Width = width, Source = source, IsHitTestVisible = false,
            Visibility = Visibility.Collapsed, Stretch = Stretch.Uniform
        };

    /// <summary>
    /// One plot slot: the same sprite goes into a soil image and a tree image clipped to separate
    /// bands, so only the tree part rotates when swaying.
    /// </summary>
    private sealed class Cell {
        public Cell(int index) {
            Index = index;
            Box = new Grid {
                Width = Plot * GardenSprites.SpriteW / 40, Height = Plot * GardenSprites.SpriteH / 40,
                Background = Brushes.Transparent, Focusable = false
            };
            // The soil band starts 75.9 px down and is 28.1 px tall.
            Soil = new Image {
                Width = Plot * GardenSprites.SpriteW / 40, Height = Plot * GardenSprites.SpriteH / 40,
                Clip = new RectangleGeometry(new Rect(0, Plot * 1.898, Plot * GardenSprites.SpriteW / 40, Plot * .702))
            };
            // The tree band covers the top 76.4 px and pivots at 74% of its height, near the soil
            // line.
            Tree = new Image {
                Width = Plot * GardenSprites.SpriteW / 40, Height = Plot * GardenSprites.SpriteH / 40,
                Clip = new RectangleGeometry(new Rect(0, 0, Plot * GardenSprites.SpriteW / 40, Plot * 1.911)),
                RenderTransform = Turn, RenderTransformOrigin = new Point(.5, .74)
            };
            // Dashed ellipse at the bottom that marks the waiting plot and pulses in Animate.
            Dashes = new Ellipse {
                Width = Plot * .78 * 1.4, Height = Plot * .78, Stroke = Brushes.White, StrokeThickness = 1.5,
                StrokeDashArray = [3, 2], HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Bottom, Margin = new Thickness(0, 0, 0, Plot * .026),
                IsHitTestVisible = false
            };
            // Round badge that Animate lifts by up to 3 px while it is visible.
            Badge = new Border {
                Width = Plot * .45, Height = Plot * .45, CornerRadius = new CornerRadius(Plot * .225),
                Background = Brushes.White, HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, Plot * 1.144, 0, 0),
                IsHitTestVisible = false, RenderTransform = BadgeLift,
                Child = new Border {
                    CornerRadius = new CornerRadius(Plot * .225), BorderThickness = new Thickness(2),
                    Margin = new Thickness(-2), BorderBrush = new SolidColorBrush(Color.FromArgb(140, 48, 209, 88)),
                    Child = new TextBlock {
                        Text = Bg.Eg(), FontSize = 15, FontWeight = FontWeights.ExtraBold,
                        Foreground = new SolidColorBrush(Color.FromRgb(31, 138, 62)),
                        HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                        Margin = new Thickness(0, -3, 0, 0)
                    }
                }
            };
            Box.Children.Add(Soil);
            Box.Children.Add(Tree);
            Box.Children.Add(Dashes);
            Box.Children.Add(Badge);
        }

        public int Index { get; }
        public Grid Box { get; }
        public Image Soil { get; }
        public Image Tree { get; }
        public Ellipse Dashes { get; }
        public Border Badge { get; }
        public RotateTransform Turn { get; } = new();
        public TranslateTransform BadgeLift { get; } = new();
        public bool Sway { get; set; }

        public void Show(ImageSource source, bool future, bool waiting) {
            Soil.Source = Tree.Source = source;
            // Future plots are dimmed to 42% opacity.
            Box.Opacity = future ? .42 : 1;
            Dashes.Visibility = Badge.Visibility = waiting ? Visibility.Visible : Visibility.Collapsed;
            // Only the waiting cell takes clicks or shows the hand cursor.
            Box.IsHitTestVisible = waiting;
            Box.Cursor = waiting ? System.Windows.Input.Cursors.Hand : null;
        }
    }
}

/// <summary>What the field animates: elapsed milliseconds per effect, null when absent.</summary>
internal readonly record struct FieldEffects(bool Thirsty, double? Watering = null, double? Sparkle = null,
    int SparklePlot = -1, double? Seed = null, int SeedPlot = -1);
