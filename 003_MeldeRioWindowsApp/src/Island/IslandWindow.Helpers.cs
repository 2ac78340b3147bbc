using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;

namespace MeldeRio.Windows.App.Island;

/// <summary>Small helpers and fixed sizes every piece of the island uses.</summary>
internal sealed partial class IslandWindow
{
    // ── Sizes and timings ──
    private const double ZoneGap = 12;
    private const double PillTop = 8;
    private const double FoldMs = 220;
    private const double MorphMs = 420;
    private const double NotchHeight = 32;
    private const double NotchCompactScale = 1.15;
    private const double NotchPillWidth = 220;
    private const double LyricRow = 32;
    private const double ShotWidth = 660;
    private const double ShotDpi = 192;
    private const double SnapDistance = 24;
    private const double GardenBarWidth = 206;
    private const double ScrolledZoneWidth = 104;
    private const double FiveZonesWidth = 640;
    private const double DropStripHeight = 320;
    private const double TooLongDropHeight = 254;
    private const double UsageExtraHeight = 56;
    private const double NowFriendsExtraHeight = 44;
    private const double NotePicturesExtra = 96;
    private const double MusicFxEnterDelay = 0.35;
    private const int LoopFps = 20;
    private const long StripSwitchMs = 180;
    private const double SendRingDash = 44;
    private const int CommentMax = 200;
    private const int CommentCountFrom = 180;
    private const char Space = ' ';
    private const char Separator = '|';
    private const string Field = ":";
    private const char GaugeSeparator = ',';

    private static Visibility Visible(bool on) => on ? Visibility.Visible : Visibility.Collapsed;

    /// <summary>A stopped timer on this window's dispatcher whose tick runs <paramref name="tick"/>.</summary>
    private DispatcherTimer Timer(TimeSpan interval, Action tick)
    {
        var timer = new DispatcherTimer(DispatcherPriority.Normal, Dispatcher) { Interval = interval };
        timer.Tick += (_, _) => tick();
        return timer;
    }

    /// <summary>The theme resource key of a named brush.</summary>
    private static string BrushKey(string name) => name + "Brush";

    private static SolidColorBrush Frozen(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    private static SolidColorBrush Frozen(byte r, byte g, byte b, byte a) => Frozen(Color.FromArgb(a, r, g, b));

    private static Brush FrozenGradient(Color from, Color to)
    {
        var brush = new LinearGradientBrush(from, to, 90);
        brush.Freeze();
        return brush;
    }

    /// <summary>A path outline thickened to a filled shape of the given stroke width.</summary>
    private static Geometry Widen(string data, double width)
    {
        var widened = Geometry.Parse(data).GetWidenedPathGeometry(new Pen(Brushes.Black, width)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round,
        });
        widened.Freeze();
        return widened;
    }

    /// <summary>Raises a bookmark target card a little while a drag is over it, and lets it back down.</summary>
    private static void Lift(FrameworkElement? element, bool up)
    {
        if (element is null) return;
        if (element.RenderTransform is not TranslateTransform shift)
            element.RenderTransform = shift = new TranslateTransform();
        shift.BeginAnimation(TranslateTransform.YProperty, Motion.Enabled ? Motion.To(up ? -4 : 0, 160) : null);
        if (!Motion.Enabled) shift.Y = up ? -4 : 0;
    }

    /// <summary>The loading dots of a panel breathe while it loads and rest when it stops.</summary>
    private static void Pulse(StackPanel loading, bool on)
    {
        if (!on || !Motion.Enabled)
        {
            loading.BeginAnimation(UIElement.OpacityProperty, null);
            loading.Opacity = 1;
            return;
        }
        loading.BeginAnimation(UIElement.OpacityProperty, new DoubleAnimation(1, 0.35, TimeSpan.FromMilliseconds(700))
        {
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever,
        });
    }

    /// <summary>A burst of confetti pieces from the top centre of the shell, cleared when they land.</summary>
    private void Confetti_Burst()
    {
        if (!Motion.Enabled) return;
        Confetti.Children.Clear();
        var random = new Random();
        var origin = new Point(Stage.ActualWidth / 2, Shell.Margin.Top + Shell.ActualHeight / 2);
        for (var i = 0; i < 24; i++)
        {
            var piece = new System.Windows.Shapes.Rectangle
            {
                Width = 4,
                Height = 7,
                RadiusX = 1,
                RadiusY = 1,
                Fill = Frozen(ConfettiColors[i % ConfettiColors.Length]),
            };
            var move = new TranslateTransform();
            var turn = new RotateTransform(random.Next(360));
            var transform = new TransformGroup();
            transform.Children.Add(turn);
            transform.Children.Add(move);
            piece.RenderTransform = transform;
            Canvas.SetLeft(piece, origin.X);
            Canvas.SetTop(piece, origin.Y);
            Confetti.Children.Add(piece);
            var angle = random.NextDouble() * Math.PI * 2;
            var reach = 30 + random.NextDouble() * 50;
            var span = TimeSpan.FromMilliseconds(700 + random.Next(300));
            move.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(0, Math.Cos(angle) * reach, span) { EasingFunction = Motion.EaseOut });
            move.BeginAnimation(TranslateTransform.YProperty, new DoubleAnimation(0, Math.Sin(angle) * reach + 24, span) { EasingFunction = Motion.EaseOut });
            turn.BeginAnimation(RotateTransform.AngleProperty, new DoubleAnimation(turn.Angle, turn.Angle + 360, span));
            var fade = new DoubleAnimation(1, 0, span);
            if (i == 0) fade.Completed += (_, _) => Confetti.Children.Clear();
            piece.BeginAnimation(OpacityProperty, fade);
        }
    }

    /// <summary>The brush keys of the comments column (blue buttons, amber limit).</summary>
    private static class CommentBrush
    {
        public const string Amber = nameof(Amber);
        public const string BlueBorderSoft = nameof(BlueBorderSoft);
        public const string BlueHover = nameof(BlueHover);
        public const string BluePressed = nameof(BluePressed);
        public const string BlueSoft = nameof(BlueSoft);
        public const string BlueSoftText = nameof(BlueSoftText);
        public const string BlueText = nameof(BlueText);
        public const string BlueTextOnSoft = nameof(BlueTextOnSoft);
    }
}
