/*
 * Host for opening tools, whose default members report no PDF workspace or unsaved changes and
 * allow leaving at once.
 */
namespace MeldeRio.Windows.App.Office;

internal interface IToolsHost
{
	bool IsPdfWorkspace => false;

	bool HasUnsavedPdfChanges => false;

	Task<bool> ConfirmLeaveAsync() => Task.FromResult(true);

	void ClosePdfDocument()
	{ }

	void Open(string toolId, IReadOnlyList<string> files, bool start);
	void Relocalize();
}
