/*
 * Builds display text for merging Excel files: a status line, a default output name, the button
 * label and a check on file names.
 */
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Excel;

namespace MeldeRio.Windows.App.Office;

internal static class ExcelPresentation
{
	/// <summary>
	/// A null file shows the reading label. An encoding, when present, wins over the sheet count.
	/// Exactly one sheet uses the singular text.
	/// </summary>
	internal static string Meta(ExcelPreviewFile? file) => file is null
		? Strings.Label_ReadingFile
		: file.Encoding is { } encoding
			? $"{Strings.Tools_Encoding} {encoding}"
			: Strings.Format(file.Sheets == 1 ? Strings.Tools_ExcelOneSheet : Strings.Tools_ExcelSheets, file.Sheets);

	/// <summary>
	/// For example, "report.csv" becomes "report" plus the xlsx extension. A null name falls back
	/// to the resource default.
	/// </summary>
	internal static string DefaultName(string? first) => Path.GetFileNameWithoutExtension(first ?? Strings.Tools_OutputFileName) + Strings.Files_XlsxExtension;

	internal static string ButtonLabel(int count) => Strings.Format(Strings.Tools_MergeFiles, count);

	/// <summary>
	/// The bare extension ".xlsx" fails because its stem is blank. The extension check ignores
	/// case.
	/// </summary>
	internal static bool ValidName(string? name) => !string.IsNullOrWhiteSpace(name) && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0 && name.EndsWith(Strings.Files_XlsxExtension, StringComparison.OrdinalIgnoreCase) && !string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(name));
}
