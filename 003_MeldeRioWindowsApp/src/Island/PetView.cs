using System.Windows;
using System.Windows.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The pet, drawn from the chosen skin's faces (<see cref="PetFaces.Current"/>) for its
/// <see cref="Mood"/>. It hops when it celebrates, bobs to the beat and waddles while walking.
/// Its own motion is drawn inside it, so owners stay free to set its RenderTransform.
/// </summary>
internal sealed class PetView : FrameworkElement
{
    private const double CelebrateSeconds = 1.4;
    private const double BobDecay = 6;

    private PetMood _mood = PetMood.Resting;
    private bool _walking;
    private double _facing = 1;
    private double _celebrateLeft;
    private double _bob;
    private double _clock;
    private TimeSpan _last;
    private bool _ticking;

    public PetView()
    {
        Loaded += (_, _) => PetFaces.Changed += OnFacesChanged;
        Unloaded += (_, _) => { PetFaces.Changed -= OnFacesChanged; StopTicking(); };
    }

    public PetMood Mood
    {
        get => _mood;
        set { if (value != _mood) { _mood = value; InvalidateVisual(); } }
    }

    /// <summary>Walking adds a waddle.</summary>
    public bool Walking
    {
        get => _walking;
        set { if (value != _walking) { _walking = value; if (value) StartTicking(); InvalidateVisual(); } }
    }

    /// <summary>Which way the pet looks: the sign is what counts (negative looks left).</summary>
    public double Facing
    {
        get => _facing;
        set { double sign = value < 0 ? -1 : 1; if (sign != _facing) { _facing = sign; InvalidateVisual(); } }
    }

    /// <summary>A cheering hop, as when a session finishes or a send lands.</summary>
    public void Celebrate()
    {
        _celebrateLeft = CelebrateSeconds;
        StartTicking();
    }

    /// <summary>A bob of <paramref name="strength"/> (0 to 1) on a music beat.</summary>
    public void BobToBeat(double strength)
    {
        _bob = Math.Max(_bob, Math.Clamp(strength, 0, 1));
        StartTicking();
    }

    protected override void OnRender(DrawingContext dc)
    {
        if (ActualWidth <= 0 || ActualHeight <= 0) return;
        ImageSource face;
        try
        {
            var faces = PetFaces.Current;
            face = faces.For(_mood == PetMood.Sleeping, _mood is PetMood.Happy or PetMood.Listening, _celebrateLeft > 0);
        }
        catch (IOException) { return; }   // the skin's pictures are missing: nothing to draw
        double aspect = face.Height > 0 ? face.Width / face.Height : 1;
        double height = Math.Min(ActualHeight, ActualWidth / aspect);
        double width = height * aspect;
        double x = (ActualWidth - width) / 2, y = ActualHeight - height;

        // A hop: up and down twice over the celebration; a beat bob: a short dip; a waddle: a tilt.
        double lift = _celebrateLeft > 0 ? Math.Abs(Math.Sin((CelebrateSeconds - _celebrateLeft) / CelebrateSeconds * 2 * Math.PI)) * height * 0.18 : 0;
        double dip = _bob * height * 0.06;
        double tilt = _walking ? Math.Sin(_clock * 12) * 6 : 0;
        var centre = new Point(ActualWidth / 2, ActualHeight);
        dc.PushTransform(new TranslateTransform(0, dip - lift));
        dc.PushTransform(new RotateTransform(tilt, centre.X, centre.Y));
        dc.PushTransform(new ScaleTransform(_facing, 1, centre.X, 0));
        dc.DrawImage(face, new Rect(x, y, width, height));
        dc.Pop();
        dc.Pop();
        dc.Pop();
    }

    private void OnFacesChanged() => InvalidateVisual();

    private void StartTicking()
    {
        if (_ticking) return;
        _ticking = true;
        _last = TimeSpan.Zero;
        CompositionTarget.Rendering += OnFrame;
    }

    private void StopTicking()
    {
        if (!_ticking) return;
        _ticking = false;
        CompositionTarget.Rendering -= OnFrame;
    }

    private void OnFrame(object? sender, EventArgs e)
    {
        var now = ((RenderingEventArgs)e).RenderingTime;
        double dt = _last == TimeSpan.Zero ? 0 : Math.Min(0.1, (now - _last).TotalSeconds);
        _last = now;
        _clock += dt;
        _celebrateLeft = Math.Max(0, _celebrateLeft - dt);
        _bob *= Math.Exp(-BobDecay * dt);
        if (_bob < 0.01) _bob = 0;
        InvalidateVisual();
        if (_celebrateLeft <= 0 && _bob <= 0 && !_walking) StopTicking();
    }
}
