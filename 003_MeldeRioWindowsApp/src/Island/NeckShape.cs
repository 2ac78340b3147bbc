using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The liquid neck between the island's edge and a blob that leaves it or flows back into it (a
/// drop card, the connectivity bubble, the pet). It is drawn behind the blob, in the blob's colour,
/// and thins as it stretches until it snaps.
/// </summary>
internal sealed class NeckShape
{
    /// <summary>The thinnest the waist gets before the neck snaps, as a part of the blob's diameter.</summary>
    private const double ThinnestWaist = 0.08;

    private readonly Path _path;

    public NeckShape()
    {
        _path = new Path
        {
            Fill = Frozen(new SolidColorBrush(Color.FromRgb(0x1E, 0x1E, 0x1E))),
            IsHitTestVisible = false,
            Visibility = Visibility.Collapsed,
            SnapsToDevicePixels = false,
        };
    }

    /// <summary>The neck's element; the owner puts it behind the blob on the blob's canvas.</summary>
    public UIElement Element => _path;

    public void Hide() => _path.Visibility = Visibility.Collapsed;

    /// <summary>
    /// Draws the neck from the island's edge to the blob. Points and lengths come in screen device
    /// pixels; <paramref name="center"/>, <paramref name="side"/> and <paramref name="scale"/> map
    /// them into the owner's canvas as <c>(p - center) / scale + side / 2</c> (the identity for
    /// center (0,0), side 0, scale 1).
    /// </summary>
    /// <param name="spark">The blob's centre.</param>
    /// <param name="sparkHalf">The blob's half size across <paramref name="dir"/>.</param>
    /// <param name="mouthHalf">The blob's half size along <paramref name="dir"/>.</param>
    /// <param name="edge">Where the neck leaves the island.</param>
    /// <param name="dir">The way out of the island, from <paramref name="edge"/> toward the blob.</param>
    /// <param name="mouth">Half the width of the neck where it meets the island.</param>
    /// <param name="progress">1 while fully joined, falling to 0 as it is about to snap.</param>
    /// <param name="dia">The blob's diameter at rest, which sets the thinnest waist.</param>
    /// <param name="flat">How far the neck's foot runs flat along the island's edge before it curves away.</param>
    /// <returns>Whether a neck was drawn; when not, it is hidden.</returns>
    public bool Build(Point center, double side, double scale, Point spark, double sparkHalf, double mouthHalf,
        Point edge, Vector dir, double mouth, double progress, double dia, double flat)
    {
        if (scale <= 0 || dir.Length < 1e-6 || sparkHalf <= 0.5 || progress <= 0)
        {
            Hide();
            return false;
        }
        Point Map(Point p) => new((p.X - center.X) / scale + side / 2, (p.Y - center.Y) / scale + side / 2);

        dir.Normalize();
        var across = new Vector(-dir.Y, dir.X);
        double gap = Vector.Multiply(spark - edge, dir) - mouthHalf;
        // The neck reaches into the blob a little, so no seam shows where they meet.
        Point tip = spark - dir * (mouthHalf * 0.6);
        double reach = Math.Max(0, Vector.Multiply(tip - edge, dir));
        double waist = Math.Max(dia * ThinnestWaist, sparkHalf * (0.2 + 0.6 * Math.Clamp(progress, 0, 1)));
        waist = Math.Min(waist, Math.Min(mouth, sparkHalf));
        double foot = mouth + Math.Max(0, flat);
        double joint = Math.Min(sparkHalf * 0.9, Math.Max(waist, sparkHalf * 0.75));
        // The waist sits halfway across the gap, or at the edge when the blob still touches the island.
        Point middle = edge + dir * (Math.Max(0, gap) / 2 + Math.Min(reach, mouthHalf * 0.2));

        var figure = new StreamGeometry();
        using (var ctx = figure.Open())
        {
            ctx.BeginFigure(Map(edge + across * foot), true, true);
            // Foot: runs flat along the edge, then bends out toward the waist.
            ctx.BezierTo(Map(edge + across * mouth), Map(middle - dir * (gap / 4) + across * waist), Map(middle + across * waist), true, true);
            ctx.BezierTo(Map(middle + dir * (gap / 4) + across * waist), Map(tip - dir * (mouthHalf * 0.3) + across * joint), Map(tip + across * joint), true, true);
            ctx.LineTo(Map(tip - across * joint), true, true);
            ctx.BezierTo(Map(tip - dir * (mouthHalf * 0.3) - across * joint), Map(middle + dir * (gap / 4) - across * waist), Map(middle - across * waist), true, true);
            ctx.BezierTo(Map(middle - dir * (gap / 4) - across * waist), Map(edge - across * mouth), Map(edge - across * foot), true, true);
        }
        figure.Freeze();
        _path.Data = figure;
        _path.Visibility = Visibility.Visible;
        return true;
    }

    private static T Frozen<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }
}
