namespace MeldeRio.Windows.App.Office;

/// <summary>Which question the changes dialog asks: none, unsaved changes, or replacing the file
/// (signed or not).</summary>
internal enum PdfLeaveDialog
{
	None,
	Unsaved,
	Replace,
	ReplaceNormal,
	ReplaceSigned,
}
