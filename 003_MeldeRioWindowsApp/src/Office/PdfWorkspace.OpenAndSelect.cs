/*
 * Opens a PDF into the viewer, finds and highlights text on its pages, handles the viewer's
 * keyboard shortcuts, builds the page render cache and refreshes every visible label for the
 * current language. Open hands a path to OpenAsync, which runs Read on a background thread for
 * each password attempt and then takes the document, page sizes and optional editor into fields.
 * CreatePageCache closes over the document open at that moment, so rendering stays tied to it.
 * SelectAsync maps display points into the source page's coordinates, looks up text off the UI
 * thread and rotates the rectangles back; RefreshHighlights then repaints the overlay of each
 * realized page. Work started here uses tokens taken from or linked to _lifetime, so cancelling
 * that source stops loading and selection alike.
 */
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pdf.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace MeldeRio.Windows.App.Office;

sealed partial class PdfWorkspace : UserControl, IDisposable
{
    /// <summary>
    /// Display page sizes; OpenAsync sets this and _sourceSizes to the same array, and SelectAsync
    /// reads _sourceSizes through a slot's SourceIndex.
    /// </summary>
    SizeF[] _sizes = Array.Empty<SizeF>();
    SizeF[] _sourceSizes = Array.Empty<SizeF>();
    CancellationTokenSource? _lifetime = new();
    double _zoom = 1;
    /// <summary>
    /// One-based fit choice: Relocalize selects segment _fit - 1 and stores index + 1, so 1 is fit
    /// width and 2 is fit page.
    /// </summary>
    int _fit = 1;

