namespace MeldeRio.Windows.App.Island;

/// <summary>The music theme ids under the names the top-bar strip (<see cref="StripFx"/>) gives them.</summary>
internal static class StripThemes
{
    public const string Off = MusicFx.None;
    public const string EQ = MusicFx.Eq;
    public const string Breathe = MusicFx.Breathe;
    public const string Retro = MusicFx.Retro;
    public const string Drop = MusicFx.Drop;
    public const string Neon = MusicFx.Neon;
    public const string Aurora = MusicFx.Aurora;
    public const string Bolt = MusicFx.Bolt;
    public const string Wave = MusicFx.Wave;
    public const string Marquee = MusicFx.Marquee;
    public const string Sparkle = MusicFx.Spark;
    public const string Heart = MusicFx.Pulse;
}
