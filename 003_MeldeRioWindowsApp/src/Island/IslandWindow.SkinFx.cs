/*
 * Draws a frosted glass layer under the island's card fills, builds and animates a skin's
 * decorative elements, and styles the garden snapshot button. UpdateGlass walks the current view's
 * visual tree through CollectCards, which collects every element painted with the shared
 * _glassFill brush. It turns those rectangles into one frozen clip on _glass and rebuilds the clip
 * only when the list changes. SkinFxElement and Star give each element a render transform of a
 * scale followed by a translate, which is the layout Parts relies on. SetSkinMotion resets every
 * element, then either starts looping per-element animations or runs a timer whose ticks call
 * Burst and Sweep.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;





namespace MeldeRio.Windows.App.Island {
internal sealed partial class IslandWindow: Window, INoteHost, IDropHost, IReceivedHost
{
        // ---- Backdrop frost ----

        // Union of every card-fill element, clipped to its rounded outline and drawn once under its own
        // pane. Hidden while no skin is set, the view has no anchor or the shell is still resizing.
        private void UpdateGlass()
        {
            // The flag is cleared before any early return, so every exit leaves no pass marked as
            // pending.
            _glassQueued = false;
            if (_skin == null || _view is not IslandView view || AnchorFor(view) == default)
            {
                _glass.Visibility = Visibility.Collapsed;
                return;
            }
            // Switching to another view or tab hides the layer, so the fade-in below runs again
            // instead of the old clip showing over the new content.
            if (_glassFor != (view, _tab))
            {
                _glassFor = (view, _tab);
                _glass.Visibility = Visibility.Collapsed;
            }
            // While the shell is still more than half a pixel from _shellTarget (for example 300
            // wide against a target of 320), card positions are still moving, so the layer stays
            // hidden and nothing is collected.
            if (Math.Abs(Shell.ActualWidth - _shellTarget.Item1) > 0.5 || Math.Abs(Shell.ActualHeight - _shellTarget.Item2) > 0.5)
            {
                _glass.Visibility = Visibility.Collapsed;
                return;
            }
            var cards = new List<(Rect, double)>();
            var content = _views[view];
            // The walk starts at the view's content, with that content's offset as the origin, and
            // with the layer's full size as the visible area.
            CollectCards(content, content, VisualTreeHelper.GetOffset(content), new Rect(0, 0, _glass.Width, _glass.Height), cards);
            // Only a change from hidden to visible starts the 200 ms fade. With Motion disabled,
            // passing null clears any running opacity animation, so the layer shows at once.
            if (_glass.Visibility != Visibility.Visible)
            {
                _glass.Visibility = Visibility.Visible;
                _glass.BeginAnimation(OpacityProperty, Motion.Enabled ? Motion.FromTo(0, 1, 200, Motion.EaseOut, 0) : null);
            }
            // Lists of tuples compare element by element, so an unchanged layout skips rebuilding
            // and refreezing the clip.
            if (cards.SequenceEqual(_glassCards))
                return;
            _glassCards = cards;
            // Each card becomes a rounded rectangle with one radius for all its corners, and the
            // group is frozen before it is assigned as the clip.
            var clip = new GeometryGroup();
            foreach (var (rect, radius) in cards)
                clip.Children.Add(new RectangleGeometry(rect, radius, radius));
            clip.Freeze();
            _glass.Clip = clip;
        }

        /// <summary>Every card-fill element's outline in the layer's own space: each contributor's box
        /// brought to the root via TransformToAncestor and shifted by the walk's origin offset, cut to
        /// the visible area of any enclosing scroll viewport.</summary>
        private void CollectCards(DependencyObject node, Visual root, Vector origin, Rect visible, List<(Rect, double)> into)
        {
            // Invisible subtrees are skipped whole, and so is everything below a viewport that has
            // already narrowed the visible area to nothing.
            if (node is UIElement uel && !uel.IsVisible || visible.IsEmpty)
                return;
            // The card test is reference identity with the shared _glassFill brush, so a different
            // brush of the same color does not count.
            var isCard = node is Border b ? ReferenceEquals(b.Background, _glassFill)
                : node is Panel p && ReferenceEquals(p.Background, _glassFill);
            // ScrollContentPresenter also enters here, but only to narrow the visible area, never
            // to add an outline.
            if (node is FrameworkElement fe && (isCard || fe is ScrollContentPresenter))
            {
                if (fe.ActualWidth > 0 && fe.ActualHeight > 0)
                {
                    Rect outline;
                    try
                    {
                        // The RenderSize rect at the element's own origin is its box, and
                        // TransformBounds gives its axis-aligned bounds in root's space. If the
                        // element is detached, the InvalidOperationException drops it together
                        // with its whole subtree.
                        outline = fe.TransformToAncestor(root).TransformBounds(new Rect(fe.RenderSize));
                        outline.Offset(origin);
                    }
                    catch (InvalidOperationException) { return; } /* detached */
                    if (fe is ScrollContentPresenter)
                        // A viewport clip: everything below it only counts where it is scrolled into view.
                        visible.Intersect(outline);
                    else
                    {
                        // The top-left corner radius is used for every corner, and panels get
                        // square corners.
                        double radius = fe is Border br ? br.CornerRadius.TopLeft : 0;
                        var part = Rect.Intersect(outline, visible);
                        if (!part.IsEmpty)
                            into.Add((part, radius));
                    }
                }
            }
            // Children are visited after their parent, so a card nested inside another card adds
            // its own outline as well.
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(node); i++)
                CollectCards(VisualTreeHelper.GetChild(node, i), root, origin, visible, into);
        }

        /// <summary>Builds one decorative element of a skin: a soft mote, a glint, a glow, a cloud,
        /// or a star for any other kind.</summary>
        private static FrameworkElement SkinFxElement(SkinFx fx)
        {
            var color = fx.Color;
            // Alpha keeps the color's R, G and B and replaces its alpha. For example, 0.45 becomes
            // byte 115, since 255 × 0.45 = 114.75 rounds up.
            Color Alpha(double a) => Color.FromArgb((byte)Math.Round(255 * a), color.R, color.G, color.B);
            FrameworkElement element;
            switch (fx.Kind)
            {
                case SkinFxKind.Mote:
                    // The mote is three sizes across. Its gradient is white at the center, full
                    // color by 14 %, 45 % alpha at 30 % and transparent at the edge.
                    element = new Ellipse
                    {
                        Width = fx.Size * 3, Height = fx.Size * 3,
                        // White core, a tight colored ring, airy outer falloff.
                        Fill = Frozen(new RadialGradientBrush(new GradientStopCollection { new GradientStop(Colors.White, 0), new GradientStop(color, 0.14), new GradientStop(Alpha(0.45), 0.30), new GradientStop(Alpha(0), 1) }))
                    };
                    break;
                case SkinFxKind.Glint:
                {
                    // The glint is a 2 px bar fx.Size long. Its gradient at angle 0 runs left to
                    // right and is solid only at the middle.
                    var glint = new Rectangle { Width = fx.Size, Height = 2, RadiusX = 1, RadiusY = 1 };
                    glint.Fill = Frozen(new LinearGradientBrush(new GradientStopCollection { new GradientStop(Alpha(0), 0), new GradientStop(color, 0.5), new GradientStop(Alpha(0), 1) }, 0));
                    element = glint;
                    break;
                }
                case SkinFxKind.Glow:
                {
                    var glow = new Ellipse { Width = fx.Size * 2, Height = fx.Size * 2 };
                    // The glow's diameter is twice the size, and it is fully clear beyond 68 % of
                    // the radius.
                    glow.Fill = Frozen(new RadialGradientBrush(new GradientStopCollection { new GradientStop(Alpha(0.7), 0), new GradientStop(Alpha(0), 0.68) }));
                    element = glow;
                    break;
                }
                case SkinFxKind.Cloud:
                {
                    var cloud = new Ellipse { Width = fx.Size, Height = fx.Size * 0.32 };
                    // Clouds ignore fx.Color and use a translucent white center fading out. With a
                    // size of 50 the cloud measures 50 by 16.
                    cloud.Fill = Frozen(new RadialGradientBrush(Color.FromArgb(107, 255, 255, 255), Color.FromArgb(0, 255, 255, 255)));
                    element = cloud;
                    break;
                }
                default:
                    element = Star(fx.Size, color);
                    break;
            }
            // Decorations are not hit-testable, so they never take mouse input.
            element.IsHitTestVisible = false;
            element.RenderTransformOrigin = new Point(0.5, 0.5); // transform-relative: centered
            // Parts casts Children[0] and Children[1] back to these two types, so changing the
            // order or count here breaks every animation.
            element.RenderTransform = new TransformGroup { Children = { new ScaleTransform(), new TranslateTransform() } };
            return element;
        }

        /// <summary>A star: two 1 px beams crossing in a grid, faded outward by a radial opacity mask,
        /// with a small white spark at the junction.</summary>
        private static FrameworkElement Star(double size, Color color)
        {
            var beam = Frozen(new SolidColorBrush(color));
            // The mask keeps the beams at full strength out to 20 % of the radius and fades them
            // to nothing by 70 %, so the tips vanish before the grid edge.
            var star = new Grid { Width = size, Height = size, OpacityMask = Frozen(new RadialGradientBrush(new GradientStopCollection { new GradientStop(Colors.Black, 0.2), new GradientStop(Colors.Transparent, 0.7) })) };
            // Without a width, the 1 px bar stretches across the grid; the next bar does the same
            // vertically.
            star.Children.Add(new Rectangle { Height = 1, Fill = beam, VerticalAlignment = VerticalAlignment.Center });
            star.Children.Add(new Rectangle { Width = 1, Fill = beam, HorizontalAlignment = HorizontalAlignment.Center });
            // The spark at the junction.
            star.Children.Add(new Ellipse { Width = size * 0.18, Height = size * 0.18, Fill = Brushes.White });
            return star;
        }

        // The chosen style's motion: every element's animations are cleared and its resting state set
        // before the new motion starts.
        private void SetSkinMotion(SkinMotion motion)
        {
            // Calling again with the same motion returns early, so running animations are not
            // restarted.
            if (motion == _skinMotion)
                return;
            _skinMotion = motion;
            _skinTimer?.Stop();
            // The animation must be cleared with null before the local value is set, because an
            // animated value overrides a local one.
            _sweep.BeginAnimation(OpacityProperty, null);
            _sweep.Opacity = 0;
            foreach (var (fx, element) in _skinFx)
            {
                var (scale, move) = Parts(element);
                element.BeginAnimation(OpacityProperty, null);
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                move.BeginAnimation(TranslateTransform.XProperty, null);
                move.BeginAnimation(TranslateTransform.YProperty, null);
                scale.ScaleX = scale.ScaleY = 1;
                move.X = move.Y = 0;
                // Panel shows every element; any other motion only the front layer.
                element.Visibility = motion == SkinMotion.Panel || motion != default && fx.Layer == 1
                    ? Visibility.Visible : Visibility.Collapsed;
                // Panel starts every element at 0 because Continuous animates it in. In Pill,
                // glints and glows rest at 0.5 and stars at 0.4, while motes and clouds stay at 0
                // until a burst. Other motions rest stars and clouds at 0.7, glows at 0.5 and the
                // rest at 0.45.
                element.Opacity = motion == SkinMotion.Panel ? 0
                                : motion == SkinMotion.Pill ? (fx.Kind is SkinFxKind.Glint or SkinFxKind.Glow ? 0.5 : fx.Kind == SkinFxKind.Star ? 0.4 : 0)
                                : fx.Kind is SkinFxKind.Star or SkinFxKind.Cloud ? 0.7 : fx.Kind == SkinFxKind.Glow ? 0.5 : 0.45;
                if (motion == SkinMotion.Panel)
                {
                    // The panel loops each element's own motion.
                    Continuous(fx, element);
                }
            }
            // The timer is created once and reused, and the tick count resets so the modulo
            // schedule starts fresh. Any other motion leaves the timer stopped.
            if (motion == SkinMotion.Pill || motion == SkinMotion.Panel)
            {
                _skinTicks = 0;
                // Pill bursts right away instead of waiting for the fifth tick.
                _skinTimer ??= new DispatcherTimer(SkinTick, DispatcherPriority.Background, OnSkinTick, Dispatcher);
                _skinTimer.Start();
                if (motion == SkinMotion.Pill)
                    Burst();
            }
        }
        private static (ScaleTransform, TranslateTransform) Parts(FrameworkElement element)
        {
            var group = (TransformGroup)element.RenderTransform;
            return ((ScaleTransform)group.Children[0], (TranslateTransform)group.Children[1]);
        }
        // The pill bursts every fifth tick and sweeps on every sixth, unless the skin is resting.
        private void OnSkinTick(object sender, EventArgs e)
        {
            // The count advances even on resting ticks. After a reset, Pill sweeps on ticks 1, 7
            // and 13 and bursts on 5, 10 and 15.
            _skinTicks++;
            if (_skinMotion == SkinMotion.Pill)
            {
                if (SkinResting())
                    return;
                if (_skinTicks % 5 == 0)
                    Burst();
                if (_skinTicks % 6 == 1)
                    Sweep();
            }
            else
            {
                // The continuous frame: one passing glint every fifth tick.
                if (_skinTicks % 5 == 0)
                    Sweep();
            }
        }
        /// <summary>
        /// The skin rests while another effect runs, fullscreen suppresses it, a recording is in
        /// any phase, the user has been idle past SkinIdleStop, or energy saving is on. Only Pill
        /// checks this.
        /// </summary>
        private bool SkinResting() => _fxRunning || _suppressedByFullscreen || _recordingPhase != RecordingPhase.None
            || Friends.FriendsController.IdleTime() > SkinIdleStop || EnergySaverOn();
        private static bool EnergySaverOn()
        {
            /* The power status may be unavailable to this process; then energy saving counts as off. */
            try { return global::Windows.System.Power.PowerManager.EnergySaverStatus
                       == global::Windows.System.Power.EnergySaverStatus.On; }
            catch (Exception ex) when (ex is InvalidOperationException or System.Runtime.InteropServices.COMException or UnauthorizedAccessException) { return false; }
        }
        private void Burst()
        {
            foreach (var (fx, element) in _skinFx)
            {
                if (fx.Layer != 1)
                    continue; // only the front layer bursts
                var (scale, move) = Parts(element);
                // Burst uses a quarter of the element's delay, so a delay of 2 starts at 0.5 s.
                // Each burst lasts 3 s.
                var delay = TimeSpan.FromSeconds(fx.Delay * 0.25);
                if (fx.Kind == SkinFxKind.Star)
                {
                    // The star peaks at 40 %, which is 1.2 s in, at full opacity and 1.15 scale.
                    // One timeline drives both scale axes.
                    element.BeginAnimation(OpacityProperty, Keys(delay, 3, (0, 0.4), (0.4, 1.0), (1, 0.4)));
                    var animation = Keys(delay, 3, (0, 0.8), (0.4, 1.15), (1, 0.8));
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, animation);
                    scale.BeginAnimation(ScaleTransform.ScaleYProperty, animation);
                }
                else if (fx.Kind == SkinFxKind.Mote)
                {
                    // The mote reaches 0.9 at 0.6 s and fades out by 3 s while rising 9 px, since
                    // negative Y is up.
                    element.BeginAnimation(OpacityProperty, Keys(delay, 3, (0, 0), (0.2, 0.9), (1, 0)));
                    move.BeginAnimation(TranslateTransform.YProperty, Keys(delay, 3, (0, 0), (1, -9)));
                }
            }
        }
        /// <summary>One pass of the shine from left to right, when the skin has one; positions are
        /// recomputed per pass.</summary>
        private void Sweep()
        {
            if (_skin == null || !_skin.Sweep)
                return;
            // A 34 px bar gives right = 100, so X runs from -47.6 to 134. The bar starts and ends
            // wholly outside 0 to 100.
            var right = _sweep.Width / 0.34;
            var move = (TranslateTransform)((TransformGroup)_sweep.RenderTransform).Children[1];
            move.BeginAnimation(TranslateTransform.XProperty, Fps(new DoubleAnimation(-_sweep.Width * 1.4, right + _sweep.Width, TimeSpan.FromMilliseconds(900)) { EasingFunction = Motion.EaseOut }));
            // Shown at once, held, faded out over the last 10 %.
            _sweep.BeginAnimation(OpacityProperty, Keys(TimeSpan.Zero, 0.9, (0, 1.0), (0.9, 1.0), (1, 0)));
        }
        /// <summary>One element's constant motion, from its own seconds and delay.</summary>
        private static void Continuous(SkinFx fx, FrameworkElement element)
        {
            var (scale, move) = Parts(element);
            // Unlike Burst, the full delay is used here.
            var begin = TimeSpan.FromSeconds(fx.Delay);
            DoubleAnimation Loop(double from, double to, double seconds) => LoopAnimation(from, to, seconds, begin);
            switch (fx.Kind)
            {
                case SkinFxKind.Mote:
                {
                    // Each repeat restarts the mote at opacity 0 and Y 0, then rises 16 px. The
                    // frame rate is capped at LoopFps.
                    var fade = Fps(Keys(begin, fx.Seconds, (0, 0), (0.2, 0.9), (1, 0)), LoopFps);
                    fade.RepeatBehavior = RepeatBehavior.Forever;
                    element.BeginAnimation(OpacityProperty, fade);
                    var rise = Fps(Keys(begin, fx.Seconds, (0, 0), (1, -16)), LoopFps);
                    rise.RepeatBehavior = RepeatBehavior.Forever;
                    move.BeginAnimation(TranslateTransform.YProperty, rise);
                    break;
                }
                case SkinFxKind.Star:
                    element.BeginAnimation(OpacityProperty, Loop(0.35, 1, fx.Seconds));
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, Loop(0.75, 1.15, fx.Seconds));
                    scale.BeginAnimation(ScaleTransform.ScaleYProperty, Loop(0.75, 1.15, fx.Seconds));
                    break;
                case SkinFxKind.Glint:
                    element.BeginAnimation(OpacityProperty, Loop(0.1, 0.85, fx.Seconds));
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, Loop(0.6, 1.1, fx.Seconds));
                    break;
                case SkinFxKind.Glow:
                    // Glow ignores fx.Seconds and uses a fixed 6 s period.
                    element.BeginAnimation(OpacityProperty, Loop(0.35, 0.7, 6));
                    scale.BeginAnimation(ScaleTransform.ScaleXProperty, Loop(0.94, 1.06, 6));
                    scale.BeginAnimation(ScaleTransform.ScaleYProperty, Loop(0.94, 1.06, 6));
                    break;
                case SkinFxKind.Cloud: // a slow drift
                    // The fixed 0.7 replaces the 0 that Panel set in SetSkinMotion.
                    element.Opacity = 0.7;
                    move.BeginAnimation(TranslateTransform.XProperty, Loop(0, 18, fx.Seconds));
                    break;
            }
        }

        private static DoubleAnimationUsingKeyFrames Keys(TimeSpan begin, double seconds, params (double Time, double Value)[] keys)
        {
            // Key times are fractions of the duration, so 0.4 means 40 %. Each frame uses Sine
            // easing.
            var animation = new DoubleAnimationUsingKeyFrames { BeginTime = begin, Duration = TimeSpan.FromSeconds(seconds) };
            foreach (var (time, value) in keys)
                animation.KeyFrames.Add(new EasingDoubleKeyFrame(value, KeyTime.FromPercent(time), Sine));
            return Fps(animation);
        }

        private static T Fps<T>(T timeline, int fps = 30) where T : Timeline
        {
            // This caps how often WPF recomputes the timeline, 30 times a second by default.
            Timeline.SetDesiredFrameRate(timeline, fps);
            return timeline;
        }

        private static T Frozen<T>(T freezable) where T : Freezable
        {
            // Frozen brushes cannot change and can be shared by many elements.
            freezable.Freeze();
            return freezable;
        }

        /// <summary>
        /// When visiting, a snapshot needs the visit view to be shown. Otherwise it needs a garden
        /// that is set up, and a null garden gives false.
        /// </summary>
        private bool CanSnapshot => Visiting
            ? CurrentVisitView() == VisitView.Shown
            : _garden?.Data.SetUp ?? false;

        private void FillSnapshot()
        {
            GardenSnapshotButton.Visibility = Visible(CanSnapshot);
            var name = Visiting
                ? Strings.Format(Strings.Snap_Theirs, Strings.Format(Strings.Visit_Title, VisitFirstName))
                : Strings.Snap_Mine;
            GardenSnapshotButton.ToolTip = Strings.Snap_Tooltip;
            GardenSnapshotTipText.Text = Strings.Snap_Tip;
            GardenSnapshotSave.Content = Strings.Snap_Save;
            // The accessible name becomes the copied text only while a shot exists and is marked
            // copied.
            AutomationProperties.SetName(GardenSnapshotButton, _gardenShot.HasValue && _gardenShotCopied ? Strings.Snap_Copied : name);
            PaintSnapshotButton();
        }

        private void PaintSnapshotButton()
        {
            var copied = _gardenShot.HasValue && _gardenShotCopied;
            var hover = GardenSnapshotButton.IsMouseOver;
            // The copied state takes priority over hover, and hover over the plain day background.
            GardenSnapshotButton.Background = copied ? SnapDone : hover ? SnapDayHover : SnapDay;
            GardenSnapshotIcon.Stroke = copied ? SnapWhite : SnapInk;
            // FindResource throws if neither key resolves.
            GardenSnapshotIcon.Data = (Geometry)FindResource(copied ? "SnapCheckIcon" : "SnapCameraIcon");
            GardenSnapshotIcon.StrokeThickness = copied ? 3 : 2.1;
            GardenSnapshotIcon.Width = GardenSnapshotIcon.Height = copied ? 14 : 15;
            // The tip shows only while hovering and not in the copied state.
            GardenSnapshotTip.Visibility = Visible(hover && !copied);
        }
    }
}
