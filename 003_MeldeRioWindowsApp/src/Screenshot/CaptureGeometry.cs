using System;
using System.Windows;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// How the capture selection resizes, stays on the screen, and places the
/// toolbar.
///
/// Everything here is WPF device-independent pixel geometry with no UI.
/// <see cref="ToPixels"/> turns a selection in DIP into device pixels; the
/// two agree only at 100% scaling.
/// </summary>
internal static class CaptureGeometry
{
    /// <summary>
    /// The smallest size, in DIP, either axis of the selection keeps while
    /// one of its handles is dragged.
    /// </summary>
    public const double MinSize = 8;

    /// <summary>A normalised rectangle from an anchor to any corner.</summary>
    public static Rect Normalize(Point a, Point b, Rect bounds)
    {
        // Both points are clamped first, so the rectangle never leaves the bounds, whichever
        // corner the anchor is.
        var p1 = Clamp(a, bounds);
        var p2 = Clamp(b, bounds);
        return new Rect(p1, p2);
    }

    public static Point Clamp(Point p, Rect bounds) => new(
        Math.Clamp(p.X, bounds.Left, bounds.Right),
        Math.Clamp(p.Y, bounds.Top, bounds.Bottom));

    /// <summary>
    /// The handle under a point of the selection, or <see cref="SelectionHandle.Inside"/>
    /// when it lands inside the rectangle, or <see cref="SelectionHandle.None"/>
    /// when it lands outside it. <paramref name="tolerance"/> is in DIP.
    /// </summary>
    public static SelectionHandle HitTest(Rect selection, Point p, double tolerance)
    {
        var nearLeft = Math.Abs(p.X - selection.Left) <= tolerance;
        var nearRight = Math.Abs(p.X - selection.Right) <= tolerance;
        var nearTop = Math.Abs(p.Y - selection.Top) <= tolerance;
        var nearBottom = Math.Abs(p.Y - selection.Bottom) <= tolerance;
        // The inside tests widen the rectangle by the tolerance, so a point just outside an edge
        // still picks up that edge's handle.
        var insideX = p.X >= selection.Left - tolerance && p.X <= selection.Right + tolerance;
        var insideY = p.Y >= selection.Top - tolerance && p.Y <= selection.Bottom + tolerance;

        if (!insideX || !insideY)
            return SelectionHandle.None;

        // Corners come before edges, so where two edge tests both hold the corner wins; with a
        // selection narrower than twice the tolerance, left and top win over right and bottom.
        return (nearLeft, nearRight, nearTop, nearBottom) switch
        {
            (true, _, true, _) => SelectionHandle.TopLeft,
            (_, true, true, _) => SelectionHandle.TopRight,
            (true, _, _, true) => SelectionHandle.BottomLeft,
            (_, true, _, true) => SelectionHandle.BottomRight,
            (true, _, _, _) => SelectionHandle.Left,
            (_, true, _, _) => SelectionHandle.Right,
            (_, _, true, _) => SelectionHandle.Top,
            (_, _, _, true) => SelectionHandle.Bottom,
            _ => SelectionHandle.Inside
        };
    }

    /// <summary>
    /// Move one handle of the selection to a point, never letting either edge
    /// cross the other or leave the screen.
    /// </summary>
    public static Rect Resize(Rect selection, SelectionHandle handle, Point p, Rect bounds)
    {
        var left = selection.Left;
        var top = selection.Top;
        var right = selection.Right;
        var bottom = selection.Bottom;

        // Only the edges the handle owns move; Inside or None leaves the rectangle as it is.
        if (handle is SelectionHandle.TopLeft or SelectionHandle.Left or SelectionHandle.BottomLeft)
            left = Math.Clamp(p.X, bounds.Left, Math.Max(bounds.Left, right - MinSize));
        else if (handle is SelectionHandle.TopRight or SelectionHandle.Right or SelectionHandle.BottomRight)
            right = Math.Clamp(p.X, Math.Min(left + MinSize, bounds.Right), bounds.Right);

        if (handle is SelectionHandle.TopLeft or SelectionHandle.Top or SelectionHandle.TopRight)
            top = Math.Clamp(p.Y, bounds.Top, Math.Max(bounds.Top, bottom - MinSize));
        else if (handle is SelectionHandle.BottomLeft or SelectionHandle.Bottom or SelectionHandle.BottomRight)
            bottom = Math.Clamp(p.Y, Math.Min(top + MinSize, bounds.Bottom), bounds.Bottom);

        return new Rect(new Point(left, top), new Point(right, bottom));
    }

