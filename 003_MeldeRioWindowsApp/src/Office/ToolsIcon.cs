namespace MeldeRio.Windows.App.Office;

/// <summary>The marks of the tools menu that are not tools: local work, the main window, a lock.</summary>
internal enum ToolsIcon
{
	Local,
	MainWindow,
	Lock,
}
