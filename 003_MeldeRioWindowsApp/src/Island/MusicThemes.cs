using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

/// <summary>The music themes, in the order the settings list them.</summary>
internal static class MusicThemes
{
    public static readonly IReadOnlyList<MusicTheme> All =
    [
        new(MusicFx.None, () => Strings.MusicTheme_None),
        new(MusicFx.Eq, () => Strings.MusicTheme_Eq),
        new(MusicFx.Breathe, () => Strings.MusicTheme_Breathe),
        new(MusicFx.Retro, () => Strings.MusicTheme_Retro),
        new(MusicFx.Drop, () => Strings.MusicTheme_Drop),
        new(MusicFx.Neon, () => Strings.MusicTheme_Neon),
        new(MusicFx.Aurora, () => Strings.MusicTheme_Aurora),
        new(MusicFx.Bolt, () => Strings.MusicTheme_Bolt),
        new(MusicFx.Wave, () => Strings.MusicTheme_Wave),
        new(MusicFx.Marquee, () => Strings.MusicTheme_Marquee),
        new(MusicFx.Spark, () => Strings.MusicTheme_Spark),
        new(MusicFx.Pulse, () => Strings.MusicTheme_Pulse),
    ];

    public static MusicTheme? Find(string? id) => All.FirstOrDefault(t => t.Id == id);

    /// <summary>The theme id to play for a stored id: an unknown or old id plays the neon theme.</summary>
    public static string Effective(string? id) => Find(id)?.Id ?? MusicFx.Neon;
}
