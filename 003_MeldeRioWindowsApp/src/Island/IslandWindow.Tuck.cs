using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shell;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The Island: a floating overlay anchored top-center and clamped to one screen.
/// </summary>
internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    // Hide-to-edge decision with dwell + linger. While another window needs the room (or a shell
    // drag is in flight) the island tucks away; hovering the pill or dwelling at the top edge
    // keeps it shown for a linger period.
    private void CheckYield()
    {
        if (!Yielding || _closing || _mode == IslandMode.Hidden || !IsVisible)
        {
            return;
        }

        var active = DateTimeOffset.UtcNow;
        var pill = PillSpot();
        var room = OverlayNative.TryGetForegroundFrame(out var rect) && NeedsRoom(rect, pill);

        // When a shell drag ends, stay shown for the linger period.
        var drag = OverlayNative.ShellDragging();
        // Only the falling edge of a drag, seen before _shellDrag is updated below, grants the
        // linger.
        if (_shellDrag && !drag)
        {
            _shownUntil = active + YieldLinger;
        }
        if (active >= _shownUntil)
        {
            _edgeReveal = false;   // reveal grant spent
        }
        if (OverlayNative.TryGetCursor(out var point))
        {
            var screen = IslandScreen.Bounds;
            var screenRect = new Rect(screen.X, screen.Y, screen.Width, screen.Height);
            // The band runs from the screen's top edge down 3 pixels, so the cursor has to rest
            // right against the top of the island's screen to count as dwelling.
            var inBand = InTopBand(point, screenRect, screenRect.Top + 3);

            // Kept shown either while the cursor is over the shown pill, or after an edge reveal
            // while the cursor stays within the band down to the pill's bottom.
            var overPill = !_tucked && PointerOver(HoverZone, point);
            // Once an edge reveal is granted, the band grows down to the pill's bottom, so the
            // cursor can travel from the edge onto the pill without the island tucking away under
            // it.
            var revealed = _edgeReveal && InTopBand(point, screenRect, Math.Max(pill.Bottom, screenRect.Top + 3));
            if (overPill || revealed)
            {
                _shownUntil = active + YieldLinger;
            }
            else if (inBand && _tucked)
            {
                // The dwell clock starts at the first tick the cursor sits in the band while
                // tucked, and ??= keeps that start through later ticks; it resets only when the
                // cursor leaves the band.
                _edgeSince ??= active;
                if (active - _edgeSince.Value >= EdgeDwell)
                {
                    _shownUntil = active + YieldLinger;
                    _edgeReveal = true;
                }
            }
            if (!inBand)
            {
                _edgeSince = null;
            }
        }

        // Render runs on a change in room or drag state, or when the computed tuck state no longer
        // matches _tucked, such as after a linger expires.
        var dirty = room != _roomNeeded || drag != _shellDrag;

        _roomNeeded = room;
        _shellDrag = drag;
        if (dirty || Tucks(_mode, _roomNeeded, Shown, AgentWorking) != _tucked)
        {
            Render();
        }
    }

    private static bool PointerOver(FrameworkElement element, System.Windows.Point cursor)
    {
        var local = element.PointFromScreen(cursor);
        return local.X >= 0 && local.Y >= 0 && local.X <= element.ActualWidth && local.Y <= element.ActualHeight;
    }

    /// <summary>
    /// Applies the tucked state: a tucked island is click-through and fades out; a shown one takes
    /// clicks again and springs back in.
    /// </summary>
    private void ApplyTuck(IslandMode mode)
    {
        var tucked = Tucks(mode, _roomNeeded, Shown, AgentWorking);
        if (tucked == _tucked)
        {
            return;
        }

        _tucked = tucked;
        // A tucked island must pass clicks through, or its invisible window would still block the
        // app beneath it.
        OverlayNative.SetClickThrough(new System.Windows.Interop.WindowInteropHelper(this).Handle, tucked);
        Stage.IsHitTestVisible = !tucked;
        // Clearing the running animation lets the local Opacity value set below take effect
        // instead of being held by a fade still in progress.
        Stage.BeginAnimation(OpacityProperty, null);
        if (!tucked)
        {
            Stage.Opacity = 1;
            SpringIn();   // the pill comes back via the spring, not a bare opacity snap
            return;
        }

        if (!Motion.Enabled)
        {
            Stage.Opacity = 0;   // hard snap
            return;
        }

        Stage.BeginAnimation(OpacityProperty, Motion.FromTo(1, 0, 180, Motion.EaseOut));
        PresenceScale.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(1, 0.6, 180, Motion.EaseOut));
        PresenceScale.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(1, 0.6, 180, Motion.EaseOut));
    }
}
