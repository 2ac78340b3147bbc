/*
 * Handles saving for the PDF workspace and its page-organize grid. Both save prompts lead into
 * SaveToAsync, which disables workspace input, runs the editor's write on the thread pool and then
 * reopens the written file. The organize view places page tiles in a fixed-pitch grid of one to
 * six columns and builds tile content only for rows near the viewport, while the tile controls
 * themselves are cached per page. A mouse press on the canvas becomes a click, a rubber-band
 * selection or a drag that reorders pages. Press state lives in shared fields until
 * EndOrganizeDrag resets it; every release or capture-loss path calls it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using Microsoft.Win32;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Linq;
using Brushes = System.Windows.Media.Brushes;

namespace MeldeRio.Windows.App.Office;

sealed partial class PdfWorkspace
{
    async Task<bool> SaveWithQuestionAsync()
    {
        // A pending text entry is committed and any draw gesture dropped first, so IsDirty
        // reflects every edit before it is checked.
        FinishDrawText();
        CancelDrawGesture();
        if (_editor?.IsDirty != true || _saving || !await MaySaveAsync())
            return false;
        // The dialog's choice decides the path: Discard writes back over _path with replace set,
        // SaveAs opens the file picker, and any other choice returns false without writing.
        var dialog = new PdfChangesDialog(Window.GetWindow(this), _path,
            PdfOrganizeState.Dialog(true, _editor.HasDigitalSignatures, true));
        dialog.ShowDialog();
        return dialog.Choice switch { PdfChangesChoice.Discard => await SaveToAsync(_path, true), PdfChangesChoice.SaveAs => await SaveAsDialogAsync(), _ => false };
    }

    async Task<bool> SaveAsDialogAsync()
    {
        FinishDrawText();
        CancelDrawGesture();
        if (_editor is null || _saving || !await MaySaveAsync())
            return false;
        // The suggested name is the current file's base name plus the PDF extension, so "a.pdf" is
        // offered as "a" plus ToolsCatalog.PdfExtension.
        var dialog = FileDialog(System.IO.Path.GetFileNameWithoutExtension(_path) + ToolsCatalog.PdfExtension);
        return dialog.ShowDialog(Window.GetWindow(this)) == true
            && await SaveToAsync(dialog.FileName);
    }

    internal async Task<bool> SaveToAsync(string output, bool replace = false)
    {
        FinishDrawText();
        CancelDrawGesture();
        var editor = _editor;
        if (editor is null || _saving)
            return false;
        // PagesChanged is read before the write, because reopening the saved file afterwards
        // replaces the editor state it comes from.
        var pagesChanged = editor.PagesChanged;
        // Linking to _lifetime cancels the write when the workspace's lifetime ends, and
        // _saveCancel exposes the same source for cancelling just this save.
        using var cancel = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        try
        {
            _saveCancel = cancel;
            SaveStatus = JobStatus.Running;
            _saving = true;
            // Both bodies stay disabled and _saving stays set for the whole write; the organize
            // handlers and ChangeSelection test _saving and refuse edits meanwhile.
            OrganizeBody.IsEnabled = ViewerBody.IsEnabled = false;
            UpdateEditActions();
            Focus();
            var token = cancel.Token;
            // Path, native document and password are copied into locals so the background task
            // never reads fields that the UI thread may change.
            var sourcePath = _path;
            var native = _document;
            var password = _password;
            _write = Task.Run(async () =>
            {
                token.ThrowIfCancellationRequested();
                // 512 << 17 is 67,108,864 bytes, so only sources of at least 64 MiB trigger the
                // cache trim and forced full collection before writing.
                if (new FileInfo(sourcePath).Length >= 512 << 17)
                {
                    native.TrimCache(password);
                    GC.Collect(2, GCCollectionMode.Forced, blocking: true);
                }
                // With replace, the editor writes back to its own source; otherwise it writes a
                // new file at output.
                if (replace) await editor.SaveAsync(token);
                else await editor.SaveAsAsync(output, token);
            }, token);
            await _write;
            SaveStatus = JobStatus.Done;
            _saving = false;
            // A free use of the extract tool is spent only when page changes were saved, and only
            // after the write has succeeded.
            if (pagesChanged) FreeToolUses.Spend(ToolIds.ExtractPdf);
            // Releasing a bounded source cache is not enough: pinned arrays stay until GC.
            if (new FileInfo(output).Length >= 512 << 17)
                await Task.Run(() => GC.Collect(2, GCCollectionMode.Forced, blocking: true));
            // The saved file is reopened so that the workspace then shows and edits what was
            // actually written.
            await OpenSavedAsync(output);
            return true;
        }
        catch (Exception ex)
        {
            // Errors classified as cancellation end as Cancelled and all others as Failed; both go
            // to ShowEditError and make the method return false.
            SaveStatus = OfficeErrors.Classify(ex) == OfficeErrorKind.Cancelled
                ? JobStatus.Cancelled : JobStatus.Failed;
            ShowEditError(ex);
            return false;
        }
        finally
        {
            // The finally block runs on success, failure and cancellation alike, so input is
            // re-enabled and the edit actions are refreshed on every path.
            _saveCancel = null;
            _saving = false;
            OrganizeBody.IsEnabled = ViewerBody.IsEnabled = true;
            UpdateEditActions();
        }
    }

    async Task OpenSavedAsync(string path)
    {
        // _leaving is cleared only while OpenAsync runs and is put back in finally, even if the
        // open throws.
        var leaving = _leaving;
        _leaving = false;
        try { await OpenAsync(path, _password); }
        finally { _leaving = leaving; }
    }

    /// <summary>
    /// Each column takes 142 px, a 120 px cell plus a 22 px gap, inside 20 px side margins; at 800
    /// px wide, (800 - 40 + 22) / 142 = 5.5, which truncates to 5 columns.
    /// </summary>
    int OrganizeColumns => Math.Clamp(
        (int)((OrganizeScroll.ViewportWidth - 2 * 20 + 22) / 142), 1, 6);

    /// <summary>
    /// Returns a page's tile bounds on the canvas, centred horizontally in its 120 px cell, with
    /// rows 208 px apart and 26 px added for the number label.
    /// </summary>
    Rect OrganizeRect(int page)
    {
        var columns = OrganizeColumns;
        // The whole grid is centred but never closer than 20 px to the edge: at 800 px with 5
        // columns it is 688 px wide, so left = (800 - 688) / 2 = 56.
        var left = Math.Max(20.0, (OrganizeScroll.ViewportWidth - (columns * 142 - 22)) / 2);
        var size = PdfOrganizeState.ThumbnailSize(_sizes![page]);
        // Page 7 with 5 columns lands in column 2, row 1: x = 56 + 284 + (120 - width) / 2 and y =
        // 22 + 208 = 230.
        return new(left + page % columns * 142 + (120 - size.Width) / 2,
            22 + page / columns * 208, size.Width, size.Height + 26);
    }

    /// <summary>
    /// Tiles are created once per page and cached in _organizeTiles, so they survive scrolling out
    /// of view, which only clears their content.
    /// </summary>
    PdfOrganizeTile OrganizeTile(int page)
    {
        if (_organizeTiles.TryGetValue(page, out var tile))
            return tile;
        var size = PdfOrganizeState.ThumbnailSize(_sizes![page]);
        tile = new PdfOrganizeTile
        {
            Width = size.Width, Height = size.Height + 26, OutlineHeight = size.Height + 10, Tag = page,
            TabIndex = page, IsChecked = _pageSelection.Contains(page), SelectionOwner = OrganizeCanvas,
            ChangeSelection = selected =>
            {
                // Stale automation may retain the tile after another document replaced it.
                if (!_organizeTiles.TryGetValue(page, out var current) || current != tile)
                    throw new ElementNotAvailableException();
                // Selection through UI automation is refused while a save runs, matching the
                // disabled bodies.
                if (_saving)
                    throw new ElementNotEnabledException();
                // A null request selects only this page, true adds it to the selection, and false
                // removes it.
                _pageSelection.Box(selected is null ? [page]
                    : selected.Value ? _pageSelection.Pages.Append(page)
                    : _pageSelection.Pages.Where(i => i != page));
                UpdateEditActions();
                RefreshVisible();
            }
        };
        tile.SetResourceReference(StyleProperty, ToolsKeys.TileToggleStyle);
        tile.PreviewMouseLeftButtonDown += (_, e) => BeginOrganizePage(page, tile, e);
        tile.Click += (_, _) =>
        {
            // Ctrl and Shift are passed to the selection's Click, which decides how the current
            // selection combines with this page.
            _pageSelection.Click(page, Keyboard.Modifiers.HasFlag(ModifierKeys.Control), Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
            UpdateEditActions();
            RefreshVisible();
        };
        tile.KeyDown += (_, e) =>
        {
            // Arrows step one page sideways or one row up or down; Tab is handled here only while
            // some pages still have no realized tile.
            var target = e.Key switch
            {
                Key.Left => page - 1, Key.Right => page + 1,
                Key.Up => page - OrganizeColumns, Key.Down => page + OrganizeColumns,
                Key.Tab when _organizePages.Count < _sizes.Length
                    => page + (Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? -1 : 1),
                _ => -1
            };
            // Targets outside the document are ignored; a Tab toward a tile already on the canvas
            // is left to normal focus navigation.
            if (target < 0 || target >= _sizes.Length
                || (e.Key == Key.Tab && _organizePages.ContainsKey(target)))
                return;
            // The target row is scrolled into view with a 22 px margin, then layout and
            // RefreshOrganize run so its tile exists before it is focused.
            var rect = OrganizeRect(target);
            if (rect.Top < OrganizeScroll.VerticalOffset)
                OrganizeScroll.ScrollToVerticalOffset(Math.Max(0, rect.Top - 22));
            else if (rect.Bottom > OrganizeScroll.VerticalOffset + OrganizeScroll.ViewportHeight)
                OrganizeScroll.ScrollToVerticalOffset(rect.Bottom
                    - OrganizeScroll.ViewportHeight + 22);
            UpdateLayout();
            RefreshOrganize();
            if (_organizePages.TryGetValue(target, out var focused))
                focused.Item1.Focus();
            e.Handled = true;
        };
        // The accessible name is set at creation and renewed in RefreshOrganize, because selection
        // changes alter the selected suffix.
        SetAccessibleName(tile, Strings.Format(Strings.Tools_PageName, page + 1, _sizes.Length) + (_pageSelection.Contains(page) ? Strings.Tools_Selected : ToolsKeys.Empty));
        _organizeTiles.Add(page, tile);
        return tile;
    }

    void OnOrganizeScroll(object sender, ScrollChangedEventArgs e) { RefreshVisible(); }

    void OnOrganizeSize(object sender, SizeChangedEventArgs e)
    {
        UpdateEditActions();
        RefreshVisible();
    }

    void RefreshOrganize()
    {
        // Nothing is laid out before an editor, a cache and a non-zero viewport height exist; the
        // row arithmetic below needs a real viewport.
        if (_editor is null || _cache is null || OrganizeScroll.ViewportHeight <= 0) return;
        StartSignatures();
        var columns = OrganizeColumns;
        // The canvas height covers every row plus 22 px above and below, so the scroll range
        // matches the full document even though only visible rows are built.
        OrganizeCanvas.Height = 44 + Math.Ceiling(_sizes.Length / (double)columns) * 208;
        // Visible rows are derived from the offset: at offset 500, viewport 600 and 5 columns,
        // first = 2 * 5 = 10 and last = (5 + 1) * 5 - 1 = 29, which is capped at the last page.
        var first = Math.Max(0, (int)((OrganizeScroll.VerticalOffset - 22) / 208) * columns);
        var last = Math.Min(_sizes.Length - 1, (int)((OrganizeScroll.VerticalOffset
            + OrganizeScroll.ViewportHeight) / 208 + 1) * columns - 1);
        var keys = new HashSet<PdfRenderKey>();
        // Tiles outside the range leave the canvas and lose their content, releasing their images;
        // the tile controls stay cached in _organizeTiles.
        foreach (var page in _organizePages.Keys.Where(p => p < first || p > last).ToArray())
        {
            var removed = _organizePages[page].Item1;
            OrganizeCanvas.Children.Remove(removed);
            removed.Content = null;
            _organizePages.Remove(page);
        }
        for (var page = first; page <= last; page++)
        {
            if (!_organizePages.TryGetValue(page, out var tiled))
            {
                var size = PdfOrganizeState.ThumbnailSize(_sizes[page]);
                var image = new Image { Stretch = Stretch.Uniform, IsHitTestVisible = false };
                var border = new Border
                {
                    Width = size.Width, Height = size.Height,
                    Child = MarkPreview(image, page, size.Width, size.Height),
                    CornerRadius = new(4), ClipToBounds = true
                };
                border.SetResourceReference(Border.BackgroundProperty, ToolsKeys.Viewer);
                var content = new StackPanel();
                content.Children.Add(border);
                // Below the thumbnail sits the one-based page number, formatted in the current
                // culture.
                content.Children.Add(ToolsVisual.Text((page + 1).ToString(CultureInfo.CurrentCulture), 12, ToolsKeys.Muted));
                var label = (TextBlock)content.Children[1];
                label.HorizontalAlignment = HorizontalAlignment.Center;
                label.Margin = new(0, 6, 0, 0);
                var tile = OrganizeTile(page);
                tile.Content = content;
                _organizePages.Add(page, tiled = (tile, image));
                OrganizeCanvas.Children.Add(tile);
            }
            var rect = OrganizeRect(page);
            Canvas.SetLeft(tiled.Item1, rect.X);
            Canvas.SetTop(tiled.Item1, rect.Y);
            // Position, checked state, drag dimming and name are reapplied to every visible tile
            // on each pass, since the selection or layout may have changed since it was built.
            tiled.Item1.IsChecked = _pageSelection.Contains(page);
            tiled.Item1.Opacity = _movingPages && _pageSelection.Contains(page) ? .35 : 1;
            SetAccessibleName(tiled.Item1, Strings.Format(Strings.Tools_PageName, page + 1, _sizes.Length) + (_pageSelection.Contains(page) ? Strings.Tools_Selected : ToolsKeys.Empty));
            // Bitmaps are requested at width 120 only for tiles with no image yet, and the key set
            // lets CancelStale drop requests for pages scrolled away.
            if (SourceKey(page, 120, 0) is { } key)
            {
                keys.Add(key);
                if (tiled.Item2.Source is null) RequestBitmap(key);
            }
        }
        CancelStale(keys);
    }

    void BeginOrganizePage(int page, ToggleButton button, MouseButtonEventArgs e)
    {
        // A press on a tile records where the drag starts and captures the mouse on the canvas, so
        // move and release arrive at the canvas handlers.
        if (_saving) return;
        button.Focus();
        _pressedPage = page;
        _organizeStart = e.GetPosition(OrganizeCanvas);
        // Without Shift the selection decision waits for release, so pressing an already selected
        // page can drag the whole selection; with Shift the range is applied at once.
        _toggleOnUp = !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift);
        if (!_toggleOnUp)
            _pageSelection.Click(page, Keyboard.Modifiers.HasFlag(ModifierKeys.Control), true);
        OrganizeCanvas.CaptureMouse();
        UpdateEditActions();
        RefreshVisible();
        e.Handled = true;
    }

    void OnOrganizeDown(object sender, MouseButtonEventArgs e)
    {
        // Tile events have already marked their own presses before this bubbles.
        if (_saving || e.OriginalSource != OrganizeCanvas) return;
        Focus();
        _pressedPage = -1;
        _organizeStart = e.GetPosition(OrganizeCanvas);
        _boxRetained = _pageSelection.Pages;
        _pageSelection.Box([], _boxRetained);
        OrganizeCanvas.CaptureMouse();
        UpdateEditActions();
        RefreshVisible();
        e.Handled = true;
    }

    void OnOrganizeMove(object sender, MouseEventArgs e)
    {
        // Moves count only while a press is recorded and the left button is still down.
        if (_organizeStart is not { } start || e.LeftButton != MouseButtonState.Pressed) return;
        var point = e.GetPosition(OrganizeCanvas);
        // Until the pointer passes the system drag distance, a move neither starts a box nor a
        // page drag, so small jitters stay clicks.
        if (!_movingPages && _box is null
            && Math.Abs(point.X - start.X) < SystemParameters.MinimumHorizontalDragDistance
            && Math.Abs(point.Y - start.Y) < SystemParameters.MinimumVerticalDragDistance)
            return;
        var edge = e.GetPosition(OrganizeScroll);
        // Within 24 px of the viewport's top or bottom edge, each move scrolls 24 px in that
        // direction.
        if (edge.Y < 24) OrganizeScroll.ScrollToVerticalOffset(OrganizeScroll.VerticalOffset - 24);
        else if (edge.Y > OrganizeScroll.ViewportHeight - 24)
            OrganizeScroll.ScrollToVerticalOffset(OrganizeScroll.VerticalOffset + 24);
        if (_pressedPage < 0)
        {
            if (_box is null)
            {
                _box = new() { StrokeThickness = 1, Opacity = .35, IsHitTestVisible = false };
                _box.SetResourceReference(Shape.StrokeProperty, ToolsKeys.Accent);
                _box.SetResourceReference(Shape.FillProperty, ToolsKeys.AccentFillBrush);
                OrganizeCanvas.Children.Add(_box);
            }
            var rect = new Rect(start, point);
            _box.Width = rect.Width;
            _box.Height = rect.Height;
            Canvas.SetLeft(_box, rect.X);
            Canvas.SetTop(_box, rect.Y);
            // Each move hit-tests the band against the rectangles of all pages, not only realized
            // ones, so rows scrolled away are selected too.
            _pageSelection.Box(rect, Enumerable.Range(0, _sizes!.Length).Select(OrganizeRect).ToArray(), _boxRetained);
        }
        else
        {
            // Dragging an unselected page moves that page alone; the earlier selection is kept in
            // _dragAlone so it can be restored after the drop.
            if (!_movingPages && !_pageSelection.Contains(_pressedPage))
            {
                _dragAlone = _pageSelection.Pages;
                _pageSelection.Box([_pressedPage]);
            }
            _movingPages = true;
            // The insert index is the first page whose bottom is below the pointer and that the
            // pointer is above or left of centre; a point in the right half of page 7 gives 8, and
            // past every tile it is the page count.
            _insertTarget = Enumerable.Range(0, _sizes!.Length).FirstOrDefault(i =>
            {
                var rect = OrganizeRect(i);
                return point.Y < rect.Bottom
                    && (point.Y < rect.Top || point.X < rect.Left + rect.Width / 2);
            }, _sizes.Length);
            ShowDrag(point, _insertTarget);
        }
        UpdateEditActions();
        RefreshVisible();
        e.Handled = true;
    }

    internal void ShowDrag(Point point, int target)
    {
        // With nothing selected there is nothing to show, so no drag state is set.
        if (_pageSelection.Pages.Length == 0) return;
        _movingPages = true;
        _insertTarget = target;
        foreach (var (page, tile) in _organizePages)
            tile.Item1.Opacity = _pageSelection.Contains(page) ? .35 : 1;
        if (_marker is null)
        {
            _marker = new()
            {
                Width = 3, RadiusX = 1.5, RadiusY = 1.5, IsHitTestVisible = false,
            };
            _marker.SetResourceReference(Shape.FillProperty, ToolsKeys.Accent);
            OrganizeCanvas.Children.Add(_marker);
        }
        // A target equal to the page count sits after the last tile, so the marker goes 11 px to
        // that tile's right instead of 11 px to a tile's left.
        var rect = OrganizeRect(Math.Min(target, _sizes!.Length - 1));
        // The bar is the thumbnail height plus 10 px, starting 5 px above it, leaving out the 26
        // px label strip.
        _marker.Height = rect.Height - 26 + 10;
        Canvas.SetLeft(_marker, target == _sizes.Length ? rect.Right + 11 : rect.Left - 11);
        Canvas.SetTop(_marker, rect.Top - 5);
        // The lifted preview is built once per drag from the first selected page's image, with a
        // badge giving the number of pages being dragged.
        if (_lift is null)
        {
            var size = PdfOrganizeState.ThumbnailSize(_sizes[_pageSelection.Pages.First()]);
            var preview = new Image
            {
                Width = size.Width, Height = size.Height, Stretch = Stretch.Uniform,
                Source = _organizePages.GetValueOrDefault(_pageSelection.Pages.FirstOrDefault()).Item2?.Source,
                LayoutTransform = _organizePages.GetValueOrDefault(_pageSelection.Pages.FirstOrDefault()).Item2?.LayoutTransform
            };
            var grid = new Grid();
            grid.Children.Add(preview);
            var badge = new Border { CornerRadius = new(12), Padding = new(8, 3, 8, 3),
                HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Bottom };
            badge.SetResourceReference(Border.BackgroundProperty, ToolsKeys.Accent);
            badge.Child = new TextBlock { Text = _pageSelection.Pages.Length.ToString(CultureInfo.CurrentCulture),
                Foreground = Brushes.White, FontWeight = FontWeights.Bold };
            grid.Children.Add(badge);
            _lift = new Border { Child = grid, Width = size.Width, Height = size.Height,
                IsHitTestVisible = false, RenderTransform = new RotateTransform(2),
                Effect = new System.Windows.Media.Effects.DropShadowEffect { BlurRadius = 22, ShadowDepth = 12, Opacity = .35 } };
            _lift.SetResourceReference(Border.BackgroundProperty, ToolsKeys.Viewer);
            SetAccessibleName(_lift, Strings.Format(Strings.Tools_DragPages, _pageSelection.Pages.Length));
            Panel.SetZIndex(_lift, 4);
            OrganizeCanvas.Children.Add(_lift);
        }
        // The preview follows the pointer, offset 12 px right and 30 px up.
        Canvas.SetLeft(_lift, point.X + 12);
        Canvas.SetTop(_lift, point.Y - 30);
    }

    void OnOrganizeUp(object sender, MouseButtonEventArgs e)
    {
        if (_organizeStart is null) return;
        // A drop target exists only if the press became a page drag.
        var target = _movingPages ? _insertTarget : -1;
        var alone = _dragAlone;
        var pressed = _pressedPage;
        // _dragAlone is cleared before EndOrganizeDrag so it is not restored there; otherwise the
        // old selection would be moved instead of the dragged page.
        _dragAlone = null;
        if (!_movingPages && _toggleOnUp && _pressedPage >= 0)
            _pageSelection.Click(_pressedPage, false, false);
        else if (_pressedPage < 0 && _box is null)
            _pageSelection.Clear();
        EndOrganizeDrag();
        if (target >= 0) MoveSelected(target);
        // The restored selection is remapped through the move of the pressed page to target, so it
        // still points at the same pages afterwards.
        if (alone is not null)
            _pageSelection.Box(target >= 0
                ? PdfPageSelection.Remap(alone, pressed, target, _sizes!.Length) : alone);
        UpdateEditActions();
        RefreshVisible();
        e.Handled = true;
    }

    void OnOrganizeCaptureLost(object sender, MouseEventArgs e)
    {
        // Capture lost mid-drag ends the gesture without moving, and EndOrganizeDrag restores any
        // selection held in _dragAlone.
        if (_organizeStart is null) return;
        EndOrganizeDrag();
        UpdateEditActions();
        RefreshVisible();
    }

    internal void EndOrganizeDrag()
    {
        // _organizeStart is cleared before ReleaseMouseCapture, so the capture-lost handler that
        // the release may raise sees no gesture and returns.
        _organizeStart = null;
        _pressedPage = _insertTarget = -1;
        _movingPages = _toggleOnUp = false;
        if (_dragAlone is not null) _pageSelection.Box(_dragAlone);
        _dragAlone = null;
        OrganizeCanvas.ReleaseMouseCapture();
        if (_box is not null) OrganizeCanvas.Children.Remove(_box);
        if (_marker is not null) OrganizeCanvas.Children.Remove(_marker);
        if (_lift is not null) OrganizeCanvas.Children.Remove(_lift);
        _box = _marker = null;
        _lift = null;
        foreach (var (tile, _) in _organizePages.Values) tile.Opacity = 1;
    }

    void ClearOrganize()
    {
        // The drag is ended before the caches are cleared, so its overlay elements are removed
        // while they are still known.
        EndOrganizeDrag();
        HideSnack();
        _pageSelection.Clear();
        _organizePages.Clear();
        _organizeTiles.Clear();
        OrganizeCanvas.Children.Clear();
        OrganizeCanvas.Height = 0;
        UpdateEditActions();
    }

    /// <summary>
    /// Closes through CloseDocument with no save step in between.
    /// </summary>
    internal void DiscardAndClose() => CloseDocument();
}
