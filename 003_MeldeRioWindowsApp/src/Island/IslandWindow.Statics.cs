/*
 * Holds the island window's shared static constants and small helpers: durations, brushes, icon
 * geometries, lookup tables, and the size table that gives each view its width, height and corner
 * radius. The static helpers build reusable animations, do drag hit tests, and style highlighted
 * cells and toggle buttons. The instance helpers pass room, photo and friend state on to methods
 * in other parts of the class. Fields such as LyricsLookup, UsageHttp and RoamAfter are built once
 * when the type initializes, and every window instance shares them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Media;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Screenshot;
using MeldeRio.Windows.Core.Share;
using MeldeRio.Windows.Core.Storage;
using System.Windows.Shapes;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow : Window, INoteHost
{
    private static readonly TimeSpan LowBatteryFor = TimeSpan.FromSeconds(4);
    private static readonly Brush GoldInk = Frozen(226, 176, 74, 255);
    private static readonly Brush DirTile = Frozen(127, 166, 245, 46);

    /// <summary>
    /// Keys match without regard to case, so an upper-case and a lower-case extension resolve to
    /// the same color; two different keys share one cyan entry.
    /// </summary>
    private static readonly Dictionary<string, Color> ExtColors = new(StringComparer.OrdinalIgnoreCase)
    {
        [pelbera.byw.Zc()] = Color.FromRgb(255, 69, 58),
        [pelbera.byw.aoR()] = Color.FromRgb(139, 92, 246),
        [pelbera.byw.aor()] = Color.FromRgb(226, 176, 74),
        [pelbera.byw.yv()] = Color.FromRgb(34, 211, 238),
        [pelbera.byw.yW()] = Color.FromRgb(34, 211, 238),
        [pelbera.byw.aoS()] = Color.FromRgb(36, 87, 197),
        [pelbera.byw.aos()] = Color.FromRgb(48, 209, 88),
    };

    /// <summary>
    /// Each value here is itself a key of ExtColors, so a key found in this table can be mapped
    /// once more to reach a color.
    /// </summary>
    private static readonly Dictionary<string, string> ExtShort = new(StringComparer.OrdinalIgnoreCase)
    {
        [pelbera.byw.aoT()] = pelbera.byw.aoS(),
        [pelbera.byw.aot()] = pelbera.byw.aos(),
        [pelbera.byw.aoU()] = pelbera.byw.yW(),
    };

    private static readonly TimeSpan ListClockInterval = TimeSpan.FromSeconds(30);
    internal static readonly Brush SkyBrush = FrozenBrush(127, 166, 245);
    internal static readonly Brush MutedBrush = FrozenBrush(161, 161, 170);
    private static readonly TimeSpan CommentsWait = TimeSpan.FromSeconds(8);
    private static readonly TimeSpan CommentSendWait = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan CommentUndoFor = TimeSpan.FromSeconds(4);
    private static readonly Brush ComposerFocus = Frozen(Color.FromRgb(127, 166, 245));
    private static readonly TimeSpan EdgeSettle = TimeSpan.FromMilliseconds(80);
    private static readonly TimeSpan SlowFor = TimeSpan.FromMinutes(1);
    private static readonly TimeSpan PostTimeout = TimeSpan.FromSeconds(8);
    private static readonly TimeSpan PostedFor = TimeSpan.FromMilliseconds(2400);
    private static readonly Geometry PostTick = Geometry.Parse(pelbera.byw.aDd());
    private static readonly Geometry PostAlert = Geometry.Parse(pelbera.byw.aou());
    private static readonly TimeSpan TurnedOnFor = TimeSpan.FromSeconds(4);
    private static readonly TimeSpan GardenTickEvery = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan UndoFor = TimeSpan.FromSeconds(10);
    private static readonly TimeSpan ReminderFor = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan ReportFor = TimeSpan.FromSeconds(4);
    private static readonly TimeSpan IdleBeforeReminder = TimeSpan.FromMinutes(2);
    private static readonly int[] CupChoices = { 200, 250, 330, 500 };
    private static readonly Color FlashBlue = Color.FromRgb(127, 166, 245);
    private static readonly TimeSpan IncenseListFresh = TimeSpan.FromSeconds(60);
    private static readonly Brush ShotNight = Solid(0xD1111114u);
    private static readonly Brush ShotNightHover = Solid(0xFF111114u);
    private static readonly Color OfferGlow = Color.FromRgb(58, 111, 224);
    private static readonly TimeSpan LanResultLinger = TimeSpan.FromSeconds(2.5);
    private static readonly Brush GoldEdge = Frozen(226, 176, 74, 128);
    private static readonly TimeSpan LyricsRetry = TimeSpan.FromSeconds(30);
    /// <summary>
    /// Built once at type initialization from an HTTP client and a per-user file path, and shared
    /// by all windows; if construction throws, the whole type fails to initialize.
    /// </summary>
    private static readonly LyricsSource LyricsLookup = new(LyricsHttp(), LocalFiles.ForCurrentUser().PathFor(pelbera.byw.aoV()));

    /// <summary>
    /// Each change is copied straight into Window.Left, so animating this property slides the
    /// window sideways; it starts at 0.
    /// </summary>
    private static readonly DependencyProperty SlideLeftProperty = DependencyProperty.Register(
        pelbera.byw.aov(), typeof(double), typeof(IslandWindow),
        new PropertyMetadata(0d, (d, e) => ((IslandWindow)d).Left = (double)e.NewValue));

    private static readonly Brush PetSideMask = CreatePetSideMask();
    private static readonly Color ReminderGlow = Color.FromRgb(245, 158, 11);
    private static readonly TimeSpan RetryShownFor = TimeSpan.FromSeconds(8);
    private static readonly Geometry PersonGlyph = Widen(pelbera.byw.aoW(), 1.8);
    private static readonly Geometry PhoneGlyph = Widen(pelbera.byw.aow(), 1.8);
    private static readonly Geometry LockGlyph = Widen(pelbera.byw.aoX(), 2.6);
    private static readonly Brush GoldEdgeCard = Frozen(226, 176, 74, 128);
    private static readonly Brush GoldFillCard = FrozenGradient(Color.FromArgb(41, 243, 207, 122), Color.FromArgb(15, 217, 164, 65));
    /// <summary>
    /// RoamDelay is evaluated only once per process, so every window and every roam uses the same
    /// delay.
    /// </summary>
    private static readonly TimeSpan RoamAfter = RoamDelay();
    private static readonly string[] VideoNames = { pelbera.byw.Dh(), pelbera.byw.Di(), pelbera.byw.DI(), pelbera.byw.Dj(), pelbera.byw.DK(), pelbera.byw.DJ(), pelbera.byw.Dk() };
    private static readonly Color ScrimColor = Color.FromRgb(17, 17, 20);
    private static readonly TimeSpan SkinTick = TimeSpan.FromSeconds(2);
    private static readonly TimeSpan SkinIdleStop = TimeSpan.FromMinutes(2);
    private static readonly IEasingFunction Sine = Frozen(new SineEase { EasingMode = EasingMode.EaseInOut });
    private static readonly TimeSpan SnapshotPillFor = TimeSpan.FromSeconds(3);
    private static readonly Brush SnapDone = Solid(0xFF30D158u);
    private static readonly Brush SnapDay = Solid(0xD1FFFFFFu);
    private static readonly Brush SnapDayHover = Solid(0xFFFFFFFFu);
    private static readonly Brush SnapInk = Solid(0xFF0B1C31u);
    private static readonly Brush SnapWhite = Solid(0xFFFFFFFFu);
    /// <summary>
    /// Used by ToCloudLink to stamp each link with an expiry 29 days after its creation.
    /// </summary>
    private static readonly TimeSpan MediaLinkLifetime = TimeSpan.FromDays(29);
    private static readonly TimeSpan CodexOnOpen = TimeSpan.FromSeconds(5);
    private static readonly TimeSpan CodexWhileOpen = TimeSpan.FromSeconds(30);
    private static readonly TimeSpan ClaudeEvery = TimeSpan.FromMinutes(1);
    /// <summary>
    /// One client is shared across all usage requests, and any request that runs longer than 10
    /// seconds is cancelled by its timeout.
    /// </summary>
    private static readonly HttpClient UsageHttp = new() { Timeout = TimeSpan.FromSeconds(10) };
    /// <summary>
    /// This is π times 8, about 25.13, the circumference of a circle with diameter 8.
    /// </summary>
    private static readonly double RingLength = Math.PI * 8;
    private static readonly TimeSpan VisitTimeout = TimeSpan.FromSeconds(8);
    private static readonly TimeSpan VisitNoteFor = TimeSpan.FromSeconds(4);
    private static readonly TimeSpan NudgeGap = TimeSpan.FromMinutes(5);

    /// <summary>
    /// Width, height and corner radius for each view. The 38-high views use radius 19, half their
    /// height, which gives a full pill; Bar uses 8 and 4 in the same way, and Countdown at 38 by 38
    /// with radius 19 is a circle.
    /// </summary>
    internal static readonly IReadOnlyDictionary<IslandView, (double Width, double Height, double Radius)> Dims = new Dictionary<IslandView, (double Width, double Height, double Radius)>
    {
        [IslandView.Bar] = (150, 8, 4),
        [IslandView.Rest] = (184, 38, 19),
        [IslandView.Working] = (290, 38, 19),
        [IslandView.Needs] = (290, 38, 19),
        [IslandView.Done] = (290, 38, 19),
        [IslandView.Music] = (300, 38, 19),
        [IslandView.Expanded] = (640, 330, 34),
        [IslandView.Note] = (540, 590, 32),
        [IslandView.Permission] = (600, 236, 32),
        [IslandView.Question] = (600, 300, 32),
        [IslandView.RecordSetup] = (520, 278, 32),
        [IslandView.Countdown] = (38, 38, 19),
        [IslandView.Recording] = (266, 38, 19),
        [IslandView.Hub] = (600, 456, 32),
        [IslandView.Phone] = (600, 278, 32),
        [IslandView.Drop] = (600, 214, 32),
        [IslandView.Pick] = (480, 300, 32),
        [IslandView.Sending] = (290, 38, 19),
        [IslandView.Sent] = (290, 38, 19),
        [IslandView.Toast] = (270, 38, 19),
        [IslandView.Sticker] = (290, 38, 19),
        [IslandView.FriendPick] = (480, 300, 32),
        [IslandView.Water] = (290, 38, 19),
        [IslandView.EditHeif] = (560, 56, 28),
    };

    private static readonly TimeSpan ArmDelay = TimeSpan.FromMilliseconds(700);
    private static readonly TimeSpan CollapseDelay = TimeSpan.FromMilliseconds(450);
    private static readonly TimeSpan ToastFor = TimeSpan.FromMilliseconds(2200);
    private static readonly Brush SkyInk = Frozen(127, 166, 245, 255);
    private static readonly Brush OrangeInk = Frozen(249, 115, 22, 255);
    private static readonly Brush GreenInk = Frozen(48, 209, 88, 255);
    private static readonly Brush GrayInk = Frozen(161, 161, 170, 255);
    private static readonly Brush SkyPill = Frozen(127, 166, 245, 46);
    private static readonly Brush OrangePill = Frozen(249, 115, 22, 46);
    private static readonly Brush GreenPill = Frozen(48, 209, 88, 41);
    private static readonly Brush GrayPill = Frozen(161, 161, 170, 36);

    /// <summary>
    /// The default of 4 equals the Bar radius in Dims; every change is passed on to
    /// OnShellRadiusChanged.
    /// </summary>
    private static readonly DependencyProperty ShellRadiusProperty = DependencyProperty.Register(
        pelbera.byw.aox(), typeof(double), typeof(IslandWindow),
        new PropertyMetadata(4d, (d, e) => ((IslandWindow)d).OnShellRadiusChanged((double)e.NewValue)));

    private static readonly Color[] ConfettiColors =
    {
        Color.FromRgb(127, 166, 245),
        Color.FromRgb(249, 115, 22),
        Color.FromRgb(48, 209, 88),
        Color.FromRgb(255, 214, 10),
        Color.FromRgb(255, 107, 154),
        Color.FromRgb(226, 176, 74),
    };

    private static readonly TimeSpan EdgeDwell = TimeSpan.FromMilliseconds(300);
    private static readonly TimeSpan YieldLinger = TimeSpan.FromMilliseconds(600);

    /// <summary>
    /// Only the X coordinate is checked, so a point right of the zone's left edge counts even when
    /// it lies beyond the right edge or above or below the zone. A hidden zone never counts.
    /// </summary>
    private static bool IsPastZoneLeft(FrameworkElement zone, DragEventArgs e)
    {
        if (!zone.IsVisible)
            return false;
        return e.GetPosition(zone).X >= 0;
    }

    /// <summary>
    /// Works only when the cell's first visual child is a Border; a null cell, a cell with no
    /// children or any other child type leaves it unchanged. Resource references keep the colors
    /// following theme changes.
    /// </summary>
    internal static void SetCellHighlight(FrameworkElement cell, bool on)
    {
        if (cell is null || VisualTreeHelper.GetChildrenCount(cell) == 0 || VisualTreeHelper.GetChild(cell, 0) is not Border border)
            return;

        border.SetResourceReference(Border.BorderBrushProperty, on ? pelbera.byw.bz() : pelbera.byw.anT());
        // Setting a local value replaces the resource reference set just above, so a cell that is
        // off has a plain transparent border.
        if (!on)
            border.BorderBrush = Brushes.Transparent;
        border.SetResourceReference(Border.BackgroundProperty, on ? pelbera.byw.aDC() : pelbera.byw.abA());

        // A frozen transform cannot be animated, so a missing or frozen one is replaced with a
        // fresh ScaleTransform before the scale animation starts.
        if (border.RenderTransform is not ScaleTransform scale || scale.IsFrozen)
            border.RenderTransform = scale = new ScaleTransform();

        scale.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.To(on ? 1.04 : 1, 350, Motion.Bounce, 0));
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.To(on ? 1.04 : 1, 350, Motion.Bounce, 0));
    }

    /// <summary>
    /// The phone gets a localized label, a PC keeps its full name, and anyone else gets the first
    /// space-separated word, so "Ana Lima" becomes "Ana".
    /// </summary>
    internal static string RecipientShortName(CaptureRecipient r)
    {
        if (r.Phone)
            return Strings.Capture_YourPhone;
        if (r.Pc)
            return r.Name;
        return r.Name.Split(' ')[0];
    }

    /// <summary>
    /// The scale reaches the peak at 120 ms and settles at rest by 240 ms, with bounce easing on
    /// both halves.
    /// </summary>
    internal static DoubleAnimationUsingKeyFrames PopScale(double peak, double rest)
    {
        var anim = new DoubleAnimationUsingKeyFrames { Duration = TimeSpan.FromMilliseconds(240) };
        anim.KeyFrames.Add(new EasingDoubleKeyFrame(peak, KeyTime.FromPercent(0.5), Motion.Bounce));
        anim.KeyFrames.Add(new EasingDoubleKeyFrame(rest, KeyTime.FromPercent(1), Motion.Bounce));
        return anim;
    }

    /// <summary>
    /// Falls back to the localized unnamed label when there is no friends list, no friend with a
    /// matching Uid, or a null name; otherwise it returns the first word of the name.
    /// </summary>
    private string FriendFirstName(string to)
    {
        return _friends?.List.FirstOrDefault(f => f.Uid == to)?.Name?.Split(' ')[0]
            ?? Strings.Friends_Unnamed;
    }

    /// <summary>
    /// The pending delete confirmation is cleared before the overlay is refilled, so the redraw no
    /// longer shows the confirmation.
    /// </summary>
    private void CancelRoomDelete()
    {
        _rmConfirmDelete = null;
        FillRoomOverlay();
    }

    private void OnRoomFinishYes()
    {
        FinishRoomAsync(true);
    }

    private void OnRoomFinishNo()
    {
        FinishRoomAsync(false);
    }

    /// <summary>
    /// The bounds are inclusive on all four sides: on a 200 by 100 card, the point (200, 100) still
    /// counts as over it. A hidden card never counts.
    /// </summary>
    internal static bool IsOverCard(DragEventArgs e, FrameworkElement card)
    {
        Point p = e.GetPosition(card);
        return card.IsVisible && p.X >= 0 && p.Y >= 0 && p.X <= card.ActualWidth && p.Y <= card.ActualHeight;
    }

    /// <summary>
    /// The fraction is truncated to a whole percent, so 0.678 is stored as 67 before the photo pane
    /// is refilled.
    /// </summary>
    private void OnPhotoProgress(double part)
    {
        _photoProgress = (int)(part * 100);
        FillPhotoPane();
    }

    /// <summary>
    /// Each At value is a fraction of the one-second duration, so (0.5, 1.2) reaches 1.2 at 500 ms;
    /// every key frame uses bounce easing.
    /// </summary>
    internal static DoubleAnimationUsingKeyFrames KeyframeAnimation(params (double At, double Value)[] frames)
    {
        var anim = new DoubleAnimationUsingKeyFrames { Duration = TimeSpan.FromMilliseconds(1000) };
        foreach (var (at, value) in frames)
            anim.KeyFrames.Add(new EasingDoubleKeyFrame(value, KeyTime.FromPercent(at), Motion.Bounce));
        return anim;
    }

    /// <summary>
    /// The glyph data is parsed again on every call. Only the on state takes its background from a
    /// resource; the off state gets a plain transparent one. The same label serves as the tooltip
    /// and the automation name, so screen readers announce what the tooltip shows.
    /// </summary>
    internal static void SetToggleButton(Button button, System.Windows.Shapes.Path glyph, bool on, string data, string label)
    {
        glyph.Data = Geometry.Parse(data);
        glyph.SetResourceReference(Shape.StrokeProperty, on ? pelbera.byw.aba() : pelbera.byw.abB());
        if (on)
            button.SetResourceReference(Control.BackgroundProperty, pelbera.byw.abA());
        else
            button.Background = Brushes.Transparent;
        button.ToolTip = label;
        AutomationProperties.SetName(button, label);
    }

    /// <summary>
    /// After the begin delay, the value runs from one end to the other and back, forever, so a full
    /// cycle lasts twice the given seconds. The result is passed through Fps with LoopFps.
    /// </summary>
    private static DoubleAnimation LoopAnimation(double from, double to, double seconds, TimeSpan begin)
    {
        var anim = new DoubleAnimation(from, to, TimeSpan.FromSeconds(seconds))
        {
            BeginTime = begin,
            AutoReverse = true,
            RepeatBehavior = RepeatBehavior.Forever,
            EasingFunction = Sine,
        };
        return Fps(anim, LoopFps);
    }

    /// <summary>
    /// Intended for faulted tasks, where Exception is set; the aggregate is unwrapped to its base
    /// exception, and nothing is logged when Log is null.
    /// </summary>
    private void LogFaultedTask(Task t)
    {
        Log?.Error(pelbera.byw.aoy(), t.Exception.GetBaseException());
    }

    /// <summary>
    /// The expiry is computed in UTC as the current time plus MediaLinkLifetime.
    /// </summary>
    internal static CloudLink ToCloudLink(Uri url)
    {
        return new CloudLink(url, DateTimeOffset.UtcNow + MediaLinkLifetime);
    }
}
