/*
 * Holds the page-editing side of the PDF workspace: it commits typed text marks, switches between
 * viewing, organizing and drawing modes, and drives page edits such as rotate, move, delete,
 * insert, undo, redo and extract through a PdfPageEditor. The editor is opened lazily on a
 * background task the first time a mode other than Split is requested, and that mode is applied
 * once loading ends. Every edit goes through Edit, which blocks edits while saving and turns
 * exceptions into the snack message. The editor's Changed event feeds OnEditorChanged, which
 * either refreshes in place or tears down and rebuilds every cached page visual when the page list
 * changes.
 */
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Office;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pdf.Annotations;
using Microsoft.Win32;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfWorkspace : UserControl, IDisposable
{
    /// <summary>
    /// Commits the floating text box as a text mark on the page it was started on. The page and
    /// text state are cleared before the mark is added, so a second call finds nothing to commit.
    /// The box's inner corners are mapped through its render transform and converted to page space
    /// at the current zoom. For a 100×30 box the corners are (8,4) and (92,26); the Math.Max floors
    /// of 9 and 5 keep the end corner at least one unit past the start when the box is tiny. If
    /// PdfDrawState.Text yields nothing, no mark is added.
    /// </summary>
    internal void FinishDrawText()
    {
        if (_drawText is not { } text || _editor is null) return;
        var page = _textPage;
        _drawText = null;
        _textPage = -1;
        text.UpdateLayout();
        var start = _textStart + (Vector)text.RenderTransform.Transform(new Point(8, 4));
        var end = _textStart + (Vector)text.RenderTransform.Transform(new Point(Math.Max(9, text.ActualWidth - 8), Math.Max(5, text.ActualHeight - 4)));
        var bounds = PdfDrawState.Bounds(new[] { PdfDrawState.FromView(_editor.Pages[page], start, _zoom), PdfDrawState.FromView(_editor.Pages[page], end, _zoom) });
        if (text.Parent is Canvas parent) parent.Children.Remove(text);
        var colour = _textColor;
        if (PdfDrawState.Text(bounds, text.Text, colour) is { } mark)
            Edit(() => _editor.AddMark(page, mark));
    }

    /// <summary>
    /// Handles keys only in drawing mode. Enter commits pending text, drops the gesture and
    /// selection, and takes focus back. Space deletes the selection unless a TextBox has focus, so
    /// typing a space into the text box still works. A false return leaves the key to other
    /// handlers.
    /// </summary>
    private bool DrawKey(KeyEventArgs e)
    {
        if (!_drawing) return false;
        if (e.Key == Key.Enter)
        {
            FinishDrawText();
            CancelDrawGesture();
            DeselectMark();
            Focus();
            return true;
        }

        if (e.Key == Key.Space && Keyboard.FocusedElement is not TextBox)
        {
            DeleteDrawSelection();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Drops the gesture, the uncommitted text box and the mark selection without committing
    /// anything, unlike FinishDrawText.
    /// </summary>
    private void ClearDraw()
    {
        CancelDrawGesture();
        if (_drawText?.Parent is Canvas parent) parent.Children.Remove(_drawText);
        _drawText = null;
        _textPage = -1;
        _selectedMark = null;
        _selectedMarkPage = -1;
    }

    internal JobStatus? SaveStatus { get; private set; }

    /// <summary>
    /// Only signals the token source of the running save, if there is one; the save itself decides
    /// when to stop.
    /// </summary>
    internal void CancelSave() => _saveCancel?.Cancel();
    internal Action<ExtractPdfOptions, string>? ExtractRequested { get; set; }
    internal Func<Task<bool>>? OrganizeAllowed { get; set; }

    /// <summary>
    /// Saving is allowed without asking when no pages changed or no OrganizeAllowed callback is
    /// set; otherwise the callback's answer decides.
    /// </summary>
    private async Task<bool> MaySaveAsync() => _editor?.PagesChanged != true || OrganizeAllowed is not { } allowed || await allowed();

    /// <summary>
    /// Rebuilds the organize mode button for the free-use quota: a premium badge is added next to
    /// the label when uses are limited, and the accessible name says whether uses are used up (with
    /// the next-use time), offline, or still available.
    /// </summary>
    internal void UpdatePremium()
    {
        var limited = FreeToolUses.Limited;
        // The organize button is found by shape: the second child of the first StackPanel in the
        // mode grid. If that layout differs, the button update is skipped and only the quota text
        // below is updated.
        if (ModeSlot.Content is Border { Child: Grid grid } &&
            grid.Children.OfType<StackPanel>().FirstOrDefault()?.Children[1] is RadioButton organizeMode)
        {
            var label = Strings.Tools_OrganizeMode;
            organizeMode.Content = limited
                ? new StackPanel
                {
                    Orientation = Orientation.Horizontal,
                    Children =
                    {
                        new TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center },
                        new PremiumBadge { Width = 13, Height = 12, Still = true, Margin = new Thickness(5, -2, 0, 0), VerticalAlignment = VerticalAlignment.Center }
                    }
                }
                : label;
            AutomationProperties.SetName(organizeMode, !limited
                ? label
                : FreeToolUses.IsUsedUp(ToolIds.ExtractPdf)
                ? Strings.Format(Strings.Tools_PremiumUsedName, label, FreeToolUses.NextUseText(DateTimeOffset.Now, false))
                : FreeToolUses.Offline
                ? Strings.Format(Strings.Tools_PremiumOfflineName, label)
                : Strings.Format(Strings.Tools_PremiumLeft, label));
        }

        OrganizeQuotaText.Text = Strings.Tools_OrganizeFree;
        // The free-use notice shows only while uses are limited, not used up, and not offline.
        OrganizeQuota.Visibility = limited && !FreeToolUses.IsUsedUp(ToolIds.ExtractPdf) && !FreeToolUses.Offline ? Visibility.Visible : Visibility.Collapsed;
    }

    internal PdfPageEditor? Editor => _editor;
    internal string? DocumentPath => _path;
    /// <summary>
    /// A pending text box with non-blank text counts as unsaved even though it is not yet in the
    /// editor.
    /// </summary>
    internal bool HasUnsavedChanges => _editor?.IsDirty == true || _saving || !string.IsNullOrWhiteSpace(_drawText?.Text);
    internal PdfPageSelection PageSelection => _pageSelection;
    internal bool IsOrganizing => _organizing;
    internal int RealizedOrganizePages => _organizePages.Count;

    /// <summary>
    /// Must run before RelocalizeOrganize and UpdateEditActions do any work; both check for the
    /// fields created here and return early without them.
    /// </summary>
    private void InitializeOrganize()
    {
        // Evaluated on each call, so the canvas always sees the current selection's tiles.
        OrganizeCanvas.SelectedTiles = () => [.. _pageSelection.Pages.Select(OrganizeTile)];
        _snackTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(6) };
        _snackTimer.Tick += (_, _) => HideSnack();
        _organizeHint = ToolsVisual.Text(string.Empty, 12.5, ToolsKeys.Muted);
        _organizeHint.Margin = new Thickness(0, 0, 8, 6);
        OrganizeToolbar.Children.Add(_organizeHint);
        // Negative degrees rotate left, positive rotate right; both act on the selected pages.
        _rotateLeft = AddOrganizeButton(() => EditSelection(pages => _editor!.Rotate(pages, -90)));
        _rotateRight = AddOrganizeButton(() => EditSelection(pages => _editor!.Rotate(pages, 90)));
        _deletePages = AddOrganizeButton(DeleteSelected);
        _extractPages = AddOrganizeButton(ExtractSelected);
        // Inserts after the last entry of the selection; with nothing selected LastOrDefault gives
        // -1, so the blank page goes in at index 0.
        _insertBlank = AddOrganizeButton(() => Edit(() => _editor!.InsertBlank(_pageSelection.Pages.LastOrDefault(-1) + 1)));
        UndoButton.Content = PageIcon("Undo", 18, 2);
        RedoButton.Content = PageIcon("Redo", 18, 2);
    }

    /// <summary>
    /// Opens the editor off the UI thread. The flag stops SetMode from starting a second
    /// preparation while this one runs.
    /// </summary>
    private async Task PrepareEditorAsync()
    {
        _preparingEditor = true;
        var token = _lifetime.Token;
        var path = _path!; var password = _password; var native = _document!; PdfPageEditor? editor = null;
        try
        {
            editor = await Task.Run(() =>
            {
                // Trims the open document's cache and forces a full blocking, compacting
                // collection before the editor opens the file, so memory freed by the trim is
                // reclaimed first.
                native.TrimCache(password);
                GC.Collect(2, GCCollectionMode.Forced, true);
                return PdfPageEditor.Open(path, password);
            }, token);
            token.ThrowIfCancellationRequested();
            _editor = editor;
            // Ownership moves to _editor here; clearing the local stops the finally block from
            // disposing the live editor. If cancellation hits after Open but before this point,
            // finally disposes the orphaned editor.
            editor = null;
            _editor.Changed += OnEditorChanged;
            CreatePageCache();
            // Emptying the cached page keys makes the OnEditorChanged call below do a full
            // rebuild.
            _displayPages = [];
            OnEditorChanged(_editor, EventArgs.Empty);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception error)
        {
            if (!token.IsCancellationRequested)
            {
                // A failed load falls back to Split mode, which needs no editor, and shows the
                // error in the snack.
                SetMode(ToolIds.Split);
                ShowEditError(error);
            }
        }
        finally
        {
            editor?.Dispose();
            _preparingEditor = false;
        }
        // Applies the latest requested mode, which may have changed while loading; on failure
        // _editor stays null and this is skipped.
        if (!token.IsCancellationRequested && _editor is not null) SetMode(_requestedMode);
    }

    /// <summary>
    /// Any mode other than Split needs the editor. Without it the mode is only recorded,
    /// preparation starts once, and its task is chained onto Closing so teardown can wait for it.
    /// </summary>
    internal void SetMode(string mode)
    {
        _requestedMode = mode;
        if (mode != ToolIds.Split && _document is not null && _editor is null)
        {
            if (!_preparingEditor) Closing = Task.WhenAll(Closing, PrepareEditorAsync());
            return;
        }

        // Pending text is committed before switching so a mode change never loses it.
        FinishDrawText();
        CancelDrawGesture();
        DeselectMark();
        // ExtractPdf mode shows the organize body in place of the viewer; OrganizePdf mode turns
        // on drawing over the viewer.
        var organizing = mode == ToolIds.ExtractPdf;
        EndOrganizeDrag();
        _organizing = organizing;
        _drawing = mode == ToolIds.OrganizePdf;
        ViewerBody.Visibility = ViewerThumbnails.Visibility = organizing ? Visibility.Collapsed : Visibility.Visible;
        OrganizeBody.Visibility = organizing ? Visibility.Visible : Visibility.Collapsed;
        if (organizing || _drawing)
        {
            CloseFind();
            StartSignatures();
        }
        Relocalize();
        UpdateLayout();
        RebuildLayout();
        RefreshVisible();
    }

    /// <summary>
    /// Returns before InitializeOrganize has run. The bodies also depend on the editor existing, so
    /// organize mode without an editor keeps showing the viewer.
    /// </summary>
    private void RelocalizeOrganize()
    {
        if (_snackTimer is null) return;
        ViewerBody.Visibility = _organizing && _editor is not null ? Visibility.Collapsed : Visibility.Visible;
        OrganizeBody.Visibility = _organizing && _editor is not null ? Visibility.Visible : Visibility.Collapsed;
        SetAccessibleName(UndoButton, Strings.Tools_Undo + KeyboardText.First("Z"));
        SetAccessibleName(RedoButton, Strings.Tools_Redo + KeyboardText.First("Y"));
        SetAccessibleName(SaveButton, Strings.Tools_Save + KeyboardText.First("S"));
        SetAccessibleName(SaveAsButton, Strings.Tools_SaveAs + KeyboardText.First("Shift+S"));
        SetAccessibleName(OrganizeScroll, Strings.Tools_Pages);
        SetAccessibleName(OrganizeCanvas, Strings.Tools_Pages);
        SetAccessibleName(_rotateLeft, Strings.Tools_RotateLeft + KeyboardText.First("L"));
        SetAccessibleName(_rotateRight, Strings.Tools_RotateRight + KeyboardText.First("R"));
        SetAccessibleName(_deletePages, Strings.Tools_DeletePages + KeyboardText.First("Delete"));
        SetAccessibleName(_extractPages, Strings.Tools_ExtractPages + KeyboardText.First("E"));
        SetAccessibleName(_insertBlank, Strings.Tools_InsertBlank + KeyboardText.First("I"));
        SetAccessibleName(SnackUndo, Strings.Tools_Undo);
        // Reformats an open delete message in the new language; error messages, which leave the
        // count at 0, are not redone.
        if (_deletedCount > 0) DeleteMessage.Text = Strings.Format(Strings.Tools_PagesDeleted, _deletedCount);
        UpdateEditActions();
    }

    private static Border PageIcon(string name, double size = 15, double stroke = 2.2)
    {
        var icon = ToolsVisual.Icon(name, size, ToolsKeys.TextPrimary, size, stroke);
        icon.Background = Brushes.Transparent;
        icon.Margin = new Thickness(0);
        return icon;
    }

    /// <summary>
    /// Syncs tile check states, names and toolbar buttons with the selection, the editor and the
    /// saving flag.
    /// </summary>
    private void UpdateEditActions()
    {
        if (_organizeHint is null) return;
        var selected = _pageSelection.Pages.Length;
        foreach (var pair in _organizeTiles)
        {
            var page = pair.Key;
            var tile = pair.Value;
            tile.IsChecked = _pageSelection.Contains(page);
            SetAccessibleName(tile, Strings.Format(Strings.Tools_PageName, page + 1, _sizes.Length) + (_pageSelection.Contains(page) ? Strings.Tools_Selected : string.Empty));
        }
        _organizeHint.Text = selected == 0
            ? Strings.Tools_OrganizeHelp
            : Strings.Format(Strings.Tools_PagesSelected, selected);
        // Between 0 and 1000 wide the hint fills the body less 48 (a 600-wide body gives 552);
        // otherwise it sizes itself, capped at 300.
        _organizeHint.Width = OrganizeBody.ActualWidth is > 0 and < 1000 ? Math.Max(1, OrganizeBody.ActualWidth - 48) : double.NaN;
        _organizeHint.MaxWidth = OrganizeBody.ActualWidth is > 0 and < 1000 ? double.PositiveInfinity : 300;
        _rotateLeft.IsEnabled = _rotateRight.IsEnabled = _extractPages.IsEnabled = selected > 0 && !_saving;
        // Deleting every page is refused: with 5 pages, 5 selected disables Delete and the tooltip
        // explains a page must stay.
        _deletePages.IsEnabled = selected > 0 && selected < _sizes.Length && !_saving;
        _deletePages.ToolTip = selected == _sizes.Length ? Strings.Tools_KeepPage : Strings.Tools_DeletePages + KeyboardText.First("Delete");
        _insertBlank.IsEnabled = _editor is not null && !_saving;
        UndoButton.IsEnabled = _editor?.CanUndo == true && !_saving;
        RedoButton.IsEnabled = _editor?.CanRedo == true && !_saving;
        var dirty = _editor?.IsDirty == true && !_saving;
        SaveAsButton.IsEnabled = SaveButton.IsEnabled = dirty;
        UpdateShareActions();
        UpdateFileDetail();
    }

    /// <summary>
    /// Editor events may come from other threads, so the handler re-posts itself to the dispatcher.
    /// Events from a replaced editor, or during a save, are ignored.
    /// </summary>
    private void OnEditorChanged(object? sender, EventArgs e)
    {
        if (!Dispatcher.CheckAccess())
        {
            Dispatcher.BeginInvoke(() => OnEditorChanged(sender, e));
            return;
        }
        if (!ReferenceEquals(sender, _editor) || _saving) return;
        // When page sizes and each page's source, index and rotation are unchanged, as after a
        // mark edit, only actions, highlights and mark thumbnails are refreshed.
        if (_editor.Pages.Select(p => PdfOrganizeState.DisplaySize(p, _sourceSizes)).ToArray().SequenceEqual(_sizes) &&
            _editor.Pages.Select(p => (p.Source, p.SourceIndex, p.Rotation)).SequenceEqual(_displayPages))
        {
            UpdateEditActions();
            RefreshHighlights();
            RefreshMarkThumbnails();
            return;
        }

        _displayPages = [.. _editor.Pages.Select(p => (p.Source, p.SourceIndex, p.Rotation))];

        var keepFocus = OrganizeCanvas.IsKeyboardFocusWithin;
        ClearText();
        HideSnack();
        // The page list changed, so pending render requests and every cached page, thumbnail and
        // tile are dropped before the layout is rebuilt.
        foreach (var request in _requests.Values) request.Cancel();
        _requests.Clear();
        PageCanvas.Children.Clear();
        ThumbnailCanvas.Children.Clear();
        _pages.Clear();
        _thumbnails.Clear();
        foreach (var tile in _organizePages.Values) OrganizeCanvas.Children.Remove(tile.Button);
        _organizePages.Clear();
        _organizeTiles.Clear();
        _sizes = [.. _editor.Pages.Select(p => PdfOrganizeState.DisplaySize(p, _sourceSizes))];
        // The selection is trimmed to the new page count and the current page is clamped, so no
        // index past the end survives an undo or delete.
        _pageSelection.Trim(_sizes.Length);
        _currentPage = Math.Min(_currentPage, _sizes.Length - 1);
        ThumbnailCanvas.Height = _sizes.Length * ThumbnailRowHeight + 24;
        _layout = null;
        Relocalize();
        RebuildLayout();
        RefreshVisible();
        // Undo/redo can destroy the tile holding focus; keep keyboard users in
        // the canvas rather than letting focus fall to the main window.
        if (keepFocus) Focus();
    }

    /// <summary>
    /// Central gate for edits: nothing runs without an editor or while saving, and a failing edit
    /// shows its error instead of throwing to the caller.
    /// </summary>
    private void Edit(Action action)
    {
        if (_editor is null || _saving) return;
        try
        {
            action();
            UpdateEditActions();
            RefreshVisible();
        }
        catch (Exception error)
        {
            ShowEditError(error);
        }
    }

    private void EditSelection(Action<IReadOnlyList<int>> action)
    {
        if (_pageSelection.Pages is { Length: > 0 } pages) Edit(() => action(pages));
    }

    internal void MoveSelected(int target)
    {
        if (_editor is null || _pageSelection.Pages.Length == 0 || _saving) return;
        var pages = _pageSelection.Pages;
        // The selection is captured before the move and then updated from the moved pages and the
        // target.
        Edit(() => { _editor.Move(pages, target); _pageSelection.Box(pages); _pageSelection.Moved(target); });
    }

    internal void DeleteSelected()
    {
        // The count is read before deletion because the selection is cleared inside the edit.
        var count = _pageSelection.Pages.Length;
        if (_editor is null || count == 0 || count == _sizes.Length || _saving) return;
        Edit(() =>
        {
            _editor.Delete(_pageSelection.Pages);
            _pageSelection.Clear();
            _deletedCount = count;
            DeleteMessage.Text = Strings.Format(Strings.Tools_PagesDeleted, count);
            SnackUndo.Visibility = Visibility.Visible;
            DeleteSnack.Visibility = Visibility.Visible;
            // Raises a live-region event so screen readers announce the delete message.
            UIElementAutomationPeer.CreatePeerForElement(DeleteMessage)?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);
            _snackTimer.Start();
        });
    }

    private void OnUndo(object sender, RoutedEventArgs e)
    {
        FinishDrawText();
        CancelDrawGesture();
        Edit(() => _editor!.Undo());
    }
    private void OnRedo(object sender, RoutedEventArgs e)
    {
        FinishDrawText();
        CancelDrawGesture();
        Edit(() => _editor!.Redo());
    }

    /// <summary>
    /// Undoes the delete shown in the snack, then returns focus to the workspace.
    /// </summary>
    private void OnSnackUndo(object sender, RoutedEventArgs e)
    {
        Edit(() => _editor!.Undo());
        Focus();
    }

    private void HideSnack()
    {
        _snackTimer.Stop();
        _deletedCount = 0;
        DeleteSnack.Visibility = Visibility.Collapsed;
    }

    private void ShowEditError(Exception error)
    {
        // Failures are logged under the save operation while saving, and under Split otherwise.
        OfficeTelemetry.Failure(_saving ? ToolsCatalog.SaveOperation : ToolIds.Split, OfficeErrors.Classify(error));
        _deletedCount = 0;
        // The editor's size-limit error is matched by its exact message and gets its own text;
        // other errors use the classified text.
        DeleteMessage.Text = error is OfficeException { Message: PdfPageEditor.SizeLimitMessage }
            ? Strings.Tools_PdfSizeLimit
            : ToolsCatalog.ErrorText(OfficeErrors.Classify(error));
        SnackUndo.Visibility = Visibility.Collapsed;
        DeleteSnack.Visibility = Visibility.Visible;
        // Stop then Start restarts the six-second countdown, so a new error stays up for the full
        // time.
        _snackTimer.Stop();
        _snackTimer.Start();
    }

    private void ExtractSelected()
    {
        if (_editor is null || _path is null || _pageSelection.Pages.Length == 0 || _saving) return;
        var dialog = FileDialog(PdfOrganizeState.ExtractName(_path, _pageSelection.Pages));
        if (dialog.ShowDialog(Window.GetWindow(this)) != true) return;
        ExtractTo(dialog.FileName);
    }

    internal void ExtractTo(string output)
    {
        if (_editor is null || _pageSelection.Pages.Length == 0 || _saving) return;
        // Page numbers are sent 1-based; a selection of 0 and 2 becomes 1 and 3 joined by the
        // catalog separator. A snapshot of the editor is passed so later edits do not change the
        // extract.
        ExtractRequested?.Invoke(new ExtractPdfOptions
        {
            StagedEditor = _editor.Snapshot(),
            Pages = string.Join(ToolsCatalog.PageListSeparator, _pageSelection.Pages.Select(i => i + 1)),
            OutputName = Path.GetFileName(output)
        }, output);
    }

    private SaveFileDialog FileDialog(string name) => new()
    {
        Filter = ToolsCatalog.PdfFilter,
        DefaultExt = ToolsCatalog.PdfExtension,
        AddExtension = true,
        InitialDirectory = Path.GetDirectoryName(_path),
        FileName = name,
        Title = Strings.Tools_SaveAs,
        OverwritePrompt = false
    };

    private void OnSave(object sender, RoutedEventArgs e) => Saving = SaveWithQuestionAsync();
    private void OnSaveAs(object sender, RoutedEventArgs e) => Saving = SaveAsDialogAsync();
    /// <summary>
    /// Decides whether the workspace may close. It waits in 100 ms steps for a save to end; a call
    /// made while another is already asking returns false.
    /// </summary>
    internal async Task<bool> ConfirmLeaveAsync()
    {
        FinishDrawText();
        CancelDrawGesture();
        while (_saving && !_leaving) await Task.Delay(100);
        if (_leaving) return false;
        var dialog = PdfOrganizeState.Dialog(_editor?.IsDirty == true, _editor?.HasDigitalSignatures == true, false);
        if (dialog == PdfLeaveDialog.None) return true;
        _leaving = true;
        try
        {
            var unsaved = new PdfChangesDialog(Window.GetWindow(this), _path, dialog);
            unsaved.ShowDialog();
            // Leaving is allowed on Discard, or on Save As only if that save succeeds; any other
            // choice keeps the workspace open.
            return unsaved.Choice == PdfChangesChoice.Discard || (unsaved.Choice == PdfChangesChoice.SaveAs && await SaveAsDialogAsync());
        }
        finally
        {
            _leaving = false;
        }
    }
}
