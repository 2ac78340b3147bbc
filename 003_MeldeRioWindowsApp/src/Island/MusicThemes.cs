using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

/// <summary>The music themes, in the order the settings list them.</summary>
internal static class MusicThemes
{
    public static readonly IReadOnlyList<MusicTheme> All =
    [
        new(MusicFx.Bg, () => Strings.MusicTheme_None),
        new(MusicFx.Lotus, () => Strings.MusicTheme_Eq),
        new(MusicFx.Halo, () => Strings.MusicTheme_Breathe),
        new(MusicFx.Vu, () => Strings.MusicTheme_Retro),
        new(MusicFx.Ripple, () => Strings.MusicTheme_Drop),
        new(MusicFx.Bars, () => Strings.MusicTheme_Neon),
        new(MusicFx.Aurora, () => Strings.MusicTheme_Aurora),
        new(MusicFx.Bolt, () => Strings.MusicTheme_Bolt),
        new(MusicFx.Wave, () => Strings.MusicTheme_Wave),
        new(MusicFx.Marquee, () => Strings.MusicTheme_Marquee),
        new(MusicFx.Sparkle, () => Strings.MusicTheme_Spark),
        new(MusicFx.Heart, () => Strings.MusicTheme_Pulse),
    ];

    public static MusicTheme? Find(string? id) => All.FirstOrDefault(t => t.Id == id);

    /// <summary>The theme id to play for a stored id: an unknown or old id plays the neon theme.</summary>
    public static string Effective(string? id) => Find(id)?.Id ?? MusicFx.Bars;
}
