using System.Windows.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The colours the music effects draw with, worked out from the theme's background: a light theme
/// gets deeper inks so the effects stay visible on it. Equal when the theme is equal.
/// </summary>
internal sealed record MusicFxPalette(bool Light, Color Bg, Color Fill2)
{
    /// <summary>The palette of the dark theme, also used where no theme is known.</summary>
    public static readonly MusicFxPalette Dark = new(false, Color.FromRgb(0x11, 0x11, 0x14), Color.FromRgb(0x2C, 0x2C, 0x30));

    /// <summary>The main effect colour.</summary>
    public Color Sky => Light ? Color.FromRgb(58, 110, 220) : Color.FromRgb(127, 166, 245);

    /// <summary>The second colour that pairs with <see cref="Sky"/> when there is no cover.</summary>
    public Color Accent => Light ? Color.FromRgb(226, 104, 28) : Color.FromRgb(249, 146, 60);

    /// <summary>The tint the background flashes to under lightning.</summary>
    public Color BoltBg => Light ? Color.FromRgb(30, 45, 90) : Color.FromRgb(190, 210, 255);

    public Color BoltGlow => Light ? Color.FromRgb(70, 110, 230) : Color.FromRgb(120, 160, 255);

    public Color BoltCore => Light ? Color.FromRgb(30, 50, 120) : Colors.White;

    public Color WaveBack => Light ? Color.FromArgb(70, 58, 110, 220) : Color.FromArgb(80, 127, 166, 245);

    public Color WaveFront => Light ? Color.FromArgb(130, 58, 110, 220) : Color.FromArgb(150, 127, 166, 245);

    public Color WaveCrest => Light ? Color.FromRgb(40, 80, 190) : Color.FromRgb(220, 230, 255);

    public Color SparkGlow => Light ? Color.FromRgb(120, 100, 230) : Color.FromRgb(200, 190, 255);

    public Color Spark => Light ? Color.FromRgb(90, 70, 200) : Colors.White;

    public Color HeartGlow => Light ? Color.FromArgb(120, 230, 50, 80) : Color.FromArgb(160, 255, 90, 110);

    public Color Heart => Light ? Color.FromRgb(220, 40, 70) : Color.FromRgb(255, 120, 135);

    /// <summary>The held peak of the level meter.</summary>
    public Color Peak => Light ? Color.FromRgb(30, 30, 35) : Colors.White;

    /// <summary>Opacity factor of the aurora blobs, lower on light themes where they would wash out the text.</summary>
    public double AuroraK => Light ? 0.7 : 1;

    /// <summary>Resting opacity of an unlit marquee bulb.</summary>
    public double MarqueeOff => Light ? 0.28 : 0.18;
}
