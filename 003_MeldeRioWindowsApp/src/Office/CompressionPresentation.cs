using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Pdf;

namespace MeldeRio.Windows.App.Office;

/// <summary>The texts of the compression levels: names, estimated savings and result lines.</summary>
internal static class CompressionPresentation
{
	internal static string Name(PdfCompressionLevel level) => level switch
	{
		PdfCompressionLevel.Light => Strings.Tools_CompressLight,
		PdfCompressionLevel.Medium => Strings.Tools_CompressMedium,
		_ => Strings.Tools_CompressStrong,
	};

	/// <summary>
	/// The share a level usually takes off a PDF, shown as an estimate on its card: Light only
	/// packs the file, Medium and Strong also make the pictures smaller.
	/// </summary>
	internal static int Percent(PdfCompressionLevel level) => level switch
	{
		PdfCompressionLevel.Light => 10,
		PdfCompressionLevel.Medium => 40,
		_ => 60,
	};

	/// <summary>The line beside the run button: how many files at which level, and that signatures go.</summary>
	internal static string ActionText(IEnumerable<string> files, PdfCompressionLevel level, bool hadSignatures)
	{
		var text = Strings.Format(Strings.Tools_CompressN, files.Count()) + " · " + Name(level);
		return hadSignatures ? text + " · " + Strings.Tools_SignaturesLost : text;
	}

	/// <summary>Why a file was kept as it was: nothing got smaller at the chosen level.</summary>
	internal static string NoGain(string name, long before, PdfCompressionLevel level)
		=> Strings.Format(Strings.Tools_CompressNoGainDetail, name, ToolsVisual.Size(before), Name(level));

	/// <summary>
	/// Empty when the chosen level did it; else which stronger level was used, after two or three
	/// levels were tried.
	/// </summary>
	internal static string UsedLevel(PdfCompressionLevel chosen, PdfCompressionLevel used)
	{
		if (used <= chosen) return string.Empty;
		return Strings.Format(used - chosen == 1 ? Strings.Tools_CompressTwoLevels : Strings.Tools_CompressThreeLevels, Name(used), Name(chosen));
	}
}
