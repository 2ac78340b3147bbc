namespace MeldeRio.Windows.App.Office;

/// <summary>The draw tools, in the order of their buttons and icon paths.</summary>
internal enum PdfDrawTool
{
	Pen,
	Highlighter,
	Line,
	Arrow,
	Rectangle,
	Ellipse,
	Text,
	Eraser,
}
