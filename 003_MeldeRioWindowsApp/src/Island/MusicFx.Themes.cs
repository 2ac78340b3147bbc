namespace MeldeRio.Windows.App.Island;

/// <summary>The music theme ids. Settings store them, so they never change.</summary>
internal sealed partial class MusicFx
{
    /// <summary>No animation: the island keeps its plain backdrop.</summary>
    public const string None = "none";
    public const string Eq = "eq";
    public const string Breathe = "breathe";
    public const string Retro = "retro";
    public const string Drop = "drop";
    public const string Neon = "neon";
    public const string Aurora = "aurora";
    public const string Bolt = "bolt";
    public const string Wave = "wave";
    public const string Marquee = "marquee";
    public const string Spark = "spark";
    public const string Pulse = "pulse";
}
