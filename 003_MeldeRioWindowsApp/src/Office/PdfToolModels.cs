/*
 * Holds the data behind the PDF and Office tool screen: one `ToolInput` per added file, plus a
 * `PdfToolState` for the chosen tool. `PdfToolState` decides which paths the tool accepts and
 * keeps the input order and the clicked pages. It also builds the selected-pages text and counts
 * split outputs. `PdfPasswordFlow` keeps reading a file, asking for a password each time one is
 * required or wrong, until the read succeeds or the user cancels.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using MeldeRio.Windows.Office;
using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Excel;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;

namespace MeldeRio.Windows.App.Office;

/// <summary>
/// Only `Path` is set at construction; page count, password, errors and previews are set on the
/// instance later.
/// </summary>
internal sealed class ToolInput
{
	public ToolInput(string path)
	    => Path = path;

	internal string Path { get; }

	internal int Pages { get; set; }

	internal int Rotation { get; set; }

	internal string? Password { get; set; }

	internal bool HadSignatures { get; set; }

	internal OfficeErrorKind? Error { get; set; }

	internal bool EncryptedPdfTooLarge { get; set; }

	internal OfficeErrorKind? PreviewError { get; set; }

	internal ExcelPreviewFile? Workbook { get; set; }

	internal WordPage? WordPage { get; set; }

	internal PictureInfo? Picture { get; set; }
}

internal sealed class PdfToolState
{
	internal List<ToolInput> Inputs { get; } = [];

	// 点选页（内部页码 0 基）
	internal SortedSet<int> Selected { get; } = [];

	string? _toolId;
	int _anchor;

	public PdfToolState(string toolId)
	    => _toolId = toolId;

	/// <summary>
	/// Folders are never accepted. Picture tools accept pictures, `MergeExcel` accepts the Excel
	/// family, `MergeWord` defers to `WordPresentation`, and every other tool accepts only the PDF
	/// extension, ignoring case.
	/// </summary>
	internal bool Accepts(string path)
	{
	    var accepted = !Directory.Exists(path) && (_toolId switch
	    {
	        ToolIds.PicturesToPdf or ToolIds.CompressPicture or ToolIds.ConvertPicture => ToolsCatalog.IsPicture(path),
	        ToolIds.MergeExcel => OfficeFormats.FamilyOf(Path.GetExtension(path)) is OfficeFamily.Excel,
	        ToolIds.MergeWord => WordPresentation.Accepts(path),
	        _ => Path.GetExtension(path).Equals(ToolsCatalog.PdfExtension, StringComparison.OrdinalIgnoreCase)
	    });
	    // The listed tools take any number of files; every other tool accepts a file only while
	    // `Inputs` is empty, so it holds at most one.
	    return accepted && (_toolId is ToolIds.PicturesToPdf or ToolIds.CompressPicture or ToolIds.MergeExcel
	        or ToolIds.PdfToWord or ToolIds.MergePdf or ToolIds.MergeWord or ToolIds.CompressPdf
	        or ToolIds.ConvertPicture || Inputs.Count == 0);
	}

	/// <summary>
	/// Indices outside the list, or equal indices, do nothing. Example: [A,B,C] with `Move(0,2)`
	/// removes A to give [B,C], then inserts it at 2, giving [B,C,A].
	/// </summary>
	internal void Move(int from, int to)
	{
	    if (from < 0 || from >= Inputs.Count || to < 0 || to >= Inputs.Count || from == to)
	    {
	        return;
	    }
	    var item = Inputs[from];
	    Inputs.RemoveAt(from);
	    Inputs.Insert(to, item);
	}

	/// <summary>
	/// A shift-click adds every page between the anchor and the clicked page, inclusive, replacing
	/// the selection unless control is also held, and leaves the anchor unchanged. A plain click
	/// toggles one page and moves the anchor. Example: anchor 2, shift-click 5 gives {2,3,4,5}.
	/// </summary>
	internal void Select(int page, bool control, bool shift)
	{
	    if (shift)
	    {
	        if (!control) { Selected.Clear(); }
	        for (var index = Math.Min(_anchor, page); index <= Math.Max(_anchor, page); index++)
	        {
	            _ = Selected.Add(index);
	        }
	        return;
	    }
	    if (!Selected.Add(page)) { _ = Selected.Remove(page); }
	    _anchor = page;
	}

	/// <summary>
	/// Trailing spaces and dots are stripped first, and an empty result stays empty. Example:
	/// "report. " with ".pdf" becomes "report.pdf", while "a.PDF" is kept as it is.
	/// </summary>
	internal static string WithExtension(string typed, string extension)
	{
	    var stem = typed.TrimEnd(' ', '.');
	    return stem.Length == 0 || stem.EndsWith(extension, StringComparison.OrdinalIgnoreCase) ? stem : stem + extension;
	}

	/// <summary>
	/// Turns the 0-based set into 1-based text in ascending order, so {0,2} becomes "1", the
	/// separator, then "3".
	/// </summary>
	internal string PagesText
	    => string.Join(ToolsCatalog.PageListSeparator, Selected.Select(page => (page + 1).ToString(CultureInfo.InvariantCulture)));

	/// <summary>
	/// `NumberStyles.None` rejects signs, spaces and separators, so any such text becomes N = 0.
	/// </summary>
	internal static int CountOutputs(int pages, SplitPdfMode mode, string number, string ranges)
	    => PdfSplitter.CountOutputs(pages, new SplitPdfOptions
	    {
	        Mode = mode,
	        N = int.TryParse(number, NumberStyles.None, CultureInfo.InvariantCulture, out var value) ? value : 0,
	        Ranges = ranges
	    });
}

internal static class PdfPasswordFlow
{
	/// <summary>
	/// On `WrongPassword` the prompt receives true, and on `PasswordRequired` it receives false. A
	/// null answer cancels and returns null. Other exceptions propagate. On success it returns the
	/// page count with the password that worked.
	/// </summary>
	internal static async Task<(int Pages, string? Password)?> ReadAsync(Func<string?, Task<int>> read, Func<bool, Task<string?>> prompt, string? password = null)
	{
	    while (true)
	    {
	        try
	        {
	            return (await read(password), password);
	        }
	        catch (OfficeException exception) when (exception.Kind is OfficeErrorKind.PasswordRequired or OfficeErrorKind.WrongPassword)
	        {
	            if ((password = await prompt(exception.Kind is OfficeErrorKind.WrongPassword)) is null)
	            {
	                return null;
	            }
	        }
	    }
	}
}
