namespace MeldeRio.Windows.App.Island;

/// <summary>The music theme ids under the names the top-bar strip (<see cref="StripFx"/>) gives them.</summary>
internal static class StripThemes
{
    public const string Off = MusicFx.Bg;
    public const string EQ = MusicFx.Lotus;
    public const string Breathe = MusicFx.Halo;
    public const string VU = MusicFx.Vu;
    public const string Drop = MusicFx.Ripple;
    public const string Neon = MusicFx.Bars;
    public const string Aurora = MusicFx.Aurora;
    public const string Bolt = MusicFx.Bolt;
    public const string Wave = MusicFx.Wave;
    public const string Marquee = MusicFx.Marquee;
    public const string Sparkle = MusicFx.Sparkle;
    public const string Heart = MusicFx.Heart;
}
