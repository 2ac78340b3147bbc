namespace MeldeRio.Windows.App.Island;

/// <summary>The music theme ids. Settings store them, so they never change.</summary>
internal sealed partial class MusicFx
{
    /// <summary>No animation: the island keeps its plain backdrop.</summary>
    public const string Bg = "none";
    public const string Lotus = "eq";
    public const string Halo = "breathe";
    public const string Vu = "retro";
    public const string Ripple = "drop";
    public const string Bars = "neon";
    public const string Aurora = "aurora";
    public const string Bolt = "bolt";
    public const string Wave = "wave";
    public const string Marquee = "marquee";
    public const string Sparkle = "spark";
    public const string Heart = "pulse";
}
