namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The music theme ids under the names the edge light show (<see cref="EdgeFx"/>) gives them. The
/// names tell what the edge draws for each theme, not what the theme is called: the lightning
/// edge is <see cref="Aurora"/>, and the aurora theme's edge is <see cref="Twinkle"/>.
/// </summary>
internal static class ThemeIds
{
    public const string Off = MusicFx.Bg;
    public const string Surf = MusicFx.Lotus;
    public const string Ocean = MusicFx.Halo;
    public const string Fort = MusicFx.Vu;
    public const string Heartbeat = MusicFx.Ripple;
    public const string Orbit = MusicFx.Bars;
    public const string Twinkle = MusicFx.Aurora;
    public const string Aurora = MusicFx.Bolt;
    public const string Bioluminescence = MusicFx.Wave;
    public const string Parading = MusicFx.Marquee;
    public const string Comet = MusicFx.Sparkle;
    public const string Glow = MusicFx.Heart;
}
