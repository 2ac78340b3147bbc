/*
 * Part of a PDF tools screen: it builds a hover or focus toolbar for each picture tile, refreshes
 * an Excel merge preview in the background, and supplies UI Automation peers and a drag insertion
 * marker. RefreshExcelPreviewAsync runs only while _excelPreviewBusy is set. It stores and renders
 * the preview, or attaches a classified error to one input. Unless the control was disposed or the
 * refresh cancelled, it then clears the flag and re-renders the file list and action. TileToolbar
 * builds its buttons through IconButton and routes them to the rotate, remove and retry
 * operations.
 */
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Excel;
using MeldeRio.Windows.Office.Jobs;
using Strings = MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfToolsScreen : UserControl, IDisposable
{
    /// <summary>
    /// Only a FrameworkElement gets the 10-unit top margin; any other UIElement is appended to the
    /// panel without spacing.
    /// </summary>
    private static void AddSpaced(UIElement element, Panel panel)
    {
        if (element is FrameworkElement framework)
            framework.Margin = new Thickness(0, 10, 0, 0);
        panel.Children.Add(element);
    }

    private async Task RefreshExcelPreviewAsync(CancellationToken token)
    {
        // The busy flag acts as a request marker. A cancelled or disposed refresh never clears it
        // in the finally block, so a later call still runs.
        if (!_excelPreviewBusy) return;
        try
        {
            var preview = await ExcelMerger.PreviewAsync(State.Inputs.Select(f => f.Path).ToArray(), _excelOptions with { SourceColumnTitle = Strings.Tools_ExcelSource }, token, null);
            // The await can outlast the control or a newer refresh, so a preview that arrives
            // after disposal or cancellation is dropped and never replaces current state.
            if (_disposed || token.IsCancellationRequested) return;
            _excelPreview = preview;
            RenderExcelPreview(preview);
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception error)
        {
            if (_disposed || token.IsCancellationRequested) return;
            // The error goes to the input whose full path matches the OfficeException's FilePath,
            // ignoring case. For any other exception, or with no match, the first input takes it.
            // With no inputs, nothing is recorded.
            var input = State.Inputs.FirstOrDefault(f => error is OfficeException office && string.Equals(Path.GetFullPath(f.Path), office.FilePath, StringComparison.OrdinalIgnoreCase)) ?? State.Inputs.FirstOrDefault();
            if (input != null)
            {
                input.PreviewError = OfficeErrors.Classify(error);
                OfficeTelemetry.Failure(ToolId, input.PreviewError.Value);
            }
            // Clears the old preview rows so they don't stay visible beside the error.
            _excelPreviewPanel?.Children.Clear();
        }
        finally
        {
            if (!_disposed && !token.IsCancellationRequested)
            {
                _excelPreviewBusy = false;
                RenderFiles();
                UpdateAction();
            }
        }
    }

    private void TileToolbar(ToolInput input, PictureTileBorder tile)
    {
        var toolbar = new Border { Opacity = 0, Background = (Brush)FindResource("Template.Bg.Stroke.Color"), VerticalAlignment = VerticalAlignment.Bottom, Padding = new Thickness(4, 2, 4, 2) };
        var stack = new StackPanel();
        // && binds tighter than ||. The toolbar shows on mouse hover, or on focus inside the tile
        // when the latest input came from the keyboard. Focus gained by a click alone leaves it
        // hidden.
        void Update() => toolbar.Opacity = tile.IsMouseOver || tile.IsKeyboardFocusWithin && InputManager.Current.MostRecentInputDevice is KeyboardDevice ? 1 : 0;
        tile.MouseEnter += (_, _) => Update();
        tile.MouseLeave += (_, _) => Update();
        tile.IsKeyboardFocusWithinChanged += (_, _) => Update();
        tile.GotKeyboardFocus += (_, _) => Update();
        tile.KeyDown += (_, e) =>
        {
            // Checking the original source means Delete pressed on a toolbar button inside the
            // tile doesn't remove the input.
            if (e.Key == Key.Delete && ReferenceEquals(e.OriginalSource, tile))
            {
                RemoveInput(input);
                e.Handled = true;
            }
        };

        void Button(string glyph, string label, Action action, string? resource = null)
        {
            var b = IconButton(glyph, label, _ => action());
            if (resource != null)
                b.SetResourceReference(ContentProperty, resource);
            stack.Children.Add(b);
        }
        // Rotation tasks are started and discarded: -90 turns counterclockwise, 90 clockwise.
        Button("\uE7A7", Strings.RotateCClockwise_S, () => _ = RotateAsync(input, -90), nameof(Strings.RotateCClockwise_S));
        Button("\uE7A6", Strings.Rotate_S, () => _ = RotateAsync(input, 90), nameof(Strings.Rotate_S));
        Button("\uE74D", Strings.Delete, () => RemoveInput(input), nameof(Strings.Delete));
        Button("\uE72C", Strings.Recalibrate_S, () => _ = RetryInputAsync(input), nameof(Strings.Recalibrate_S));
        toolbar.Child = stack;
        tile.Child = toolbar;
    }

    /// <summary>
    /// Reported to UI Automation as a Group with its own class name.
    /// </summary>
    private sealed class LevelGroup : Grid
    {
        protected override AutomationPeer OnCreateAutomationPeer() => new LevelPeer(this);

        private sealed class LevelPeer : FrameworkElementAutomationPeer
        {
            public LevelPeer(LevelGroup owner) : base(owner)
            {
            }

            protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.Group;

            protected override string GetClassNameCore() => nameof(LevelGroup);
        }
    }

    /// <summary>
    /// Draws a 3-unit accent line with round caps. A vertical line sits 7 units left of the target
    /// and is 150 long. A horizontal line runs along the top, inset 16 on each side; a 200-wide
    /// target gets a line from x=16 to x=184.
    /// </summary>
    private sealed class InsertionAdorner : Adorner
    {
        private FrameworkElement _target;
        private bool _vertical;

        public InsertionAdorner(FrameworkElement target, bool vertical) : base(target)
        {
            _target = target;
            _vertical = vertical;
        }

        protected override void OnRender(DrawingContext drawing)
        {
            // Turning off hit testing keeps the marker from taking pointer input meant for the
            // target underneath.
            IsHitTestVisible = false;
            var pen = new Pen((Brush)_target.FindResource("Template.Fg.Accent.Color"), 3) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };
            drawing.DrawLine(pen, _vertical ? new Point(-7, 0) : new Point(16, 0), _vertical ? new Point(-7, 150) : new Point(_target.ActualWidth - 16, 0));
        }
    }

    /// <summary>A glyph button of the picture toolbar, in the ToolIconButton style.</summary>
    private Button IconButton(string glyph, string label, Action<RoutedEventArgs> click)
    {
        // The label serves as both tooltip and automation name, since the glyph itself carries no
        // readable text.
        var button = new Button { Content = glyph, Width = 28, Height = 28, ToolTip = label };
        button.SetResourceReference(StyleProperty, "ToolIconButton");
        AutomationProperties.SetName(button, label);
        button.Click += (_, e) => click(e);
        return button;
    }

    /// <summary>
    /// Exposed to UI Automation as a ListItem, so each tile reads as an item of the picture list.
    /// </summary>
    private sealed class PictureTileBorder : Border
    {
        protected override AutomationPeer OnCreateAutomationPeer() => new PicturePeer(this);

        /// <summary>Outlines the tile while the pointer or keyboard focus is on it.</summary>
        internal void SetInteracting(bool interacting) => BorderThickness = new Thickness(interacting ? 2 : 0);

        private sealed class PicturePeer : FrameworkElementAutomationPeer
        {
            public PicturePeer(PictureTileBorder owner) : base(owner)
            {
            }

            protected override string GetClassNameCore() => nameof(PictureTileBorder);

            protected override AutomationControlType GetAutomationControlTypeCore() => AutomationControlType.ListItem;
        }
    }
}
