namespace MeldeRio.Windows.App.Friends;

// Where a profile picture is cut. Centre and zoom are asked of the short side, so 1 is
// the whole of the shorter way across at any aspect.
//
// Degrees are quarter turns only.
internal readonly record struct AvatarCrop(
    double Cx, double Cy, double Zoom, int Turn)
{
    public static AvatarCrop Start { get; } = new(0.5, 0.5, 1, 0);

    public const double MostSourcePixels = 128;
    public const double SmallBelow = 144;
    public const int MostSide = 256;

    // The frame's own side in the picture's pixels at this zoom.
    public double Side(double width, double height)
    {
        var (w, h) = Turned(width, height);
        return Math.Min(w, h) / Zoom;
    }

    // The crop held inside the picture: zoom within its range and the centre kept far
    // enough from the edges.
    public AvatarCrop Clamped(double width, double height)
    {
        // Zoom is held between 1, the whole short side, and MostZoom, so the frame never shows
        // fewer than MostSourcePixels source pixels.
        var zoom = Math.Clamp(Zoom, 1, MostZoom(width, height));
        var (w, h) = Turned(width, height);
        // room is half the frame's side as a fraction; for a 400×300 picture at zoom 2 it is 75
        // pixels, so Cx stays within 0.1875..0.8125.
        var room = Math.Min(w, h) / zoom / 2;
        var cx = Fit(Cx, room / w);
        var cy = Fit(Cy, room / h);
        return this with { Cx = cx, Cy = cy, Zoom = zoom };
    }

    public double MostZoom(double width, double height)
    {
        var (w, h) = Turned(width, height);
        // A 1024-pixel short side gives zoom up to 8; anything at or below 128 pixels allows no
        // zoom past 1.
        return Math.Clamp(Math.Min(w, h) / MostSourcePixels, 1, 8);
    }

    // The picture's own quarter turns, 0..3, in degrees.
    int Degrees => (Turn % 4 + 4) % 4 * 90;

    /// <summary>
    /// When the margin reaches half the picture, the frame covers that whole axis and the centre is
    /// pinned to the middle.
    /// </summary>
    static double Fit(double value, double margin) =>
        margin >= 0.5 ? 0.5 : Math.Clamp(value, margin, 1 - margin);

    // a quarter turn trades a picture's width and height
    public (double Width, double Height) Turned(double width, double height) =>
        Degrees % 180 != 0 ? (height, width) : (width, height);

    // The picture's own drawn rect inside the frame, given its measured size, with the
    // scale and the angle.
    public (double X, double Y, double Width, double Height, double Drawn, int Degrees) Layout(
        double width, double height, double frame, double offset, bool rubber = false)
    {
        var (w, h) = Turned(width, height);
        var drawn = frame / Math.Min(w, h) * Zoom;

        // Rubber shows a fraction of a pull past the edge.
        var half = frame / 2;
        var needX = half / (w * drawn);
        var needY = half / (h * drawn);
        var cx = Fit(Cx, needX);
        var cy = Fit(Cy, needY);
        // Only 30% of the pull past the clamped centre is shown, so the picture resists at the
        // edge instead of stopping dead.
        if (rubber) { cx += (Cx - cx) * 0.3; cy += (Cy - cy) * 0.3; }

        var x = offset + frame / 2 + (0.5 - cx) * w * drawn;
        var y = offset + frame / 2 + (0.5 - cy) * h * drawn;
        // The returned rect uses the unturned size; the turn is applied by the caller about the
        // rect's centre.
        return (x - width * drawn / 2, y - height * drawn / 2, width * drawn, height * drawn, drawn, Degrees);
    }

    // Dragging moves the picture by as much as the finger, so the crop moves the other
    // way by that fraction of the picture's drawn width and height.
    public AvatarCrop Moved(double width, double height, double frame, double dx, double dy)
    {
        var (w, h) = Turned(width, height);
        var drawn = frame / Math.Min(w, h) * Zoom;
        return this with { Cx = Cx - dx / (w * drawn), Cy = Cy - dy / (h * drawn) };
    }

    // Zoomed at a point given in frame coordinates from the frame's middle: the point
    // under the finger stays where it is.
    public AvatarCrop ZoomedAt(double width, double height, double frame, double zoom,
                               double px = 0, double py = 0)
    {
        var before = Clamped(width, height);
        zoom = Math.Clamp(zoom, 1, MostZoom(width, height));
        var (w, h) = Turned(width, height);
        var now = frame / Math.Min(w, h) * before.Zoom;
        var then = now * zoom / before.Zoom;
        // The frame point is first turned into a picture fraction at the current scale, then the
        // centre is placed so that fraction stays under it at the new scale.
        var centre = (
            Cx: before.Cx + px / (w * now),
            Cy: before.Cy + py / (h * now));
        return new AvatarCrop(
            centre.Cx - px / (w * then),
            centre.Cy - py / (h * then), zoom, Turn).Clamped(width, height);
    }

    // one quarter turn, back to the whole picture
    public AvatarCrop Turned90() => Start with { Turn = (Turn + 1) % 4 };

    // The slider's own position: 0..1000, logarithmic in zoom.
    public double Slider(double width, double height)
    {
        var most = MostZoom(width, height);
        // A slider of 500 with MostZoom 4 is zoom 2, halfway in log terms rather than in zoom.
        return most <= 1 ? 0 : Math.Log(Zoom) / Math.Log(most) * 1000;
    }

    public static double ZoomAt(double slider, double mostZoom) =>
        mostZoom <= 1 ? 1 : Math.Pow(mostZoom, Math.Clamp(slider, 0, 1000) / 1000);

    // The crop in the picture's own pixels: a square inside the picture, measured in
    // the turned picture's axes.
    public (int X, int Y, int Side) Source(int width, int height)
    {
        var c = Clamped(width, height);
        var (w, h) = Turned(width, height);
        // The side is at least 1 pixel, and the final clamp keeps the square inside the picture
        // after rounding.
        var side = (int)Math.Max(1, Math.Round(Math.Min(w, h) / c.Zoom));
        var x = (int)Math.Round(c.Cx * w - side / 2d);
        var y = (int)Math.Round(c.Cy * h - side / 2d);
        return (Math.Clamp(x, 0, (int)w - side), Math.Clamp(y, 0, (int)h - side), side);
    }
}
