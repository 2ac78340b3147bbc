using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace MeldeRio.Windows.App.Views;

/// <summary>
/// The gold crown that marks a premium feature. It glints now and then unless <see cref="Still"/>;
/// it scales to whatever size it is given.
/// </summary>
internal sealed class PremiumBadge : FrameworkElement
{
    /// <summary>
    /// Shared by every badge and frozen, so no instance can change it and WPF need not track it for
    /// changes.
    /// </summary>
    private static readonly Geometry Crown = Frozen(Geometry.Parse(
        "M 2,9 L 5,17 L 19,17 L 22,9 L 16.5,12.5 L 12,4 L 7.5,12.5 Z M 5,19 L 19,19 L 19,21 L 5,21 Z"));

    private static readonly Brush Gold = Frozen(new LinearGradientBrush(
        Color.FromRgb(0xFF, 0xD8, 0x6B), Color.FromRgb(0xE0, 0x9A, 0x1F), new Point(0, 0), new Point(1, 1)));

    private static readonly Brush Glint = Frozen(new SolidColorBrush(Color.FromArgb(0xCC, 0xFF, 0xFF, 0xFF)));

    private double _glint;

    private static readonly DependencyProperty GlintProperty = DependencyProperty.Register(
        "GlintPhase", typeof(double), typeof(PremiumBadge),
        new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsRender, (d, e) => ((PremiumBadge)d)._glint = (double)e.NewValue));

    public PremiumBadge()
    {
        Width = 16;
        Height = 15;
        Loaded += (_, _) => Animate();
        // Passing null removes the animation, so a detached badge stops ticking. Loaded starts it
        // again.
        Unloaded += (_, _) => BeginAnimation(GlintProperty, null);
    }

    /// <summary>No glint: for small badges in lists, where motion would distract.</summary>
    public bool Still { get; set; }

    protected override void OnRender(DrawingContext dc)
    {
        if (ActualWidth <= 0 || ActualHeight <= 0) return;
        // The crown is drawn on a 24 by 24 grid and scaled to fit, centred.
        double scale = Math.Min(ActualWidth, ActualHeight) / 24;
        dc.PushTransform(new TranslateTransform((ActualWidth - 24 * scale) / 2, (ActualHeight - 24 * scale) / 2));
        dc.PushTransform(new ScaleTransform(scale, scale));
        dc.DrawGeometry(Gold, null, Crown);
        if (_glint > 0)
        {
            dc.PushOpacity(_glint);
            dc.PushClip(Crown);
            // The bar is 4 wide and starts at 20 × phase − 1: from −1 at phase 0 to 19 at phase 1.
            // It sweeps the crown's 2..22 span, and the clip keeps it inside the crown.
            dc.DrawRectangle(Glint, null, new Rect(2 + 20 * _glint - 3, 0, 4, 24));
            dc.Pop();
            dc.Pop();
        }
        // These two pops match the translate and scale pushes, in reverse order.
        dc.Pop();
        dc.Pop();
    }

    private void Animate()
    {
        if (Still || !SystemParameters.ClientAreaAnimation) return;
        var glint = new DoubleAnimationUsingKeyFrames { RepeatBehavior = RepeatBehavior.Forever, Duration = TimeSpan.FromSeconds(4) };
        glint.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.Zero)));
        glint.KeyFrames.Add(new LinearDoubleKeyFrame(1, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.6))));
        // The drop to 0 just after the sweep hides the glint for the rest of the 4 s cycle,
        // because OnRender skips it at 0.
        glint.KeyFrames.Add(new DiscreteDoubleKeyFrame(0, KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0.61))));
        BeginAnimation(GlintProperty, glint);
    }

    private static T Frozen<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }
}
