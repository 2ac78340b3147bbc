/*
 * Drives the island window's visual motion: it labels views, swaps between view elements with a
 * staggered fade, scale and blur entrance, centres and clips content inside the shell, morphs the
 * shell's size and corner radius, and starts per-view flourishes such as tick draws, pops, a pet
 * hop, sleeping z's and a pulsing needs badge. Each animated path checks Motion.Enabled. When
 * motion is off, it clears running animations and writes the final values directly. MorphTo
 * records its goal in _shellTarget so near-identical morphs are skipped. A radius change re-runs
 * ear placement, clipping and skin placement.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.Core.Island;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    /// <summary>
    /// Several views share one label: every send-flow view maps to the send label, and permission
    /// and question both map to the approval label. Any view not listed falls back to the rest
    /// label.
    /// </summary>
    private static string ViewName(IslandView view) => view switch
    {
        IslandView.Bar or IslandView.Rest => Strings.Island_View_Rest,
        IslandView.Working => Strings.Island_State_Working,
        IslandView.Needs => Strings.Island_State_NeedsInput,
        IslandView.Done => Strings.Island_State_Done,
        IslandView.Music => Strings.Island_View_Music,
        IslandView.Expanded => Strings.Island_View_Expanded,
        IslandView.Note => Strings.Island_Tab_Notes,
        IslandView.Permission or IslandView.Question => Strings.Island_State_NeedsApproval,
        IslandView.RecordSetup => Strings.RecSetup_Title,
        IslandView.Countdown or IslandView.Recording => Strings.Rec_Label,
        IslandView.Hub => Strings.File_HubTitle,
        IslandView.Phone => Strings.Phone_Title,
        IslandView.Drop or IslandView.Pick or IslandView.Sending or IslandView.Sent
            or IslandView.FriendPick or IslandView.EditHeif => Strings.Island_View_Send,
        IslandView.Sticker => Strings.Nav_Friends,
        IslandView.Water => Strings.Garden_Tab,
        _ => Strings.Island_View_Rest,
    };

    /// <summary>Swaps views: blur + micro-scale + opacity, staggered.</summary>
    private void SwapView(FrameworkElement oldView, FrameworkElement newView)
    {
        // A null old view is allowed, so the first view can be shown without anything to hide.
        if (oldView is not null)
        {
            // Passing null removes the running opacity animation. The effect is cleared because an
            // interrupted swap can leave this view still carrying its entrance blur.
            oldView.BeginAnimation(OpacityProperty, null);
            oldView.Visibility = Visibility.Collapsed;
            oldView.Effect = null;
        }
        newView.Visibility = Visibility.Visible;
        // Layout runs after the new view becomes visible, so the view is centred before its
        // entrance starts.
        LayoutContent();

        // The instant path resets everything an earlier animated swap may have left behind: the
        // held opacity animation, the scale transform and the blur.
        if (!Motion.Enabled)
        {
            newView.BeginAnimation(OpacityProperty, null);
            newView.Opacity = 1;
            newView.RenderTransform = Transform.Identity;
            newView.Effect = null;
            return;
        }
        newView.Opacity = 0;
        var transform = new ScaleTransform(0.96, 0.96);
        // An origin of (0.5, 0) scales about the top centre, so the view grows down and outward
        // from the shell's top edge.
        newView.RenderTransformOrigin = new Point(0.5, 0);
        newView.RenderTransform = transform;
        var blur = new BlurEffect { Radius = 6, RenderingBias = RenderingBias.Performance };
        newView.Effect = blur;

        // Opacity, both scale axes and blur all wait 120 ms and then run 420 ms with the same
        // easing, so they finish together.
        newView.BeginAnimation(OpacityProperty,
            Motion.FromTo(0, 1, 420, Motion.EaseOut, delay: 120));
        transform.BeginAnimation(ScaleTransform.ScaleXProperty,
            Motion.FromTo(0.96, 1, 420, Motion.EaseOut, delay: 120));
        transform.BeginAnimation(ScaleTransform.ScaleYProperty,
            Motion.FromTo(0.96, 1, 420, Motion.EaseOut, delay: 120));
        var blurAnim = Motion.FromTo(6, 0, 420, Motion.EaseOut, delay: 120);
        // The blur is removed only if it is still this swap's blur, so a later swap that installed
        // its own blur keeps it, and a finished entrance leaves no effect behind.
        blurAnim.Completed += (_, _) => { if (newView.Effect == blur) newView.Effect = null; };
        blur.BeginAnimation(BlurEffect.RadiusProperty, blurAnim);
    }

    private void LayoutContent()
    {
        // ActualWidth is 0 before the first layout pass, so the declared Width stands in.
        var width = Shell.ActualWidth > 0 ? Shell.ActualWidth : Shell.Width;
        if (_view is { } view)
        {
            var child = _views[view];
            // The child is centred horizontally and rounded to whole pixels, for example a shell
            // width of 300 and a child width of 220 give a left of 40.
            Canvas.SetLeft(child, Math.Round((width - child.Width) / 2));
            Canvas.SetTop(child, 0);
        }
        ClipContent();
        PlaceUpdateDot();
    }

    private void OnShellRadiusChanged(double radius)
    {
        // In notch mode without ToolsNotice, only the bottom corners are rounded so the top edge
        // sits flush. Otherwise all four corners use the radius.
        Shell.CornerRadius = _notch && !ToolsNotice
            ? new CornerRadius(0, 0, radius, radius)
            : new CornerRadius(radius);
        PlaceEars();
        ClipContent();
        PlaceSkin();
    }

    private void ClipContent()
    {
        var width = Shell.ActualWidth > 0 ? Shell.ActualWidth : Shell.Width;
        var height = Shell.ActualHeight > 0 ? Shell.ActualHeight : Shell.Height;
        // The radius is capped at half the smaller side, for example width 200, height 36 and
        // ShellRadius 30 give 18.
        var radius = Math.Min(ShellRadius, Math.Min(width, height) / 2);
        Geometry outer = new RectangleGeometry(new Rect(0, 0, width, height), radius, radius);
        // In notch mode, adding a plain rectangle over the top half squares off the clip's top
        // corners, matching the bottom-only CornerRadius set in OnShellRadiusChanged.
        ContentHost.Clip = _notch && !ToolsNotice
            ? new CombinedGeometry(GeometryCombineMode.Union, outer,
                new RectangleGeometry(new Rect(0, 0, width, height / 2)))
            : outer;
    }

    private void MorphTo((double W, double H, double R) target)
    {
        // A target within 0.5 of the current goal on width, height and radius is ignored, so
        // repeated calls do not restart the animations.
        if (Math.Abs(target.W - _shellTarget.W) < 0.5
            && Math.Abs(target.H - _shellTarget.H) < 0.5
            && Math.Abs(target.R - _shellTarget.R) < 0.5)
        {
            return;
        }
        // MorphTiming picks the duration and easing from the target height, and all three
        // properties share them.
        var (durationMs, easing) = MorphTiming(target.H);
        _toolsFolding = false;
        _shellTarget = target;
        Shell.BeginAnimation(WidthProperty, Motion.To(target.W, durationMs, easing));
        Shell.BeginAnimation(HeightProperty, Motion.To(target.H, durationMs, easing));
        BeginAnimation(ShellRadiusProperty, Motion.To(target.R, durationMs, easing));
    }

    private void SpringIn()
    {
        // Nothing happens when motion is off or the island is tucked.
        if (!Motion.Enabled || _tucked)
        {
            return;
        }
        // The presence scale springs from 0.35 to full size over MorphMs on both axes, while the
        // stage fades in over 260 ms.
        PresenceScale.BeginAnimation(ScaleTransform.ScaleXProperty,
            Motion.FromTo(0.35, 1, MorphMs, Motion.SpringIsland));
        PresenceScale.BeginAnimation(ScaleTransform.ScaleYProperty,
            Motion.FromTo(0.35, 1, MorphMs, Motion.SpringIsland));
        Stage.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 260));
    }

    private void OnViewShown(IslandView view)
    {
        // Both ambient effects are switched on or off on every call, so showing any other view
        // stops the sleeping z's and the needs pulse.
        SetSleepZs(view == IslandView.Rest);
        SetNeedsPulse(view == IslandView.Needs);
        switch (view)
        {
            case IslandView.Done:
                PlayTick(DoneTick, DoneTickPath);
                HopPet();
                Confetti_Burst();
                break;
            case IslandView.Sent:
                PlayTick(SentTick, SentTickPath);
                break;
            case IslandView.Toast:
                Pop(ToastIcon, 0);
                break;
        }
        if (_celebrateSend)
        {
            // Queuing at Loaded priority lets TryCelebrateSend run after the pending layout work
            // for the new view.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded,
                new Action(TryCelebrateSend));
        }
    }

    private void FillCompact()
    {
        // The clock uses a 24-hour "H:mm" format with invariant digits, for example 9:05 or 17:30.
        RestClock.Text = DateTime.Now.ToString("H:mm", CultureInfo.InvariantCulture);
        var sessions = _snapshot.Sessions;
        var running = sessions.Where(s => s.State is AgentSessionState.Working
            or AgentSessionState.NeedsInput or AgentSessionState.NeedsApproval).ToList();
        var working = running.FirstOrDefault(s => s.State == AgentSessionState.Working);
        if (working is not null)
        {
            SetMono(WorkingMono, working.Agent, spinning: true);
            WorkingText.Text = working.ProjectName;
            // This counts every working session, the shown one included, and the count appears
            // only when there are at least two.
            var extra = running.Count(s => s.State == AgentSessionState.Working);
            WorkingCount.Text = extra > 1 ? Strings.Format(Strings.Island_Sessions, extra) : string.Empty;
            WorkingCount.Visibility = Visible(extra > 1);
        }
        // When no session is working, the working logo and text keep their previous values, while
        // the music view's agent logo is hidden and stops spinning.
        SetMono(MusicAgent, working?.Agent, working is not null);
        MusicAgent.Visibility = Visible(working is not null);

        var pending = sessions.Where(s => s.State is AgentSessionState.NeedsInput
            or AgentSessionState.NeedsApproval).ToList();
        // The first pending session in snapshot order supplies the logo and wording. The badge
        // shows the total of sessions needing input or approval.
        if (pending.FirstOrDefault() is { } first)
        {
            SetMono(NeedsMono, first.Agent, false);
            NeedsText.Text = Strings.Format(Strings.Island_NeedsAnswer, AgentLabel(first.Agent));
            NeedsCount.Text = pending.Count.ToString(CultureInfo.CurrentCulture);
        }
        // Only the most recently updated finished session supplies the done detail. With none, the
        // old text stays.
        var finished = sessions.Where(s => s.State == AgentSessionState.Done)
            .OrderByDescending(s => s.UpdatedAt).FirstOrDefault();
        if (finished is not null)
        {
            DoneDetail.Text = finished.ProjectName;
        }
    }

    private static void SetMono(AgentLogo logo, string agent, bool spinning = false)
    {
        logo.Agent = agent;
        logo.Spinning = spinning;
    }

    /// <summary>
    /// Any agent id other than AgentIds.Codex is labelled Claude.
    /// </summary>
    private static string AgentLabel(string agent) => agent == AgentIds.Codex ? "Codex" : "Claude";

    private void BuildSleepZs()
    {
        for (var i = 0; i < 2; i++)
        {
            // The two z's start invisible. Their foreground is bound through a resource reference,
            // so it follows brush changes.
            var text = new TextBlock { Text = "z", FontSize = 10, FontWeight = FontWeights.Bold, Opacity = 0, RenderTransformOrigin = new Point(0.5, 0.5) };
            text.SetResourceReference(TextBlock.ForegroundProperty, BrushKeys.SecondaryText);
            SleepZs.Children.Add(text);
        }
    }

    private void SetSleepZs(bool on)
    {
        // Each call builds fresh transforms per z. Its keyframe timing argument is 1200 ms times
        // the z's index, so the two z's get different timings.
        for (var i = 0; i < SleepZs.Children.Count; i++)
        {
            var z = (TextBlock)SleepZs.Children[i];
            if (!on || !Motion.Enabled)
            {
                z.BeginAnimation(OpacityProperty, null);
                z.Opacity = 0;
                continue;
            }
            var offset = TimeSpan.FromMilliseconds(1200 * i);
            var translate = new TranslateTransform();
            var scale = new ScaleTransform();
            z.RenderTransform = new TransformGroup { Children = { scale, translate } };
            // As (fraction, value) pairs: opacity peaks at 30% and fades out, the z drifts 8 right
            // and from 4 down to 12 up, and it grows from 0.7 to 1.1.
            z.BeginAnimation(OpacityProperty, Motion.Keyframes(offset,
                (0, 0.0), (0.3, 1.0), (1.0, 0.0)));
            translate.BeginAnimation(TranslateTransform.XProperty, Motion.Keyframes(offset,
                (0, 0.0), (1.0, 8.0)));
            translate.BeginAnimation(TranslateTransform.YProperty, Motion.Keyframes(offset,
                (0, 4.0), (1.0, -12.0)));
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.Keyframes(offset,
                (0, 0.7), (1.0, 1.1)));
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.Keyframes(offset,
                (0, 0.7), (1.0, 1.1)));
        }
    }

    private void SetNeedsPulse(bool on)
    {
        // The casts assume both elements already carry a ScaleTransform. Any other transform
        // throws InvalidCastException.
        var scale = (ScaleTransform)NeedsBadge.RenderTransform;
        var haloScale = (ScaleTransform)NeedsHalo.RenderTransform;
        if (!on || !Motion.Enabled)
        {
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            haloScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            haloScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            NeedsHalo.BeginAnimation(OpacityProperty, null);
            NeedsHalo.Opacity = 0;
            return;
        }
        var ease = new SineEase { EasingMode = EasingMode.EaseInOut };
        // The badge breathes from 1 to 1.18 and back, taking 700 ms each way with sine easing,
        // indefinitely.
        var grow = new DoubleAnimation(1, 1.18, TimeSpan.FromMilliseconds(700))
        {
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever,
            EasingFunction = ease,
        };
        var pulse = Motion.Ambient(grow);
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, pulse);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, pulse);
        // The halo grows from 1 to 1.6 while fading from 0.55 to 0 over the same 1400 ms cycle, so
        // each repeat reads as one ripple.
        var haloGrow = new DoubleAnimation(1, 1.6, TimeSpan.FromMilliseconds(1400))
        {
            RepeatBehavior = RepeatBehavior.Forever,
        };
        var haloPulse = Motion.Ambient(haloGrow);
        haloScale.BeginAnimation(ScaleTransform.ScaleXProperty, haloPulse);
        haloScale.BeginAnimation(ScaleTransform.ScaleYProperty, haloPulse);
        NeedsHalo.BeginAnimation(OpacityProperty, Motion.Ambient(new DoubleAnimation(0.55, 0, TimeSpan.FromMilliseconds(1400))
        {
            RepeatBehavior = RepeatBehavior.Forever,
        }));
    }

    private static void PlayTick(FrameworkElement circle, System.Windows.Shapes.Shape tick)
    {
        // The circle pops after 200 ms. The tick's dash offset then runs from 7.5 to 0 after 350
        // ms, which draws the stroke in.
        Pop(circle, 200);
        tick.BeginAnimation(System.Windows.Shapes.Shape.StrokeDashOffsetProperty,
            Motion.Enabled ? Motion.FromTo(7.5, 0, 500, Motion.EaseOut, delay: 350) : null);
        // Without motion, the animation is cleared and the offset is set to 0, so the tick appears
        // fully drawn.
        if (!Motion.Enabled)
        {
            tick.StrokeDashOffset = 0;
        }
    }

    private static void Pop(FrameworkElement element, double delay)
    {
        // Elements whose RenderTransform is not a ScaleTransform are left untouched.
        if (element.RenderTransform is not ScaleTransform transform)
        {
            return;
        }
        // With motion off, the animation runs from 1 to 1, which holds full size instead of
        // popping from 0.
        transform.BeginAnimation(ScaleTransform.ScaleXProperty,
            Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 550, Motion.Pop, delay));
        transform.BeginAnimation(ScaleTransform.ScaleYProperty,
            Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 550, Motion.Pop, delay));
    }

    private void HopPet()
    {
        // The pet must carry a TransformGroup of exactly a rotate followed by a translate; any
        // other shape makes this a no-op.
        if (!Motion.Enabled
            || DonePet.RenderTransform is not TransformGroup group
            || group.Children is not [RotateTransform rotate, TranslateTransform translate])
        {
            return;
        }
        // Over 800 ms, the pet rises 9 with a -6 degree tilt at 40%, lands with a 4 degree tilt at
        // 70%, and then settles.
        translate.BeginAnimation(TranslateTransform.YProperty,
            Motion.Keyframes(TimeSpan.FromMilliseconds(800),
                (0.0, 0), (0.4, -9), (0.7, 0), (1.0, 0)));
        rotate.BeginAnimation(RotateTransform.AngleProperty,
            Motion.Keyframes(TimeSpan.FromMilliseconds(800),
                (0.0, 0), (0.4, -6), (0.7, 4), (1.0, 0)));
    }
}
