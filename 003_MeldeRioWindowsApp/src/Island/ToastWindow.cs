/*
 * Shows a short, non-activating, click-through message bubble pinned to the pet's position, then
 * lets it slide and fade away by itself. Pop sets the text and shows the window if needed. It
 * measures the window and moves it so it is centred on the pet horizontally and its top matches
 * the pet's top. It animates the card in only when the card was not fully visible, and restarts
 * the hold timer. When the timer fires, Leave slides the card up and fades it out. The window is
 * hidden only if no newer Pop restarted the timer during the fade, so the timer's enabled state is
 * what connects the two paths.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using System.Windows.Threading;

namespace MeldeRio.Windows.App.Island
{
    /// <summary>
    /// 在灵动岛宠物处弹出的轻提示。
    /// <para>
    /// 提示框是悬浮在桌面上、不抢焦点、不接收鼠标的工具窗口：<c>WindowStyle=None</c> + 分层透明、<c>Topmost</c>、
    /// <c>ShowInTaskbar=false</c>、<c>ShowActivated=false</c>，窗口句柄建好后再套
    /// <see cref="OverlayNative.MakeOverlay"/>。否则一弹出，焦点就会被偷走。
    /// </para>
    /// <para>
    /// 定位沿用 <see cref="PetAnchor"/> 公开的 <see cref="PetAnchor.Bounds"/>：水平居中对齐宠物，
    /// 上沿与宠物区域的上沿对齐。
    /// </para>
    /// <para>
    /// 提示框使用系统资源画笔（背景/前景/强调色），换主题时随资源自动刷新。
    /// </para>
    /// </summary>
    sealed class ToastWindow : Window
    {
        /// <summary>
        /// The hold time counts from the most recent Pop. Entering takes longer than leaving, 320
        /// ms against 220 ms.
        /// </summary>
        static readonly TimeSpan HoldFor = TimeSpan.FromSeconds(3);
        static readonly Duration InFor = TimeSpan.FromMilliseconds(320);
        static readonly Duration OutFor = TimeSpan.FromMilliseconds(220);

        /// <summary>宠物与提示框之间的间距。</summary>
        const double Gap = 8;

        /// <summary>
        /// 四周的阴影留白：投影需要这块空间才不会被窗口矩形裁成方边。
        /// </summary>
        const double ShadowRoom = 14;

        /// <summary>
        /// This is a delegate rather than a captured value, so each Pop reads the pet's current
        /// bounds.
        /// </summary>
        readonly Func<PetAnchor> _anchor;

        readonly Border _card;
        readonly TextBlock _text;
        readonly DispatcherTimer _hold;
        readonly TranslateTransform _slide = new();

        public ToastWindow(Func<PetAnchor> anchor)
        {
            _anchor = anchor;

            // ---- 窗口起手式：悬浮工具窗，绝不能激活 ----
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            Topmost = true;
            ShowInTaskbar = false;
            ShowActivated = false;
            ResizeMode = ResizeMode.NoResize;
            // The window takes the size of the card plus its margins, so the frame height used in
            // Pop follows the message length.
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.Manual;
            // Together with the overlay styling, this keeps the bubble from ever catching the
            // mouse.
            IsHitTestVisible = false;

            var icon = new Path
            {
                Data = Icons.Get("bubbles"),
                Width = 15,
                Height = 15,
                Stretch = Stretch.Uniform,
                Margin = new Thickness(0, 0, 9, 0),
                VerticalAlignment = VerticalAlignment.Center
            };
            icon.SetResourceReference(Shape.FillProperty, CoreUi.Accent.Key("Teal"));

            _text = new TextBlock
            {
                TextWrapping = TextWrapping.Wrap,
                MaxWidth = 320,
                FontSize = 12.5,
                VerticalAlignment = VerticalAlignment.Center
            };
            _text.SetResourceReference(TextBlock.ForegroundProperty, CoreUi.Text.Key("Primary"));

            _card = new Border
            {
                CornerRadius = new CornerRadius(ShadowRoom),
                Padding = new Thickness(ShadowRoom, 10, 16, 10),
                Margin = new Thickness(ShadowRoom, 8, ShadowRoom, ShadowRoom),
                Effect = new DropShadowEffect
                {
                    BlurRadius = 12,
                    ShadowDepth = 2,
                    Opacity = 0.30
                },
                RenderTransform = _slide,
                Child = new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Children = { icon, _text }
                }
            };
            _card.SetResourceReference(Border.BackgroundProperty, CoreUi.Surface.Key("Overlay"));
            Content = _card;

            // 计时器挂在窗口自己的 Dispatcher 上，回调在窗口线程执行，可以直接 Hide()。
            (_hold = new DispatcherTimer(
                DispatcherPriority.Normal, Dispatcher) { Interval = HoldFor }).Tick += (_, _) =>
                {
                    // The timer is stopped before Leave so that IsEnabled is false when the fade
                    // completes. A Pop that arrives during the fade starts the timer again and
                    // cancels the Hide.
                    _hold.Stop();
                    Leave();
                };

            SourceInitialized += (_, _) =>
            {
                // The handle exists only once SourceInitialized fires, so the overlay styling
                // cannot be applied in the constructor body.
                OverlayNative.MakeOverlay(new WindowInteropHelper(this).Handle, true, false);
            };
        }

        /// <summary>弹出一条提示，自动按宠物本体的实际位置定位。</summary>
        public void Pop(string message)
        {
            // A card that is still fading out or fading in counts as hidden. Its entrance
            // animation is replayed from the top instead of the card just having its text swapped.
            var wasHidden = !IsVisible || _card.Opacity < 1;
            _text.Text = message;

            if (!IsVisible)
            {
                // Opacity is set to 0 before Show so the card does not flash at full opacity
                // before the fade-in begins.
                _card.Opacity = 0;
                Show();
            }

            // Show() 之后再量，保证框的实际尺寸拿得准。
            UpdateLayout();
            nint h = OverlayNative.Handle(this);
            Rect anchor = _anchor().Bounds;
            // If the size cannot be read, the window stays where it was. Example: anchor Left 100,
            // Width 60, Top 0 and a frame height of 80 give a centre of (130, 40), which puts the
            // frame's top at 0.
            if (OverlayNative.TryGetSize(h, out Size frame))
            {
                OverlayNative.CenterOn(h, new Point(
                    anchor.Left + anchor.Width / 2,
                    anchor.Top + frame.Height / 2), true);
            }

            if (wasHidden)
            {
                var ease = new CubicEase { EasingMode = EasingMode.EaseOut };
                // The card drops from SlideFrom pixels above its rest position. A 40 px tall card
                // starts 48 px higher.
                _slide.BeginAnimation(TranslateTransform.YProperty,
                    new DoubleAnimation(-SlideFrom, 0, InFor) { EasingFunction = ease });
                _card.BeginAnimation(OpacityProperty,
                    new DoubleAnimation(1, InFor) { EasingFunction = ease });
            }

            // Stop followed by Start resets the countdown, so a burst of messages keeps the bubble
            // up for 3 s after the last one.
            _hold.Stop();
            _hold.Start();
        }

        /// <summary>
        /// This is recomputed on each use from the current layout height, so the distance matches
        /// the text that is shown now.
        /// </summary>
        double SlideFrom => _card.ActualHeight + 8;

        void Leave()
        {
            var ease = new CubicEase { EasingMode = EasingMode.EaseIn };
            // With only a target value, the slide and the fade start from wherever the current
            // values are, including partway through an entrance.
            _slide.BeginAnimation(TranslateTransform.YProperty,
                new DoubleAnimation(-SlideFrom, OutFor) { EasingFunction = ease });
            var fade = new DoubleAnimation(0, OutFor) { EasingFunction = ease };
            fade.Completed += (_, _) =>
            {
                // 淡出期间又来了新提示：不收回去，让 Pop() 重新把它拎出来。
                if (!_hold.IsEnabled) Hide();
            };
            _card.BeginAnimation(OpacityProperty, fade);
        }
    }
}
