using MeldeRio.Windows.App.Office;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>The tool ids of the six premium tools, which the free plan may use a few times.</summary>
internal static class Launchers
{
    public const string MeldeRioMeter = ToolIds.PdfToPictures;
    public const string MirrorHub = ToolIds.PdfToWord;
    public const string MeldeRioRepair = ToolIds.ExtractPdf;
    public const string PointerTune = ToolIds.MergePdf;
    public const string EyeAssist = ToolIds.SplitPdf;
    public const string StoryBuilder = ToolIds.CompressPdf;
}