    /// <summary>
    /// Slide the whole selection without changing its size, stopping it at the
    /// edge of the screen.
    /// </summary>
    public static Rect Move(Rect selection, Vector delta, Rect bounds) => new(
        Math.Clamp(selection.X + delta.X, bounds.Left, Math.Max(bounds.Left, bounds.Right - selection.Width)),
        Math.Clamp(selection.Y + delta.Y, bounds.Top, Math.Max(bounds.Top, bounds.Bottom - selection.Height)),
        selection.Width, selection.Height);

    /// <summary>
    /// Place the toolbar right-aligned below the selection, above it when
    /// there is no room below, and otherwise inside its bottom edge.
    /// </summary>
    public static Point PlaceToolbar(Rect selection, Size toolbar, Size screen, double gap)
    {
        // Right-aligned with the selection but kept on screen; a toolbar wider than the screen
        // sits at 0.
        var x = Math.Clamp(selection.Right - toolbar.Width, 0, Math.Max(0, screen.Width - toolbar.Width));
        double y;
        if (selection.Bottom + gap + toolbar.Height <= screen.Height)
            y = selection.Bottom + gap;
        else if (selection.Top - gap - toolbar.Height >= 0)
            y = selection.Top - gap - toolbar.Height;
        else
            y = Math.Max(0, Math.Min(selection.Bottom - gap - toolbar.Height, screen.Height - toolbar.Height));

        return new Point(x, y);
    }

    /// <summary>
    /// Where an image of the given size is placed in an area, shrunk to at
    /// most the given share of it, never stretched, and centred.
    /// </summary>
    public static Rect Fit(Size size, Rect area, double share)
    {
        // Capped at 1 so small images are never enlarged; a 4000 by 1000 image in a 1000 by 800
        // area at share 0.8 gets ratio 0.2, so 800 by 200.
        var ratio = Math.Min(1, Math.Min(area.Width * share / size.Width, area.Height * share / size.Height));
        var width = size.Width * ratio;
        var height = size.Height * ratio;
        return new Rect(area.Left + (area.Width - width) / 2, area.Top + (area.Height - height) / 2, width, height);
    }

    /// <summary>
    /// The part of the picture the selection covers, as pixels, for exporting
    /// something the screen freeze does not contain.
    /// </summary>
    public static Int32Rect Crop(Rect selection, Rect placed, int pictureWidth, int pictureHeight)
        => ToPixels(new Rect(selection.X - placed.X, selection.Y - placed.Y, selection.Width, selection.Height),
            pictureWidth / placed.Width, pictureWidth, pictureHeight);

    public static Int32Rect ToPixels(Rect selectionDip, double scale, int bitmapWidth, int bitmapHeight)
    {
        // Corners are rounded separately and the result is at least one pixel each way, so
        // CroppedBitmap always gets a non-empty rectangle inside the bitmap.
        var x = Math.Clamp((int)Math.Round(selectionDip.Left * scale), 0, Math.Max(0, bitmapWidth - 1));
        var y = Math.Clamp((int)Math.Round(selectionDip.Top * scale), 0, Math.Max(0, bitmapHeight - 1));
        // At 150% a selection from 10 to 20.3 DIP gives pixels 15 to 30, width 15.
        var right = Math.Clamp((int)Math.Round(selectionDip.Right * scale), x + 1, Math.Max(x + 1, bitmapWidth));
        var bottom = Math.Clamp((int)Math.Round(selectionDip.Bottom * scale), y + 1, Math.Max(y + 1, bitmapHeight));
        return new Int32Rect(x, y, right - x, bottom - y);
    }
}
