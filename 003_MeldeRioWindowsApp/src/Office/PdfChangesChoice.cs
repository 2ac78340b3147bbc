namespace MeldeRio.Windows.App.Office;

/// <summary>The answer of the changes dialog; None (the default) when it was cancelled.</summary>
internal enum PdfChangesChoice
{
	None,
	Discard,
	SaveAs,
}
