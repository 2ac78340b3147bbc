/*
 * Builds a fixed WPF element tree for an animated music display and leaves all colours, geometry
 * and per-frame values to the caller. The constructor creates every element, sets fixed sizes,
 * strokes and effects, and attaches children in draw order: earlier children render beneath later
 * ones. Everything hangs under four roots: Outer, Inner, Top and Indicator. Arrays such as Bulbs,
 * Stars, BandSegments, Bars and Cells are filled once here and never resized, so callers can index
 * them by the counts fixed here.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// 音乐态灵动岛的整体动画部件。
///
/// 这里只搭建元素树：容器、层级与固定尺寸。颜色与几何由调用方在每帧填写，部件本身从不碰颜色。
/// 展开内容挂在 <see cref="Outer"/>、<see cref="Inner"/>、<see cref="Top"/> 上，
/// 收起态挂在 <see cref="Indicator"/> 上，四者都不参与命中测试。</summary>
internal sealed class MusicFxParts
{
    /// <summary>跑马灯的灯点数。</summary>
    public const int BulbCount = 60;

    /// <summary>每条能量带的离散段数。</summary>
    public const int BandSteps = 14;

    public MusicFxParts()
    {
        // 容器（Canvas + WPF Effect）
        Outer = new Canvas();
        Halo = new Canvas();
        // Glow sits first inside Halo, so the sharp Ring is drawn on top of its blurred copy; the
        // Performance bias trades blur quality for speed because it is redrawn every frame.
        Glow = new Border { Effect = new BlurEffect { RenderingBias = RenderingBias.Performance } };
        Ring = new Border { BorderThickness = new Thickness(2) };
        Halo.Children.Add(Glow);
        Halo.Children.Add(Ring);

        // 球内背景：缩放容器盛两层，各只有一个子。
        BgCopy = new Grid
        {
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = new ScaleTransform(),
        };
        BgFill = new Border();
        BgTint = new Border();
        BgCopy.Children.Add(BgFill);
        BgCopy.Children.Add(BgTint);
        // Halo is added before BgCopy, so the scaled background draws over the halo wherever they
        // overlap.
        Outer.Children.Add(Halo);
        Outer.Children.Add(BgCopy);

        // ClipToBounds cuts off anything past Inner's own bounds, so the 160×90 aurora ellipses,
        // waves and every later layer added to Inner stay inside it.
        Inner = new Canvas { ClipToBounds = true }; // 球内裁剪
        InnerTint = new Border();
        Aurora1 = new Ellipse { Width = 160, Height = 90 };
        Aurora2 = new Ellipse { Width = 160, Height = 90 };
        WaveBack = new Path();
        WaveFront = new Path();
        WaveCrest = new Path { StrokeThickness = 1.2, StrokeLineJoin = PenLineJoin.Round }; // 前浪顶线
        Inner.Children.Add(InnerTint);
        Inner.Children.Add(Aurora1);
        Inner.Children.Add(Aurora2);
        Inner.Children.Add(WaveBack);
        Inner.Children.Add(WaveFront);
        Inner.Children.Add(WaveCrest);

        // 闪电：粗柄 + 细芯 + 两根细芽。
        Bolt = new Canvas();
        // Each bolt stroke pairs a wide, faint glow with a thin, strong core; child order puts the
        // cores above their glows.
        BoltGlow = Stroke(5.0, 0.35);
        BoltCore = Stroke(1.5, 1.0);
        TwigGlow = Stroke(2.5, 0.30);
        TwigCore = Stroke(0.8, 0.90);
        Bolt.Children.Add(BoltGlow);
        Bolt.Children.Add(BoltCore);
        Bolt.Children.Add(TwigGlow);
        Bolt.Children.Add(TwigCore);
        Inner.Children.Add(Bolt);

        // 跑马灯
        Marquee = new Canvas { Effect = new DropShadowEffect { ShadowDepth = 0, BlurRadius = 4, Opacity = 0.8, RenderingBias = RenderingBias.Performance } };
        // Sixty 3.2px bulbs share one drop shadow on Marquee rather than one effect each, and each
        // bulb scales about its centre so a pulse does not shift its position.
        Bulbs = new Ellipse[BulbCount];
        for (int i = 0; i < Bulbs.Length; i++)
        {
            Bulbs[i] = new Ellipse
            {
                Width = 3.2, Height = 3.2,
                RenderTransformOrigin = new Point(0.5, 0.5),
                RenderTransform = new ScaleTransform(),
            };
            Marquee.Children.Add(Bulbs[i]);
        }
        Inner.Children.Add(Marquee);

        // 闪烁星点
        Sparkle = new Canvas
        {
            Effect = new DropShadowEffect { ShadowDepth = 0, BlurRadius = 3, Opacity = 1, RenderingBias = RenderingBias.Performance },
        };
        // The star count is fixed at 18, and StarSpots must hold at least that many entries or the
        // loop throws IndexOutOfRangeException.
        Stars = new Path[18]; // 18 颗星，位置与半径见 StarSpots
        for (int i = 0; i < Stars.Length; i++)
        {
            (double ox, double oy, double r) = StarSpots[i];
            // The path is built from radius r alone, so every point lies within ±r of the origin;
            // Invariant formatting keeps the decimal point a dot, such as 2.3 rather than 2,3,
            // which Geometry.Parse needs under any culture.
            var geo = Geometry.Parse(FormattableString.Invariant(
                $"M {r},0 L 0,{r} {r},{r} 0,{-r} {-r},{-r} {-r},0 {-r},{-r} 0,{-r} {r},{-r} Z"));
            // A frozen geometry can no longer change, which lets WPF skip change tracking for it.
            geo.Freeze();
            Stars[i] = new Path { Data = geo, RenderTransform = new ScaleTransform() };
            // Only the top offset is set here from the spot's y value, such as 6 for the first
            // star.
            Canvas.SetTop(Stars[i], oy);
            Sparkle.Children.Add(Stars[i]);
        }
        Inner.Children.Add(Sparkle);

        // 心跳线：左端经不透明度遮罩淡入。
        Heart = new Canvas
        {
            OpacityMask = new LinearGradientBrush
            {
                MappingMode = BrushMappingMode.Absolute,
                StartPoint = new Point(30, 0),
                EndPoint = new Point(90, 0),
                GradientStops =
                {
                    new GradientStop(Colors.Transparent, 0),
                    new GradientStop(Colors.Black, 1),
                },
            },
        };
        // Heart's opacity mask uses absolute coordinates: it is fully transparent left of x=30,
        // fully opaque right of x=90, and linear in between, so a point at x=60 shows at half
        // opacity.
        HeartGlow = Stroke(4.0, 1.0);
        HeartLine = Stroke(1.4, 1.0);
        HeartPen = new Ellipse { Width = 4, Height = 4 };
        Heart.Children.Add(HeartGlow);
        Heart.Children.Add(HeartLine);
        Heart.Children.Add(HeartPen);
        Inner.Children.Add(Heart);

        // 能量带
        Top = new Canvas();
        // Tube is added to Top before both bands, so the bands draw over its 1.5px border.
        Tube = new Border { BorderThickness = new Thickness(1.5) };
        Top.Children.Add(Tube);
        Bands = new Canvas[2];
        BandGlows = new Path[2];
        BandSegments = new Path[2][];
        for (int b = 0; b < Bands.Length; b++)
        {
            // The glow is a 9px round-capped stroke blurred by radius 10, placed first in its band
            // so the 3px segments draw over it.
            BandGlows[b] = new Path
            {
                StrokeThickness = 9,
                StrokeLineJoin = PenLineJoin.Round,
                StrokeStartLineCap = PenLineCap.Round,
                StrokeEndLineCap = PenLineCap.Round,
                Effect = new BlurEffect { Radius = 10, RenderingBias = RenderingBias.Performance },
            };
            Bands[b] = new Canvas();
            Bands[b].Children.Add(BandGlows[b]);
            BandSegments[b] = new Path[BandSteps];
            for (int s = 0; s < BandSteps; s++)
            {
                // Each segment starts with its own empty LineGeometry, so moving a segment only
                // needs its points changed, not a new geometry.
                BandSegments[b][s] = new Path
                {
                    StrokeThickness = 3,
                    StrokeStartLineCap = PenLineCap.Round,
                    StrokeEndLineCap = PenLineCap.Round,
                    Data = new LineGeometry(),
                };
                Bands[b].Children.Add(BandSegments[b][s]);
            }
            Top.Children.Add(Bands[b]);
        }

        // 收起指示器
        Indicator = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        Eq = new StackPanel { Orientation = Orientation.Horizontal, Height = 14 };
        Bars = new Rectangle[4];
        for (int i = 0; i < Bars.Length; i++)
        {
            // The origin (0.5, 1) anchors scaling at the bottom edge, so bars grow upward; the
            // initial Y scale 0.22 shows 14 × 0.22 ≈ 3.1px.
            Bars[i] = new Rectangle
            {
                Width = 3, Height = 14,
                RadiusX = 1.5, RadiusY = 1.5,
                Margin = new Thickness(1, 0, 1, 0),
                VerticalAlignment = VerticalAlignment.Bottom,
                RenderTransformOrigin = new Point(0.5, 1),
                RenderTransform = new ScaleTransform(1, 0.22),
            };
            Eq.Children.Add(Bars[i]);
        }
        Vu = new StackPanel { Orientation = Orientation.Horizontal, Height = 10 };
        Cells = new Rectangle[8];
        for (int i = 0; i < Cells.Length; i++)
        {
            // Every cell but the last gets a 1px right gap, so the eight cells span 8 × 3 + 7 =
            // 31px.
            Cells[i] = new Rectangle
            {
                Width = 3, Height = 10,
                Margin = new Thickness(0, 0, i < Cells.Length - 1 ? 1 : 0, 0),
                SnapsToDevicePixels = true,
            };
            Vu.Children.Add(Cells[i]);
        }
        // The 4px side margins space Dot from the level cells; it scales about its centre like the
        // bulbs.
        Dot = new Ellipse
        {
            Width = 6, Height = 6,
            Margin = new Thickness(4, 0, 4, 0),
            RenderTransformOrigin = new Point(0.5, 0.5),
            RenderTransform = new ScaleTransform(),
        };
        Indicator.Children.Add(Eq);
        Indicator.Children.Add(Vu);
        Indicator.Children.Add(Dot);

        // In WPF, a false IsHitTestVisible on a parent also turns it off for its descendants, so
        // input passes through every element built here.
        foreach (FrameworkElement element in new FrameworkElement[] { Outer, Inner, Top, Indicator })
        {
            element.IsHitTestVisible = false;
        }
    }

    /// <summary>
    /// The opacity is set on the element, not the brush, so any stroke brush the caller assigns is
    /// multiplied by it; for example, a brush at 0.5 on BoltGlow shows at 0.5 × 0.35 = 0.175.
    /// </summary>
    static Path Stroke(double width, double opacity) => new Path
    {
        StrokeThickness = width, Opacity = opacity,
        StrokeLineJoin = PenLineJoin.Round, StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
    };

    /// <summary>星点位置 (x, y, 半径)。</summary>
    internal static readonly (double, double, double)[] StarSpots =
    {
        (44, 6, 2.3), (70, 32, 2.9), (92, 8, 3.6), (118, 31, 2.1), (140, 5, 2.6), (163, 33, 3.4),
        (186, 7, 2.2), (207, 30, 4.2), (228, 6, 2.9), (250, 32, 2.3), (268, 9, 4.4), (286, 31, 2.6),
        (300, 5, 2.1), (314, 33, 3.6), (330, 8, 2.9), (347, 29, 2.3), (356, 15, 2.0), (58, 20, 1.8),
    };

    /// <summary>
    /// All element properties below are get-only and set once in the constructor, so callers change
    /// their contents but cannot swap the elements themselves.
    /// </summary>
    public Canvas Outer { get; }
    public Canvas Halo { get; }
    public Border Glow { get; }
    public Border Ring { get; }
    public Grid BgCopy { get; }
    public Border BgFill { get; }
    public Border BgTint { get; }
    public Canvas Inner { get; }
    public Border InnerTint { get; }
    public Ellipse Aurora1 { get; }
    public Ellipse Aurora2 { get; }
    public Path WaveBack { get; }
    public Path WaveFront { get; }
    public Path WaveCrest { get; }
    public Canvas Bolt { get; }
    public Path BoltGlow { get; }
    public Path BoltCore { get; }
    public Path TwigGlow { get; }
    public Path TwigCore { get; }
    public Canvas Marquee { get; }
    public Ellipse[] Bulbs { get; }
    public Canvas Sparkle { get; }
    public Path[] Stars { get; }
    public Canvas Heart { get; }
    public Path HeartGlow { get; }
    public Path HeartLine { get; }
    /// <summary>
    /// HeartPen is the last child of Heart, so it draws above both lines.
    /// </summary>
    public Ellipse HeartPen { get; } // 心跳线尖端的圆点

    // ---- 音乐能量带部件 ----

    public Canvas Top { get; }
    public Border Tube { get; }
    /// <summary>两条能量带，每条一条模糊光晕加 <see cref="BandSteps"/> 段线。</summary>
    public Canvas[] Bands { get; }
    public Path[] BandGlows { get; }
    /// <summary>
    /// Indexed as [band][step], two rows of BandSteps each, matching the child order inside each
    /// band canvas.
    /// </summary>
    public Path[][] BandSegments { get; }

    // ---- 收起指示器（横排，垂直居中）----
    public StackPanel Indicator { get; }
    public StackPanel Eq { get; }
    /// <summary>
    /// Bars and Cells are filled in display order, so index 0 is the leftmost element.
    /// </summary>
    public Rectangle[] Bars { get; }                               // 四根竖条，高 14px（底对齐）
    public StackPanel Vu { get; }
    public Rectangle[] Cells { get; } // 八格电平，每格 3×10
    public Ellipse Dot { get; }

    /// <summary>曲名与艺人文本，由外部设置。</summary>
    public TextBlock? Title { get; set; }
    /// <summary>
    /// Title and Artist are not created or added to any tree here and stay null until assigned.
    /// </summary>
    public TextBlock? Artist { get; set; }
}
