/*
 * Builds the PDF workspace screen in code and runs page layout, zoom, fit, page navigation and
 * document teardown for it. InitializeComponent assembles the visual tree and wires every handler.
 * Scroll, resize, zoom and page-entry events then funnel into RebuildLayout and GoToPage, which
 * share _sizes, _layout, _zoom, _fit and _currentPage. The _layoutChanging flag stops scroll
 * events raised during a rebuild from feeding back into it. CloseDocument cancels pending work,
 * clears that state and disposes the document off the UI thread, and Dispose runs it once.
 */
using System.Globalization;
using System.Printing;
using System.IO.Packaging;
using System.Net.Http;
using System.Security.Cryptography;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Screenshot;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core;
using MeldeRio.Windows.Office;
using MeldeRio.Windows.Office.Pdf;
using Microsoft.Win32;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfWorkspace : UserControl, IDisposable
{
    /// <summary>
    /// Every control exists from construction, so InitializeComponent can attach handlers and place
    /// them before any content is assigned.
    /// </summary>
    internal Button BackButton = new();
    internal TextBlock FileName = new();
    internal TextBlock FileDetail = new();
    internal ContentControl ModeSlot = new();
    internal StackPanel SaveActions = new() { Orientation = Orientation.Horizontal };
    internal Button UndoButton = new();
    internal Button RedoButton = new();
    internal ContentControl SignatureBadgeSlot = new();
    internal ToolsBarButton SendFileButton = new();
    internal Button ShareLinkButton = new();
    internal Popup SendPopup = new();
    internal RecipientPicker Picker = new();
    internal Button SaveAsButton = new();
    internal Button SaveButton = new();
    internal ContentControl JobsSlot = new();
    internal ColumnDefinition SignatureColumn = new();
    internal Border ViewerThumbnails = new();
    internal ScrollViewer ThumbnailScroll = new();
    internal Canvas ThumbnailCanvas = new();
    internal Grid ViewerBody = new();
    internal RowDefinition ViewStripRow = new() { Height = GridLength.Auto };
    internal Border ViewStrip = new();
    internal TextBox PageInput = new();
    internal TextBlock PageTotal = new();
    internal StackPanel ZoomControls = new() { Orientation = Orientation.Horizontal };
    internal Button ZoomOut = new();
    internal TextBox ZoomInput = new();
    internal Button ZoomIn = new();
    internal ContentControl FitSlot = new();
    internal Button FindButton = new();
    internal StackPanel FindPanel = new() { Orientation = Orientation.Horizontal };
    internal TextBox FindInput = new();
    internal TextBlock FindCount = new();
    internal Button PreviousHit = new();
    internal Button NextHit = new();
    internal Button CloseFindButton = new();
    internal ScrollViewer PageScroll = new() { HorizontalScrollBarVisibility = ScrollBarVisibility.Auto };
    internal Canvas PageCanvas = new();
    internal Border EmptyState = new();
    internal TextBlock StatusText = new();
    internal Button ChooseButton = new();
    internal Border DrawPalette = new();
    internal ToolBar DrawToolbar = new();
    internal Grid OrganizeBody = new();
    internal WrapPanel OrganizeToolbar = new();
    internal Border OrganizeQuota = new();
    internal TextBlock OrganizeQuotaText = new();
    internal ScrollViewer OrganizeScroll = new();
    internal PdfOrganizeCanvas OrganizeCanvas = new();
    internal Border DeleteSnack = new();
    internal TextBlock DeleteMessage = new();
    internal Button SnackUndo = new();
    internal ContentControl SignaturePanelSlot = new();

    /// <summary>
    /// ModeSlot is added to the header last, so the DockPanel fills the space left between the
    /// docked items with it. OrganizeBody spans the thumbnail and viewer columns and overlaps both.
    /// PageScroll, EmptyState, DrawPalette and DeleteSnack share row 1 of their grids and sit on
    /// top of one another. OrganizeCanvas gets a transparent background so clicks on its empty
    /// areas still hit-test and reach the mouse handlers.
    /// </summary>
    void InitializeComponent()
    {
        PreviewKeyDown += OnKeyDown;
        Loaded += OnLoaded;
        Unloaded += OnUnloaded;

        // Header: back, file title, mode, save actions and jobs.
        BackButton.Click += OnBack;
        UndoButton.Click += OnUndo;
        RedoButton.Click += OnRedo;
        ShareLinkButton.Click += OnShareLink;
        SendPopup.Closed += OnSendPopupClosed;
        SendPopup.Child = Picker;
        Picker.PreviewKeyDown += OnPickerKey;
        SaveAsButton.Click += OnSaveAs;
        SaveButton.Click += OnSave;
        var title = new StackPanel { VerticalAlignment = VerticalAlignment.Center };
        title.Children.Add(FileName);
        title.Children.Add(FileDetail);
        foreach (UIElement action in new UIElement[] { UndoButton, RedoButton, SignatureBadgeSlot,
            SendFileButton, ShareLinkButton, SendPopup, SaveAsButton, SaveButton })
            SaveActions.Children.Add(action);
        var header = new DockPanel();
        DockPanel.SetDock(BackButton, Dock.Left);
        DockPanel.SetDock(title, Dock.Left);
        DockPanel.SetDock(JobsSlot, Dock.Right);
        DockPanel.SetDock(SaveActions, Dock.Right);
        header.Children.Add(BackButton);
        header.Children.Add(title);
        header.Children.Add(JobsSlot);
        header.Children.Add(SaveActions);
        header.Children.Add(ModeSlot);

        // Thumbnails.
        ThumbnailScroll.ScrollChanged += OnThumbnailScroll;
        ThumbnailScroll.Content = ThumbnailCanvas;
        ViewerThumbnails.Child = ThumbnailScroll;

        // View strip: page, zoom, fit and find.
        PageInput.KeyDown += OnPageInput;
        PageInput.LostKeyboardFocus += OnPageBlur;
        ZoomOut.Click += OnZoomOut;
        ZoomInput.KeyDown += OnZoomInput;
        ZoomInput.LostKeyboardFocus += OnZoomBlur;
        ZoomIn.Click += OnZoomIn;
        ZoomControls.Children.Add(ZoomOut);
        ZoomControls.Children.Add(ZoomInput);
        ZoomControls.Children.Add(ZoomIn);
        FindButton.Click += OnFind;
        FindInput.TextChanged += OnFindText;
        PreviousHit.Click += OnPreviousHit;
        NextHit.Click += OnNextHit;
        CloseFindButton.Click += OnCloseFind;
        FindPanel.Children.Add(FindInput);
        FindPanel.Children.Add(FindCount);
        FindPanel.Children.Add(PreviousHit);
        FindPanel.Children.Add(NextHit);
        FindPanel.Children.Add(CloseFindButton);
        var strip = new StackPanel { Orientation = Orientation.Horizontal };
        foreach (UIElement item in new UIElement[] { PageInput, PageTotal, ZoomControls, FitSlot, FindButton, FindPanel })
            strip.Children.Add(item);
        ViewStrip.Child = strip;

        // Pages, empty state and drawing palette.
        PageScroll.ScrollChanged += OnScroll;
        PageScroll.PreviewMouseWheel += OnWheel;
        PageScroll.SizeChanged += OnViewportSize;
        PageScroll.Content = PageCanvas;
        ChooseButton.Click += OnChoose;
        var empty = new StackPanel { HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };
        empty.Children.Add(StatusText);
        empty.Children.Add(ChooseButton);
        EmptyState.Child = empty;
        DrawToolbar.PreviewKeyDown += OnDrawToolbarKey;
        DrawPalette.Child = DrawToolbar;
        ViewerBody.RowDefinitions.Add(ViewStripRow);
        ViewerBody.RowDefinitions.Add(new RowDefinition());
        Grid.SetRow(PageScroll, 1);
        Grid.SetRow(EmptyState, 1);
        Grid.SetRow(DrawPalette, 1);
        ViewerBody.Children.Add(ViewStrip);
        ViewerBody.Children.Add(PageScroll);
        ViewerBody.Children.Add(EmptyState);
        ViewerBody.Children.Add(DrawPalette);

        // Organize mode.
        OrganizeQuota.Child = OrganizeQuotaText;
        var organizeBar = new DockPanel();
        DockPanel.SetDock(OrganizeQuota, Dock.Right);
        organizeBar.Children.Add(OrganizeQuota);
        organizeBar.Children.Add(OrganizeToolbar);
        OrganizeScroll.ScrollChanged += OnOrganizeScroll;
        OrganizeScroll.SizeChanged += OnOrganizeSize;
        OrganizeScroll.Content = OrganizeCanvas;
        OrganizeCanvas.Background = Brushes.Transparent;
        OrganizeCanvas.MouseLeftButtonDown += OnOrganizeDown;
        OrganizeCanvas.MouseMove += OnOrganizeMove;
        OrganizeCanvas.MouseLeftButtonUp += OnOrganizeUp;
        OrganizeCanvas.LostMouseCapture += OnOrganizeCaptureLost;
        SnackUndo.Click += OnSnackUndo;
        var snack = new StackPanel { Orientation = Orientation.Horizontal };
        snack.Children.Add(DeleteMessage);
        snack.Children.Add(SnackUndo);
        DeleteSnack.Child = snack;
        DeleteSnack.VerticalAlignment = VerticalAlignment.Bottom;
        OrganizeBody.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        OrganizeBody.RowDefinitions.Add(new RowDefinition());
        Grid.SetRow(OrganizeScroll, 1);
        Grid.SetRow(DeleteSnack, 1);
        OrganizeBody.Children.Add(organizeBar);
        OrganizeBody.Children.Add(OrganizeScroll);
        OrganizeBody.Children.Add(DeleteSnack);

        // Body: thumbnails, viewer or organizer, signature panel.
        var body = new Grid();
        body.SizeChanged += OnSignatureSize;
        body.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
        body.ColumnDefinitions.Add(new ColumnDefinition());
        body.ColumnDefinitions.Add(SignatureColumn);
        Grid.SetColumn(ViewerBody, 1);
        Grid.SetColumnSpan(OrganizeBody, 2);
        Grid.SetColumn(SignaturePanelSlot, 2);
        body.Children.Add(ViewerThumbnails);
        body.Children.Add(ViewerBody);
        body.Children.Add(OrganizeBody);
        body.Children.Add(SignaturePanelSlot);

        var root = new Grid();
        root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        root.RowDefinitions.Add(new RowDefinition());
        Grid.SetRow(body, 1);
        root.Children.Add(header);
        root.Children.Add(body);
        Content = root;
    }

    /// <summary>
    /// Keeps the point under the pointer, or under the viewport centre, fixed while zoom changes.
    /// AnchorAt maps it to a spot on a page in the old layout, and OffsetFor then scrolls the new
    /// layout so that spot lands back under the same viewport point. It returns at once with no
    /// pages, no measured viewport, or when re-entered.
    /// </summary>
    void RebuildLayout(Point? pointer = null, double? zoom = null)
    {
        if (_sizes.Length == 0 || PageScroll.ViewportWidth <= 0 || _layoutChanging) return;
        _layoutChanging = true;
        try
        {
            Point anchor = pointer ?? new Point(PageScroll.ViewportWidth / 2, PageScroll.ViewportHeight / 2);
            PdfAnchor? source = _layout?.AnchorAt(new Point(
                PageScroll.HorizontalOffset + anchor.X,
                PageScroll.VerticalOffset + anchor.Y));
            double next = _zoom;
            // An explicit zoom wins over any fit mode and is kept between 10% and 500%.
            if (zoom is double requested) next = Math.Clamp(requested, 0.1, 5);
            else if (_fit > 0)
            {
                // Fit 1 sizes to the widest page, and any other positive mode sizes to the current
                // page. The 48 leaves a margin, and 72/96 treats page sizes as 1/72-inch units.
                // Example: a 1000-wide viewport and a 612-wide page give 952*72/(96*612) ≈ 1.167,
                // or 116.7%.
                SizeF pageSize = _sizes[_currentPage];
                float width = _fit == 1 ? _sizes.Max(s => s.Width) : pageSize.Width;
                next = Math.Clamp((PageScroll.ViewportWidth - 48) * 72 / (96f * width), 0.1, 5);
                // Fit 2 also fits the page height and takes the smaller of the two zooms, so the
                // whole page is visible.
                if (_fit == 2)
                    next = Math.Min(next, Math.Max(0.1, (PageScroll.ViewportHeight - 48) * 72 / (96f * pageSize.Height)));
            }
            // A layout-affecting change finishes an active text entry and cancels an
            // un-committed ink stroke, so the strokes can never lie out of register with pages.
            if (Math.Abs(next - _zoom) > .00001) { FinishDrawText(); CancelDrawGesture(); }
            _zoom = next;
            double oldZoom = _layout == null ? 0 : _layout[0].Width / _sizes[0].Width;
            _layout = new PdfPageLayout(_sizes, _zoom, PageScroll.ViewportWidth,
                _drawing ? 70 : 24);
            PageCanvas.Width = _layout.Width + SignatureOverlay;
            PageCanvas.Height = _layout.Height;
            if (source is PdfAnchor anchored)
            {
                Point nextOffset = _layout.OffsetFor(anchored, anchor);
                PageScroll.ScrollToHorizontalOffset(nextOffset.X);
                PageScroll.ScrollToVerticalOffset(nextOffset.Y);
            }
            ZoomInput.Text = (_zoom * 100).ToString("0.#", CultureInfo.CurrentCulture) + Strings.Tools_Percent;
            // The zoom timer restarts only when the scale really changed, so a burst of wheel
            // steps keeps pushing the timer back.
            if (Math.Abs(oldZoom - _zoom * 96 / 72) > .001) { _zoomTimer.Stop(); _zoomTimer.Start(); }
            RefreshVisible();
        }
        finally { _layoutChanging = false; }
    }

    /// <summary>
    /// Nothing happens before a layout exists. Out-of-range pages are clamped, and fit 2 is rebuilt
    /// first because it depends on the height of the target page.
    /// </summary>
    internal void GoToPage(int page)
    {
        if (_layout == null) return;
        page = Math.Clamp(page, 0, _sizes.Length - 1);
        _currentPage = page;
        if (_fit == 2) RebuildLayout();
        PageScroll.ScrollToVerticalOffset(_layout[page].Top - (_drawing ? 70 : 24));
        RevealThumbnail(page);
        UpdatePageLabel();
        RefreshVisible();
    }

    /// <summary>
    /// Scrolls the thumbnail list only as far as needed to show the whole row. Example with row
    /// height 100, a 300 viewport and page 5: top is 512 and target is 312. An offset of 0 moves to
    /// 312, 400 stays put, and 600 moves to 512.
    /// </summary>
    void RevealThumbnail(int page)
    {
        double top = page * ThumbnailRowHeight + 12;
        double target = Math.Min(top, Math.Max(0,
            top + ThumbnailRowHeight - ThumbnailScroll.ViewportHeight));
        ThumbnailScroll.ScrollToVerticalOffset(Math.Clamp(
            ThumbnailScroll.VerticalOffset, target, top));
    }

    /// <summary>
    /// With no pages the box reads 0, and the accessible name is set only when there are pages.
    /// </summary>
    void UpdatePageLabel()
    {
        // The edit box carries typed text; scrolling must not clobber it.
        if (!PageInput.IsKeyboardFocused)
            PageInput.Text = (_sizes.Length == 0 ? 0 : _currentPage + 1).ToString(CultureInfo.CurrentCulture);
        PageTotal.Text = Strings.Tools_PageOf + _sizes.Length.ToString(CultureInfo.CurrentCulture);
        if (_sizes.Length != 0)
            SetAccessibleName(PageScroll, Strings.Format(Strings.Tools_PageName, _currentPage + 1, _sizes.Length));
    }

    /// <summary>
    /// Skipped during RebuildLayout, whose own scrolling would otherwise re-enter here.
    /// </summary>
    void OnScroll(object sender, ScrollChangedEventArgs e)
    {
        if (_layout == null || _layoutChanging) return;
        if (e.ViewportWidthChange != 0 || e.ViewportHeightChange != 0)
            // When scroll bars appear or vanish, reflow in the same pass.
            RebuildLayout();
        int current = _layout.PageAt(PageScroll.VerticalOffset + Math.Min(160, PageScroll.ViewportHeight / 2));
        if (_currentPage != current)
        {
            _currentPage = current;
            RevealThumbnail(current);
            UpdatePageLabel();
        }
        RefreshVisible();
    }

    /// <summary>
    /// Thumbnail scrolling has no page logic of its own and only refreshes what is visible.
    /// </summary>
    void OnThumbnailScroll(object sender, ScrollChangedEventArgs e) => RefreshVisible();

    void OnViewportSize(object sender, SizeChangedEventArgs e)
    {
        UpdateFindLayout();
        RebuildLayout();
    }

    /// <summary>
    /// Layout is deferred until load because RebuildLayout needs a measured viewport. Focus is
    /// taken only when the window is active.
    /// </summary>
    void OnLoaded(object sender, RoutedEventArgs e)
    {
        (Window.GetWindow(this) as MainWindow)?.SetPdfWorkspace(true);
        RebuildLayout();
        RefreshVisible();
        if (Window.GetWindow(this)?.IsActive == true) Focus();
    }

    /// <summary>
    /// Stops queued renders, timers, search and selection work, but leaves _requests filled.
    /// CloseDocument is what clears it.
    /// </summary>
    void OnUnloaded(object sender, RoutedEventArgs e)
    {
        (Window.GetWindow(this) as MainWindow)?.SetPdfWorkspace(false);
        foreach (var request in _requests.Values) request.Cancel();
        _zoomTimer.Stop();
        _searchCancel?.Cancel();
        _selectionTimer.Stop();
        _selectionCancel?.Cancel();
    }

    void OnBack(object sender, RoutedEventArgs e) => _back();

    internal void SetJobsButton(UIElement button) => JobsSlot.Content = button;

    /// <summary>
    /// The open runs asynchronously, and its task is kept in Loading.
    /// </summary>
    void OnChoose(object sender, RoutedEventArgs e)
    {
        var dialog = new OpenFileDialog { Multiselect = false, Filter = Strings.Tools_PdfFilter,
            Title = Strings.Tools_OpenPdf };
        if (dialog.ShowDialog(Window.GetWindow(this)) == true)
            Loading = OpenAsync(dialog.FileName);
    }

    void OnPageInput(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return) return;
        OnPageBlur(sender, e);
        Focus();
        e.Handled = true;
    }

    /// <summary>
    /// _pageEntryText is the last text written here, so a box the user never edited causes no jump.
    /// Only 1 through the page count is accepted. Anything else, such as "0" or "abc", reverts to
    /// the current page.
    /// </summary>
    void OnPageBlur(object sender, RoutedEventArgs e)
    {
        if (PageInput.Text != _pageEntryText && int.TryParse(PageInput.Text, out int page)
            && page >= 1 && page <= _sizes.Length)
            GoToPage(page - 1);
        PageInput.Text = (_sizes.Length == 0 ? 0 : _currentPage + 1).ToString(CultureInfo.CurrentCulture);
        _pageEntryText = PageInput.Text;
    }

    /// <summary>
    /// Clearing _fit makes later resizes keep this manual zoom instead of refitting.
    /// </summary>
    internal void ZoomBy(double factor, Point? point = null)
    {
        _fit = 0;
        RebuildLayout(point, _zoom * factor);
        RelocalizeFit();
    }

    /// <summary>
    /// Unchecks every fit radio button. It depends on FitSlot holding a Border whose Grid contains
    /// StackPanels of RadioButtons, and the casts throw if that shape differs.
    /// </summary>
    void RelocalizeFit()
    {
        foreach (var button in ((Grid)((Border)FitSlot.Content).Child).Children.OfType<StackPanel>()
            .SelectMany(p => p.Children.OfType<RadioButton>()))
            button.IsChecked = false;
    }

    void OnZoomIn(object sender, RoutedEventArgs e) => ZoomBy(1.2);
    /// <summary>
    /// Using the exact inverse of 1.2 means one zoom in and one zoom out return to the same zoom,
    /// up to rounding and clamping.
    /// </summary>
    void OnZoomOut(object sender, RoutedEventArgs e) => ZoomBy(1 / 1.2);

    void OnZoomInput(object sender, KeyEventArgs e)
    {
        if (e.Key != Key.Return) return;
        OnZoomBlur(sender, e);
        Focus();
        e.Handled = true;
    }

    /// <summary>
    /// Returns if the box still shows the formatted current zoom. The percent suffix is stripped
    /// and the value parsed in the current culture, and only 10 to 500 is accepted, matching the
    /// clamp. Example: "150" plus the suffix gives a zoom of 1.5. Rejected text reverts.
    /// </summary>
    void OnZoomBlur(object sender, RoutedEventArgs e)
    {
        if (ZoomInput.Text == (_zoom * 100).ToString("0.#", CultureInfo.CurrentCulture) + Strings.Tools_Percent)
            return;
        if (double.TryParse(ZoomInput.Text.Replace(Strings.Tools_Percent, "").Trim(),
            NumberStyles.Float, CultureInfo.CurrentCulture, out double percent)
            && double.IsFinite(percent) && percent >= 10 && percent <= 500)
        {
            _fit = 0;
            RebuildLayout(zoom: percent / 100);
            RelocalizeFit();
        }
        ZoomInput.Text = (_zoom * 100).ToString("0.#", CultureInfo.CurrentCulture) + Strings.Tools_Percent;
    }

    /// <summary>
    /// Without Ctrl the wheel scrolls as usual. With Ctrl it zooms 10% per notch around the cursor,
    /// and the event is consumed.
    /// </summary>
    void OnWheel(object sender, MouseWheelEventArgs e)
    {
        if (!Keyboard.Modifiers.HasFlag(ModifierKeys.Control)) return;
        ZoomBy(e.Delta > 0 ? 1.1 : 1 / 1.1, e.GetPosition(PageScroll));
        e.Handled = true;
    }

    // A monitor scale change alters the pixel count pages must be rendered at,
    // so the zoom refresh is restarted.
    protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
    {
        base.OnDpiChanged(oldDpi, newDpi);
        // Returns early while the zoom timer is not yet set.
        if (_zoomTimer == null) return;
        _zoomTimer.Stop();
        _zoomTimer.Start();
        RefreshVisible();
    }

    /// <summary>
    /// The order matters here. _lifetime is cancelled and replaced, timers and queued renders stop,
    /// and the editor and document are disposed last. Their disposals are chained into Closing so a
    /// caller can await them all.
    /// </summary>
    internal void CloseDocument()
    {
        _lifetime.Cancel();
        _lifetime.Dispose();
        _lifetime = new();   // a new document admits renders again
        ClearSignatures();
        ClearDraw();
        _zoomTimer.Stop();   // a pending zoom refresh must not resurrect the old document
        ClearText();
        // Queued renders are cancelled here; the document itself is disposed
        // off the UI thread further below.
        foreach (var request in _requests.Values) request.Cancel();
        _requests.Clear();
        ClearOrganize();
        if (_editor is PdfPageEditor editor)
        {
            editor.Changed -= OnEditorChanged;
            // Wait out an active write so the editor is never freed while it runs.
            if (_write.IsCompleted) editor.Dispose();
            else Closing = Task.WhenAll(Closing, _write.ContinueWith(_ => editor.Dispose(),
                 TaskScheduler.Default));
            _editor = null;
        }
        _sourceSizes = [];
        _password = null;
        PageCanvas.Children.Clear();
        ThumbnailCanvas.Children.Clear();
        _pages.Clear();
        _thumbnails.Clear();
        // Zero canvas sizes leave nothing scrollable while EmptyState shows.
        PageCanvas.Height = ThumbnailCanvas.Height = PageCanvas.Width = 0;
        _cache = null;
        _layout = null;
        _sizes = [];
        _currentPage = 0;
        _path = null;
        UpdateFileDetail();
        FileName.Text = Strings.Tools_View;
        StatusText.Text = Strings.Tools_OpenPdfHint;
        UpdatePageLabel();
        if (_document is PdfiumDocument document)
        {
            _document = null;
            // _document is cleared before disposal starts, so nothing else on the UI thread
            // reaches the document being freed.
            Closing = Task.WhenAll(Closing, Task.Run(document.Dispose));
        }
        EmptyState.Visibility = Visibility.Visible;
        RelocalizeOrganize();
        // The opened file is disposed off-thread (above); give the unmanaged
        // garbage a moment but never block the screen on it.
        Dispatcher.BeginInvoke(DispatcherPriority.ApplicationIdle, () =>
        {
            GC.Collect();
            GC.WaitForPendingFinalizers();
            GC.Collect();
        });
    }

    /// <summary>
    /// Runs once. It also disposes the fresh _lifetime that CloseDocument created.
    /// </summary>
    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;
        CloseDocument();
        _lifetime.Dispose();
    }
    /// <summary>
    /// Localized color names, listed in palette order.
    /// </summary>
    private static readonly string[] DrawColors =
        [Strings.Tools_ColorRed, Strings.Tools_ColorBlue, Strings.Tools_ColorGreen,
         Strings.Tools_ColorYellow, Strings.Tools_ColorPurple, Strings.Tools_ColorBlack];

    /// <summary>
    /// The style key doubles as the radio group name, so options sharing a style exclude one
    /// another. The action runs only on Checked, so clicking an option that is already checked does
    /// nothing.
    /// </summary>
    RadioButton AddDrawOption(string style, object content, Action action)
    {
        var button = new RadioButton { Content = content, GroupName = style, VerticalAlignment = VerticalAlignment.Center };
        button.SetResourceReference(StyleProperty, style);
        button.Checked += (_, _) => action();
        DrawToolbar.Items.Add(button);
        return button;
    }

    /// <summary>
    /// The button starts with an empty label, so its content has to be set afterwards.
    /// </summary>
    Button AddOrganizeButton(Action action)
    {
        var button = ToolsVisual.Button("", action, primary: true);
        button.Margin = new Thickness(4, 0, 0, 6);
        OrganizeToolbar.Children.Add(button);
        return button;
    }

    /// <summary>
    /// Without an icon the label is plain text. With one, a 15-size glyph sits to the left of the
    /// label. Either way the label becomes the accessible name.
    /// </summary>
    internal static void SetButtonContent(Button button, string label, string? icon = null)
    {
        if (icon == null) button.Content = label;
        else
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            var glyph = PageIcon(icon, 15, 2.2);
            glyph.Margin = new Thickness(0, 0, 6, 0);
            panel.Children.Add(glyph);
            panel.Children.Add(ToolsVisual.Text(label, 12.5, ToolsVisual.OnSurface, FontWeights.SemiBold));
            button.Content = panel;
        }
        // Owner draw hides the label from UIA; give it back to a screen reader.
        SetAccessibleName(button, label);
    }

    // Invalidates the measure of a whole subtree, children first.
    internal static void InvalidateMeasureDeep(DependencyObject element)
    {
        int count = VisualTreeHelper.GetChildrenCount(element);
        for (int i = 0; i < count; i++) InvalidateMeasureDeep(VisualTreeHelper.GetChild(element, i));
        // Each element is invalidated after all its descendants.
        if (element is UIElement visual) visual.InvalidateMeasure();
    }

    // A virtualized page: which pixels (if any) are materialized right now.
    sealed class PageVisual
    {
        public PageVisual(Border root, Image image, Canvas overlay)
        {
            Root = root;
            Image = image;
            Overlay = overlay;
        }
        internal Border Root { get; }
        internal Image Image { get; }
        internal Canvas Overlay { get; }
        /// <summary>
        /// Null when no rendered pixels are materialized for this page.
        /// </summary>
        internal PdfRenderKey? Key { get; set; }
    }
}
