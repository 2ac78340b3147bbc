using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using Microsoft.Win32;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.Core;
using MeldeRio.Windows.Core.Island;
using TextBox = System.Windows.Controls.TextBox;
using Point = System.Windows.Point;

namespace MeldeRio.Windows.App.Island;

/// <summary>MeldeRio's own small island.</summary>
internal sealed partial class IslandWindow : INoteHost, IDropHost, IReceivedHost
{
    /// <summary>A 2.4s keyframe animation repeating forever after
    /// <paramref name="delay"/>, handed to <c>Motion.Ambient</c>; every key
    /// frame uses <paramref name="ease"/>.</summary>
    private static DoubleAnimationUsingKeyFrames AmbientBreath(TimeSpan delay,
        (double time, double value)[] frames, IEasingFunction ease)
    {
        // The animation is built first and Motion.Ambient's result is the one that receives the
        // key frames. Adding frames to the new object instead would bypass whatever Ambient
        // returns.
        var a = MeldeRio.Windows.App.Infrastructure.Motion.Ambient(new DoubleAnimationUsingKeyFrames {
            Duration = TimeSpan.FromMilliseconds(2400), RepeatBehavior = RepeatBehavior.Forever,
            BeginTime = delay });
        foreach (var (t, v) in frames)
            a.KeyFrames.Add(new EasingDoubleKeyFrame(v, KeyTime.FromPercent(t), ease));
        return a;
    }

    /// <summary>A 900ms bounce-eased keyframe animation, started after 300ms
    /// and played twice.</summary>
    internal static DoubleAnimationUsingKeyFrames Bob(params (double time, double angle)[] frames)
    {
        var a = new DoubleAnimationUsingKeyFrames {
            Duration = TimeSpan.FromMilliseconds(900), BeginTime = TimeSpan.FromMilliseconds(300),
            RepeatBehavior = new RepeatBehavior(2) };
        foreach (var (t, v) in frames)
            a.KeyFrames.Add(new EasingDoubleKeyFrame(v, KeyTime.FromPercent(t), MeldeRio.Windows.App.Infrastructure.Motion.Bounce));
        return a;
    }

    /// <summary>
    /// A comment handed over for sending but not confirmed yet, and whether
    /// its send failed.
    /// </summary>
    private sealed record PendingComment(string Nonce, string Text, DateTimeOffset At,
        bool Failed = false);

    /// <summary>
    /// The last deletion, held back with its timer for the undo window.
    /// </summary>
    private sealed record Undoable(MeldeRio.Windows.Core.Share.StoryComment Comment, string Owner,
        System.Windows.Threading.DispatcherTimer Timer);

    /// <summary>
    /// Forwards the detail's anchoring to the island but ignores its being
    /// opened or closed.
    /// </summary>
    private sealed class QuietDropHost(IslandWindow island) : IDropHost
    {
        private IDropHost Island => island;
        /// <summary>
        /// Anchoring still goes to the island itself, so the detail snaps to the same position it
        /// would use without this wrapper.
        /// </summary>
        public DropAnchor DetailAnchor() => Island.DetailAnchor();
        public void DetailSnapped() => Island.DetailSnapped();
        public void DetailMerged() => Island.DetailMerged();
        /// <summary>
        /// Opening and closing are swallowed on purpose, so the island keeps its current state
        /// while anchoring, snapping and merging still reach it.
        /// </summary>
        public void DetailOpened() { }
        public void DetailClosed() { }
    }

    /// <summary>A file gathered from the picker or a drop, held until sent.</summary>
    private sealed record Picked(string Name, string Path, long Length, byte[] Bytes,
        MeldeRio.Windows.App.Friends.VideoInfo Video)
    {
        /// <summary>The preview image shown for the file, once built.</summary>
        public ImageSource? Preview { get; set; }
    }

    /// <summary>
    /// What a media tile shows: its time, and optionally a frame and a
    /// length in seconds.
    /// </summary>
    private sealed record MediaPreview(DateTimeOffset? At, ImageSource? Image = null,
        int? Seconds = null);

    /// <summary>
    /// The clarifying-question card's answer tray: option toggles plus an
    /// "Other" text box.
    /// </summary>
    private sealed record QuestionInput(AgentQuestion Question,
        List<System.Windows.Controls.Primitives.ToggleButton> Options, TextBox Other);

    /// <summary>The skin's anchor, zoom, scrim and head weight, blendable
    /// between states with <see cref="Lerp"/>.</summary>
    private readonly partial record struct SkinPose(Point Anchor, double Zoom, double Scrim, double Head)
    {
        /// <summary>
        /// The pose the skin takes for <paramref name="anchor"/>.
        /// </summary>
        public static SkinPose For(IslandSkin skin, SkinAnchor anchor) => anchor switch {
            SkinAnchor.Note    => new SkinPose(skin.NoteAnchor,  1, skin.PanelScrim, 1),
            SkinAnchor.Panel   => new SkinPose(skin.PanelAnchor, 1, skin.PanelScrim, 1),
            SkinAnchor.Pill    => new SkinPose(skin.PillAnchor,  skin.PillZoom, skin.PillScrim, 0),
            _                  => new SkinPose(skin.PanelAnchor, 1, skin.PanelScrim, 1),
        };
        public static SkinPose Lerp(SkinPose a, SkinPose b, double t)
        {
            // t is not clamped, so values outside 0..1 extrapolate past either pose. At t = 0 the
            // result is a, and at t = 1 it is b. Example: blending Zoom from 1 toward a PillZoom
            // of 1.5 at t = 0.5 gives 1 + (1.5 - 1) * 0.5 = 1.25. Head moves from 1 to 0 in the
            // same way when heading toward the pill.
            double Mix(double x, double y) => x + (y - x) * t;
            return new SkinPose(
                new Point(Mix(a.Anchor.X, b.Anchor.X), Mix(a.Anchor.Y, b.Anchor.Y)),
                Mix(a.Zoom, b.Zoom), Mix(a.Scrim, b.Scrim), Mix(a.Head, b.Head));
        }
    }
}
