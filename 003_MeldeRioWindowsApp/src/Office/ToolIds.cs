namespace MeldeRio.Windows.App.Office;

/// <summary>
/// The ids of the tools: those of <see cref="ToolsCatalog.All"/>, and the library's own id for the
/// viewer's extract job. The three workspace ids open the PDF workspace in its view, organize and
/// draw modes.
/// </summary>
internal static class ToolIds
{
	public const string ToPdf = "to-pdf";
	public const string PicturesToPdf = "pictures-to-pdf";
	public const string PdfToPictures = "pdf-to-pictures";
	public const string PdfToWord = "pdf-to-word";
	public const string ConvertPicture = "convert-picture";
	public const string CompressPicture = "compress-picture";
	public const string MergePdf = "merge-pdf";
	public const string SplitPdf = "split-pdf";
	public const string CompressPdf = "compress-pdf";
	public const string MergeExcel = "merge-excel";
	public const string MergeWord = "merge-word";

	/// <summary>The workspace in view mode.</summary>
	public const string Split = "view-pdf";

	/// <summary>The workspace in organize mode; also the premium tool viewer extraction is charged as.</summary>
	public const string ExtractPdf = "organize-pdf";

	/// <summary>The workspace in draw mode.</summary>
	public const string OrganizePdf = "draw-pdf";

	/// <summary>The library's extract job (<c>ExtractPdfTool</c>), queued by the workspace.</summary>
	public const string ExtractPages = "extract-pdf";

	/// <summary>The picture screen that converts.</summary>
	public const string Picture = ConvertPicture;

	/// <summary>The picture screen that compresses.</summary>
	public const string Compress = CompressPicture;

	/// <summary>Pictures to Word: no screen of this id exists yet, so it opens the placeholder.</summary>
	public const string Word = "image-to-text";

	/// <summary>No tool of this id exists; the screens leave its rows out.</summary>
	public const string ProtectPdf = "protect-pdf";
}
