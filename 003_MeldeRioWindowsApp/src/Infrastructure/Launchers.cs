namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>The tool ids of the six premium tools, which the free plan may use a few times.</summary>
internal static class Launchers
{
    public const string MeldeRioMeter = "pdf-to-pictures";
    public const string MirrorHub = "pdf-to-word";
    public const string MeldeRioRepair = "organize-pdf";
    public const string PointerTune = "merge-pdf";
    public const string EyeAssist = "split-pdf";
    public const string StoryBuilder = "compress-pdf";
}
