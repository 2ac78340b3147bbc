/*
 * Builds the file tiles and page thumbnails of the PDF tools screen and wires how they are used.
 * PictureTile makes one tile per input, with a numbered badge, a status line and rotate and remove
 * buttons that fade in on hover or focus. EnableReorder and MoveInput reorder State.Inputs by drag
 * and drop or by keyboard, then re-render and restore focus. PageTile makes a toggle for each page
 * of the first input; selection lives in State.Selected and SetPageSelection mirrors it onto the
 * buttons. Thumbnails load lazily: QueueThumbnails picks the tiles inside the PageScroll viewport
 * and starts LoadPageAsync under a cancellation source that RestartThumbnails replaces.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.App.Office;

sealed partial class PdfToolsScreen : UserControl
{
    /// <summary>
    /// Builds the tile for one input and returns it with the input in Tag, which lets FocusInput
    /// find it later. The preview uses the cached _pictures entry, and a retry button is added only
    /// when the input has an error.
    /// </summary>
    FrameworkElement PictureTile(ToolInput input)
    {
        // IndexOf is zero-based, so the first input gets badge 1. An input missing from
        // State.Inputs would get -1 + 1 = 0.
        var onSheet = State.Inputs.IndexOf(input) + 1;
        var tile = new StackPanel();
        
        var preview = new Image
        {
            Width = 120, Height = 150, Stretch = Stretch.Uniform,
            Clip = new RectangleGeometry(new Rect(0, 0, 120, 150), 12, 12)
        };
        // Without a cached picture the preview stays empty, and the frame's muted background fills
        // the 120x150 area.
        if (_pictures.TryGetValue(input, out var source))
            preview.Source = source;
        var frame = new Border { Child = preview, CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(1) };
        frame.SetResourceReference(Control.BackgroundProperty, "AppSurfaceMutedBrush");
        frame.SetResourceReference(Control.BorderBrushProperty, "AppBorderBrush");
        
        var surface = new Grid { Width = 120, Height = 150 };
        surface.Children.Add(frame);
        
        // The badge shares the Grid cell with the preview, so it is drawn over the top-left corner
        // of the image.
        var badge = new Border
        {
            Child = new TextBlock
            {
                Text = onSheet.ToString(System.Globalization.CultureInfo.CurrentCulture),
                Foreground = System.Windows.Media.Brushes.White,
                FontSize = 11.5, FontWeight = FontWeights.Bold,
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center
            },
            Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(184, 11, 28, 49)),
            MinWidth = 22, Height = 22, CornerRadius = new CornerRadius(11),
            Margin = new Thickness(8), HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top
        };
        surface.Children.Add(badge);
        
        tile.Children.Add(surface);
        
        var fileText = ToolsVisual.Text(Path.GetFileName(input.Path), 12, "AppTextPrimaryBrush", FontWeights.Medium);
        fileText.TextWrapping = TextWrapping.Wrap;
        fileText.TextTrimming = TextTrimming.CharacterEllipsis;
        fileText.Margin = new Thickness(0, 6, 0, 0);
        tile.Children.Add(fileText);
        
        // EngineMissing gets its own codec message, and every other error goes through
        // ToolsCatalog.ErrorText. The brush switches from muted to danger whenever an error is
        // set.
        var status = ToolsVisual.Text(input.Error == null ? Strings.ReadyWord : (input.Error == OfficeErrorKind.EngineMissing ? Strings.Tools_CodecNeeded : ToolsCatalog.ErrorText(input.Error.Value)),
            11, input.Error == null ? "AppTextMutedBrush" : "AppDangerBrush");
        tile.Children.Add(status);
        _pictureStatus.Add(input, status);
        
        var actions = new StackPanel { Orientation = Orientation.Horizontal };
        // The rotate handlers start RotateAsync without awaiting it; that method handles its own
        // failures and its loading counter.
        var left = ToolsVisual.IconButton("M21 12a9 9 0 1 1-2.64-6.36M21 4v5h-5", () => _ = RotateAsync(input, -90), Strings.Tools_RotateLeft, 14, 2.2);
        var right = ToolsVisual.IconButton("M3 12a9 9 0 1 0 2.64-6.36M3 4v5h5", () => _ = RotateAsync(input, 90), Strings.Tools_RotateRight, 14, 2.2);
        // Clearing CurrentJob discards any job built for the old input list before the tiles and
        // the action button are refreshed.
        var remove = ToolsVisual.IconButton("M18 6 6 18M6 6l12 12", () => { RemoveInput(input); CurrentJob = null; RenderFiles(); UpdateAction(); }, Strings.Tools_Remove, 14, 2.2);
        // Adding the file name to each button's accessible name keeps the rotate and remove
        // buttons of different tiles distinct for screen readers.
        AutomationProperties.SetName(left, Strings.Tools_RotateLeft + Strings.Separator + Path.GetFileName(input.Path));
        AutomationProperties.SetName(right, Strings.Tools_RotateRight + Strings.Separator + Path.GetFileName(input.Path));
        AutomationProperties.SetName(remove, Strings.Tools_Remove + Strings.Separator + Path.GetFileName(input.Path));
        foreach (var button in new[] { left, right, remove })
        {
            button.SetResourceReference(StyleProperty, "ToolTileButtonStyle");
            button.Margin = new Thickness(1, 0, 1, 0);
            actions.Children.Add(button);
        }
        // The toolbar starts invisible at the bottom of the preview. The mouse and focus handlers
        // below animate its opacity.
        var toolbar = new Border
        {
            Child = actions,
            Padding = new Thickness(2),
            CornerRadius = new CornerRadius(10),
            VerticalAlignment = VerticalAlignment.Bottom,
            HorizontalAlignment = HorizontalAlignment.Center,
            Margin = new Thickness(0, 0, 0, 6),
            Opacity = 0
        };
        toolbar.SetResourceReference(Control.BackgroundProperty, "AppSurfaceBrush");
        surface.Children.Add(toolbar);
        
        // Retry clears the error first, so the re-render shows the tile as ready while
        // RetryInputAsync runs.
        if (input.Error != null)
            tile.Children.Add(ToolsVisual.Button(Strings.Tools_Retry, () => { input.Error = null; RenderFiles(); _ = RetryInputAsync(input); UpdateAction(); }, "AppPrimaryBrush", true));
            
        var border = new PictureTileBorder
        {
            Child = tile, Width = 120, MinHeight = 174, Margin = new Thickness(7),
            CornerRadius = new CornerRadius(12), BorderThickness = new Thickness(0), Focusable = true, Tag = input
        };
        border.SetResourceReference(Control.BorderBrushProperty, "AppBorderBrush");
        
        // Each fade starts from the current opacity, so a fade that is interrupted carries on from
        // where it stopped.
        border.MouseEnter += (_, _) => { border.SetInteracting(true); toolbar.BeginAnimation(OpacityProperty, Motion.FromTo(toolbar.Opacity, 1, 100)); };
        border.MouseLeave += (_, _) => { border.SetInteracting(false); toolbar.BeginAnimation(OpacityProperty, Motion.FromTo(toolbar.Opacity, 0, 100)); };
        border.IsKeyboardFocusWithinChanged += (_, e) => { border.SetInteracting((bool)e.NewValue); toolbar.BeginAnimation(OpacityProperty, Motion.FromTo(toolbar.Opacity, 1, 100)); };
        // The scroll is posted at Input priority, so BringIntoView runs after the focus change has
        // been processed.
        border.GotKeyboardFocus += (_, _) => Dispatcher.BeginInvoke(new Action(EnsureFocusedPictureVisible), System.Windows.Threading.DispatcherPriority.Input);
        border.SetResourceReference(FocusVisualStyleProperty, "ToolFocusVisualStyle");
        KeyboardNavigation.SetIsTabStop(border, true);
        // The accessible name carries the tile's position, the total count and the file name,
        // followed by the ready word or the status text.
        AutomationProperties.SetName(border, Strings.Format(Strings.Tools_PictureName, onSheet, State.Inputs.Count, Path.GetFileName(input.Path))
            + (input.Error == null ? Strings.ReadyWord : Strings.Tools_Status + status.Text));
        EnableReorder(border, input);
        border.PreviewKeyDown += (_, e) =>
        {
            // When Alt is held, WPF reports Key.System and puts the real key in SystemKey, so the
            // handler reads the key from there.
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (Busy || !Keyboard.Modifiers.HasFlag(ModifierKeys.Control)
                || key is not (Key.Left or Key.Right)) return;
            // Ctrl+Left on the tile at index 2 moves it to index 1, and Ctrl+Right moves it to
            // index 3.
            MoveInput(input, State.Inputs.IndexOf(input) + (key == Key.Left ? -1 : 1));
            e.Handled = true;
        };
        return border;
    }
    
    /// <summary>
    /// The rotation is normalised into 0–359. From 0 with -90: (0 - 90 + 360) % 360 = 270. From 270
    /// with +90: 360 % 360 = 0.
    /// </summary>
    async Task RotateAsync(ToolInput input, int delta)
    {
        // Rotation is ignored while Busy. The _loading counter stays raised until the finally
        // block, so UpdateAction can reflect the work in progress.
        if (Busy) return;
        _loading++;
        UpdateAction();
        var target = (input.Rotation + delta + 360) % 360;
        try
        {
            _pictures[input] = await ToolThumbnails.PictureAsync(input.Path, target);
            // Rotation and Error change only after the rotated picture loads, so a failure keeps
            // the old rotation and records the classified error instead.
            input.Rotation = target;
            input.Error = null;
        }
        catch (Exception ex)
        {
            input.Error = OfficeErrors.Classify(ex);
            OfficeTelemetry.Failure(ToolId, input.Error.Value);
        }
        finally
        {
            _loading--;
            // Once the control has been disposed during the await, rendering and focusing are
            // skipped; the counter is still decremented.
            if (!_disposed)
            {
                RenderFiles();
                UpdateAction();
                FocusInput(input);
            }
        }
    }
    
    /// <summary>
    /// Makes an element both a drag source and a drop target for reordering. The local down holds
    /// the press point, and a drag starts only after the mouse moves past the system minimum drag
    /// distance on at least one axis.
    /// </summary>
    void EnableReorder(FrameworkElement element, ToolInput input)
    {
        element.Tag = input;
        element.ToolTip = Strings.Tools_Reorder;
        element.AllowDrop = true;
        AutomationProperties.SetHelpText(element, Strings.Tools_Reorder);
        Point? down = null;
        element.PreviewMouseLeftButtonDown += (_, e) =>
        {
            // Presses that land on a button inside the element are ignored, so rotate and remove
            // clicks never start a drag.
            if (Busy || FindButton(e.OriginalSource as DependencyObject, element)) return;
            down = e.GetPosition(element);
            element.Focus();
        };
        element.PreviewMouseLeftButtonUp += (_, _) => down = null;
        element.MouseMove += (_, e) =>
        {
            if (Busy || down is not { } start || e.LeftButton != MouseButtonState.Pressed) return;
            var position = e.GetPosition(element);
            if (Math.Abs(position.X - start.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(position.Y - start.Y) < SystemParameters.MinimumVerticalDragDistance) return;
            // Resetting down stops a second drag from starting. DoDragDrop returns only when the
            // drag ends, so the finally block always removes the lift effect and the insertion
            // marker.
            down = null;
            SetReorderPreview(element, true);
            try { DragDrop.DoDragDrop(element, new DataObject(Reorder, input), DragDropEffects.Move); }
            finally { SetReorderPreview(element, false); ClearInsertion(); }
        };
        element.DragOver += (_, e) =>
        {
            // Drags in any other format are left unhandled.
            if (!e.Data.GetDataPresent(Reorder)) return;
            e.Effects = Busy ? DragDropEffects.None : DragDropEffects.Move;
            ShowInsertion(element);
            e.Handled = true;
        };
        element.DragLeave += (_, _) => ClearInsertion();
        element.Drop += (_, e) =>
        {
            // The dragged input takes this element's index: dropping the input at index 4 onto the
            // tile at index 1 moves it to index 1.
            if (Busy || e.Data.GetData(Reorder) is not ToolInput moved) return;
            ClearInsertion();
            MoveInput(moved, State.Inputs.IndexOf(input));
            e.Handled = true;
        };
        // Alt+Left or Alt+Right moves the element one place. Picture tiles additionally accept
        // Ctrl in PictureTile.
        element.PreviewKeyDown += (_, e) =>
        {
            var key = e.Key == Key.System ? e.SystemKey : e.Key;
            if (Busy || !Keyboard.Modifiers.HasFlag(ModifierKeys.Alt)
                || key is not (Key.Left or Key.Right)) return;
            MoveInput(input, State.Inputs.IndexOf(input) + (key == Key.Left ? -1 : 1));
            e.Handled = true;
        };
    }
    
    /// <summary>
    /// Lifts an element while it is dragged. The z-index goes to 3, and JobRow is scaled 1.02
    /// without tilt while other elements get 1.04 and a 2-degree rotation. Scale and tilt apply
    /// only when Motion is enabled, but the shadow is added either way.
    /// </summary>
    internal static void SetReorderPreview(FrameworkElement element, bool dragging)
    {
        Panel.SetZIndex(element, dragging ? 3 : 0);
        element.RenderTransformOrigin = new Point(.5, .5);
        element.RenderTransform = dragging && Motion.Enabled
            ? new TransformGroup
            {
                Children =
                {
                    new System.Windows.Media.ScaleTransform(element is JobRow ? 1.02 : 1.04, element is JobRow ? 1.02 : 1.04),
                    new System.Windows.Media.RotateTransform(element is JobRow ? 0 : 2)
                }
            }
            : System.Windows.Media.Transform.Identity;
        element.Effect = dragging
            ? new System.Windows.Media.Effects.DropShadowEffect { Color = System.Windows.Media.Color.FromRgb(11, 28, 49), BlurRadius = 28, ShadowDepth = 14, Opacity = .3 }
            : null;
    }
    
    internal void ShowInsertion(FrameworkElement target)
    {
        // Only one insertion marker exists at a time. Without an adorner layer, nothing is shown.
        ClearInsertion();
        var layer = AdornerLayer.GetAdornerLayer(target);
        if (layer == null) return;
        _insertion = new InsertionAdorner(target, ToolId == ToolsCatalog.Screenshots);
        layer.Add(_insertion);
    }
    
    internal void ClearInsertion()
    {
        // Removal uses the layer of the marker's own adorned element, so it works whichever
        // element is asking.
        if (_insertion?.AdornedElement is Visual visual) AdornerLayer.GetAdornerLayer(visual)?.Remove(_insertion);
        _insertion = null;
    }
    
    /// <summary>
    /// Walks up the visual tree from child until it reaches until or the root, and returns true at
    /// the first ButtonBase it finds.
    /// </summary>
    static bool FindButton(DependencyObject? child, DependencyObject until)
    {
        for (; child != null && child != until; child = VisualTreeHelper.GetParent(child))
            if (child is System.Windows.Controls.Primitives.ButtonBase) return true;
        return false;
    }
    
    /// <summary>The drag-and-drop format of a picture tile being moved.</summary>
    private const string Reorder = "MeldeRio.Tools.Reorder";

    /// <summary>Scrolls the picture tile that has keyboard focus into view.</summary>
    private void EnsureFocusedPictureVisible()
    {
        // Only focused elements inside PicturesPanel are scrolled into view.
        if (Keyboard.FocusedElement is FrameworkElement focused && PicturesPanel.IsAncestorOf(focused)) focused.BringIntoView();
    }

    /// <summary>
    /// Reorders the inputs in State, drops the stale job and re-renders the files and options.
    /// Focus then returns to the moved input so the next key press keeps working.
    /// </summary>
    void MoveInput(ToolInput input, int to)
    {
        State.Move(State.Inputs.IndexOf(input), to);
        CurrentJob = null;
        RenderFiles();
        RenderOptions();
        FocusInput(input);
    }
    
    void FocusInput(ToolInput input)
    {
        // Job rows are tried first. Otherwise the picture tile whose Tag is this input is used,
        // and when neither exists nothing gets focus.
        if (_rows.TryGetValue(input, out var row)) row.Focus();
        else PicturesPanel.Children.OfType<FrameworkElement>().FirstOrDefault(e => e.Tag == input)?.Focus();
    }
    
    /// <summary>
    /// page is zero-based, and the label shows page + 1. A click updates State.Selected, with Ctrl
    /// and Shift passed through to State.Select, and then refreshes every button.
    /// </summary>
    StackPanel PageTile(int page, int count)
    {
        var image = new Image { Width = 50, Height = 66, Stretch = Stretch.Uniform };
        var button = new ActionToggle(() =>
        {
            State.Select(page, Keyboard.Modifiers.HasFlag(ModifierKeys.Control), Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
            RefreshPageSelection();
        })
        {
            Content = image, Width = 52, Height = 68, Padding = new Thickness(0),
            Margin = new Thickness(0)
        };
        button.SetResourceReference(StyleProperty, "PdfPageButtonStyle");
        button.SetResourceReference(FocusVisualStyleProperty, "ToolFocusVisualStyle");
        _pages.Add(page, (button, image));
        SetPageSelection(page, count);
        // Every page button asks for thumbnails once it is loaded. QueueThumbnailsOnce merges
        // these requests into a single pass.
        button.Loaded += (_, _) => QueueThumbnailsOnce();
        var number = ToolsVisual.Text((page + 1).ToString(System.Globalization.CultureInfo.CurrentCulture), 11, "AppTextMutedBrush");
        number.HorizontalAlignment = HorizontalAlignment.Center;
        number.Margin = new Thickness(0, 4, 0, 0);
        return new StackPanel { Margin = new Thickness(4), Children = { button, number } };
    }
    
    /// <summary>
    /// The flag lets only one pass be posted at Loaded priority at a time. It is reset before the
    /// pass runs, so later Loaded events can queue another.
    /// </summary>
    void QueueThumbnailsOnce()
    {
        if (_thumbnailsQueued) return;
        _thumbnailsQueued = true;
        Dispatcher.BeginInvoke(new Action(() => { _thumbnailsQueued = false; QueueThumbnails(); }), System.Windows.Threading.DispatcherPriority.Loaded);
    }
    
    void RefreshPageSelection()
    {
        // Selection is re-applied to every page using _pages.Count as the total.
        foreach (var page in _pages.Keys) SetPageSelection(page, _pages.Count);
        UpdateAction();
    }
    
    void WireClearPages(Panel grid)
    {
        // The transparent background makes the empty space hit-testable. A click counts only when
        // its original source is the grid itself, not a page tile.
        grid.Background = Brushes.Transparent;
        grid.MouseLeftButtonDown += (_, e) =>
        {
            if (ReferenceEquals(e.OriginalSource, grid) && State.Selected.Count != 0)
            {
                State.Selected.Clear();
                RefreshPageSelection();
                e.Handled = true;
            }
        };
        grid.PreviewKeyDown += (_, e) =>
        {
            // Escape clears a non-empty selection; when nothing is selected, the key passes
            // through.
            if (e.Key != Key.Escape || State.Selected.Count == 0) return;
            State.Selected.Clear(); RefreshPageSelection(); e.Handled = true;
        };
    }
    
    void SetPageSelection(int page, int count)
    {
        var button = _pages[page].Button;
        button.IsChecked = State.Selected.Contains(page);
        AutomationProperties.SetName(button, Strings.Format(Strings.Tools_PageName, page + 1, count) + (button.IsChecked == true ? Strings.Tools_Selected : Strings.ReadyWord));
    }
    
    void RestartThumbnails()
    {
        // Cancelling the old source makes pending loads discard their results. The page maps are
        // emptied so the next tiles start fresh.
        _thumbnailWork.Cancel();
        _thumbnailWork.Dispose();
        _thumbnailWork = new CancellationTokenSource();
        _pages.Clear();
        _requestedPages.Clear();
    }
    
    void OnScroll(object sender, ScrollChangedEventArgs e) => QueueThumbnails();
    
    void QueueThumbnails()
    {
        // Only the first input is used, and only when it has at least one page, the screen is
        // loaded and the work has not been cancelled.
        if (_disposed || !IsLoaded || _thumbnailWork.IsCancellationRequested || _pageTiles == null || State.Inputs.FirstOrDefault() is not { Pages: > 0 } input) return;
        var token = _thumbnailWork.Token;
        var visible = new List<int>();
        foreach (var (page, tile) in _pages)
        {
            if (!tile.Button.IsLoaded) continue;
            var bounds = tile.Button.TransformToAncestor(PageScroll).TransformBounds(new Rect(tile.Button.RenderSize));
            // A tile counts as visible when its bounds overlap 0..ViewportHeight, up to 40 tiles.
            // The rest lose their image and their request mark, so they reload when scrolled back.
            if (bounds.Bottom >= 0 && bounds.Top <= PageScroll.ViewportHeight && visible.Count < 40) visible.Add(page);
            else
            {
                tile.Image.Source = null;
                _requestedPages.Remove(page);
            }
        }
        // Add returns false for pages already requested, so each visible page starts only one
        // load.
        foreach (var page in visible)
            if (_requestedPages.Add(page))
                _ = LoadPageAsync(input, page, _pages[page].Image, token);
    }
    
    async Task LoadPageAsync(ToolInput input, int page, Image image, CancellationToken token)
    {
        try
        {
            var source = await _thumbnails.GetAsync(input.Path, input.Password, page, token);
            // The result is applied only if the work was not cancelled and the page is still
            // requested. A page scrolled away during the load therefore stays blank.
            if (!token.IsCancellationRequested && _requestedPages.Contains(page)) image.Source = source;
        }
        catch (OperationCanceledException) { }
        catch (Exception ex)
        {
            // Errors that arrive after cancellation are ignored. Any other error shows on the page
            // tooltip and becomes the input's error.
            if (token.IsCancellationRequested) return;
            image.ToolTip = ToolsCatalog.ErrorText(OfficeErrors.Classify(ex));
            input.Error = OfficeErrors.Classify(ex);
            OfficeTelemetry.Failure(ToolId, input.Error.Value);
            UpdateAction();
        }
    }
}
