/*
 * Plays a short animated overlay for a sticker turn on a fixed 348 by 172 canvas. Play lays out
 * one stack per pet in a centred row, adds a count tag when the turn has more pets than it shows,
 * and times everything to leave by one clamped retract moment. Each pet fades and springs in after
 * a 120 ms stagger. Its image runs a keyframe routine chosen by the face, and a particle layer
 * over the face emits glyphs, drops or confetti for that face. Fade keys use absolute times, while
 * Keys and Pct start at a BeginTime and hold their last value; the _play counter shared by Play,
 * Clear and the cleanup timer keeps a stale timer from wiping newer content.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// Shows the pets of a sticker turn: each pops in, performs its face with a
/// small burst, and retracts shortly before the turn's length runs out.
/// </summary>
internal sealed class StickerStage : Canvas
{
    /// <summary>
    /// Face box and image heights; the smaller pair is used when the turn is a burst, so more pets
    /// fit in the 348 px row.
    /// </summary>
    const double Box = 132, PetHeight = 110;
    const double SmallBox = 96, SmallPetHeight = 84;
    /// <summary>
    /// Times in milliseconds: how long the spring entrance and the retract run, how long after a
    /// pet's own start its face routine waits, and the span that the face routine's percentage keys
    /// cover.
    /// </summary>
    const double EmergeMs = 420, FaceDelayMs = 300, FaceMs = 2100, RetractMs = 580;

    static readonly Color Heart = Color.FromRgb(255, 92, 138);
    static readonly Color Gold = Color.FromRgb(255, 214, 10);
    static readonly Color Tear = Color.FromRgb(100, 181, 255);
    static readonly Color Smoke = Color.FromRgb(161, 161, 170);
    static readonly Color Orange = Color.FromRgb(255, 159, 10);
    static readonly Color Sky = Color.FromRgb(127, 166, 245);
    /// <summary>
    /// Six colours, indexed one per confetti piece in the hug burst, so that list and this one must
    /// stay the same length.
    /// </summary>
    static readonly Color[] ConfettiColors =
    {
        Heart, Gold, Sky, Color.FromRgb(48, 209, 88), Orange, Color.FromRgb(192, 132, 252)
    };

    /// <summary>
    /// Play token: each Play and each Clear bumps it, and the cleanup timer compares against it so
    /// only the latest play clears the canvas.
    /// </summary>
    int _play;

    public StickerStage()
    {
        // Ignores the mouse so clicks reach whatever lies beneath; clipping is off so rows wider
        // than the canvas and particles flying past a face still show.
        IsHitTestVisible = false;
        ClipToBounds = false;
        Width = 348;
        Height = 172;
    }

    public void Play(StickerTurn turn, TimeSpan length, bool nameTags)
    {
        // Captures this call's token before the timer is made; the Tick handler compares against
        // it.
        var play = ++_play;
        // Removes any previous pets at once, taking their running animations with them.
        Children.Clear();
        var small = turn.Burst;
        var box = small ? SmallBox : Box;
        // The overflow tag takes one slot in the width sum, like a pet.
        var petCount = turn.Pets.Count + (turn.More > 0 ? 1 : 0);
        // Centres the row of slots with 2 px gaps. Three full pets need 3×132 + 2×2 = 400, so
        // groupLeft = (348 − 400) / 2 = −26 and the row spills past both sides; three small pets
        // need 292 and start at 28.
        var groupLeft = (Width - (petCount * box + (petCount - 1) * 2)) / 2;
        // Retract start in ms from this call, clamped to 620..2520. A 3000 ms turn retracts at
        // 2420. A 1000 ms turn would give 420 and is raised to 620. A 5000 ms turn still retracts
        // at 2520.
        var retractAt = Math.Max(620, Math.Min(2520, length.TotalMilliseconds - RetractMs));
        for (var i = 0; i < turn.Pets.Count; i++)
        {
            // Pets start 120 ms apart; bursts always show name tags, whatever nameTags says.
            var pet = Pet(turn.Pets[i], small, nameTags || small, i * 120, retractAt);
            Canvas.SetLeft(pet, groupLeft + i * (box + 2));
            Canvas.SetTop(pet, 0);
            Children.Add(pet);
        }
        if (turn.More > 0)
        {
            // a small tag counts the rest of the burst
            var more = NameTag(Strings.Get("Island.StickerMore") + turn.More, null, 34);
            // Placed 6 px beyond the slot that petCount reserved for it.
            Canvas.SetLeft(more, groupLeft + turn.Pets.Count * (box + 2) + 6);
            // Centres the 34 px tag on the face box: 132 / 2 − 17 = 49, or 31 for small boxes.
            Canvas.SetTop(more, box / 2 - 17);
            Children.Add(more);
            Appear(more, 500, retractAt);
        }
        // One-shot cleanup 50 ms after the retract finishes; for retractAt 2420 it fires at 3050.
        var done = new DispatcherTimer
        {
            Interval = TimeSpan.FromMilliseconds(retractAt + RetractMs + 50),
        };
        done.Tick += (_, _) =>
        {
            done.Stop();
            // A later Play or Clear has changed _play, so an old timer leaves the newer content
            // alone.
            if (_play == play) Children.Clear();
        };
        done.Start();
    }

    /// <summary>Stops the current play and removes its pets.</summary>
    public void Clear()
    {
        // Bumping the token keeps any pending cleanup timer from acting later.
        _play++;
        Children.Clear();
    }

    /// <summary>
    /// Builds one pet: a face box holding the sticker image with a particle canvas on top and an
    /// optional name tag below, all moved and scaled as one stack. delay is this pet's stagger, and
    /// retractAt is the shared absolute retract time, both in ms.
    /// </summary>
    FrameworkElement Pet(StickerShow show, bool small, bool nameTag, double delay, double retractAt)
    {
        var box = small ? SmallBox : Box;
        var image = new Image
        {
            Source = PetFaces.Sticker(show.Pet, show.Face),
            Height = small ? SmallPetHeight : PetHeight,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Bottom,
            RenderTransformOrigin = new Point(0.5, 1), // the pet rises through its own feet
            Effect = new DropShadowEffect
            {
                Color = Colors.Black, BlurRadius = 18, ShadowDepth = 14, Direction = 270,
                Opacity = 0.35, RenderingBias = RenderingBias.Performance,
            },
        };
        // Shares the Grid cell with the image, so Burst's particle origin is measured from the
        // face box corner.
        var layer = new Canvas { IsHitTestVisible = false };
        var face = new Grid { Width = box, Height = box };
        face.Children.Add(image);
        face.Children.Add(layer); // face particles stay with the pet
        var stack = new StackPanel();
        stack.Children.Add(face);
        if (nameTag) stack.Children.Add(NameTag(show.From.Name, show, 26));
        var scale = new ScaleTransform(1, 1);
        var translate = new TranslateTransform();
        // Scaling pivots on the top centre, so the shrinking stack stays hung from its top edge.
        stack.RenderTransformOrigin = new Point(0.5, 0);
        stack.RenderTransform = new TransformGroup
        {
            Children = { scale, translate },
        };
        // Reduced motion gets only an opacity fade from time zero, with no stagger, transforms,
        // face routine, particles or shadow.
        if (!Motion.Enabled)
        {
            stack.Opacity = 0;
            stack.BeginAnimation(OpacityProperty, Fade(retractAt, 0, 370, 370));
            image.Effect = null;
            return stack;
        }
        // Starts hidden. The fade keeps it at 0 through the stagger delay, reaches 1 200 ms later,
        // and fades out over RetractMs from retractAt.
        stack.Opacity = 0;
        stack.BeginAnimation(OpacityProperty, Fade(retractAt, delay, 200, RetractMs));
        // Keys begins at delay, so its key times are relative and retractAt − delay lands on the
        // shared absolute retract time. The stack starts 48 px above its slot, springs down over
        // EmergeMs, holds, then rises back. Third pet with retractAt 2420: starts at 240, settles
        // by 660, leaves at 2420, gone at 3000.
        translate.BeginAnimation(TranslateTransform.YProperty, Keys(delay, retractAt + RetractMs,
            (0, -48), (EmergeMs, 0, Motion.SpringIsland), (retractAt - delay, 0), (retractAt - delay + RetractMs, -48, Motion.EaseOut)));
        // Scale follows the same four keys, from 0.2 to 1 and back to 0.2; one animation object
        // drives both axes.
        var retract = Keys(delay, retractAt + RetractMs,
            (0, 0.2), (EmergeMs, 1, Motion.SpringIsland), (retractAt - delay, 1), (retractAt - delay + RetractMs, 0.2, Motion.EaseOut));
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, retract);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, retract);

        // The face routine begins FaceDelayMs after this pet's own start, and its keys span
        // FaceMs.
        PlayFace(show.Face, image, delay + FaceDelayMs);
        // Particle travel is scaled to 0.75 on small pets to match the smaller box.
        Burst(show.Face, layer, box, delay, small ? 0.75 : 1);
        return stack;
    }

    /// <summary>
    /// Replaces the image's transform with scale, then rotation, then translation, pivoting on the
    /// bottom centre set in Pet. Each pair is (percent of FaceMs, value), so (14, −10) means 10 px
    /// up at 294 ms after delay. An unknown face leaves the image still.
    /// </summary>
    static void PlayFace(string face, Image image, double delay)
    {
        var move = new TranslateTransform();
        var spin = new RotateTransform();
        var size = new ScaleTransform(1, 1);
        image.RenderTransform = new TransformGroup { Children = { size, spin, move } };
        switch (face)
        {
            case StickerFaceIds.FaceLove:
                // Two 10 px hops with a 4 % swell at each peak, done by 56 % (1176 ms), then rest.
                Frame(move, delay, (0, 0), (14, -10), (28, 0), (42, -10), (56, 0), (100, 0));
                Frame(size, delay, (0, 1), (14, 1.04), (28, 1), (42, 1.04), (56, 1), (100, 1));
                break;
            // Rocks ±7° with shrinking swings and small bobs, settling by 56 %.
            case StickerFaceIds.FaceCheering:
                Frame(spin, delay, (0, 0), (6, -7), (12, 7), (18, -7), (24, 7), (30, -6),
                    (36, 6), (42, -5), (48, 4), (56, 0), (100, 0));
                Frame(move, delay, (0, 0), (6, -2), (12, 0), (18, -2), (24, 0), (30, -2), (36, 0), (100, 0));
                break;
            case StickerFaceIds.FacePeek:
                // Sinks 5 px while squashed wider and shorter, holding from 18 % to 78 %.
                Frame(move, delay, (0, 0), (18, 5), (78, 5), (100, 0));
                FrameX(size, delay, (0, 1), (18, 1.03), (78, 1.03), (100, 1));
                FrameY(size, delay, (0, 1), (18, 0.94), (78, 0.94), (100, 1));
                Frame(spin, delay, (0, 0), (18, 0), (48, -2), (78, 0), (100, 0));
                break;
            case StickerFaceIds.FaceSleepy:
                // Stretches to 113 % and rebounds, then sways between −9° and 9°.
                Frame(size, delay, (0, 1), (16, 1.13), (26, 0.97), (34, 1), (100, 1));
                Frame(spin, delay, (0, 0), (34, 0), (46, -9), (56, 9), (66, -7), (76, 0), (100, 0));
                break;
            case StickerFaceIds.FaceJump:
                // Squashes into a 22 px jump, stretches on landing, then makes a smaller 6 px hop.
                Frame(move, delay, (0, 0), (7, -22), (20, 0), (30, -6), (40, 0), (100, 0));
                FrameX(size, delay, (0, 1), (7, 0.96), (20, 1.06), (40, 1), (100, 1));
                FrameY(size, delay, (0, 1), (7, 1.08), (20, 0.94), (40, 1), (100, 1));
                break;
            case StickerFaceIds.FaceWink:
                Frame(spin, delay, (0, 0), (25, -8), (50, 8), (75, -4), (100, 0));
                Frame(size, delay, (0, 1), (25, 1), (50, 1.03), (75, 1), (100, 1));
                break;
            case StickerFaceIds.FaceHug:
                Frame(move, delay, (0, 0), (12, -16), (24, 0), (36, -16), (48, 0), (100, 0));
                Frame(spin, delay, (0, 0), (12, -6), (24, 4), (36, 6), (48, 0), (100, 0));
                break;
            case StickerFaceIds.FaceWave:
                Frame(spin, delay, (0, 0), (30, -4), (70, 4), (100, 0));
                break;
            case StickerFaceIds.FaceSit:
                Frame(move, delay, (0, 0), (13, -8), (26, 0), (40, 0), (62, 0), (74, 0), (86, -6), (100, 0));
                Frame(size, delay, (0, 1), (13, 1.03), (26, 1), (100, 1));
                Frame(spin, delay, (0, 0), (40, -7), (62, -7), (74, 0), (100, 0));
                break;
        }
    }

    /// <summary>
    /// The overloads pick the property from the transform type; translation only ever animates Y
    /// here.
    /// </summary>
    static void Frame(TranslateTransform move, double delay, params (double P, double V)[] frames) =>
        move.BeginAnimation(TranslateTransform.YProperty, Pct(delay, frames));

    static void Frame(RotateTransform spin, double delay, params (double P, double V)[] frames) =>
        spin.BeginAnimation(RotateTransform.AngleProperty, Pct(delay, frames));

    /// <summary>
    /// Same keys on both axes for uniform scale; FrameX and FrameY animate the axes separately for
    /// squash and stretch.
    /// </summary>
    static void Frame(ScaleTransform size, double delay, params (double P, double V)[] frames)
    {
        FrameX(size, delay, frames);
        FrameY(size, delay, frames);
    }

    static void FrameX(ScaleTransform size, double delay, params (double P, double V)[] frames) =>
        size.BeginAnimation(ScaleTransform.ScaleXProperty, Pct(delay, frames));

    static void FrameY(ScaleTransform size, double delay, params (double P, double V)[] frames) =>
        size.BeginAnimation(ScaleTransform.ScaleYProperty, Pct(delay, frames));

    /// <summary>
    /// Adds the face's particles to the pet's layer. Start times are delay + startMs, so particles
    /// follow the pet's stagger but not FaceDelayMs; k multiplies distances, not timings.
    /// </summary>
    static void Burst(string face, Canvas layer, double box, double delay, double k)
    {
        // Particles spring from the horizontal centre, 40 % down the box: (66, 52.8) for a full
        // box.
        Point origin = new(box / 2, box * 0.4);
        // Wraps one particle. Scale and opacity start at 0, so the piece is invisible until
        // animated; callbacks that don't animate scale must set it to 1 themselves.
        void Loosed(FrameworkElement piece, double startMs, double ms, Action<FrameworkElement, TranslateTransform, ScaleTransform, RotateTransform, double, double> animate)
        {
            var translate = new TranslateTransform();
            var scale = new ScaleTransform(0, 0);
            var rotate = new RotateTransform();
            piece.RenderTransformOrigin = new Point(0.5, 0.5);
            piece.RenderTransform = new TransformGroup { Children = { scale, rotate, translate } };
            piece.Opacity = 0;
            // Centring needs the measured size, which exists only after layout, so the position is
            // set on Loaded.
            piece.Loaded += (_, _) =>
            {
                Canvas.SetLeft(piece, origin.X - piece.ActualWidth / 2);
                Canvas.SetTop(piece, origin.Y - piece.ActualHeight / 2);
            };
            layer.Children.Add(piece);
            // The callback gets the piece, its three transforms, the absolute begin time and the
            // duration.
            animate(piece, translate, scale, rotate, delay + startMs, ms);
        }
        // Rises 62·k px while drifting dx·k sideways, with 30 % of the drift done in the first
        // fifth.
        void Bubble(FrameworkElement p, double dx, double startMs, double ms) =>
            Loosed(p, startMs, ms, (e, m, s, _, d, t) =>
            {
                e.BeginAnimation(OpacityProperty, Pct(d, t, (0, 0), (20, 1), (100, 0)));
                m.BeginAnimation(TranslateTransform.XProperty, Pct(d, t, (0, 0), (20, dx * 0.3 * k), (100, dx * k)));
                m.BeginAnimation(TranslateTransform.YProperty, Pct(d, t, (0, 0), (20, -14 * k), (100, -62 * k)));
                s.BeginAnimation(ScaleTransform.ScaleXProperty, Pct(d, t, (0, 0.4), (20, 1), (100, 1.05)));
                s.BeginAnimation(ScaleTransform.ScaleYProperty, Pct(d, t, (0, 0.4), (20, 1), (100, 1.05)));
            });
        // Appears in place at (dx, dy)·k with an overshoot to 1.15 and holds. It then sinks 8·k px
        // while shrinking and fading.
        void Pop(FrameworkElement p, double dx, double dy, double startMs, double ms) =>
            Loosed(p, startMs, ms, (e, m, s, _, d, t) =>
            {
                m.X = dx * k;
                e.BeginAnimation(OpacityProperty, Pct(d, t, (0, 0), (25, 1), (70, 1), (100, 0)));
                m.BeginAnimation(TranslateTransform.YProperty, Pct(d, t, (0, dy * k), (70, dy * k), (100, (dy - 8) * k)));
                s.BeginAnimation(ScaleTransform.ScaleXProperty, Pct(d, t, (0, 0), (25, 1.15), (70, 1), (100, 0.9)));
                s.BeginAnimation(ScaleTransform.ScaleYProperty, Pct(d, t, (0, 0), (25, 1.15), (70, 1), (100, 0.9)));
            });
        // Full size from the start; falls 30·k px and fades.
        void Drip(FrameworkElement p, double dx, double startMs, double ms) =>
            Loosed(p, startMs, ms, (e, m, s, _, d, t) =>
            {
                m.X = dx * k;
                s.ScaleX = s.ScaleY = 1;
                e.BeginAnimation(OpacityProperty, Pct(d, t, (0, 0), (20, 1), (100, 0)));
                m.BeginAnimation(TranslateTransform.YProperty, Pct(d, t, (0, 0), (100, 30 * k)));
            });
        switch (face)
        {
            // Four hearts starting 220 ms apart, at 500, 720, 940 and 1160 ms after the pet, 1300
            // ms each.
            case StickerFaceIds.FaceLove:
            {
                // little hearts rising
                foreach (var (dx, i) in new[] { -26.0, 22, -6, 30 }.Select((v, i) => (v, i)))
                    Bubble(Glyph("💕", Heart, 18), dx, 500 + i * 220, 1300);
                break;
            }
            case StickerFaceIds.FaceCheering:
            {
                // sparkles popping and soaring
                foreach (var (sp, i) in new[] { (-50.0, -20.0), (48.0, -36.0), (-40.0, -56.0) }.Select((v, i) => (v, i)))
                    Pop(Glyph("✦", Gold, 12, FontWeights.ExtraBold), sp.Item1, sp.Item2, 500 + i * 220, 900);
                break;
            }
            // Drops start at 630, 830 and 1030 ms.
            case StickerFaceIds.FaceSit:
            {
                // drops sliding down
                foreach (var (dx, i) in new[] { -10.0, 8, -2 }.Select((v, i) => (v, i)))
                    Drip(TearDrop(), dx, 630 + i * 200, 900);
                break;
            }
            // Starts 450 ms apart; the upper pair begins at −8 and the lower at 6, each falling
            // 30·k.
            case StickerFaceIds.FacePeek:
            {
                // two tears down each cheek
                foreach (var (sp, i) in new[] { (-16.0, -8.0), (14, -8), (-16, 6), (14, 6) }.Select((v, i) => (v, i)))
                    Loosed(TearDrop(), 500 + i * 450, 900, (e, m, s, _, d, t) =>
                    {
                        m.X = sp.Item1 * k;
                        s.ScaleX = s.ScaleY = 1;
                        e.BeginAnimation(OpacityProperty, Pct(d, t, (0, 0), (20, 1), (100, 0)));
                        m.BeginAnimation(TranslateTransform.YProperty, Pct(d, t, (0, sp.Item2 * k), (100, (sp.Item2 + 30) * k)));
                    });
                break;
            }
            // Grows from 0.4 to 1.4 while drifting outward to 1.6 times dx.
            case StickerFaceIds.FaceSleepy:
            {
                // rising z's
                foreach (var (dx, i) in new[] { -44.0, 44 }.Select((v, i) => (v, i)))
                    Loosed(Glyph("z", Smoke, 14), 500 + i * 220, 800, (e, m, s, _, d, t) =>
                    {
                        e.BeginAnimation(OpacityProperty, Pct(d, t, (0, 0), (30, 0.9), (100, 0)));
                        m.BeginAnimation(TranslateTransform.XProperty, Pct(d, t, (0, dx * k), (100, dx * 1.6 * k)));
                        m.BeginAnimation(TranslateTransform.YProperty, Pct(d, t, (0, -46 * k), (100, -64 * k)));
                        s.BeginAnimation(ScaleTransform.ScaleXProperty, Pct(d, t, (0, 0.4), (100, 1.4)));
                        s.BeginAnimation(ScaleTransform.ScaleYProperty, Pct(d, t, (0, 0.4), (100, 1.4)));
                    });
                break;
            }
            case StickerFaceIds.FaceJump:
            {
                // one orange "!" snaps up
                Pop(Glyph("!", Orange, 26, FontWeights.Black), 46, -64, 500, 700);
                break;
            }
            // Each appears at its own point and grows and tilts to 45° by half time. It then
            // shrinks back to nothing.
            case StickerFaceIds.FaceWink:
            {
                // a ring of kisses
                foreach (var (sp, i) in new[] { (-52.0, -50.0), (50, -40), (-36, -80), (40, -82), (0, -96) }.Select((v, i) => (v, i)))
                    Loosed(Glyph("💋", Gold, 15), 500 + i * 220, 1000, (e, m, s, r, d, t) =>
                    {
                        m.X = sp.Item1 * k;
                        m.Y = sp.Item2 * k;
                        e.BeginAnimation(OpacityProperty, Pct(d, t, (0, 0), (50, 1), (100, 0)));
                        s.BeginAnimation(ScaleTransform.ScaleXProperty, Pct(d, t, (0, 0), (50, 1), (100, 0)));
                        s.BeginAnimation(ScaleTransform.ScaleYProperty, Pct(d, t, (0, 0), (50, 1), (100, 0)));
                        r.BeginAnimation(RotateTransform.AngleProperty, Pct(d, t, (0, 0), (50, 45), (100, 0)));
                    });
                break;
            }
            case StickerFaceIds.FaceHug:
            {
                // six little confetti rectangles fountain and fall
                foreach (var (sp, i) in new[] { (-58.0, -18.0, -160.0), (-76, -34, -90), (-94, -50, -20), (58, -18, 50), (76, -34, 120), (94, -50, 190) }.Select((v, i) => (v, i)))
                {
                    // Tuples are (x travel, y travel, spin in degrees); the first three go left,
                    // the last three right.
                    var rect = new System.Windows.Shapes.Rectangle
                    {
                        Width = 7, Height = 10, RadiusX = 2, RadiusY = 2,
                        Fill = new SolidColorBrush(ConfettiColors[i]),
                    };
                    // i % 3 launches mirrored pairs together: pieces 0 and 3 at 500 ms, 1 and 4 at
                    // 560, 2 and 5 at 620.
                    Loosed(rect, 500 + i % 3 * 60, 1200, (e, m, s, r, d, t) =>
                    {
                        s.ScaleX = s.ScaleY = 1;
                        e.BeginAnimation(OpacityProperty, Pct(d, t, (0, 0), (12, 1), (100, 0)));
                        m.BeginAnimation(TranslateTransform.XProperty, Pct(d, t, (0, 0), (100, sp.Item1 * k)));
                        m.BeginAnimation(TranslateTransform.YProperty, Pct(d, t, (0, 0), (100, sp.Item2 * k)));
                        r.BeginAnimation(RotateTransform.AngleProperty, Pct(d, t, (0, 0), (100, sp.Item3)));
                    });
                }
                break;
            }
            case StickerFaceIds.FaceWave:
            {
                // Three glyphs rising with growing rightward drift, 1500 ms each.
                foreach (var (v, i) in new[] { (18.0, "❤"), (30.0, "❤"), (42.0, "★") }.Select((v, i) => (v, i)))
                    Bubble(Glyph(v.Item2, Sky, 14, FontWeights.ExtraBold), v.Item1, 500 + i * 220, 1500);
                break;
            }
        }
    }

    /// <summary>
    /// Builds a pill-shaped tag. With a show it holds the sender's avatar and name, plus a count
    /// above one; with null it holds only the text, as for the overflow tag.
    /// </summary>
    static Border NameTag(string text, StickerShow? show, double height)
    {
        var stack = new StackPanel { Orientation = Orientation.Horizontal, VerticalAlignment = VerticalAlignment.Center };
        // The avatar is 8 px shorter than the tag, leaving 4 px above and below.
        if (show != null)
            stack.Children.Add(new AvatarView
            {
                Avatar = show.From.Avatar,
                NameText = show.From.Name,
                Seed = show.From.Uid,
                Size = height - 8,
                Margin = new Thickness(0, 0, 6, 0),
            });
        var name = new TextBlock
        {
            Text = text, FontSize = 12, FontWeight = FontWeights.SemiBold,
            VerticalAlignment = VerticalAlignment.Center,
        };
        // A resource reference keeps the text colour following theme resource changes.
        name.SetResourceReference(TextBlock.ForegroundProperty, "CBIslandText");
        stack.Children.Add(name);
        if (show != null && show.Count > 1)
            stack.Children.Add(new TextBlock
            {
                Text = Strings.Get("Island.StickerCount") + show.Count,
                FontSize = 12, FontWeight = FontWeights.ExtraBold,
                Foreground = new SolidColorBrush(Orange),
                Margin = new Thickness(5, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center,
            });
        // Corner radius of half the height gives round ends, and MinWidth = height keeps a short
        // tag at least a circle. Left padding is smaller beside an avatar.
        var tag = new Border
        {
            Height = height, MinWidth = height,
            Padding = new Thickness(show == null ? 9 : 4, 0, 10, 0),
            CornerRadius = new CornerRadius(height / 2), HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 6, 0, 0), Child = stack,
        };
        tag.SetResourceReference(Border.BackgroundProperty, "CBSoftFill");
        return tag;
    }

    /// <summary>
    /// Opacity-only entrance for the overflow tag, in step with the pets' fade.
    /// </summary>
    static void Appear(FrameworkElement element, double delay, double retractAt)
    {
        element.Opacity = 0;
        element.BeginAnimation(OpacityProperty, Fade(retractAt, delay, 200, RetractMs));
    }

    /// <summary>
    /// Opacity keys at absolute times from when the animation is applied: hidden until delay, up
    /// over inMs, held, then down over outMs from outAt. With delay 240 and retractAt 2420: 0 until
    /// 240, 1 at 440, held to 2420, 0 at 3000.
    /// </summary>
    static DoubleAnimationUsingKeyFrames Fade(double outAt, double delay = 0, double inMs = 370, double outMs = 370)
    {
        var a = new DoubleAnimationUsingKeyFrames { Duration = Motion.Ms(outAt + outMs) };
        a.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        a.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(delay))));
        a.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(delay + inMs))));
        // Max keeps the hold key from falling before the fade-in has finished.
        a.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(Math.Max(outAt, delay + inMs)))));
        a.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(outAt + outMs))));
        return a;
    }

    /// <summary>
    /// Key times are ms after BeginTime, and HoldEnd keeps the last value once the keys end. A null
    /// ease gives a linear segment.
    /// </summary>
    static DoubleAnimationUsingKeyFrames Keys(double delay, double total, params (double Ms, double V, IEasingFunction? Ease)[] frames)
    {
        var a = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = TimeSpan.FromMilliseconds(delay), FillBehavior = FillBehavior.HoldEnd,
        };
        foreach (var (ms, v, ease) in frames)
            a.KeyFrames.Add(new EasingDoubleKeyFrame(v, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(ms)), ease!));
        return a;
    }

    static DoubleAnimationUsingKeyFrames Keys(double delay, double total, params (double Ms, double V)[] frames) =>
        Keys(delay, total, frames.Select(f => (f.Ms, f.V, (IEasingFunction?)null)).ToArray());
    /// <summary>
    /// Lets a call mix frames in the order plain, eased, plain, eased, as Pet's
    /// entrance-and-retract keys do.
    /// </summary>
    static DoubleAnimationUsingKeyFrames Keys(double delay, double total,
        (double Ms, double V) a, (double Ms, double V, IEasingFunction Ease) b, (double Ms, double V) c, (double Ms, double V, IEasingFunction Ease) d) =>
        Keys(delay, total, new[] { (a.Ms, a.V, (IEasingFunction?)null), (b.Ms, b.V, b.Ease), (c.Ms, c.V, (IEasingFunction?)null), (d.Ms, d.V, d.Ease) });

    static DoubleAnimationUsingKeyFrames Pct(double delay, params (double P, double V)[] frames) =>
        Pct(delay, FaceMs, frames);
    /// <summary>
    /// Key times are percentages of ms after delay, all with one sine in-out ease; the two-argument
    /// form uses FaceMs, so 50 means 1050 ms.
    /// </summary>
    static DoubleAnimationUsingKeyFrames Pct(double delay, double ms, params (double P, double V)[] frames)
    {
        var a = new DoubleAnimationUsingKeyFrames
        {
            BeginTime = TimeSpan.FromMilliseconds(delay), FillBehavior = FillBehavior.HoldEnd,
        };
        var ease = new SineEase { EasingMode = EasingMode.EaseInOut };
        foreach (var (p, v) in frames)
            a.KeyFrames.Add(new EasingDoubleKeyFrame(v, KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(ms * p / 100)), ease));
        return a;
    }

    /// <summary>
    /// Text glyph in the emoji font; weight defaults to bold.
    /// </summary>
    static TextBlock Glyph(string text, Color color, double size, FontWeight? weight = null) =>
        new()
        {
            Text = text, FontSize = size, FontWeight = weight ?? FontWeights.Bold,
            Foreground = new SolidColorBrush(color), FontFamily = new FontFamily("Segoe UI Emoji"),
        };
    /// <summary>
    /// A 9 by 13 drop filled with the tear colour; Stretch.Fill fits the path into that box.
    /// </summary>
    static System.Windows.Shapes.Path TearDrop() => new()
    {
        Width = 9, Height = 13, Stretch = Stretch.Fill, Fill = new SolidColorBrush(Tear),
        Data = Geometry.Parse("M3.5 0.8 C1.9 2.8 0.7 5.0 0.7 7.8 C0.7 10.2 2.6 12.2 5 12.2 C7.4 12.2 9.3 10.2 9.3 7.8 C9.3 5.0 8.1 2.8 6.5 0.8 C6 0.1 4 0.1 3.5 0.8 Z"),
    };
}
