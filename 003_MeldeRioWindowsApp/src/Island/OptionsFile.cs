namespace MeldeRio.Windows.App.Island;

/// <summary>The island's settings defaults: what an options file that never stored a value
/// reads as, and what the island shows before the application sends its own.</summary>
internal static class OptionsFile
{
    /// <summary>The neon theme: an unset or unknown theme plays it (see <see cref="MusicThemes.Effective"/>).</summary>
    public const string DefaultMusicTheme = MusicFx.Neon;

    /// <summary>No skin: the plain island.</summary>
    public const string DefaultSkin = IslandSkins.NoneId;

    /// <summary>The music effects take the skin's colours while a skin is on.</summary>
    public const string DefaultMusicColors = MusicColors.Skin;
}
