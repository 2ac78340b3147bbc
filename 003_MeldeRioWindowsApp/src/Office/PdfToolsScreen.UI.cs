/*
 * Builds the PDF tools screen's visual parts in code: the Excel merge preview card and the
 * per-file rows, plus retrying a failed input and removing one. RenderFiles clears every panel and
 * rebuilds it from State.Inputs and the rejected list, so it runs again after each change.
 * RetryInputAsync and RemoveInput both finish by calling RenderFiles and then RenderOptions.
 * RenderExcelPreview redraws the stored preview as sheet chips or as a header-plus-rows table,
 * depending on the current merge mode.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office;
using MeldeRio.Windows.Office.Excel;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfToolsScreen
{
    /// <summary>Shows the last preview read, once the options or files change.</summary>
    private void UpdatePreview()
    {
        // Only redraws the stored preview with the current options; nothing is read again, and
        // nothing happens before a preview exists.
        if (_excelPreview is { } preview) RenderExcelPreview(preview);
    }

    private void RenderExcelPreview(ExcelMergePreview preview)
    {
        // Returns early while the host panel does not exist; clearing it next makes repeated calls
        // replace the previous preview instead of stacking under it.
        if (_excelPreviewPanel is not { } host) return;
        host.Children.Clear();
        // In KeepSheets mode only the sheet names are shown, as chips with a name-limit note, and
        // the method returns before any table is built.
        if (_excelOptions.Mode == ExcelMergeMode.KeepSheets)
        {
            ExcelLabel(Strings.Format(Strings.Tools_ExcelGetSheets, preview.SheetNames.Count), host);
            var content = new StackPanel { Margin = new Thickness(16) };
            // The negative right and bottom margin cancels the 8-pixel margin each chip adds on
            // those sides, so the outer chips line up with the card padding.
            var sheets = new WrapPanel { Margin = new Thickness(0, 0, -8, -8) };
            foreach (var sheetName in preview.SheetNames)
            {
                var name = new StackPanel { Orientation = Orientation.Horizontal };
                var icon = ToolsVisual.Icon(ToolsKeys.ExcelSheet, 14, ToolsKeys.TextSecondary, 14, 2);
                icon.Background = Brushes.Transparent;
                icon.Margin = new Thickness(0, 0, 6, 0); ((Shape)icon.Child).Width = ((Shape)icon.Child).Height = 14;
                name.Children.Add(icon);
                name.Children.Add(ToolsVisual.Text(sheetName, 12.5, ToolsKeys.TextSecondary, FontWeights.SemiBold));
                var chip = new Border { Child = name, Height = 32, Padding = new Thickness(12, 0, 12, 0), CornerRadius = new CornerRadius(10),
                    Margin = new Thickness(0, 0, 8, 8) };
                // A resource reference makes the chip background follow later theme changes
                // instead of keeping the brush current at render time.
                chip.SetResourceReference(Border.BackgroundProperty, TokenKeys.BackgroundWash);
                sheets.Children.Add(chip);
            }
            content.Children.Add(sheets);
            var limitNote = ToolsVisual.Text(Strings.Tools_ExcelNameLimit, 12.5, ToolsKeys.TextTertiary);
            limitNote.Margin = new Thickness(0, 10, 0, 0); content.Children.Add(limitNote);
            host.Children.Add(ToolsVisual.Card(content));
            return;
        }
        ExcelLabel(Strings.Format(Strings.Tools_ExcelPreviewRows, preview.TotalRows), host);
        var table = new Grid();
        Typography.SetNumeralAlignment(table, FontNumeralAlignment.Tabular);
        // One auto-sized column per header, each capped at 240; the last becomes star-sized to
        // fill the remaining width, so three headers give Auto, Auto, Star.
        for (int i = 0; i < preview.Headers.Count; i++)
            table.ColumnDefinitions.Add(new() { Width = GridLength.Auto, MaxWidth = 240 });
        if (table.ColumnDefinitions.Count > 0) table.ColumnDefinitions.Last().Width = new(1, GridUnitType.Star);
        // One extra row because row 0 holds the headers: five preview rows give six row
        // definitions.
        for (int i = 0; i <= preview.Rows.Count; i++) table.RowDefinitions.Add(new() { Height = GridLength.Auto });
        for (int r = 0; r <= preview.Rows.Count; r++) for (int c = 0; c < preview.Headers.Count; c++)
        {
            // Row r of the grid shows preview row r-1, so each data row must have at least as many
            // cells as there are headers.
            var cell = r == 0 ? new SpreadsheetCell(preview.Headers[c]) : preview.Rows[r - 1][c];
            // Null values and blank strings count as empty and are drawn as a dash in the faint
            // colour.
            bool empty = cell.Value is null || cell.Value is string text && string.IsNullOrWhiteSpace(text);
            // With the SourceColumn option on, the first column of data rows is emphasised; the
            // header row never is.
            bool source = r > 0 && c == 0 && _excelOptions.SourceColumn;
            // Values are formatted with Strings.Culture, falling back to the current culture when
            // it is null.
            var text2 = ToolsVisual.Text(empty ? "—" : SpreadsheetDisplay.Format(cell, Strings.Culture ?? CultureInfo.CurrentCulture),
                r == 0 ? 11.5 : 12.5, r == 0 ? ToolsKeys.TextTertiary : empty ? ToolsKeys.TextFaint : source ? ToolsKeys.TextPrimary : ToolsKeys.TextSecondary,
                r == 0 ? FontWeights.Bold : source ? FontWeights.SemiBold : FontWeights.Normal);
            // Cells never wrap and are trimmed with an ellipsis; the tooltip repeats the full text
            // so trimmed values stay readable.
            text2.TextWrapping = TextWrapping.NoWrap; text2.TextTrimming = TextTrimming.CharacterEllipsis; text2.ToolTip = text2.Text;
            // Boxed numeric values are right-aligned so that, with the tabular numerals set on the
            // grid, digits line up in columns.
            if (cell.Value is byte or short or int or long or float or double or decimal) text2.TextAlignment = TextAlignment.Right;
            var bd = new Border { Child = text2, MaxWidth = 240, Padding = new Thickness(12, 8, 12, 8),
                BorderThickness = new Thickness(0, 0, 0, 1) };
            bd.SetResourceReference(Border.BorderBrushProperty, TokenKeys.BorderHairline);
            if (r == 0) bd.SetResourceReference(Border.BackgroundProperty, TokenKeys.BackgroundWash);
            Grid.SetRow(bd, r); Grid.SetColumn(bd, c); table.Children.Add(bd);
        }
        var body = new StackPanel();
        // Bound the body to its rounded card: the table keeps its own horizontal scroll.
        body.SizeChanged += (_, _) => body.Clip = new RectangleGeometry(new Rect(body.RenderSize), 20, 20);
        // Vertical scrolling is disabled, so the card grows to the full preview height and only
        // wide tables scroll sideways.
        var scroll = new ScrollViewer { Content = table, HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
            VerticalScrollBarVisibility = ScrollBarVisibility.Disabled };
        scroll.SetResourceReference(FrameworkElement.StyleProperty, TokenKeys.ImmersiveScrollViewer);
        scroll.SetResourceReference(Control.ForegroundProperty, TokenKeys.AccentPrimary);
        // Screen readers get the same row-count text as the visible label above the card.
        AutomationProperties.SetName(scroll, Strings.Format(Strings.Tools_ExcelPreviewRows, preview.TotalRows));
        body.Children.Add(scroll);
        // At most three missing columns are listed one by one; five missing give three lines and a
        // summary for the other two, while four use the single-item wording.
        foreach (var missing in preview.MissingColumns.Take(3))
        {
            var row = new DockPanel { Margin = new Thickness(12, 10, 12, 10) };
            var icon = ToolsVisual.Icon(ToolsKeys.Warning, 14, ToolsKeys.TextTertiary, 14, 2);
            icon.Background = Brushes.Transparent;
            icon.Margin = new Thickness(0, 0, 6, 0); ((Shape)icon.Child).Width = ((Shape)icon.Child).Height = 14;
            row.Children.Add(icon);
            row.Children.Add(ToolsVisual.Text(Strings.Format(Strings.Tools_ExcelMissing, missing.Column, System.IO.Path.GetFileName(missing.File)),
                12.5, ToolsKeys.TextTertiary));
            body.Children.Add(row);
        }
        if (preview.MissingColumns.Count > 3)
        {
            var more = preview.MissingColumns.Count - 3;
            var moreText = ToolsVisual.Text(more == 1 ? Strings.Tools_ExcelMoreMissingOne
                : Strings.Format(Strings.Tools_ExcelMoreMissing, more), 12.5, ToolsKeys.TextTertiary);
            moreText.Margin = new Thickness(12, 10, 12, 10);
            body.Children.Add(moreText);
        }
        host.Children.Add(ToolsVisual.Card(body));
    }

    private void RenderFiles()
    {
        FilesPanel.Children.Clear(); PicturesPanel.Children.Clear();
        // The row and picture-status maps are cleared with the panels so they only hold entries
        // built in this pass.
        RejectedPanel.Children.Clear(); _rows.Clear(); _pictureStatus.Clear();
        PicturesPanel.Visibility = ToolId == ToolIds.PicturesToPdf ? Visibility.Visible : Visibility.Collapsed;
        // Inputs are iterated over an array snapshot of State.Inputs.
        if (IsPictureTool) RenderPictureRows();
        else foreach (var input in State.Inputs.ToArray())
        {
            // For PicturesToPdf each input becomes a tile in the pictures panel rather than a job
            // row.
            if (ToolId == ToolIds.PicturesToPdf)
            {
                PicturesPanel.Children.Add(PictureTile(input));
                continue;
            }
            var row = new JobRow(input.Path, _runner, _ => RemoveInput(input));
            // Once compression is done, rows lose their border and take rounded corners.
            if (CompressDone)
            {
                row.BorderThickness = new Thickness(0);
                row.CornerRadius = new CornerRadius(20);
            }
            // A load error takes precedence over a preview error; without either, the detail shows
            // workbook or Word metadata, or else file size and page count, and the last argument
            // marks it as an error.
            var inputError = input.Error ?? input.PreviewError;
            row.SetDetail(inputError is not null ? ToolsCatalog.ErrorText(inputError.Value, input.EncryptedPdfTooLarge)
                : ToolId == ToolIds.MergeExcel ? ExcelPresentation.Meta(input.Workbook) : ToolId == ToolIds.MergeWord ? WordPresentation.Meta(input.WordPage) :
                ToolsVisual.FileSize(input.Path) + " · " + Strings.PageCount(input.Pages), inputError is not null);
            var job = JobFor(input);
            // Job progress is shown on the row only while no result card is displayed.
            if (job is not null && !HasResultCard) row.Update(job);
            _rows.Add(input, row);
            var shell = new DockPanel();
            // The Open button retries the read and appears only for Error, not for PreviewError.
            if (input.Error is { } error)
            {
                var open = ToolsVisual.Button(Strings.Tools_Open, () => _ = RetryInputAsync(input), ToolsKeys.AccentPrimary, true);
                DockPanel.SetDock(open, Dock.Right);
                shell.Children.Add(open);
            }
            shell.Children.Add(row);
            if (IsMerge) EnableReorder(row, input);
            FilesPanel.Children.Add(shell);
        }
        // The add-pictures tile is appended after all picture tiles, so it always sits last.
        if (ToolId == ToolIds.PicturesToPdf)
        {
            var action = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center };
            var addIcon = ToolsVisual.Glyph(ToolsKeys.Plus, ToolsKeys.TextSecondary, 22);
            addIcon.HorizontalAlignment = HorizontalAlignment.Center; addIcon.Margin = new(0, 0, 0, 8);
            action.Children.Add(addIcon);
            action.Children.Add(new TextBlock { Text = Strings.Tools_AddPictures, FontSize = 13, FontWeight = FontWeights.Normal,
                TextAlignment = TextAlignment.Center, TextWrapping = TextWrapping.Wrap });
            var add = ToolsVisual.Button(Strings.Tools_AddPictures, () => OnAdd(this, new()), ToolsKeys.SurfaceAction, false);
            add.Content = action; add.Width = 120; add.Height = 150; add.Margin = new(7); add.VerticalAlignment = VerticalAlignment.Top;
            PicturesPanel.Children.Add(add);
            // With a current job and at least one input, a single row for the merged job is keyed
            // to the first input; its remove action drops the job, not the input.
            if (CurrentJob is { } merged && State.Inputs.FirstOrDefault() is { } single)
            {
                var mergedRow = new JobRow(single.Path, _runner, _ => RemoveJob(merged.Id));
                mergedRow.Update(merged);
                _rows.Add(single, mergedRow); FilesPanel.Children.Add(mergedRow);
            }
        }
        foreach (var file in _rejected.ToArray())
            RejectedPanel.Children.Add(ToolsVisual.RejectedRow(file, route => _host.Open(route, [file], false)));
        // Non-picture tools reapply the current job's state to the freshly built rows.
        if (CurrentJob is { } job2 && !IsPictureTool) Update(job2);
    }
    private async Task RetryInputAsync(ToolInput input)
    {
        // Ignored while busy; raising _loading before UpdateAction makes the action area reflect
        // the pending read.
        if (Busy) return;
        _loading++;
        UpdateAction();
        try
        {
            // The read method is chosen by tool; any exception is classified into input.Error and
            // reported to telemetry instead of propagating.
            if (ToolId == ToolIds.PicturesToPdf)
            {
                // The thumbnail is rebuilt with the input's current rotation, and the error is
                // cleared only after that succeeds.
                _pictures[input] = await ToolThumbnails.PictureAsync(input.Path, input.Rotation);
                input.Error = null;
            }
            else if (IsPictureTool) await ReadPictureAsync(input);
            else if (ToolId == ToolIds.MergeExcel) await ReadExcelAsync(input);
            else if (ToolId == ToolIds.MergeWord) await ReadWordAsync(input);
            else await ReadPdfAsync(input);
        }
        catch (Exception ex) { input.Error = OfficeErrors.Classify(ex); OfficeTelemetry.Failure(ToolId, input.Error.Value); }
        finally { _loading--; if (!_disposed) { RenderFiles(); RenderOptions(); } }
    }
    private void RemoveInput(ToolInput input)
    {
        if (Busy) return;
        // The index is taken before removal so focus can move to the neighbour in the same
        // position.
        var selection = State.Inputs.IndexOf(input);
        // Drops the cached picture and stored password, clears the selection and current job, then
        // redraws.
        State.Inputs.Remove(input); _pictures.Remove(input); input.Password = null; State.Selected.Clear(); CurrentJob = null; RenderFiles(); RenderOptions();
        // With no inputs left focus goes to the Add button; otherwise the index is clamped, so
        // removing the last of four (index 3) focuses the new last at index 2.
        if (State.Inputs.Count == 0) AddButton.Focus();
        else FocusInput(State.Inputs[Math.Clamp(selection, 0, State.Inputs.Count - 1)]);
    }
}
