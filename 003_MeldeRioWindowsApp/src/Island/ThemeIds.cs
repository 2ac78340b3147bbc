namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The music theme ids under the names the edge light show (<see cref="EdgeFx"/>) gives them. The
/// names tell what the edge draws for each theme, not what the theme is called: the lightning
/// edge is <see cref="Aurora"/>, and the aurora theme's edge is <see cref="Twinkle"/>.
/// </summary>
internal static class ThemeIds
{
    public const string Off = MusicFx.None;
    public const string Surf = MusicFx.Eq;
    public const string Ocean = MusicFx.Breathe;
    public const string Fort = MusicFx.Retro;
    public const string Heartbeat = MusicFx.Drop;
    public const string Orbit = MusicFx.Neon;
    public const string Twinkle = MusicFx.Aurora;
    public const string Aurora = MusicFx.Bolt;
    public const string Bioluminescence = MusicFx.Wave;
    public const string Parading = MusicFx.Marquee;
    public const string Comet = MusicFx.Spark;
    public const string Glow = MusicFx.Pulse;
}
