using System.Diagnostics;
using System.Drawing;

namespace MeldeRio.Windows.App.Recording;

/// <summary>
/// The halo drawn under the cursor in a recording: a soft yellow disc with a ring that ripples out of it
/// once a second. The ripple's clock only runs while <see cref="Active"/>, so a paused recording resumes
/// the ripple where it stood.
/// </summary>
internal sealed class CursorHighlight : IDisposable
{
    private const float Radius = 22;
    private const float RippleRadius = 34;
    private static readonly TimeSpan RipplePeriod = TimeSpan.FromSeconds(1);

    private readonly Stopwatch _clock = Stopwatch.StartNew();
    private readonly SolidBrush _halo = new(Color.FromArgb(90, 255, 214, 0));
    private readonly Pen _ring = new(Color.FromArgb(200, 255, 214, 0), 2.5f);

    /// <summary>False freezes the ripple; callable from any thread.</summary>
    public bool Active
    {
        set
        {
            if (value) _clock.Start();
            else _clock.Stop();
        }
    }

    /// <summary>Draws the halo centred on the cursor's hotspot at (<paramref name="x"/>, <paramref name="y"/>).</summary>
    public void Draw(Graphics g, int x, int y)
    {
        g.FillEllipse(_halo, x - Radius, y - Radius, Radius * 2, Radius * 2);
        // The ring grows from the disc's edge outwards and fades as it goes.
        var t = (float)(_clock.Elapsed.TotalMilliseconds % RipplePeriod.TotalMilliseconds / RipplePeriod.TotalMilliseconds);
        var r = Radius + (RippleRadius - Radius) * t;
        _ring.Color = Color.FromArgb((int)(200 * (1 - t)), 255, 214, 0);
        g.DrawEllipse(_ring, x - r, y - r, r * 2, r * 2);
    }

    public void Dispose()
    {
        _halo.Dispose();
        _ring.Dispose();
    }
}
