/*
 * Builds the options area of the PDF tools screen, rebuilding OptionsPanel from scratch whenever a
 * choice changes. RenderOptions is the entry point. It drops the references left by the last
 * render, picks a tool-specific builder, then appends the save location, the merge result card and
 * a call to UpdateAction. Segment callbacks update fields such as _pictureOptions, _exportOptions,
 * _splitMode or _pageMode and then call RenderOptions again. Text fields only store their text and
 * call UpdateAction, so the TextBox being typed into stays in place. Builders assign _validation,
 * _outputCount, _pageTiles and _splitPreview as empty elements for later updates.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using AutomationProperties = System.Windows.Automation.AutomationProperties;
using AutomationLiveSetting = System.Windows.Automation.AutomationLiveSetting;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core;
using MeldeRio.Windows.Office.Excel;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pictures;
using static MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfToolsScreen
{
    /// <summary>
    /// Shows a card for a finished or failed merge job, replacing any earlier card; bringIntoView
    /// scrolls to it once layout has run.
    /// </summary>
    private void RenderMergeResult(bool bringIntoView = false)
    {
        // The old card is removed first, so a job that is still running or a non-merge tool ends
        // up with no card at all.
        if (_mergeResultCard != null) OptionsPanel.Children.Remove(_mergeResultCard);
        _mergeResultCard = null;
        var job = CurrentJob;
        if (!IsMerge || job is not { Status: JobStatus.Done or JobStatus.Failed }) return;
        var failed = job.Status == JobStatus.Failed;
        // A successful merge must have exactly one output, since Single throws otherwise; on
        // failure the empty string is only used for the unused name.
        var output = failed ? "" : job.Outputs.Single();
        var name = Path.GetFileName(output);
        var panel = new StackPanel { Margin = new Thickness(20) };
        var head = new DockPanel();
        var badge = ToolsVisual.Icon(failed ? Glyphs.Error : Glyphs.Success, 18,
            failed ? ToolsKeys.Danger : ToolsKeys.Success, 18, failed ? 2 : 2.4);
        badge.Background = Brushes.Transparent;
        badge.Margin = new Thickness(0, 0, 8, 0);
        ((FrameworkElement)badge.Child).Width = 18;
        ((FrameworkElement)badge.Child).Height = 18;
        head.Children.Add(badge);
        // On failure the headline carries the error text, with Unknown used when the job recorded
        // no error kind.
        head.Children.Add(ToolsVisual.Text(failed
            ? Strings.Format(Strings.Tools_Failed, ToolsCatalog.ErrorText(job.Error ?? OfficeErrorKind.Unknown, job.EncryptedPdfTooLarge))
            : Strings.Format(Strings.Tools_MergeReady, name), 15, failed ? ToolsKeys.Danger : ToolsKeys.Text, FontWeights.SemiBold));
        panel.Children.Add(head);
        // On failure the second line names the failing file, or the first input when none was
        // recorded; on success it names the folder, with a different message when the job had an
        // explicit output folder.
        var path = ToolsVisual.Text(failed
            ? Path.GetFileName(job.ErrorFile ?? job.Inputs[0])
            : Strings.Format(job.OutputFolder == null ? Strings.Tools_MergeSaved : Strings.Tools_CompressSavedFolder,
                name, Path.GetDirectoryName(output)), 13, ToolsKeys.TextSecondary);
        path.Margin = new Thickness(0, 10, 0, 0);
        panel.Children.Add(path);
        var actions = new WrapPanel { Margin = new Thickness(0, 10, 0, 0) };
        if (failed) actions.Children.Add(ToolsVisual.Button(Strings.Tools_Retry, () => _host.Retry(job)));
        else
        {
            actions.Children.Add(ToolsVisual.Button(Strings.Tools_Open, () => ToolsVisual.Launch(output)));
            actions.Children.Add(ToolsVisual.Button(Strings.Tools_ShowFolder, () => ToolsVisual.Launch(output, reveal: true), ToolsKeys.ButtonSecondary));
        }
        panel.Children.Add(actions);
        if (!failed) AddSpentLine(panel, job);
        _mergeResultCard = ToolsVisual.Card(panel);
        AutomationProperties.SetAutomationId(_mergeResultCard, ToolsKeys.MergeResultId);
        // Polite live setting lets screen readers announce the card when it appears without
        // interrupting.
        AutomationProperties.SetLiveSetting(_mergeResultCard, AutomationLiveSetting.Polite);
        OptionsPanel.Children.Add(_mergeResultCard);
        if (bringIntoView)
        {
            // The card is captured so the deferred callback can tell whether a later render has
            // already replaced it.
            var card = _mergeResultCard;
            // Loaded priority runs the scroll after the new card has been laid out; running it
            // immediately could scroll to a card with no size yet.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new Action(() =>
            {
                // Skips the scroll when the screen was disposed or a newer render replaced the
                // card in the meantime.
                if (!_disposed && ReferenceEquals(_mergeResultCard, card))
                {
                    card.UpdateLayout();
                    card.BringIntoView();
                }
            }));
        }
    }

    private void RenderOptions()
    {
        // Every render starts from an empty panel, so per-render references are reset before a
        // builder reassigns the ones it uses.
        RestartThumbnails();
        _pageTiles = null;
        _validation = null;
        _outputCount = null;
        OptionsPanel.Children.Clear();
        // Picture tools have their own layout and skip the save row and merge card added below.
        if (IsPictureTool)
        {
            RenderPictureOptions();
            return;
        }

        if (ToolId == ToolIds.MergeExcel)
        {
            ExcelControls();
            RenderMergeResult();
            UpdateAction();
            return;
        }

        if (ToolId == ToolIds.MergeWord)
        {
            WordControls();
            RenderMergeResult();
            UpdateAction();
            return;
        }

        // Once compression has finished with a result, the result view replaces the compression
        // controls.
        if (CompressDone && CurrentJob?.Result is CompressResult)
        {
            CompressionResult(CurrentJob);
            UpdateAction();
            return;
        }

        if (ToolId == ToolIds.PicturesToPdf)
        {
            PictureOptions();
        }
        else if (ToolId == ToolIds.PdfToPictures)
        {
            ExportOptions();
        }
        else if (ToolId == ToolIds.SplitPdf)
        {
            SplitControls();
        }
        else if (IsCompress)
        {
            CompressionControls();
        }
        else if (ToolId != ToolIds.ProtectPdf)
        {
            var output = new StackPanel();
            AddOption(output, Tools_FileName, "", NameField());
            _validation = ToolsVisual.Text("", 13, ToolsKeys.Danger);
            _validation.Margin = new Thickness(20, 0, 20, 10);
            output.Children.Add(_validation);
            var divider = new Border { Height = 1 };
            divider.SetResourceReference(Control.BackgroundProperty, ToolsKeys.Divider);
            output.Children.Add(divider);
            output.Children.Add(ToolsVisual.SaveToRow(Window.GetWindow(this), _folder, folder =>
            {
                // Changing the folder triggers a full rebuild so both save rows show the new
                // folder.
                _folder = folder;
                RenderOptions();
            }, Tools_NextFirst, replaceExisting: true));
            OptionsPanel.Children.Add(ToolsVisual.Card(output));
        }
        // Label for the save row. For example, with PicturesToPdf and a first input of trip.jpg,
        // Tools_NextPicture is formatted with "trip"; with no inputs it uses "document".
        var apply = ToolId switch
        {
            ToolIds.PicturesToPdf => Strings.Format(Tools_NextPicture, Path.GetFileNameWithoutExtension(State.Inputs.FirstOrDefault()?.Path ?? "document")),
            ToolIds.PdfToPictures => Strings.Format(Tools_PicturesFolder, Path.GetFileNameWithoutExtension(State.Inputs.FirstOrDefault()?.Path ?? "document")),
            ToolIds.SplitPdf => Tools_NextFirst,
            _ => Tools_NextTo
        };

        // Split has no save row here; the last argument is true only for PdfToPictures.
        if (ToolId != ToolIds.SplitPdf) OptionsPanel.Children.Add(ToolsVisual.SaveTo(Window.GetWindow(this), _folder, folder =>
        {
            _folder = folder;
            RenderOptions();
        }, apply, ToolId == ToolIds.PdfToPictures));
        RenderMergeResult();
        UpdateAction();
    }

    /// <summary>
    /// The tool id is prefixed to the name, so the same segment name on different tools produces a
    /// different first argument.
    /// </summary>
    private Border Segment(string name, string[] labels, int selected, Action<int> change)
        => ToolsVisual.Seg(ToolId + name, labels, selected, change);

    private static void AddOption(StackPanel panel, string title, string hint, UIElement control)
    {
        // A divider goes only between rows, never above the first one.
        if (panel.Children.Count > 0)
        {
            var divider = new Border { Height = 1 };
            divider.SetResourceReference(Control.BackgroundProperty, ToolsKeys.Divider);
            panel.Children.Add(divider);
        }
        panel.Children.Add(ToolsVisual.Row(title, hint, control));
    }
    private void PictureOptions()
    {
        var panel = new StackPanel();
        // Each segment index is cast straight to its enum, so the label order must match the enum
        // values.
        AddOption(panel, Tools_PageSize,
            _pictureOptions.PageSize == PicturePageSize.FitPicture ? Tools_FitPictureHint : "",
            Segment("Size", [Tools_A4, Tools_Letter, Tools_FitPicture], (int)_pictureOptions.PageSize,
                i => { _pictureOptions = _pictureOptions with { PageSize = (PicturePageSize)i }; RenderOptions(); }));
        AddOption(panel, Tools_Orientation,
            _pictureOptions.Orientation == PictureOrientation.Auto ? Tools_AutoHint : "",
            Segment("Orient", [Tools_Portrait, Tools_Landscape, Tools_Auto], (int)_pictureOptions.Orientation,
                i => { _pictureOptions = _pictureOptions with { Orientation = (PictureOrientation)i }; RenderOptions(); }));
        // Margin has no hint that depends on it, so its change stores the value without
        // rebuilding.
        AddOption(panel, Tools_Margin, "",
            Segment("Margin", [Tools_None, Tools_Small, Tools_Large], (int)_pictureOptions.Margin,
                i => _pictureOptions = _pictureOptions with { Margin = (PictureMargin)i }));
        OptionsPanel.Children.Add(ToolsVisual.Card(panel));
    }

    private void ExportOptions()
    {
        var panel = new StackPanel();
        _outputCount = ToolsVisual.Text("", 13, ToolsKeys.TextSecondary);
        _validation = ToolsVisual.Text("", 12.5, ToolsKeys.Danger, FontWeights.SemiBold);
        AutomationProperties.SetLiveSetting(_validation, AutomationLiveSetting.Polite);
        var pages = new StackPanel();
        // Page modes are 0 for all pages, 1 for chosen pages and 2 for a typed range; only the
        // range mode puts a text field beside the output count.
        if (_pageMode == 2)
        {
            var rangeLine = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 6, 0, 0) };
            // Typing updates _ranges and calls UpdateAction without a rebuild, so the field keeps
            // focus.
            rangeLine.Children.Add(Field(Tools_Pages, _ranges, value => { _ranges = value; UpdateAction(); }));
            _outputCount.Margin = new Thickness(10, 0, 0, 0);
            rangeLine.Children.Add(_outputCount);
            pages.Children.Add(rangeLine);
            _validation.Margin = new Thickness(0, 6, 0, 0);
        }
        else
        {
            pages.Children.Add(_outputCount);
        }
        pages.Children.Add(_validation);
        panel.Children.Add(ToolsVisual.Row(Tools_Pages, pages,
            Segment("Pages", [Tools_All, Tools_ChoosePages, Tools_Range], _pageMode,
                i => { _pageMode = i; RenderOptions(); })));
        if (_pageMode == 1)
        {
            var input = State.Inputs.FirstOrDefault();
            // Page tiles are built only when the first input reports a positive page count;
            // otherwise choose mode shows no tiles.
            if (input is { Pages: > 0 })
            {
                var divider = new Border { Height = 1 };
                divider.SetResourceReference(Control.BackgroundProperty, ToolsKeys.Divider);
                panel.Children.Add(divider);
                _pageTiles = new WrapPanel { Margin = new Thickness(16, 12, 16, 12) };
                // Each tile gets its zero-based index and the total page count.
                for (var page = 0; page < input.Pages; page++) _pageTiles.Children.Add(PageTile(page, input.Pages));
                WireClearPages(_pageTiles);
                panel.Children.Add(_pageTiles);
            }
        }
        AddOption(panel, Tools_Format,
            _exportOptions.Format == PictureFormat.Png ? Tools_PngHint : Tools_JpgHint,
            Segment("Format", [Tools_Png, Tools_Jpeg], (int)_exportOptions.Format,
                i => { _exportOptions = _exportOptions with { Format = (PictureFormat)i }; RenderOptions(); }));
        // Maps segment positions to DPI values. For example, a Dpi of 150 gives index 1
        // (Standard), and choosing index 2 stores 300. A value not in the list makes IndexOf
        // return -1, and its hint falls back to the 150 text.
        int[] dpi = [72, 150, 300];
        AddOption(panel, Tools_Sharpness, _exportOptions.Dpi switch
        {
            72 => Tools_Dpi72,
            300 => Tools_Dpi300,
            _ => Tools_Dpi150
        }, Segment("Dpi", [Tools_Small, Tools_Standard, Tools_High], Array.IndexOf(dpi, _exportOptions.Dpi),
            i => { _exportOptions = _exportOptions with { Dpi = dpi[i] }; RenderOptions(); }));
        OptionsPanel.Children.Add(ToolsVisual.Card(panel));
    }

    private void SplitControls()
    {
        var panel = new StackPanel();
        AddOption(panel, Tools_SplitMode, "",
            Segment("Mode", [Tools_EveryN, Tools_ByRanges, Tools_EachPage], (int)_splitMode,
                i => { _splitMode = (SplitPdfMode)i; RenderOptions(); }));
        // Only EveryN gets a number field with steppers and only Ranges gets a range field;
        // EachPage adds no input.
        if (_splitMode == SplitPdfMode.EveryN)
        {
            var stepLine = new StackPanel { Orientation = Orientation.Horizontal };
            // Typing stores the raw text without a rebuild, while the buttons below step the
            // number and rebuild so the field shows the new value.
            var field = Field(Tools_PagesPerFile, _number, value => { _number = value; UpdateAction(); });
            field.Width = 60;
            var less = ToolsVisual.Button(Tools_Less, () => { Step(-1); RenderOptions(); }, ToolsKeys.ButtonSecondary, true);
            var more = ToolsVisual.Button(Tools_More, () => { Step(1); RenderOptions(); }, ToolsKeys.ButtonSecondary, true);
            // Gives the two stepper buttons distinct accessible names that include the option they
            // change.
            AutomationProperties.SetName(less, Strings.Tools_PagesPerFile + " " + Tools_Less);
            AutomationProperties.SetName(more, Strings.Tools_PagesPerFile + " " + Tools_More);
            stepLine.Children.Add(less);
            stepLine.Children.Add(field);
            stepLine.Children.Add(more);
            AddOption(panel, Tools_PagesPerFile, "", stepLine);
        }
        else if (_splitMode == SplitPdfMode.Ranges)
        {
            AddOption(panel, Tools_Ranges, "", Field(Tools_Ranges, _ranges, value => { _ranges = value; UpdateAction(); }));
        }
        _validation = ToolsVisual.Text("", 13, ToolsKeys.Danger);
        _validation.Margin = new Thickness(20, 0, 20, 10);
        AutomationProperties.SetLiveSetting(_validation, AutomationLiveSetting.Polite);
        panel.Children.Add(_validation);
        _outputCount = ToolsVisual.Text("", 15, ToolsKeys.Text, FontWeights.SemiBold);
        _outputCount.Margin = new Thickness(20, 10, 20, 14);
        panel.Children.Add(_outputCount);
        // The preview panel starts empty here and is kept in _splitPreview.
        _splitPreview = new WrapPanel { Margin = new Thickness(14, 0, 14, 14) };
        panel.Children.Add(_splitPreview);
        OptionsPanel.Children.Add(ToolsVisual.Card(panel));
    }
    private TextBox NameField() => Field(Tools_FileName, MergeName(),
        value => { _mergeName = value; UpdateAction(); }, width: 280);

    private static TextBox Field(string name, string value, Action<string> change, int width = 150)
    {
        var box = new TextBox { Text = value, Width = width, Height = 36, Padding = new Thickness(12, 0, 12, 0), FontSize = 13.5, VerticalContentAlignment = VerticalAlignment.Center };
        box.SetResourceReference(FrameworkElement.StyleProperty, ToolsKeys.SelectedTextboxStyle);
        box.SetResourceReference(Control.BackgroundProperty, ToolsKeys.TextBox);
        box.SetResourceReference(Control.ForegroundProperty, ToolsKeys.Text);
        box.SetResourceReference(Control.BorderBrushProperty, ToolsKeys.Divider);
        AutomationProperties.SetName(box, name);
        // Each change passes the whole current text, not just the edit.
        box.TextChanged += (_, _) => change(box.Text);
        return box;
    }
    /// <summary>
    /// Mode 1 takes the page text from the shared state, mode 2 the typed ranges, and "all pages"
    /// gives null.
    /// </summary>
    private string PagesText() => _pageMode switch
    {
        1 => State.PagesText,
        2 => _ranges,
        _ => null
    };

    /// <summary>
    /// A typed name has its extension set to match the tool (.xlsx, .docx or the PDF extension).
    /// Without one, Excel and Word use their default names, and PDF merging formats
    /// Tools_MergedOutputName with the first input's base name, for example "report" for
    /// report.pdf, or "document" when there are no inputs.
    /// </summary>
    private string MergeName() => _mergeName != null
        ? PdfToolState.WithExtension(_mergeName, ToolId == ToolIds.MergeExcel ? ".xlsx" : ToolId == ToolIds.MergeWord ? ".docx" : ToolsCatalog.PdfExtension)
        : ToolId == ToolIds.MergeExcel
            ? ExcelPresentation.DefaultName(State.Inputs.FirstOrDefault()?.Path)
            : ToolId == ToolIds.MergeWord
                ? WordPresentation.DefaultName(State.Inputs.FirstOrDefault()?.Path)
                : Strings.Format(Strings.Tools_MergedOutputName, Path.GetFileNameWithoutExtension(State.Inputs.FirstOrDefault()?.Path ?? "document"));

    /// <summary>Steps the pages-per-file number by one, never below one page.</summary>
    private void Step(int change)
    {
        // NumberStyles.None rejects signs and spaces, so any text that does not parse counts as 0.
        // For example, "3" stepped by -1 gives "2", "" stepped by 1 gives "1", and "1" stepped by
        // -1 stays "1".
        var current = int.TryParse(_number, NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : 0;
        _number = Math.Max(1, current + change).ToString(CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Ranges is passed whatever the mode, and an unparsable page count becomes N = 0.
    /// </summary>
    private SplitPdfOptions SplitOptions() => new()
    {
        Mode = _splitMode,
        Ranges = _ranges,
        N = int.TryParse(_number, NumberStyles.None, CultureInfo.InvariantCulture, out var n) ? n : 0
    };
}