    internal PdfWorkspace(Action back, Action<string> mode)
    {
        InitializeComponent();
        // Keeps the page box's text as it was when the box took keyboard focus.
        PageInput.GotKeyboardFocus += (_, _) => _pageEntryText = PageInput.Text;
        _back = back;
        _mode = mode;
        // The handler stops the timer before refreshing, so each start leads to at most one
        // RefreshVisible, 160 ms later.
        _zoomTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(160) };
        _zoomTimer.Tick += (_, _) => { _zoomTimer.Stop(); RefreshVisible(); };
        InitializeSignatures();
        InitializeText();
        InitializeOrganize();
        InitializeDraw();
        InitializeShare();
        // Relocalize runs after every Initialize call; it in turn relocalizes the signature,
        // organize, draw and share tools.
        Relocalize();
    }

    internal void Open(IReadOnlyList<string>? files)
    {
        if (_disposed) return;
        // Only the first path is opened; a null or empty list does nothing, and Loading holds the
        // task so callers can await it.
        var path = files?.FirstOrDefault();
        if (path is not null) Loading = OpenAsync(path);
    }

    /// <summary>
    /// Opens a PDF in place of the current one, once leaving the current one is confirmed. The file
    /// is read through the password flow; a file with no pages, or with a page of no usable size,
    /// counts as damaged. An editor is opened beside the reader when the file is at most 64 MB, or
    /// when organizing or drawing asks for one; a file too large to edit stays readable.
    /// </summary>
    internal async Task OpenAsync(string path, string? password = null)
    {
        if (_disposed) return;
        // Confirmation is asked only while a document is open; if it is declined, the current
        // document stays as it is.
        if (_document is not null && !await ConfirmLeaveAsync()) return;
        CloseDocument();
        // The token is taken after CloseDocument and is shared by every read attempt and by the
        // password prompt.
        var token = _lifetime!.Token;
        (PdfiumDocument? Document, SizeF[] Sizes, PdfPageEditor? Editor) opened = (null, [], null);
        StatusText.Text = Strings.Tools_Loading;
        try
        {
            // The flow calls the delegate once per password attempt, running Read on the thread
            // pool and reporting the page count; a null result leaves the hint text and changes
            // nothing else.
            var read = await PdfPasswordFlow.ReadAsync(async attempt =>
            {
                opened = await Task.Run(() => Read(path, attempt, token), token);
                return opened.Sizes.Length;
            }, wrong => AskPasswordAsync(path, wrong, token), password);
            // A cancellation that arrives after the background work finished is still honoured.
            token.ThrowIfCancellationRequested();
            if (read is null)
            {
                StatusText.Text = Strings.Tools_OpenPdfHint;
                return;
            }
            _document = opened.Document;
            _sourceSizes = opened.Sizes;
            _sizes = opened.Sizes;
            _password = read.Value.Password;
            _path = path;
            var editor = opened.Editor;
            // Clearing the tuple hands the document and editor to the fields, so the finally block
            // does not dispose objects now in use.
            opened = (null, [], null);
            EmptyState.Visibility = Visibility.Collapsed;
            // The thumbnail strip is one row per page plus 24, so a 10-page file is 10 rows plus
            // 24 tall.
            ThumbnailCanvas.Height = _sizes.Length * ThumbnailRowHeight + 24;
            if (editor is not null)
            {
                _editor = editor;
                _editor.Changed += OnEditorChanged;
                CreatePageCache();
                // The display pages are emptied before OnEditorChanged is called by hand, so the
                // first pass starts from no display pages.
                _displayPages = [];
                OnEditorChanged(_editor, EventArgs.Empty);
            }
            else CreatePageCache();
            PrepareSignatures(path, _password);
            SetMode(_requestedMode);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested)
        {
        }
        catch (Exception error)
        {
            // The failure is reported under the Split tool id, and its text is shown only if the
            // open was not cancelled.
            var kind = OfficeErrors.Classify(error);
            OfficeTelemetry.Failure(ToolIds.Split, kind);
            if (!token.IsCancellationRequested) StatusText.Text = ToolsCatalog.ErrorText(kind);
        }
        finally
        {
            // Whatever was opened and not taken over is let go here.
            opened.Editor?.Dispose();
            opened.Document?.Dispose();
        }
    }

    (PdfiumDocument? Document, SizeF[] Sizes, PdfPageEditor? Editor) Read(string path, string? password, CancellationToken token)
    {
        // Stops before the file is opened if the open was already cancelled.
        token.ThrowIfCancellationRequested();
        var document = PdfiumDocument.Open(path, password);
        try
        {
            var count = document.PageCount;
            // A file with no pages counts as damaged, as does a page whose width or height is
            // zero, negative, NaN or infinite.
            if (count <= 0) throw new OfficeException(OfficeErrorKind.Damaged, path);
            var sizes = new SizeF[count];
            for (int page = 0; page < count; page++)
            {
                token.ThrowIfCancellationRequested();
                sizes[page] = document.PageSize(page);
                if (!float.IsFinite(sizes[page].Width) || !float.IsFinite(sizes[page].Height)
                    || sizes[page].Width <= 0 || sizes[page].Height <= 0)
                    throw new OfficeException(OfficeErrorKind.Damaged, path);
            }
            PdfPageEditor? editor = null;
            // The limit is 64 × 1024 × 1024 = 67,108,864 bytes, computed in long; in organize or
            // draw mode an editor is tried whatever the size. Any other editor failure propagates
            // and closes the document below.
            if (new FileInfo(path).Length <= 64L * 1024 * 1024 || _organizing || _drawing)
                try
                {
                    // Only the too-large-to-edit failure is let through, leaving the file read-only.
                    editor = PdfPageEditor.Open(path, password);
                }
                catch (OfficeException error) when (error.Message == PdfPageEditor.SizeLimitMessage)
                {
                }
            return (document, sizes, editor);
        }
        catch
        {
            // Any failure, cancellation included, disposes the just-opened document before the
            // exception goes on to OpenAsync.
            document.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Shows the password dialog modally and wraps its result in a completed task; a dialog not
    /// confirmed yields null. The wrong flag tells the dialog the last password failed.
    /// </summary>
    Task<string?> AskPasswordAsync(string path, bool wrong, CancellationToken token)
    {
        // No password means the same as cancelling the dialog.
        if (token.IsCancellationRequested) return Task.FromResult<string?>(null);
        var dialog = new PdfPasswordDialog(Window.GetWindow(this), path, wrong);
        return Task.FromResult(dialog.ShowDialog() == true ? dialog.Password : null);
    }
    /// <summary>
    /// Realized page visuals keyed by page index; RefreshHighlights and the HasRenderedPage checks
    /// read this map.
    /// </summary>
    readonly Dictionary<int, PageVisual> _pages = new();
    readonly Dictionary<int, (ToggleButton Button, Image Image)> _thumbnails = new();
    readonly Dictionary<PdfRenderKey, CancellationTokenSource> _requests = new();
    (string Path, int Page, int Rotation)[] _displayPages = Array.Empty<(string, int, int)>();
    readonly HashSet<int> _certificateDetails = new();
    readonly List<Border> _signatureCards = new();
    int _signatureSelected = -1;
    internal Task InspectingSignatures { get; private set; } = Task.CompletedTask;
    internal Task SearchTask { get; private set; } = Task.CompletedTask;
    internal Task SelectionTask { get; private set; } = Task.CompletedTask;
    readonly List<PdfSearchHit> _hits = new();
    /// <summary>
    /// -1 in any of these means no hit, no selection page or no drag page.
    /// </summary>
    int _hitIndex = -1, _selectionPage = -1, _dragPage = -1;
    internal Task Loading { get; private set; } = Task.CompletedTask;
    internal Task Closing { get; private set; } = Task.CompletedTask;
    int _drawColor = 1;
    double _drawWidth = 4;
    readonly List<RadioButton> _toolButtons = new();
    readonly List<RadioButton> _colorButtons = new();
    readonly List<RadioButton> _widthButtons = new();
    readonly List<PointF> _drawPoints = new();
    int _gesturePage = -1, _selectedMarkPage = -1, _textPage = -1;
    readonly PdfPageSelection _pageSelection = new();
    readonly Dictionary<int, (ToggleButton Button, Image Image)> _organizePages = new();
    readonly Dictionary<int, PdfOrganizeTile> _organizeTiles = new();
    string _requestedMode = ToolIds.Split;

    /// <summary>
    /// Selects text on a display page: the whole page when all is set, one word at start when word
    /// is set, or else the characters between start and end. End uses a wider hit tolerance (24)
    /// than start (8). With first at 40 and last at 12 the range starts at 12 and holds 29
    /// characters; if either point misses text, the selection is empty.
    /// </summary>
    internal async Task SelectAsync(int page, Point start, Point end, bool word = false, bool all = false)
    {
        if (_document is not { } document || page < 0 || page >= _sizes.Length) return;
        // A new selection cancels and disposes the previous one; linking to _lifetime lets closing
        // cancel it too.
        _selectionCancel?.Cancel(); _selectionCancel?.Dispose(); _selectionCancel = CancellationTokenSource.CreateLinkedTokenSource(_lifetime!.Token);
        var token = _selectionCancel.Token;
        // Without an editor, a page maps to itself in the open file with no rotation.
        var slot = _editor?.Pages[page] ?? new PageSlot(_path!, page, 0, _sourceSizes[page]);
        // A slot with no source file has no text to select.
        if (slot.Source is null) return;
        var size = _sourceSizes[slot.SourceIndex];
        // Points are turned from the rotated display page into the unrotated source page, using
        // the source page's size.
        start = PdfOrganizeState.SourcePoint(start, size, slot.Rotation); end = PdfOrganizeState.SourcePoint(end, size, slot.Rotation);
        try
        {
            var selection = await Task.Run(() =>
            {
                token.ThrowIfCancellationRequested();
                if (all) return document.GetTextRange(slot.SourceIndex, 0, int.MaxValue);
                if (word) return document.SelectWord(slot.SourceIndex, start.X, start.Y);
                int first = document.CharIndexAtPoint(slot.SourceIndex, start.X, start.Y, 8);
                int last = document.CharIndexAtPoint(slot.SourceIndex, end.X, end.Y, 24);
                token.ThrowIfCancellationRequested();
                return first >= 0 && last >= 0
                    ? document.GetTextRange(slot.SourceIndex, Math.Min(first, last), Math.Abs(last - first) + 1)
                    : new PdfTextSelection(0, 0, string.Empty, Array.Empty<PdfTextRect>());
            }, token);
            // A result that was superseded or cancelled while running is dropped.
            if (!token.IsCancellationRequested)
            {
                _selectionPage = page;
                // The record is copied with its rectangles rotated back into display orientation,
                // matching the page as shown.
                _selection = selection with { Rects = selection.Rects.Select(rect => PdfOrganizeState.Rotate(rect, size, slot.Rotation)).ToArray() };
                RefreshHighlights();
            }
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception exception)
        {
            OfficeTelemetry.Failure(ToolIds.Split, OfficeErrors.Classify(exception));
            // The error text goes to the page area's tooltip rather than the status line.
            if (!token.IsCancellationRequested) PageScroll.ToolTip = ToolsCatalog.ErrorText(OfficeErrors.Classify(exception));
        }
    }

    void RefreshHighlights()
    {
        // Every realized page is repainted, since the selection or current hit may have moved
        // between pages.
        foreach (var (page, visual) in _pages) PaintHighlights(page, visual);
    }

    private void PaintHighlights(int page, PageVisual visual)
    {
        // In draw mode the drawing layer replaces the marks, hits and selection.
        if (_drawing) { PaintDrawing(page, visual); return; }
        visual.Overlay.Children.Clear();
        // Editor marks sit under the highlights, ignore the mouse and are clipped to the page box.
        if (_editor is not null)
            visual.Overlay.Children.Add(new PdfMarkLayer(_editor.Pages[page], _editor.Pages[page].Marks, _zoom)
            {
                IsHitTestVisible = false,
                Clip = new RectangleGeometry(new Rect(0, 0, visual.Root.Width, visual.Root.Height))
            });
        visual.Overlay.IsHitTestVisible = true;
        PaintSignatureFrame(page, visual);
        // PDF points are 1/72 inch and WPF units 1/96 inch, so at zoom 1.5 one point is 2 units.
        double scale = _zoom * 96 / 72;
        void paint(IEnumerable<PdfTextRect> rects, string color, bool current)
        {
            var fill = new SolidColorBrush((Color)ColorConverter.ConvertFromString(color));
            foreach (var rect in rects)
            {
                // PDF y grows upward, so the top edge is the page height minus the rectangle's
                // top: a page 1000 high with rect Y 500, height 20 at scale 1 gives 480. Each side
                // is at least 2, and the current hit is more opaque.
                var highlight = new Rectangle { Fill = fill, RenderTransform = new TranslateTransform(rect.X * scale, visual.Root.Height - (rect.Y + rect.Height) * scale), IsHitTestVisible = false, Width = Math.Max(2, rect.Width * scale), Height = Math.Max(2, rect.Height * scale), Effect = new BlurEffect { Radius = 1.8 }, Opacity = current ? 0.72 : 0.46 };
                Canvas.SetZIndex(highlight, 20);
                visual.Overlay.Children.Add(highlight);
            }
        }
        foreach (var hit in _hits.Where(hit => hit.Page == page))
            paint(hit.Rects, "#FFD60A", _hitIndex >= 0 && ReferenceEquals(hit, _hits[_hitIndex]));
        // The selection is drawn only on its own page and only when it holds at least one
        // character.
        if (_selectionPage != page || _selection is not { Count: > 0 } selection) return;
        paint(selection.Rects, "#480078D4", false);
        var last = selection.Rects.LastOrDefault();
        // Fails when there are no rectangles (the default one has width 0) or the width is NaN, so
        // no copy button is shown.
        if (!(last.Width > 0)) return;
        var copy = ToolsVisual.Button(Strings.Tools_Copy + "  ⌘C", CopySelection, "White", true);
        SetAccessibleName(copy, Strings.Tools_Copy);
        // The copy button sits 8 units below the last rectangle at its left edge, clamped into the
        // page so a 150-wide, 36-high button stays inside.
        Canvas.SetLeft(copy, Math.Max(0, Math.Min(last.X * scale, visual.Root.Width - 150)));
        Canvas.SetTop(copy, Math.Max(0, Math.Min(visual.Root.Height - last.Y * scale + 8, visual.Root.Height - 36)));
        visual.Overlay.Children.Add(copy);
    }

    internal void CopySelection()
    {
        // Nothing happens without selected text; if the clipboard cannot be opened, a failure
        // tooltip is shown instead.
        if (string.IsNullOrEmpty(SelectedText)) return;
        try { System.Windows.Clipboard.SetText(SelectedText, TextDataFormat.UnicodeText); }
        catch (ExternalException) { PageScroll.ToolTip = Strings.Tools_ActionFailed; }
    }

    /// <summary>
    /// Keys are tried in order: Escape during a save, the draw toolbar, draw keys, then organize
    /// keys; in organize mode nothing further is handled. Control acts as the command key. Escape
    /// closes the signature panel, else the find panel, else drops the selection.
    /// </summary>
    private void OnKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (_saving && e.Key == Key.Escape) { CancelSave(); e.Handled = true; return; }
        if (_drawing && DrawToolbar.IsKeyboardFocusWithin) { OnDrawToolbarKey(DrawToolbar, e); if (e.Handled) return; }
        if (DrawKey(e)) { e.Handled = true; return; }
        if (OrganizeKey(e)) { e.Handled = true; return; }
        if (_organizing) return;
        bool command = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        if (command && e.Key == Key.F) { ShowFind(); e.Handled = true; return; }
        if (command && e.Key is Key.Add or Key.OemPlus) { ZoomBy(1.2); e.Handled = true; return; }
        if (command && e.Key is Key.Subtract or Key.OemMinus) { ZoomBy(1 / 1.2); e.Handled = true; return; }
        if (e.Key == Key.Escape)
        {
            if (SignaturePanelSlot.Visibility == Visibility.Visible) ShowSignatures(false);
            else if (FindPanel.Visibility == Visibility.Visible) CloseFind();
            else { _selectionTimer!.Stop(); _selectionCancel?.Cancel(); _selectionPending = false; _selection = null; RefreshHighlights(); }
            e.Handled = true; return;
        }
        // With find open, Enter outside a text box, or Enter, Up or Down in the find box, moves
        // between hits; Shift or Up goes back.
        if (FindPanel.Visibility == Visibility.Visible && ((e.Key == Key.Enter && !(Keyboard.FocusedElement is System.Windows.Controls.TextBox)) || (FindInput.IsKeyboardFocused && e.Key is Key.Enter or Key.Up or Key.Down))) { NavigateHit(Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) || e.Key == Key.Up ? -1 : 1); e.Handled = true; return; }
        // Select all, copy and paging are skipped while a text box has focus; Left and Right are
        // also left to focused radio buttons.
        if (Keyboard.FocusedElement is not System.Windows.Controls.TextBox)
        {
            // Ctrl+A selects the whole current page; the points are unused when all is set.
            if (command && e.Key == Key.A) { SelectionTask = SelectAsync(_currentPage, default, default, false, true); e.Handled = true; return; }
            if (command && e.Key == Key.C) { CopySelection(); e.Handled = true; return; }
            if (e.Key == Key.PageUp || (e.Key == Key.Left && Keyboard.FocusedElement is not System.Windows.Controls.RadioButton)) { GoToPage(_currentPage - 1); e.Handled = true; }
            else if (e.Key == Key.PageDown || (e.Key == Key.Right && Keyboard.FocusedElement is not System.Windows.Controls.RadioButton)) { GoToPage(_currentPage + 1); e.Handled = true; }
        }
    }

    private void ClearText()
    {
        // Both timers stop and both searches are cancelled and disposed, then nulled so later code
        // starts fresh sources.
        _findTimer?.Stop(); _selectionTimer?.Stop(); _selectionPending = false; _searchCancel?.Cancel(); _selectionCancel?.Cancel();
        _searchCancel?.Dispose(); _selectionCancel?.Dispose();
        _searchCancel = _selectionCancel = null;
        _hits.Clear(); _hitIndex = -1; _selection = null; _selectionPage = _dragPage = -1;
        FindInput.Text = string.Empty; _findTimer?.Stop(); FindPanel.Visibility = Visibility.Collapsed; FindButton.Visibility = Visibility.Visible; UpdateFindLayout(); UpdateFindCount();
    }

    internal int CurrentPage => _currentPage;
    /// <summary>
    /// True once page 0 has a realized visual whose image has a source.
    /// </summary>
    internal bool HasFirstPage => _pages.TryGetValue(0, out var page) && page.Image.Source is not null;
    internal bool HasRenderedPage(int index) => _pages.TryGetValue(index, out var page) && page.Image.Source is not null;
    internal int RealizedPages => _pages.Count;
    internal bool RenderedOnDispatcher { get; private set; }
    internal int RenderCount { get; private set; }
    int _pressedPage = -1, _insertTarget = -1;
    int[] _boxRetained = Array.Empty<int>();

    void CreatePageCache()
    {
        var previousDocument = _document; var previousPassword = _password;
        // The counter and trim flag belong to this cache; files of 128 pages or more trim the
        // native cache after every 32nd render (the 32nd, 64th and so on).
        bool trimNativeCache = _sizes.Length >= 128; int rendered = 0;
        // For each page, the set of its marks' Nm values, indexed by page and passed to Render.
        var sourceMarks = _editor?.Pages.Select(page => page.Marks.Select(m => m.Nm).ToHashSet(StringComparer.Ordinal)).ToArray();
        _cache = new PdfPageCache((page, dpi, cancel) =>
        {
            // Records if any render ran on the UI thread; RenderCount counts renders across every
            // cache made here.
            if (Dispatcher.CheckAccess()) RenderedOnDispatcher = true;
            var result = previousDocument!.Render(page, dpi, true, cancel, sourceMarks?[page]);
            if (trimNativeCache && ++rendered % 32 == 0) previousDocument.TrimCache(previousPassword);
            RenderCount++;
            return result;
        }, 16_000_000);
    }

    private void UpdateFileDetail()
    {
        // A dirty editor shows the edited marker; otherwise the page count and file size, or
        // nothing when no file or pages are loaded.
        FileDetail.Text = _editor?.IsDirty ?? false
            ? "• " + Strings.Tools_Edited
            : _sizes.Length == 0 || _path is null ? string.Empty : Strings.PageCount(_sizes.Length) + " · " + ToolsVisual.FileSize(_path);
        // An empty detail is collapsed rather than left as a blank gap.
        FileDetail.Visibility = FileDetail.Text.Length == 0 ? Visibility.Collapsed : Visibility.Visible;
    }

    internal void Relocalize()
    {
        BackButton.Content = ToolsVisual.IconLabel("F1 M 18,8.5 L 6.2,20.3 L 18,32.1", Strings.Tools_Title, 14, 2.2, 4);
        AutomationProperties.SetName(BackButton, Strings.Tools_Title);
        FileName.Text = _path is null ? Strings.Tools_View : System.IO.Path.GetFileName(_path);
        FileName.ToolTip = _path;
        UpdateFileDetail();
        SaveButton.Content = Strings.Tools_Save;
        SaveAsButton.Content = Strings.Tools_SaveAs;
        ChooseButton.Content = Strings.Tools_OpenPdf;
        if (_path is null) StatusText.Text = Strings.Tools_OpenPdfHint;
        // Segment 0 (view) requests Split, 1 (organize) ExtractPdf and 2 (draw) OrganizePdf; the
        // selected segment follows the draw and organize flags.
        ModeSlot.Content = ToolsVisual.Seg("pdf.mode", [Strings.Tools_ViewMode, Strings.Tools_OrganizeMode, Strings.Tools_DrawMode], _drawing ? 2 : _organizing ? 1 : 0,
            index => _mode(index == 1 ? ToolIds.ExtractPdf : index == 0 ? ToolIds.Split : ToolIds.OrganizePdf));
        FitSlot.Content = ToolsVisual.Seg("pdf.fit", [Strings.Tools_FitWidth, Strings.Tools_FitPage], _fit - 1,
            index => { _fit = index + 1; RebuildLayout(); });
        // The fit segment's radios are made compact; the casts expect Seg to return a Border
        // around a Grid holding StackPanels.
        foreach (var radio in ((Grid)((Border)FitSlot.Content).Child).Children.OfType<StackPanel>().SelectMany(panel => panel.Children.OfType<RadioButton>()))
        {
            radio.MinWidth = 0; radio.Height = 26; radio.FontSize = 12.5; radio.Padding = new Thickness(10, 0, 10, 0);
        }
        foreach (var radio in ((Grid)((Border)ModeSlot.Content).Child).Children.OfType<StackPanel>().SelectMany(panel => panel.Children.OfType<RadioButton>())) radio.MinWidth = 0;
        UpdatePremium();
        FindButton.Content = Strings.Tools_Find;
        SetAccessibleName(ZoomIn, Strings.Tools_ZoomIn + "  ⌘=");
        SetAccessibleName(ZoomOut, Strings.Tools_ZoomOut + "  ⌘-");
        SetAccessibleName(ZoomInput, Strings.Tools_Zoom);
        SetAccessibleName(PageInput, Strings.Tools_PageNumber);
        SetAccessibleName(FindButton, Strings.Tools_Find + "  ⌘F");
        SetAccessibleName(FindInput, Strings.Tools_FindDocument);
        SetAccessibleName(PreviousHit, Strings.Tools_PreviousMatch);
        SetAccessibleName(NextHit, Strings.Tools_NextMatch);
        SetAccessibleName(CloseFindButton, Strings.Tools_CloseFind + "  Esc");
        SetAccessibleName(ThumbnailScroll, Strings.Tools_Pages);
        SetAccessibleName(PageScroll, Strings.Tools_ViewMode);
        SetAccessibleName(BackButton, Strings.Tools_Title);
        UpdatePageLabel();
        UpdateFindCount();
        RefreshVisible();
        RelocalizeSignatures();
        RelocalizeOrganize();
        RelocalizeDraw();
        RelocalizeShare();
        UpdateShareActions();
        // Widths are settled at Loaded priority, after the new labels have gone through layout.
        Dispatcher.BeginInvoke(new Action(() =>
        {
            foreach (var element in new FrameworkElement[] { BackButton, SaveButton, SaveAsButton, FindButton, ModeSlot, FitSlot })
                SettleWidth(element);
        }), DispatcherPriority.Loaded);
    }

    /// <summary>
    /// The accessible name is also used as the tooltip for any Control.
    /// </summary>
    private static void SetAccessibleName(DependencyObject element, string name)
    {
        AutomationProperties.SetName(element, name);
        if (element is Control control) control.ToolTip = name;
    }
    Task _write = Task.CompletedTask;
    internal Task Saving { get; private set; } = Task.CompletedTask;
}
