using System.Windows.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// Where the music effects take their two colours from: the island skin's own pair, or the
/// album cover's. The setting holds <see cref="Skin"/> or <see cref="Album"/>.
/// </summary>
internal static class MusicColors
{
    /// <summary>Use the skin's colours while a skin is on (the default).</summary>
    public const string Skin = "skin";

    /// <summary>Always use the album cover's colours.</summary>
    public const string Album = "album";

    /// <summary>The themes that draw in the picked pair; the others keep their own colours.</summary>
    public static readonly IReadOnlySet<string> Themes = new HashSet<string>(StringComparer.Ordinal)
    {
        MusicFx.Eq, MusicFx.Breathe, MusicFx.Neon, MusicFx.Aurora, MusicFx.Marquee,
    };

    /// <summary>Reads stored cover tones, written as two colours such as <c>#8B5CF6,#F97316</c>; null when there are none.</summary>
    public static (Color First, Color Second)? Load(string? tones)
    {
        if (string.IsNullOrWhiteSpace(tones)) return null;
        var parts = tones.Split([',', ';', ' '], StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2) return null;
        try
        {
            return ((Color)ColorConverter.ConvertFromString(parts[0]), (Color)ColorConverter.ConvertFromString(parts[1]));
        }
        catch (FormatException) { return null; }
    }

    /// <summary>
    /// The pair to draw with: the skin's when a skin is on and the setting is not <see cref="Album"/>,
    /// else the cover's, else the dark palette's own two colours.
    /// </summary>
    public static (Color First, Color Second) Pick(string? colors, IslandSkin? skin, (Color First, Color Second)? cover)
    {
        if (skin is not null && colors != Album) return (skin.Neon.A, skin.Neon.B);
        return cover ?? (MusicFxPalette.Dark.Sky, MusicFxPalette.Dark.Accent);
    }
}
