/*
 * Recomputes the action area of the tools screen from the current inputs and options: whether the
 * run button is enabled, how many pages or outputs are selected, the validation message, and the
 * button and summary labels. UpdateAction hands picture tools to PictureAction and otherwise fills
 * _valid and _selectedCount, which the later label and button steps read. Split tools also get a
 * preview list of the first output files. The remaining helpers choose which inputs still need
 * work and find the runner's jobs that share the current job's BatchId.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office;
using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pictures;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfToolsScreen
{
    /// <summary>
    /// Order matters: _valid and _selectedCount are settled first, then the validation text, the
    /// counts, the preview and the buttons are drawn from them.
    /// </summary>
    void UpdateAction()
    {
        if (IsPictureTool) { PictureAction(); return; }
        var inputs = State.Inputs;
        var pages = inputs.Sum(f => f.Pages);
        // Any input with a load or preview error blocks the run, and merge tools need at least two
        // files.
        _valid = inputs.Count > 0 && inputs.All(f => !f.Error.HasValue && !f.PreviewError.HasValue) && (!IsMerge || inputs.Count >= 2);
        // Excel merge also waits until its preview is built and not busy.
        if (ToolId == ToolIds.MergeExcel)
            _valid &= !_excelPreviewBusy && _excelPreview is not null && ExcelPresentation.ValidName(MergeName());
        if (ToolId == ToolIds.MergeWord)
            _valid &= WordPresentation.CanMerge(inputs.Select(f => f.Path).ToArray(), _host.WordEngineAvailable) && WordPresentation.ValidName(MergeName());

        // The same flag later swaps the summary for the needs-Word text.
        var needsWord = ToolId == ToolIds.PdfToWord && !ToolsEngineAvailability.Has(OfficeFamily.Word);
        _valid &= !needsWord;
        // Starts as the total page count and is replaced below for picture export and split.
        _selectedCount = pages;
        string? error = null;
        // Only the PDF merge clears _valid here; the Excel and Word checks on the next lines just
        // set the message, because their name checks are already part of _valid above.
        if (ToolId == ToolIds.MergePdf && !MergePdfTool.ValidFileName(MergeName()))
        {
            _valid = false;
            error = Strings.Tools_FileNameError;
        }
        if (ToolId == ToolIds.MergeExcel && !ExcelPresentation.ValidName(MergeName())) error = Strings.Tools_FileNameError;
        if (ToolId == ToolIds.MergeWord && !WordPresentation.ValidName(MergeName())) error = Strings.Tools_FileNameError;
        // Page mode 1 with no selected pages skips range parsing entirely.
        if (ToolId == ToolIds.PdfToPictures && _pageMode == 1 && State.Selected.Count == 0) { _valid = false; _selectedCount = 0; }
        else try
        {
            // PageRanges.Parse throws OfficeException on a bad expression, which lands in the
            // catch below.
            if (ToolId == ToolIds.PdfToPictures && pages > 0 && PagesText() is { } expression) _selectedCount = PageRanges.Parse(expression, pages).Count;
            if (ToolId == ToolIds.SplitPdf && pages > 0) _selectedCount = PdfToolState.CountOutputs(pages, _splitMode, _number, _ranges);
        }
        catch (OfficeException)
        {
            _valid = false;
            _selectedCount = 0;
            // Every-N splits report a number error; other failures report a range error that
            // includes the page count.
            error = ToolId == ToolIds.SplitPdf && _splitMode == SplitPdfMode.EveryN ? Strings.Tools_NumberError : Strings.Format(Strings.Tools_RangeError, pages);
        }
        if (_validation is not null)
        {
            _validation.Text = error ?? "";
            _validation.Visibility = error is null ? Visibility.Collapsed : Visibility.Visible;
        }
        if (_outputCount is not null) _outputCount.Text = ToolId == ToolIds.SplitPdf ? Strings.Format(Strings.Tools_MakesFiles, _selectedCount) : _pageMode == 1 ? Strings.Format(Strings.Tools_SelectionCount, State.Selected.Count, pages) : Strings.PageCount(_selectedCount);
        if (ToolId == ToolIds.SplitPdf) RenderSplitPreview(pages, error is null);
        // Loading takes priority over Running, which takes priority over the tool-specific label.
        RunButton.Content = _loading > 0 ? Strings.Tools_Loading :
            Running ? Strings.Tools_Working :
            ToolId == ToolIds.MergePdf ? Strings.Format(Strings.Tools_MergeFiles, inputs.Count) :
            ToolId == ToolIds.MergeExcel ? ExcelPresentation.ButtonLabel(inputs.Count) :
            ToolId == ToolIds.MergeWord ? Strings.Format(Strings.Tools_MergeFiles, inputs.Count) :
            ToolId == ToolIds.PdfToPictures ? Strings.Format(Strings.Tools_SavePictures, _selectedCount) :
            ToolId == ToolIds.PicturesToPdf ? Strings.Tools_MakePdf :
            ToolId == ToolIds.CompressPdf ? Strings.Tools_Compress :
            ToolId == ToolIds.PdfToWord ? Strings.Tools_ToWord :
            Strings.Tools_SplitAction;
        RunButton.IsEnabled = _valid && !Busy;
        RunButton.Opacity = RunButton.IsEnabled ? 1 : 0.45;
        OptionsPanel.IsEnabled = !Busy;
        PicturesPanel.IsEnabled = !Busy;
        AddButton.IsEnabled = !Busy;
        // Because && binds tighter than ||, picture export and split hide the add row only once a
        // file is loaded, while pictures-to-PDF, a running job or a finished compression always
        // hide it.
        AddRow.Visibility = ToolId == ToolIds.PicturesToPdf || Running || ToolId is ToolIds.PdfToPictures or ToolIds.SplitPdf && inputs.Count > 0 || CompressDone ? Visibility.Collapsed : Visibility.Visible;
        FileTotal.Text = ToolId == ToolIds.MergePdf ? Strings.Format(Strings.Tools_FilesPages, inputs.Count, pages) : "";

        SummaryText.Text = ToolId == ToolIds.MergePdf ? Strings.PageCount(pages) :
            ToolId == ToolIds.MergeExcel ? Strings.Tools_ExcelSavedAs :
            ToolId == ToolIds.MergeWord ? Strings.Format(Strings.Tools_FilesCount, inputs.Count) :
            ToolId == ToolIds.PdfToPictures ? Strings.Format(Strings.Tools_PicturesSummary, _selectedCount, _exportOptions.Format == PictureFormat.Png ? ToolsCatalog.PictureFormats[0].Name : ToolsCatalog.PictureFormats[1].Name, _exportOptions.Dpi) :
            ToolId == ToolIds.PicturesToPdf ? Strings.PicturesToPages(inputs.Count) :
            ToolId == ToolIds.CompressPdf ? CompressionPresentation.ActionText(inputs.Select(f => f.Path), _compressionLevel, inputs.Any(f => f.HadSignatures)) :
            ToolId == ToolIds.PdfToWord ? needsWord ? Strings.Tools_NeedsWord : Strings.Format(Strings.Tools_FilesCount, inputs.Count) :
            Strings.Format(Strings.Tools_FilesCount, _selectedCount);
        ActionContents.Visibility = CompressDone ? Visibility.Collapsed : Visibility.Visible;
        if (IsCompress) { SummaryText.TextWrapping = TextWrapping.Wrap; SummaryText.Margin = new Thickness(0, 0, 16, 0); }
    }

    /// <summary>
    /// Rebuilds the preview from scratch, showing at most eight rows plus a count of the rest. For
    /// example, with every 3 pages on 10 pages, row i=3 starts at index 9 with min(3, 1) = 1 page
    /// and is labelled "10".
    /// </summary>
    void RenderSplitPreview(int pages, bool valid)
    {
        if (_splitPreview is null) return;
        _splitPreview.Children.Clear();
        if (!valid || pages == 0) return;
        var options = SplitOptions();
        var file = System.IO.Path.GetFileNameWithoutExtension(State.Inputs[0].Path);
        // In range mode each comma-separated piece is parsed again to get its first page and page
        // count.
        var expressions = options.Mode == SplitPdfMode.Ranges ? _ranges.Split(',') : [];
        for (var i = 0; i < Math.Min(8, _selectedCount); i++)
        {
            var first = options.Mode == SplitPdfMode.EachPage ? i : i * options.N;
            var count = options.Mode == SplitPdfMode.EachPage ? 1 : Math.Min(options.N, pages - first);
            if (options.Mode == SplitPdfMode.Ranges) { var selection = PageRanges.Parse(expressions[i], pages); first = selection[0]; count = selection.Count; }
            // Each-page labels are zero-padded to at least three digits, or to the digit count of
            // the page total; page 42 of 1200 becomes "0042".
            var label = options.Mode != SplitPdfMode.EachPage ? count == 1 ? (first + 1).ToString(CultureInfo.InvariantCulture) : first + 1 + Strings.Tools_RangeDash + (first + count) : Strings.Tools_PagePrefix + (first + 1).ToString("D" + Math.Max(3, pages.ToString(CultureInfo.InvariantCulture).Length), CultureInfo.InvariantCulture);
            var row = new DockPanel { Margin = new Thickness(6), Width = 206 };
            row.Children.Add(ToolsVisual.Badge(".pdf"));
            var text = new StackPanel();
            var nameText = ToolsVisual.Text($"{file}{Strings.Tools_RangeDash}{label}{Strings.Tools_PdfExtension}", 12.5, ToolsKeys.Ink, FontWeights.SemiBold);
            nameText.TextWrapping = TextWrapping.Wrap; nameText.TextTrimming = TextTrimming.CharacterEllipsis;
            text.Children.Add(nameText);
            text.Children.Add(ToolsVisual.Text(Strings.PageCount(count), 12, ToolsKeys.Muted));
            row.Children.Add(text);
            _splitPreview.Children.Add(row);
        }
        if (_selectedCount > 8) _splitPreview.Children.Add(ToolsVisual.Text(Strings.Tools_OthersPrefix + (_selectedCount - 8), 13, ToolsKeys.Muted));
    }

    /// <summary>
    /// Target 1 is PNG and 2 is Word; any other value falls back to the second picture format, JPG.
    /// </summary>
    string TargetName => _convertTarget switch { 1 => ToolsCatalog.PictureFormats[0].Name, 2 => Strings.Tools_Word, _ => ToolsCatalog.PictureFormats[1].Name };

    static string Ext(string path) => System.IO.Path.GetExtension(path).ToLowerInvariant();
    /// <summary>
    /// Only applies to picture conversion with a picture target; inputs already in that format are
    /// left out of Runnable.
    /// </summary>
    bool AlreadyTarget(ToolInput input) => ToolId == ToolIds.ConvertPicture && _convertTarget != 2 && PictureFiles.IsAlready(input.Path, _convertTarget == 1 ? PictureFormat.Png : PictureFormat.Jpg);
    ToolInput[] Runnable => State.Inputs.Where(i => !i.Error.HasValue && !AlreadyTarget(i)).ToArray();

    /// <summary>
    /// Returns an empty array when there is no current job.
    /// </summary>
    OfficeJob[] BatchJobs {
        get {
            var current = CurrentJob;
            return current is null ? [] : [.. _runner.Jobs.Where(j => j.BatchId == current.BatchId)];
        }
    }

    /// <summary>
    /// Matches on the job's first input path, so the first job with that path wins.
    /// </summary>
    OfficeJob? PictureJob(ToolInput input) => BatchJobs.FirstOrDefault(j => j.Inputs[0] == input.Path);
    internal bool BatchFinished => CurrentJob is not null && !Running;
    /// <summary>
    /// True only for a finished multi-file compression in which at least one file was actually
    /// shrunk rather than kept as the original.
    /// </summary>
    bool ManyCompressed => ToolId == ToolIds.CompressPdf && State.Inputs.Count > 1 && BatchFinished && BatchJobs.Any(j => j is { Status: JobStatus.Done, Result: CompressResult r } && !r.KeptOriginal);

    /// <summary>
    /// Ext lowercases the extension, so ".JPEG" also matches; unknown types show the bare extension
    /// in upper case, for example ".webp" gives "WEBP".
    /// </summary>
    static string FormatLabel(string path)
    {
        var ext = Ext(path);
        return ext is ".jpg" or ".jpeg" ? ToolsCatalog.PictureFormats[1].Name :
            ext is ".tif" or ".tiff" ? ToolsCatalog.PictureFormats[2].Name :
            ext == ".bmp" ? ToolsCatalog.PictureFormats[3].Name :
            ext.TrimStart('.').ToUpperInvariant();
    }

    /// <summary>
    /// Every type except JPG and PNG is treated as becoming JPG; for example ".bmp" returns true.
    /// </summary>
    static bool BecomesJpg(string path) => Ext(path) is not (".jpg" or ".jpeg" or ".png");

    /// <summary>
    /// Error is cleared only after the read succeeds; if PictureInfoAsync throws, the previous
    /// error is kept.
    /// </summary>
    async Task ReadPictureAsync(ToolInput input)
    {
        input.Picture = await ToolThumbnails.PictureInfoAsync(input.Path);
        input.Error = null;
    }

    /// <summary>
    /// Adds one row per input in input order to FilesPanel without clearing it first.
    /// </summary>
    void RenderPictureRows()
    {
        foreach (var input in State.Inputs)
            FilesPanel.Children.Add(PictureRow(input));
    }
}
