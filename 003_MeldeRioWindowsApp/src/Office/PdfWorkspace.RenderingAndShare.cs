/*
 * Handles the PDF workspace's keyboard commands, its on-screen page and thumbnail rendering,
 * sending and link sharing, and the signature check. RefreshVisible builds visuals only for pages
 * and thumbnails scrolled into view and asks the page cache for bitmaps by render key. It then
 * cancels requests whose keys are no longer wanted, and RequestBitmap hands each finished bitmap
 * to every page, thumbnail or organize visual with the same key. The first page bitmap to arrive
 * starts the signature inspection queued by PrepareSignatures, and its report then updates the
 * badge. Sending and link sharing first await the current save task, then pass Sharing a copy of
 * the saved file.
 */
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Microsoft.Win32;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Screenshot;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Signatures;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfWorkspace
{
    /// <summary>
    /// Returns true when it acted on or consumed the key; false leaves the key to other handlers.
    /// Save works in any mode, undo and redo work outside text boxes, and selection, delete and
    /// move keys apply only while organizing.
    /// </summary>
    private bool OrganizeKey(System.Windows.Input.KeyEventArgs e)
    {
        var command = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        if (command && e.Key == Key.S)
        { Saving = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? SaveAsDialogAsync() : SaveWithQuestionAsync(); return true; }
        // Returning here lets a focused text box keep Ctrl+Z, Ctrl+Y and other keys for its own
        // editing.
        if (Keyboard.FocusedElement is TextBox) return false;
        // Any half-finished draw gesture is dropped before undo or redo, so it cannot be committed
        // against a changed page list.
        if (command && e.Key == Key.Z)
        { CancelDrawGesture(); Edit(() => _editor.Undo()); return true; }
        if (command && e.Key == Key.Y)
        { CancelDrawGesture(); Edit(() => _editor.Redo()); return true; }
        if (!_organizing) return false;
        if (command && e.Key == Key.A)
        { _pageSelection.All(_sizes.Length); UpdateEditActions(); RefreshVisible(); return true; }
        switch (e.Key)
        {
            case Key.Delete:
                DeleteSelected();
                return true;
            case Key.Escape:
                EndOrganizeDrag();
                _pageSelection.Clear();
                UpdateEditActions();
                RefreshVisible();
                return true;
        }
        // While Alt is held, WPF reports Key.System and puts the real key in SystemKey, so
        // Alt+Left would not match without this.
        var key = e.Key == Key.System ? e.SystemKey : e.Key;
        if (Keyboard.Modifiers.HasFlag(ModifierKeys.Alt) && key is Key.Left or Key.Right)
        {
            // A negative target means the selection cannot move that way; the key is still
            // consumed so the arrow does not scroll.
            var target = _pageSelection.MoveTarget(key == Key.Left ? -1 : 1, _sizes.Length);
            if (target >= 0) MoveSelected(target);
            return true;
        }
        return false;
    }

    /// <summary>
    /// Organize mode has its own grid, so it is refreshed separately. Otherwise the method waits
    /// until a layout, a cache, a shown control and a measured viewport exist, because a zero
    /// viewport height before first layout would yield an empty range.
    /// </summary>
    private void RefreshVisible()
    {
        if (_organizing)
        {
            RefreshOrganize();
            return;
        }
        if (_layout is null || _cache is null || !IsVisible || PageScroll.ViewportHeight <= 0) return;
        var range = _layout.VisibleRange(PageScroll.VerticalOffset, PageScroll.ViewportHeight);
        var wanted = new HashSet<PdfRenderKey>();
        // The page under an active gesture and the page being text-selected are kept even off
        // screen, so mouse capture and the gesture survive scrolling; ToArray is needed because
        // entries are removed while iterating.
        foreach (var page in _pages.Keys.Where(p => p < range.First || p > range.Last)
                     .Where(p => p != _gesturePage && p != _textPage).ToArray())
        {
            PageCanvas.Children.Remove(_pages[page].Root);
            // Clearing the source lets the bitmap be released once the visual is gone.
            _pages[page].Image.Source = null;
            _pages.Remove(page);
        }
        var dpi = VisualTreeHelper.GetDpi(this);
        for (var page = range.First; page <= range.Last; page++)
        {
            if (!_pages.TryGetValue(page, out var visual))
            {
                // The for-loop variable is shared by all iterations, so each page's handlers need
                // their own copy or they would all see the last value.
                var index = page;
                var image = new Image { Stretch = Stretch.Fill, IsHitTestVisible = false };
                var layer = new Canvas { IsHitTestVisible = false, ClipToBounds = true };
                var stack = new Grid();
                stack.Children.Add(image);
                stack.Children.Add(layer);
                var root = new Border
                {
                    Child = stack,
                    Cursor = _drawing && _drawTool != PdfDrawTool.Text ? Cursors.Cross : Cursors.IBeam,
                };
                root.SetResourceReference(Border.BackgroundProperty, "MeldeRio.AppDrawerBackgroundBrush");
                root.MouseLeftButtonDown += (_, e) =>
                {
                    if (_drawing)
                    {
                        DrawPointerDown(index, e.GetPosition(root));
                        e.Handled = true;
                        return;
                    }
                    // Outside draw mode a click on a signature field selects it; anywhere else it
                    // starts a text selection.
                    var hit = SignatureAt(index, e.GetPosition(root));
                    if (hit >= 0)
                    {
                        SelectSignature(hit, true);
                        e.Handled = true;
                        return;
                    }
                    BeginSelection(index, root, e);
                };
                root.MouseMove += (_, e) =>
                {
                    if (_drawing)
                    {
                        DrawPointerMove(index, e.GetPosition(root), Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
                        return;
                    }
                    // The cursor is updated only when not capturing, so it does not flicker during
                    // a selection drag.
                    if (!root.IsMouseCaptured)
                        root.Cursor = SignatureAt(index, e.GetPosition(root)) >= 0 ? Cursors.Hand : Cursors.IBeam;
                    MoveSelection(index, root, e);
                };
                root.MouseLeftButtonUp += (_, e) =>
                {
                    if (_drawing)
                    {
                        DrawPointerUp(index, e.GetPosition(root), Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
                        e.Handled = true;
                        return;
                    }
                    EndSelection(index, root, e);
                };
                // Losing capture in the middle of a gesture, such as a focus change, cancels the
                // gesture on that page only.
                root.LostMouseCapture += (_, _) =>
                {
                    if (_gesturePage != index) return;
                    CancelDrawGesture();
                    RefreshHighlights();
                };
                visual = new PageVisual(root, image, layer);
                _pages.Add(page, visual);
                PageCanvas.Children.Add(root);
            }
            var bounds = _layout[page];
            Canvas.SetLeft(visual.Root, bounds.X);
            Canvas.SetTop(visual.Root, bounds.Y);
            visual.Root.Width = bounds.Width;
            visual.Root.Height = bounds.Height;
            SetAccessibleName(visual.Root, Strings.Format(Strings.Tools_PageName, page + 1, _sizes.Length));
            PaintHighlights(page, visual);
            // The render resolution follows zoom and the larger monitor scale axis; for example
            // zoom 1.5 on a 150% display gives 1.5 × 96 × 1.5 = 216.
            var key = SourceKey(page, 0, _zoom * 96 * Math.Max(dpi.DpiScaleX, dpi.DpiScaleY));
            if (key is { } value)
            {
                wanted.Add(value);
                // While _zoomTimer runs, no new render is started and the old bitmap is stretched
                // to the new bounds. The key is still added to wanted, so a request already in
                // flight survives CancelStale. A render is requested only when the key changed or
                // the image was cleared.
                if (!_zoomTimer.IsEnabled && (visual.Key != value || visual.Image.Source is null))
                {
                    visual.Key = value;
                    RequestBitmap(value);
                }
            }
        }
        // Thumbnails sit in fixed rows, so the visible range follows from the scroll offset. For a
        // row height of 150, offset 400 and viewport 600, first is 2 and last is 2 + 4 + 1 = 7,
        // capped at the last page; the extra row covers a partly shown one.
        var firstThumb = Math.Clamp((int)(ThumbnailScroll.VerticalOffset / ThumbnailRowHeight), 0, Math.Max(0, _sizes.Length - 1));
        var lastThumb = Math.Min(_sizes.Length - 1, firstThumb + (int)Math.Ceiling(ThumbnailScroll.ViewportHeight / ThumbnailRowHeight) + 1);
        foreach (var page in _thumbnails.Keys.Where(p => p < firstThumb || p > lastThumb).ToArray())
        {
            ThumbnailCanvas.Children.Remove(_thumbnails[page].Button);
            _thumbnails[page].Image.Source = null;
            _thumbnails.Remove(page);
        }
        for (var page = firstThumb; page <= lastThumb; page++)
        {
            if (!_thumbnails.TryGetValue(page, out var thumbnail))
            {
                var index = page;
                var image = new Image { Width = 86, Height = 122, Stretch = Stretch.Uniform };
                var preview = new Border { Child = MarkPreview(image, page, 86, 122), Width = 86, Height = 122, HorizontalAlignment = HorizontalAlignment.Center };
                preview.SetResourceReference(Border.BackgroundProperty, "MeldeRio.AppDrawerBackgroundBrush");
                var content = new StackPanel();
                content.Children.Add(preview);
                content.Children.Add(new TextBlock
                {
                    Text = (page + 1).ToString(System.Globalization.CultureInfo.CurrentCulture),
                    FontSize = 11,
                    HorizontalAlignment = HorizontalAlignment.Center,
                    Margin = new(0, 2, 0, 0),
                });
                var button = new ActionToggle(() => GoToPage(index))
                {
                    Content = content,
                    Width = 96,
                    Height = 144,
                    Padding = new(0),
                    Tag = page,
                    TabIndex = page,
                };
                button.SetResourceReference(FrameworkElement.StyleProperty, "MeldeRio.WindowsToolsSelectableButtonStyle");
                Canvas.SetLeft(button, 9);
                // The 12-unit top margin plus the row index must agree with the row arithmetic
                // above.
                Canvas.SetTop(button, 12 + page * ThumbnailRowHeight);
                thumbnail = (button, image);
                _thumbnails.Add(page, thumbnail);
                ThumbnailCanvas.Children.Add(button);
            }
            thumbnail.Button.IsChecked = page == _currentPage;
            UpdateMarkPreview(thumbnail.Image, page);
            SetAccessibleName(thumbnail.Button, Strings.Format(Strings.Tools_PageName, page + 1, _sizes.Length) +
                (page == _currentPage ? Strings.Tools_Selected : ""));
            // Thumbnails request a render only when empty, since their 86-wide key does not change
            // with zoom or DPI.
            var key = SourceKey(page, 86);
            if (key is { } value)
            {
                wanted.Add(value);
                if (thumbnail.Image.Source is null) RequestBitmap(value);
            }
        }
        // Requests for keys no longer shown in any page or thumbnail are cancelled here.
        CancelStale(wanted);
    }

    private Grid MarkPreview(Image image, int page, double width, double height)
    {
        var stack = new Grid { Width = width, Height = height, ClipToBounds = true };
        stack.Children.Add(image);
        UpdateMarkPreview(image, page);
        return stack;
    }

    /// <summary>
    /// Does nothing without an editor or when the image is not hosted in a Grid. Old mark layers
    /// are removed first so repeated calls do not stack them.
    /// </summary>
    private void UpdateMarkPreview(Image image, int page)
    {
        if (_editor is null || image.Parent is not Grid stack) return;
        foreach (var old in stack.Children.OfType<PdfMarkLayer>().ToArray())
            stack.Children.Remove(old);
        var size = _sizes[page];
        // The page is fitted inside the box by the smaller ratio; a 612 × 792 page in 86 × 122
        // gives scale min(0.1405, 0.154) = 0.1405, so the layer is 86 × 111.3.
        var scale = Math.Min(stack.Width / size.Width, stack.Height / size.Height);
        var layer = new PdfMarkLayer(_editor.Pages[page], _editor.Pages[page].Marks, scale * 72 / 96)
        {
            Width = size.Width * scale,
            Height = size.Height * scale,
            IsHitTestVisible = false,
            HorizontalAlignment = HorizontalAlignment.Center,
            VerticalAlignment = VerticalAlignment.Center,
        };
        stack.Children.Add(layer);
    }

    /// <summary>
    /// Redraws the mark overlays of every thumbnail in the side list and in the organize grid,
    /// keeping the page bitmaps.
    /// </summary>
    private void RefreshMarkThumbnails()
    {
        foreach (var (page, thumbnail) in _thumbnails) UpdateMarkPreview(thumbnail.Image, page);
        foreach (var (page, thumbnail) in _organizePages) UpdateMarkPreview(thumbnail.Image, page);
    }

    /// <summary>
    /// Each unwanted request is cancelled and removed; its RequestBitmap then returns without
    /// applying anything.
    /// </summary>
    private void CancelStale(HashSet<PdfRenderKey> wanted)
    {
        foreach (var request in _requests.Where(r => !wanted.Contains(r.Key)).ToArray())
        {
            request.Value.Cancel();
            _requests.Remove(request.Key);
        }
    }

    /// <summary>
    /// Builds the cache key for the source page now shown at a slot. It returns null for an
    /// out-of-range slot or for a page without a source, and callers then request nothing.
    /// </summary>
    private PdfRenderKey? SourceKey(int slot, double width = 0, double dpi = 0)
    {
        if (slot < 0 || slot >= _sizes.Length) return null;
        // Without an editor, slots map one-to-one to source pages of the file at _path.
        var page = _editor?.Pages[slot] ?? new(_path!, slot, 0, _sourceSizes[slot]);
        if (page.Source is null) return null;
        // The size comes from the source index, because after reordering a slot may show a
        // different source page.
        var size = _sourceSizes[page.SourceIndex];
        // An explicit dpi wins; otherwise the width is converted into a resolution. For width 86
        // and a 612 × 792 page, max(612, 609.2) = 612, giving 86 × 72 / 612 ≈ 10.1.
        return PdfPageCache.Key(page.SourceIndex, size,
            dpi > 0 ? dpi : width * 72 / Math.Max(size.Width, size.Height * 120f / 156f));
    }

    private void ApplyBitmap(int slot, Image image, System.Windows.Media.Imaging.BitmapSource bitmap)
    {
        // A bitmap may arrive after pages were deleted, so slots past the end are ignored.
        if (slot >= _sizes.Length) return;
        // The rotation goes into LayoutTransform so layout accounts for the rotated size; without
        // an editor it is 0.
        image.LayoutTransform = new RotateTransform(_editor?.Pages[slot].Rotation ?? 0);
        image.Source = bitmap;
    }

    /// <summary>
    /// Fire-and-forget render: one in-flight request per key, and the request is cancelled with the
    /// workspace lifetime or by CancelStale.
    /// </summary>
    private async void RequestBitmap(PdfRenderKey key)
    {
        // The cache is held locally so the await below keeps using the instance the request
        // started with.
        var cache = _cache;
        if (cache is null || _requests.ContainsKey(key)) return;
        var cancel = CancellationTokenSource.CreateLinkedTokenSource(_lifetime.Token);
        _requests.Add(key, cancel);
        try
        {
            var bitmap = await cache.GetAsync(key, cancel.Token);
            // Checked after the await because cancellation may come in between, and a stale bitmap
            // must not overwrite newer content.
            if (cancel.IsCancellationRequested) return;
            // Several visuals can share a key, so each list is scanned. Applying a main page
            // bitmap also starts any pending signature inspection.
            foreach (var (page, visual) in _pages)
                if (visual.Key == key) { ApplyBitmap(page, visual.Image, bitmap); StartSignatures(); }
            foreach (var (page, thumbnail) in _thumbnails)
                if (SourceKey(page, 86) == key) ApplyBitmap(page, thumbnail.Image, bitmap);
            foreach (var (page, thumbnail) in _organizePages)
                if (SourceKey(page, 120) == key) ApplyBitmap(page, thumbnail.Image, bitmap);
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            OfficeTelemetry.Failure(Strings.Module_PDF, OfficeErrors.Classify(ex));
            // A failure is shown as error text on every page that still wants this key, unless the
            // request was cancelled.
            foreach (var page in _pages.Values.Where(p => !cancel.IsCancellationRequested && p.Key == key))
            {
                var text = ToolsVisual.Text(ToolsCatalog.ErrorText(OfficeErrors.Classify(ex)), 13, Brushes.White);
                text.MaxWidth = Math.Max(1, page.Root.Width - 48);
                Canvas.SetLeft(text, 24);
                Canvas.SetTop(text, 24);
                page.Overlay.Children.Add(text);
            }
        }
        finally
        {
            // Only this request's own entry is removed, because after CancelStale a newer request
            // for the same key may already be registered.
            if (_requests.TryGetValue(key, out var entry) && entry == cancel) _requests.Remove(key);
            cancel.Dispose();
        }
    }

    internal PdfSharing? Sharing { get; set; }

    private void InitializeShare()
    {
        SendFileButton.Content = PageIcon(Strings.Tools_Send_Description, 16, 2);
        ShareLinkButton.Content = PageIcon(Strings.Tools_ShareLink_Description, 16, 2);
        // The send button's menu state follows the popup; expanding opens it through OnSendFile
        // only when it is closed.
        SendFileButton.Expanded = () => SendPopup.IsOpen;
        SendFileButton.ExpandMenu = () => { if (!SendPopup.IsOpen) OnSendFile(SendFileButton, new()); };
        SendFileButton.CollapseMenu = () => SendPopup.IsOpen = false;
        // Choosing a recipient closes the popup and sends a copy of the saved file to that
        // recipient.
        Picker.SendRequested += to =>
        {
            SendPopup.IsOpen = false;
            _ = SendCopyAsync(path => Sharing?.Send(path, to));
        };
        Picker.SignInRequested += () => { SendPopup.IsOpen = false; Sharing?.SignIn(); };
    }

    private void RelocalizeShare()
    {
        SetAccessibleName(SendFileButton, Strings.Tools_Send);
        SetAccessibleName(ShareLinkButton, Strings.Tools_ShareLink);
    }

    /// <summary>
    /// Both buttons need a sharing service, a saved path and an open document, and are disabled
    /// while a save or send is running.
    /// </summary>
    private void UpdateShareActions() =>
        SendFileButton.IsEnabled = ShareLinkButton.IsEnabled = Sharing is not null && _path is not null && _document is not null && !_saving;

    private void OnSendFile(object sender, RoutedEventArgs e)
    {
        var sharing = Sharing;
        if (sharing is null) return;
        Picker.Open(sharing.Recipients, !sharing.SignedIn());
        // The button ignores the mouse while the popup is open, until OnSendPopupClosed turns it
        // back on.
        SendFileButton.IsHitTestVisible = false;
        // Measuring with unlimited space gives the picker's natural width before the popup shows
        // it.
        Picker.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        // Right-aligns the popup with the button; a 40-wide button and a 300-wide picker give an
        // offset of −260.
        SendPopup.HorizontalOffset = SendFileButton.ActualWidth - Picker.DesiredSize.Width;
        SendPopup.IsOpen = true;
        SendFileButton.StateChanged();
    }

    private void OnShareLink(object sender, RoutedEventArgs e) =>
        _ = SendCopyAsync(path => Sharing?.ShareLink(path));

    private void OnSendPopupClosed(object sender, EventArgs e)
    {
        Picker.Close();
        SendFileButton.IsHitTestVisible = true;
        SendFileButton.StateChanged();
    }

    private void OnPickerKey(object sender, System.Windows.Input.KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.Escape:
                Picker.Escape();
                // Escape may only step back inside the picker, so the popup stays open while the
                // picker still reports itself open.
                SendPopup.IsOpen = Picker.IsOpen;
                e.Handled = true;
                break;
            case Key.Enter:
                Picker.Submit();
                e.Handled = true;
                break;
        }
    }

    /// <summary>
    /// Waits for the current save, then hands send a copy of the saved file. Any failure, including
    /// a failed save or an empty document, ends in the save-failed status and a telemetry record.
    /// </summary>
    private async Task SendCopyAsync(Action<string> send)
    {
        if (_path is null || _document is null) return;
        _saving = true;
        // The task is captured before awaiting so a save started later is not awaited here.
        var operation = Saving;
        try
        {
            await operation;
            // If the document closed or another save began during the wait, nothing is sent.
            if (_document is null || _path is null || !Saving.IsCompleted) return;
            var path = _path;
            if (_document.PageCount == 0) throw new OfficeException(OfficeErrorKind.Damaged, path, null, Strings.Tools_Send_EmptyDocument);
            // The saved file is what is sent, copied into a work folder of its own.
            var copy = Path.Combine(OfficeTemp.Create(), Path.GetFileName(path));
            // The copy runs on the thread pool so a large file does not block the UI thread.
            await Task.Run(() => File.Copy(path, copy));
            send(copy);
            StatusText.Text = "";
        }
        catch (Exception ex)
        {
            StatusText.Text = Strings.Tools_SaveFailed;
            OfficeTelemetry.Failure(ToolsCatalog.SaveOperation, OfficeErrors.Classify(ex));
        }
        finally { _saving = false; }
    }
    internal SignatureReport? Signatures => _signatureReport;
    internal int SelectedSignature => _signatureSelected;

    /// <summary>
    /// The badge starts hidden, and each click toggles the signature panel. The polite live setting
    /// lets screen readers announce its text changes without interrupting.
    /// </summary>
    private void InitializeSignatures()
    {
        _signatureBadge = ToolsVisual.Button(SignaturePresentation.Count(0),
            () => ShowSignatures(SignaturePanelSlot.Visibility != Visibility.Visible),
            ToolsKeys.SignatureBadge);
        _signatureBadge.Visibility = Visibility.Collapsed;
        AutomationProperties.SetLiveSetting(_signatureBadge, AutomationLiveSetting.Polite);
        SignatureBadgeSlot.Content = _signatureBadge;
    }

    /// <summary>
    /// Only records what to inspect and marks checking in progress; the inspection itself is
    /// deferred to StartSignatures.
    /// </summary>
    private void PrepareSignatures(string path, string? password)
    {
        _signaturePending = (path, password);
        _signatureChecking = true;
        RelocalizeSignatures();
    }

    private void StartSignatures()
    {
        // Pending inputs are cleared before starting, so one preparation runs at most one
        // inspection even though every applied page bitmap calls this.
        if (_signaturePending is not { } pending) return;
        _signaturePending = null;
        InspectingSignatures = InspectSignaturesAsync(() =>
            new PdfSignatureInspector().Inspect(pending.Path, pending.Password));
    }

    /// <summary>
    /// Yielding at background priority lets queued rendering and input run first; the inspection
    /// then runs on the thread pool. Nothing is applied or logged once the workspace lifetime is
    /// cancelled.
    /// </summary>
    internal async Task InspectSignaturesAsync(Func<SignatureReport> inspect)
    {
        var token = _lifetime.Token;
        try
        {
            await Dispatcher.Yield(DispatcherPriority.Background);
            token.ThrowIfCancellationRequested();
            var report = await Task.Run(inspect, token);
            if (!token.IsCancellationRequested) ApplySignatureReport(report);
        }
        catch (OperationCanceledException) when (token.IsCancellationRequested) { }
        catch (Exception ex)
        {
            // An OperationCanceledException not caused by the lifetime token lands here and is
            // reported like any other failure.
            if (token.IsCancellationRequested) return;
            OfficeTelemetry.Failure(Strings.Module_PDF, OfficeErrors.Classify(ex));
            ClearSignatures();
            LogSignatureFailure(Strings.Tools_Signatures_Unavailable);
        }
    }

    /// <summary>
    /// Replaces the report and resets selection to −1 (none) and the highlight frame.
    /// RelocalizeSignatures refreshes the badge text, and the live-region event makes assistive
    /// tools read the new count.
    /// </summary>
    internal void ApplySignatureReport(SignatureReport report)
    {
        _signatureReport = report;
        _signatureChecking = false;
        _signatureSelected = -1;
        _signatureFrame = null;
        RelocalizeSignatures();
        UIElementAutomationPeer.CreatePeerForElement(_signatureBadge)?.RaiseAutomationEvent(
            AutomationEvents.LiveRegionChanged);
    }
}
