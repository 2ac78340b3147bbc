/*
 * Runs one full-screen overlay per monitor. The user drags out a region over a frozen screen
 * snapshot, or over a placed picture when an existing image is being edited, then adjusts it with
 * handles and annotates it with pen, shape, text and mosaic tools. The result is copied, saved,
 * pinned, shared or sent through the host; in pick mode the chosen rectangle is reported back
 * instead. Mouse handlers drive a drag state in _drag: selection changes go through
 * CaptureGeometry and end in UpdateChrome, while strokes go through ExtendDraw and CommitDraw into
 * _items. Overlays share one _group array, so a new selection on one clears the others and closing
 * any one closes them all.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Linq;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Resources;
using WinCursor = System.Windows.Forms.Cursor;
using DsPoint = System.Drawing.Point;

namespace MeldeRio.Windows.App.Screenshot;

internal sealed partial class CaptureOverlayWindow : Window
{
    /// <summary>
    /// Side of each resize square in DIPs; PlaceHandles subtracts half of it so each square is
    /// centred on its point of the frame.
    /// </summary>
    private const double HandleSize = 8;
    /// <summary>
    /// Used both by the mouse-down hit test and by UpdateCursor, so the cursor shape always matches
    /// what a click there will do.
    /// </summary>
    private const double HitTolerance = 7;
    private const double ToolbarGap = 8;

    private readonly ScreenSnapshot _snapshot;
    private readonly ICaptureHost? _host;
    /// <summary>
    /// Non-null only in pick mode, where a finished drag reports a rectangle instead of entering
    /// editing. It is nulled before being invoked, so ReportPick and OnClosed between them call it
    /// at most once.
    /// </summary>
    private Action<Int32Rect?>? _pick;
    private readonly ScreenshotPreferences _preferences;
    /// <summary>
    /// Committed annotations in drawing order. Undo pops the last one, and a new selection or a
    /// right-click back to no selection empties the list.
    /// </summary>
    private readonly List<Annotation> _items = new();
    /// <summary>
    /// Eight squares whose order matches the points in PlaceHandles, clockwise from the top-left
    /// corner.
    /// </summary>
    private readonly Rectangle[] _handles = new Rectangle[8];
    private readonly ToggleButton[] _toolButtons;
    private readonly DispatcherTimer _statusTimer;

    /// <summary>
    /// Snapshot image pixels per surface DIP. For example, a 3840-pixel-wide image on a 1920-DIP
    /// surface gives 2. It is used for rendering, for the size badge and for pixelation.
    /// </summary>
    private double _scale = 1;
    /// <summary>
    /// Desktop pixels per DIP, taken from the monitor's pixel bounds rather than the image width.
    /// It is used for picks, pins and placing a picture.
    /// </summary>
    private double _appScale = 1;
    /// <summary>
    /// Empty until RefreshBounds sees a laid-out root; UpdateChrome returns early until then.
    /// </summary>
    private Rect _bounds;
    private Rect _selection;
    /// <summary>
    /// A selection can exist without editing, for instance while a new selection is being dragged.
    /// Only editing shows the toolbar and handles and lets Finish act.
    /// </summary>
    private bool _hasSelection;
    private bool _editing;
    /// <summary>
    /// Null means no tool, so a drag inside the selection moves it.
    /// </summary>
    private AnnotationKind? _tool;

    private DragMode _drag = DragMode.None;
    private SelectionHandle _handle;
    private Point _dragStart;
    /// <summary>
    /// Saved when a drag starts. Move and Resize recompute from this rect each time rather than
    /// accumulating, and a too-small new selection restores it.
    /// </summary>
    private Rect _selectionAtDragStart;
    private bool _editingAtDragStart;
    private AnnotationKind _drawKind;
    /// <summary>
    /// Cached pixelation task; StartPixelating creates it at most once per window.
    /// </summary>
    private Task<BitmapSource>? _pixelated;
    /// <summary>
    /// Built on the first mosaic stroke and shared by every mosaic annotation after it.
    /// </summary>
    private Brush? _mosaic;
    /// <summary>
    /// Freehand strokes accumulate points here; every other shape holds exactly a start point and
    /// an end point.
    /// </summary>
    private List<Point> _drawPoints = new();
    private TextBox? _textBox;

    /// <summary>
    /// Set as closing begins. From then on Finish does nothing, and OnClosed skips any sibling that
    /// is already closing.
    /// </summary>
    private bool _finished;
    /// <summary>
    /// When set, the overlay edits this image instead of the screen, and the selection is confined
    /// to _placed.
    /// </summary>
    private readonly BitmapSource? _picture;
    private readonly Action<BitmapSource>? _edited;
    /// <summary>
    /// Where the picture sits on the surface, in DIPs.
    /// </summary>
    private Rect _placed;

    private enum DragMode { None, NewSelection, Move, Resize, Draw }
    private enum CaptureAction { Cancel, Copy, Save, Pin, Link, Send, SignIn }

    // Sibling overlays: the other monitors' windows, this display included.
    private CaptureOverlayWindow[] _group;
    /// <summary>
    /// Filled by the picker's send request just before Finish reads it.
    /// </summary>
    private IReadOnlyList<CaptureRecipient> _sendTo = [];
    /// <summary>
    /// The area a selection may cover: the whole surface when capturing, or only the placed picture
    /// when editing one.
    /// </summary>
    private Rect Limit => _picture is null ? _bounds : _placed;

    /// <summary>
    /// The first window in the group shows the hint and takes activation and focus.
    /// </summary>
    private bool Leads => _group[0] == this;

    // One overlay per monitor; the first one leads and takes the keyboard.
    public static CaptureOverlayWindow ShowAll(
        IReadOnlyList<ScreenSnapshot> snapshots, Func<ScreenSnapshot, CaptureOverlayWindow> create)
    {
        // All windows are created first, so the array each window stores holds every sibling. Each
        // window gets its _group before it is shown.
        var windows = snapshots.Select(create).ToArray();
        foreach (var window in windows)
        {
            window._group = windows;
            window.Show();
        }
        // The leader is returned; at least one snapshot is expected.
        return windows[0];
    }

    // Drops this overlay's selection when a sibling starts a new one.
    private void Clear()
    {
        // The stale _selection value is kept but hidden, because _hasSelection and _editing go
        // false.
        CancelText();
        ClosePicker();
        _hasSelection = _editing = false;
        _items.Clear();
        RefreshItems();
        UpdateChrome();
    }

    public CaptureOverlayWindow(ScreenSnapshot snapshot, ICaptureHost? host,
        ScreenshotPreferences preferences, Action<Int32Rect?>? pick = null,
        BitmapSource? picture = null, Action<BitmapSource>? edited = null)
    {
        _pick = pick;
        _picture = picture;
        _edited = edited;
        _snapshot = snapshot;
        _host = host;
        _preferences = preferences;
        // A window not created through ShowAll is its own group and therefore leads.
        _group = [this];
        InitializeComponent();

        // Per-monitor DPI: the window covers its monitor in DIPs.
        var dpi = VisualTreeHelper.GetDpi(this);
        // The pixel bounds are converted to DIPs. For example, a monitor 2880 pixels wide at a
        // DpiScaleX of 1.5 gives a Width of 1920.
        Left = snapshot.Bounds.X / dpi.DpiScaleX;
        Top = snapshot.Bounds.Y / dpi.DpiScaleY;
        Width = snapshot.Bounds.Width / dpi.DpiScaleX;
        Height = snapshot.Bounds.Height / dpi.DpiScaleY;
        Backdrop.Source = snapshot.Image;

        _toolButtons = [ToolPen, ToolLine, ToolArrow, ToolRectangle, ToolMarker, ToolText, ToolMosaicBox, ToolMosaicBrush];
        // This DispatcherTimer constructor starts the timer at once, so the Stop that follows
        // keeps it idle until ShowStatus first restarts it.
        _statusTimer = new DispatcherTimer(TimeSpan.FromSeconds(2.5), DispatcherPriority.Normal,
            (_, _) => Status.Visibility = Visibility.Collapsed, Dispatcher);
        _statusTimer.Stop();

        // Sharing is the host's call; Send hides for a signed-in host
        // without an active recipient.
        LinkButton.Visibility = host?.CanShare == true ? Visibility.Visible : Visibility.Collapsed;
        // Send stays visible without sign-in, and also when signed in with at least one recipient
        // whose Off flag is false. It is hidden when there is no host at all.
        SendButton.Visibility = host is null || (host.SignedIn && !host.Recipients().Any(r => !r.Off))
            ? Visibility.Collapsed : Visibility.Visible;
        // The picker's chosen recipients are stored before finishing, so the Send case can pass
        // them to the host.
        Picker.SendRequested += to =>
        {
            _sendTo = to;
            Finish(CaptureAction.Send);
        };
        Picker.SignInRequested += () => Finish(CaptureAction.SignIn);
        BuildHandles();
        Localize();
        SelectPreferences();
        // Bounds depend on layout, so they are read on Loaded and again on every size change.
        Loaded += OnLoaded;

        SizeChanged += delegate { RefreshBounds(); };
    }

    // Topmost over the monitor's pixel bounds, shown (SWP_SHOWWINDOW).
    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // Places the window using the snapshot's pixel bounds directly, in place of the DIP-based
        // Left, Top, Width and Height set in the constructor.
        var hwnd = new WindowInteropHelper(this).Handle;
        var b = _snapshot.Bounds;
        NativeMethods.SetWindowPos(hwnd, NativeMethods.HwndTopmost, b.X, b.Y, b.Width, b.Height,
            0x0040u);
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Bounds must be known before PlacePicture, which divides by _appScale and _scale.
        RefreshBounds();
        if (Leads)
        {
            Activate();
            Focus();
        }
        if (_picture is { } picture) PlacePicture(picture);
    }

    // The picture is fitted into the work area under the cursor.
    private void PlacePicture(BitmapSource picture)
    {
        // The work area comes back in desktop pixels. It is shifted to this monitor's origin and
        // divided by _appScale to get DIPs; for example, area X 1920 on a monitor at X 1920 with
        // scale 1.5 gives a left of 0.
        var area = OverlayNative.WorkAreaAt(new Point(WinCursor.Position.X, WinCursor.Position.Y));
        var frame = new Rect((area.X - _snapshot.Bounds.X) / _appScale,
            (area.Y - _snapshot.Bounds.Y) / _appScale,
            area.Width / _appScale, area.Height / _appScale);
        var size = new Size(picture.PixelWidth / _scale, picture.PixelHeight / _scale);
        // The selection starts as the whole placed picture, so editing begins at once with
        // everything selected.
        _placed = _selection = CaptureGeometry.Fit(size, frame, 0.8);

        Canvas.SetLeft(Placed, _placed.Left);
        Canvas.SetTop(Placed, _placed.Top);
        Placed.Width = _placed.Width;
        Placed.Height = _placed.Height;
        Placed.Source = picture;
        Placed.Visibility = Visibility.Visible;
        _hasSelection = _editing = true;
        UpdateChrome();
        ShowPictureIn();
    }

    // The veil fades in, the picture arrives over it.
    private void ShowPictureIn()
    {
        // With motion off, both fades take 150 ms with no delay, and the scale-in is skipped.
        bool motion = Motion.Enabled;
        Placed.Opacity = 0;
        Dim.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, Motion.Ms(motion ? 180 : 150))
        { EasingFunction = Motion.EaseOut });
        Placed.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, Motion.Ms(motion ? 220 : 150))
        { EasingFunction = Motion.EaseOut, BeginTime = TimeSpan.FromMilliseconds(motion ? 60 : 0) });
        if (!motion) return;

        var scale = new ScaleTransform(0.96, 0.96);
        Placed.RenderTransformOrigin = new Point(0.5, 0.5);
        Placed.RenderTransform = scale;
        var inward = Motion.FromTo(0.96, 1, 220, Motion.EaseOut, 60);
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, inward);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, inward);
    }

    // The surface in DIPs, and its scales to the snapshot's and the desktop's pixels.
    private void RefreshBounds()
    {
        // Before layout the root has no size; returning here avoids dividing by zero below.
        if (Root.ActualWidth <= 0 || Root.ActualHeight <= 0) return;
        _bounds = new Rect(0, 0, Root.ActualWidth, Root.ActualHeight);
        _scale = _snapshot.Image.PixelWidth / _bounds.Width;
        _appScale = _snapshot.Bounds.Width / _bounds.Width;
        UpdateChrome();
    }

    private void Localize()
    {
        // Pick mode shows its own hint text.
        HintText.Text = _pick is null ? Strings.Shot_Hint : Strings.Rec_PickHint;
        SetTip(ToolPen, Strings.Shot_Tool_Pen);
        SetTip(ToolLine, Strings.Shot_Tool_Line);
        SetTip(ToolArrow, Strings.Shot_Tool_Arrow);
        SetTip(ToolRectangle, Strings.Shot_Tool_Rectangle);
        SetTip(ToolMarker, Strings.Shot_Tool_Marker);
        SetTip(ToolText, Strings.Shot_Tool_Text);
        SetTip(ToolMosaicBox, Strings.Shot_Tool_MosaicBox);
        SetTip(ToolMosaicBrush, Strings.Shot_Tool_MosaicBrush);
        SetTip(SizeSmall, Strings.Shot_Size_Thin);
        SetTip(SizeMedium, Strings.Shot_Size_Medium);
        SetTip(SizeLarge, Strings.Shot_Size_Thick);
        SetTip(UndoButton, Strings.Shot_Undo);
        SetTip(PinButton, Strings.Shot_Pin);
        SetTip(SaveButton, Strings.Shot_Save);
        SetTip(LinkButton, Strings.Shot_Link);
        SetTip(SendButton, Strings.Shot_SendTip);
        SetTip(CopyButton, Strings.Shot_Copy);
        SetTip(CloseButton, Strings.Shot_Close);
        SetTip(ColorRed, Strings.Shot_Color_Red);
        SetTip(ColorOrange, Strings.Shot_Color_Orange);
        SetTip(ColorYellow, Strings.Shot_Color_Yellow);
        SetTip(ColorGreen, Strings.Shot_Color_Green);
        SetTip(ColorBlue, Strings.Shot_Color_Blue);
        SetTip(ColorBlack, Strings.Shot_Color_Black);
        SetTip(ColorWhite, Strings.Shot_Color_White);
    }

    /// <summary>
    /// The same text becomes both the tooltip and the UI Automation name.
    /// </summary>
    private static void SetTip(FrameworkElement element, string text)
    {
        element.ToolTip = text;
        AutomationProperties.SetName(element, text);
    }

    private void SelectPreferences()
    {
        var swatches = new RadioButton[] { ColorRed, ColorOrange, ColorYellow, ColorGreen, ColorBlue, ColorBlack, ColorWhite };
        // Swatches are matched by their Background colour. When the saved colour matches none of
        // them, red is checked.
        var color = swatches.FirstOrDefault(s => ((SolidColorBrush)s.Background).Color == _preferences.Color);
        (color ?? ColorRed).IsChecked = true;
        // Thickness is bucketed: 2 or less is small, 8 or more is large, anything else is medium.
        // For example, 5 maps to medium.
        var size = _preferences.Thickness <= 2 ? SizeSmall : _preferences.Thickness >= 8 ? SizeLarge : SizeMedium;
        size.IsChecked = true;
    }

    private void BuildHandles()
    {
        for (int i = 0; i < _handles.Length; i++)
        {
            _handles[i] = new Rectangle
            {
                Width = HandleSize,
                Height = HandleSize,
                Fill = Brushes.White,
                Stroke = new SolidColorBrush(Color.FromRgb(0x3a, 0x6f, 0xe0)),
                StrokeThickness = 1.5,
                Visibility = Visibility.Collapsed,
            };
            // Handles live in the Chrome layer and stay collapsed until editing.
            Chrome.Children.Add(_handles[i]);
        }
    }

    // ---- Selection and drawing -------------------------------------------

    private void OnSurfaceMouseDown(object sender, MouseButtonEventArgs e)
    {
        // While the picker is open, a surface click only closes it and is swallowed.
        if (Picker.IsOpen)
        {
            ClosePicker();
            e.Handled = true;
            return;
        }

        // Any open text box is committed before the click is handled, so clicking elsewhere
        // finalises it.
        CommitText();
        var p = e.GetPosition(Surface);
        if (_editing)
        {
            // Hits are only tested while editing. A click outside the selection (None) falls
            // through to start a new selection.
            var handle = CaptureGeometry.HitTest(_selection, p, HitTolerance);
            switch (handle)
            {
                case SelectionHandle.Inside:
                    if (_tool == AnnotationKind.Text)
                    {
                        BeginText(p);
                        e.Handled = true;
                    }
                    else if (_tool is { } kind)
                        BeginDraw(kind, p);
                    else
                        BeginDrag(DragMode.Move, p, handle);
                    return;
                case SelectionHandle.None:
                    break;
                default:
                    // Any edge or corner handle resizes, whichever tool is active.
                    BeginDrag(DragMode.Resize, p, handle);
                    return;
            }
        }
        BeginDrag(DragMode.NewSelection, p, SelectionHandle.None);
    }

    private void BeginDrag(DragMode mode, Point p, SelectionHandle handle)
    {
        _drag = mode;
        _handle = handle;
        _dragStart = p;
        _selectionAtDragStart = _selection;
        _editingAtDragStart = _editing;
        if (mode == DragMode.NewSelection)
        {
            _editing = false;
            // Other monitors drop their selection as soon as one starts here, so at most one
            // overlay holds a selection.
            foreach (var other in _group.Where(o => o != this)) other.Clear();
        }
        // Capturing keeps move and up events coming even when the pointer leaves the surface.
        Surface.CaptureMouse();
    }

    private void BeginDraw(AnnotationKind kind, Point p)
    {
        _drag = DragMode.Draw;
        _drawKind = kind;
        // The mosaic brush is built on the first mosaic stroke. It blocks on the pixelation task,
        // which OnToolClick may already have started.
        if (kind is AnnotationKind.MosaicBox or AnnotationKind.MosaicBrush && _mosaic is null)
        {
            var pixelated = StartPixelating().Result;
            _mosaic = Mosaic.Paint(pixelated, _picture is null ? _bounds : _placed);
        }
        // The start point is clamped into the selection, so every stroke begins inside it.
        _dragStart = CaptureGeometry.Clamp(p, _selection);
        _drawPoints = [_dragStart];
        Surface.CaptureMouse();
        RefreshDraft();
    }

    private void OnSurfaceMouseMove(object sender, MouseEventArgs e)
    {
        var p = e.GetPosition(Surface);
        switch (_drag)
        {
            case DragMode.None:
                UpdateCursor(p);
                break;
            case DragMode.NewSelection:
                // Normalize allows dragging in any direction and keeps the rect inside Limit.
                _selection = CaptureGeometry.Normalize(_dragStart, p, Limit);
                _hasSelection = true;
                UpdateChrome();
                break;
            case DragMode.Move:
                // The total offset since the drag began is applied to the original rect.
                _selection = CaptureGeometry.Move(_selectionAtDragStart, p - _dragStart, Limit);
                UpdateChrome();
                break;
            case DragMode.Resize:
                _selection = CaptureGeometry.Resize(_selectionAtDragStart, _handle, p, Limit);
                UpdateChrome();
                break;
            case DragMode.Draw:
                // Shift is read on every move, so constraining can be toggled mid-stroke.
                ExtendDraw(CaptureGeometry.Clamp(p, _selection), Keyboard.Modifiers.HasFlag(ModifierKeys.Shift));
                break;
        }
    }

    private void OnSurfaceMouseUp(object sender, MouseButtonEventArgs e)
    {
        // The mode is read into a local and reset first, so anything running during release
        // already sees no drag.
        var drag = _drag;
        _drag = DragMode.None;
        Surface.ReleaseMouseCapture();
        switch (drag)
        {
            case DragMode.NewSelection:
                var dragged = CaptureGeometry.Normalize(_dragStart, e.GetPosition(Surface), Limit);
                // Anything under 8 by 8 DIPs counts as a click and restores the state from before
                // the drag. For example, a click with no movement gives 0 by 0, so the previous
                // selection returns, though siblings were already cleared in BeginDrag.
                if (dragged.Width >= 8 && dragged.Height >= 8)
                {
                    _selection = dragged;
                    _hasSelection = true;
                    // In pick mode the first valid region is reported and the overlay closes
                    // without editing.
                    if (_pick is not null)
                    {
                        ReportPick();
                        break;
                    }
                    // A new region starts with no annotations.
                    _items.Clear();
                    _editing = true;
                }
                else
                {
                    _selection = _selectionAtDragStart;
                    // Visibility is restored from the editing flag, since outside editing a
                    // selection only exists during a drag.
                    _hasSelection = _editingAtDragStart;
                    _editing = _editingAtDragStart;
                }
                RefreshItems();
                UpdateChrome();
                break;
            case DragMode.Draw:
                // Move and Resize need no work here; each mouse move already updated the
                // selection.
                CommitDraw();
                break;
        }
        UpdateCursor(e.GetPosition(Surface));
    }

    // Right-click steps back: to the placed picture, then to no selection,
    // then out of the capture.
    private void OnSurfaceRightClick(object sender, MouseButtonEventArgs e)
    {
        // Right-clicks are ignored while a drag is in progress.
        if (_drag != DragMode.None) return;
        CommitText();
        // In picture mode, a first right-click restores the full-picture selection. Once the
        // selection equals _placed, the next right-click cancels, because the middle branch needs
        // no picture.
        if (_picture is not null && _selection != _placed)
        {
            _selection = _placed;
            UpdateChrome();
        }
        else if (_hasSelection && _picture is null)
        {
            _hasSelection = false;
            _editing = false;
            _items.Clear();
            RefreshItems();
            UpdateChrome();
        }
        else
        {
            Finish(CaptureAction.Cancel);
        }
    }

    private void UpdateCursor(Point p)
    {
        // Outside editing, the cursor is always a cross.
        if (!_editing) Surface.Cursor = Cursors.Cross;
        else Surface.Cursor = CaptureGeometry.HitTest(_selection, p, HitTolerance) switch
        {
            SelectionHandle.TopLeft or SelectionHandle.BottomRight => Cursors.SizeNWSE,
            SelectionHandle.TopRight or SelectionHandle.BottomLeft => Cursors.SizeNESW,
            SelectionHandle.Top or SelectionHandle.Bottom => Cursors.SizeNS,
            SelectionHandle.Left or SelectionHandle.Right => Cursors.SizeWE,
            SelectionHandle.Inside => _tool is null
                ? Cursors.SizeAll
                : _tool == AnnotationKind.Text ? Cursors.IBeam : Cursors.Cross,
            _ => Cursors.Cross,
        };
    }

    // Shift constrains: boxes to squares, everything else to 45° steps.
    private void ExtendDraw(Point p, bool constrain)
    {
        // Pen, marker and mosaic brush collect points unless Shift is held. With Shift they become
        // constrained two-point lines.
        if (_drawKind is AnnotationKind.Pen or AnnotationKind.Marker or AnnotationKind.MosaicBrush && !constrain)
        {
            // Skip sub-1.5 DIP wiggle.
            if ((p - _drawPoints[^1]).Length >= 1.5) _drawPoints.Add(p);
        }
        else
        {
            // Every other shape redraws from the fixed start to the current end.
            var end = constrain ? Constrain(_drawKind, _dragStart, p) : p;
            _drawPoints = [_dragStart, end];
        }
        RefreshDraft();
    }

    private static Point Constrain(AnnotationKind kind, Point start, Point p)
    {
        Vector d = p - start;
        // Boxes become squares with the longer side. For example, d = (30, −10) gives s = 30 and
        // an end at (start.X + 30, start.Y − 30).
        if (kind is AnnotationKind.Rectangle or AnnotationKind.MosaicBox)
        {
            double s = Math.Max(Math.Abs(d.X), Math.Abs(d.Y));
            return new Point(start.X + (d.X < 0 ? -s : s), start.Y + (d.Y < 0 ? -s : s));
        }
        // The angle is rounded to the nearest multiple of 45° and the length is kept. For example,
        // d = (10, 9) is about 42°, so it becomes 45° at length about 13.45.
        double step = Math.PI / 4, angle = Math.Round(Math.Atan2(d.Y, d.X) / step) * step, length = d.Length;
        return new Point(start.X + Math.Cos(angle) * length, start.Y + Math.Sin(angle) * length);
    }

    // A shape shorter than 3 DIPs leaves nothing; freehand strokes stay.
    private void CommitDraw()
    {
        // _drag is already None when this runs, so the draft exists only because _drawPoints is
        // still non-empty.
        var draft = CurrentDraft();
        // Clearing the points before RefreshItems makes the draft layer come back empty.
        _drawPoints = [];
        if (draft is not null && (draft.Freehand || (draft.Points[^1] - draft.Points[0]).Length >= 3))
            _items.Add(draft);
        RefreshItems();
    }

    // The annotation being drawn, or null when there is none.
    private Annotation? CurrentDraft() => _drag == DragMode.Draw || _drawPoints.Count > 0
        ? new Annotation(_drawKind, _preferences.Color, _preferences.Thickness, _drawPoints,
            null, _drawKind is AnnotationKind.MosaicBox or AnnotationKind.MosaicBrush ? _mosaic : null)
        : null;

    /// <summary>
    /// The draft is shown only while a drag is active.
    /// </summary>
    private void RefreshDraft() => Layer.SetDraft(_drag == DragMode.Draw ? CurrentDraft() : null);

    private void RefreshItems()
    {
        Layer.SetItems(_items);
        RefreshDraft();
    }

    private void BeginText(Point p)
    {
        var brush = new SolidColorBrush(_preferences.Color);
        // MaxWidth wraps text at the selection's right edge, but never below 48 DIPs.
        var box = new TextBox
        {
            FontFamily = new FontFamily(CaptureExporter.ImageTypeface),
            FontSize = AnnotationRenderer.TextSize(_preferences.Thickness),
            Foreground = brush,
            CaretBrush = brush,
            Background = new SolidColorBrush(Color.FromArgb(0x33, 0x80, 0x80, 0x80)),
            BorderBrush = new SolidColorBrush(Color.FromArgb(0x99, 0xff, 0xff, 0xff)),
            BorderThickness = new Thickness(1),
            Padding = new Thickness(0),
            AcceptsReturn = true,
            MinWidth = 48,
            MaxWidth = Math.Max(48, _selection.Right - p.X),
            TextWrapping = TextWrapping.Wrap,
            Cursor = Cursors.IBeam,
        };
        // The box is offset by one DIP for its border; CommitText adds it back, so the annotation
        // point is the click point.
        Canvas.SetLeft(box, p.X - 1);
        Canvas.SetTop(box, p.Y - 1);
        box.PreviewKeyDown += OnTextKeyDown;
        // Losing focus commits, so clicking a toolbar button or elsewhere keeps what was typed.
        box.LostKeyboardFocus += delegate { CommitText(); };
        _textBox = box;
        Floating.Children.Add(box);
        box.Focus();
    }

    // Escape drops the text; Enter commits it, Shift+Enter breaks the line.
    private void OnTextKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Escape)
        {
            e.Handled = true;
            CancelText();
        }
        else if (e.Key == Key.Enter && !Keyboard.Modifiers.HasFlag(ModifierKeys.Shift))
        {
            e.Handled = true;
            CommitText();
        }
    }

    private void CommitText()
    {
        // The field is cleared before the box is removed, so a re-entrant call, such as from the
        // LostKeyboardFocus handler, returns at once.
        var box = _textBox;
        if (box is null) return;
        _textBox = null;
        Floating.Children.Remove(box);
        // Trailing whitespace is dropped, and text left empty adds no annotation.
        var text = box.Text.TrimEnd();
        if (text.Length > 0)
        {
            var at = new Point(Canvas.GetLeft(box) + 1, Canvas.GetTop(box) + 1);
            _items.Add(new Annotation(AnnotationKind.Text, _preferences.Color, _preferences.Thickness, [at], text, null));
            RefreshItems();
        }
        // Focus returns to the window so its key shortcuts work again.
        Focus();
    }

    private void CancelText()
    {
        var box = _textBox;
        if (box is null) return;
        _textBox = null;
        Floating.Children.Remove(box);
        Focus();
    }

    // ---- Chrome -----------------------------------------------------------

    private void UpdateChrome()
    {
        if (_bounds.IsEmpty || _bounds.Width <= 0) return;

        // The veil's hole is the selection.
        Dim.Data = _hasSelection
            ? new CombinedGeometry(GeometryCombineMode.Exclude, new RectangleGeometry(_bounds), new RectangleGeometry(_selection))
            : new RectangleGeometry(_bounds);
        // The hint shows only on the leader, and only before any selection exists.
        Hint.Visibility = _hasSelection || !Leads ? Visibility.Collapsed : Visibility.Visible;

        // Marks stay inside the selection.
        Layer.Clip = _hasSelection ? new RectangleGeometry(_selection) : null;
        Frame.Visibility = _hasSelection ? Visibility.Visible : Visibility.Collapsed;
        SizeBadge.Visibility = _hasSelection ? Visibility.Visible : Visibility.Collapsed;
        Toolbar.Visibility = _editing ? Visibility.Visible : Visibility.Collapsed;
        foreach (var h in _handles)
            h.Visibility = _editing ? Visibility.Visible : Visibility.Collapsed;
        if (!_hasSelection) return;

        Canvas.SetLeft(Frame, _selection.Left);
        Canvas.SetTop(Frame, _selection.Top);
        Frame.Width = _selection.Width;
        Frame.Height = _selection.Height;

        // The badge shows output pixels: the crop of the picture, or the snapshot area at _scale.
        // For example, 100 DIPs at scale 1.5 reads 150.
        var px = _picture is { } p
            ? CaptureGeometry.Crop(_selection, _placed, p.PixelWidth, p.PixelHeight)
            : CaptureGeometry.ToPixels(_selection, _scale, _snapshot.Image.PixelWidth, _snapshot.Image.PixelHeight);
        SizeText.Text = $"{px.Width} × {px.Height}";
        // Measuring with no limit gives the badge's size before layout runs.
        SizeBadge.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var badge = SizeBadge.DesiredSize;
        // The size sits above the box's corner, inside it when there's no room.
        bool outside = _selection.Top - badge.Height - 4 >= 0;
        Canvas.SetLeft(SizeBadge, _selection.Left);
        Canvas.SetTop(SizeBadge, outside ? _selection.Top - badge.Height - 4 : _selection.Top + 4);

        // Handles and toolbar follow the selection while editing.
        if (_editing)
        {
            PlaceHandles();
            Toolbar.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // The toolbar is measured first so PlaceToolbar can fit it against the surface size.
            var bar = CaptureGeometry.PlaceToolbar(_selection, Toolbar.DesiredSize, _bounds.Size, ToolbarGap);
            Canvas.SetLeft(Toolbar, bar.X);
            Canvas.SetTop(Toolbar, bar.Y);
        }
    }

    private void PlaceHandles()
    {
        var r = _selection;
        // The same order as _handles: corners and edge midpoints, clockwise from the top-left.
        var points = new[]
        {
            r.TopLeft,
            new Point(r.Left + r.Width / 2, r.Top),
            r.TopRight,
            new Point(r.Right, r.Top + r.Height / 2),
            r.BottomRight,
            new Point(r.Left + r.Width / 2, r.Bottom),
            r.BottomLeft,
            new Point(r.Left, r.Top + r.Height / 2),
        };
        for (int i = 0; i < _handles.Length; i++)
        {
            Canvas.SetLeft(_handles[i], points[i].X - HandleSize / 2);
            Canvas.SetTop(_handles[i], points[i].Y - HandleSize / 2);
        }
    }

    private void ShowStatus(string text)
    {
        StatusText.Text = text;
        Status.Visibility = Visibility.Visible;
        // Stop then Start restarts the 2.5-second countdown on each new status.
        _statusTimer.Stop();
        _statusTimer.Start();
    }

    private void OnToolClick(object sender, RoutedEventArgs e)
    {
        CommitText();
        var button = (ToggleButton)sender;
        // The Tag holds the enum name. Clicking the active tool again clears it.
        var kind = Enum.Parse<AnnotationKind>((string)button.Tag);
        _tool = _tool == kind ? null : kind;
        // Choosing a mosaic tool starts pixelation early, so BeginDraw may find it already done.
        if (_tool is AnnotationKind.MosaicBox or AnnotationKind.MosaicBrush) StartPixelating();
        foreach (var other in _toolButtons)
            other.IsChecked = _tool is not null && other == button;
    }

    // Once per session, off the UI thread when the image is frozen.
    private Task<BitmapSource> StartPixelating()
    {
        if (_pixelated is not null) return _pixelated;
        // For a picture, the scale is its pixels per DIP of the placed rect, not the snapshot's
        // scale.
        var (image, scale) = _picture is { } picture
            ? (picture, picture.PixelWidth / _placed.Width)
            : (_snapshot.Image, _scale);
        int cell = Mosaic.Cell(scale);
        // Frozen images can be read from another thread, so they are pixelated on the thread pool;
        // unfrozen ones are pixelated inline.
        return _pixelated = image.IsFrozen
            ? Task.Run(() => Mosaic.Pixelate(image, cell))
            : Task.FromResult(Mosaic.Pixelate(image, cell));
    }

    private void OnColorChecked(object sender, RoutedEventArgs e)
    {
        // The new colour applies to future annotations and to any open text box; committed
        // annotations keep theirs.
        var color = ((SolidColorBrush)((RadioButton)sender).Background).Color;
        _preferences.Color = color;
        if (_textBox is { } box) { box.Foreground = new SolidColorBrush(color); box.CaretBrush = new SolidColorBrush(color); }
    }

    private void OnSizeChecked(object sender, RoutedEventArgs e)
    {
        // The Tag is parsed with the invariant culture, so decimal separators do not depend on
        // locale.
        _preferences.Thickness = double.Parse((string)((RadioButton)sender).Tag, System.Globalization.CultureInfo.InvariantCulture);
        if (_textBox is { } box) box.FontSize = AnnotationRenderer.TextSize(_preferences.Thickness);
    }

    private void OnUndo(object sender, RoutedEventArgs e) => Undo();

    private void OnCopy(object sender, RoutedEventArgs e) => Finish(CaptureAction.Copy);
    private void OnSave(object sender, RoutedEventArgs e) => Finish(CaptureAction.Save);
    private void OnPin(object sender, RoutedEventArgs e) => Finish(CaptureAction.Pin);
    private void OnLink(object sender, RoutedEventArgs e) => Finish(CaptureAction.Link);

    // The send toggle opens the recipient picker beside the toolbar;
    // unchecking it closes the picker.
    private void OnSendChecked(object sender, RoutedEventArgs e)
    {
        // Without a host or a selected region, the toggle unchecks itself and no picker opens.
        if (_host is not { } host || !_editing)
        {
            SendButton.IsChecked = false;
            return;
        }
        CommitText();
        // The second argument is true when the host is not signed in.
        Picker.Open(host.Recipients, !host.SignedIn);
        PlacePicker();
    }

    private void OnSendUnchecked(object sender, RoutedEventArgs e)
    {
        if (!Picker.IsOpen) return;
        Picker.Close();
        Focus();
    }

    /// <summary>
    /// Unchecking raises OnSendUnchecked, which closes the picker.
    /// </summary>
    private void ClosePicker() => SendButton.IsChecked = false;

    // Below the toolbar with a 6 DIP gap, above it when there's no room
    // below, right-aligned with it and kept 8 DIPs inside the screen.
    private void PlacePicker()
    {
        if (!Picker.IsOpen) return;
        Picker.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var size = Picker.DesiredSize;
        var bar = new Rect(Canvas.GetLeft(Toolbar), Canvas.GetTop(Toolbar), Toolbar.DesiredSize.Width, Toolbar.DesiredSize.Height);
        const double gap = 6;
        // Below wins if it fits with 8 DIPs to spare, otherwise above if it stays 8 DIPs from the
        // top, otherwise whichever side has more room. For example, a toolbar spanning 860 to 900
        // with a 200-DIP picker on a 1080 surface gives below 906 + 208 = 1114, too far, so above
        // at 654.
        double below = bar.Bottom + gap, above = bar.Top - gap - size.Height;
        double y = below + size.Height + 8 <= _bounds.Height ? below : above >= 8 ? above
            : _bounds.Height - bar.Bottom > bar.Top ? below : above;
        // Math.Max keeps the upper bound at least 8, because Math.Clamp throws when min exceeds
        // max, as it would for a picker wider than the screen.
        Canvas.SetLeft(Picker, Math.Clamp(bar.Right - size.Width, 8, Math.Max(8, _bounds.Width - size.Width - 8)));
        Canvas.SetTop(Picker, Math.Clamp(y, 8, Math.Max(8, _bounds.Height - size.Height - 8)));
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => Finish(CaptureAction.Cancel);

    private void Undo()
    {
        // Undo also drops an open text box without committing it.
        CancelText();
        if (_items.Count > 0)
        {
            _items.RemoveAt(_items.Count - 1);
            RefreshItems();
        }
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (_textBox is not null) return; // the text box owns the keyboard
        if (Picker.IsOpen)
        {
            // The picker handles Escape first, and the toggle unchecks only if the picker actually
            // closed.
            if (e.Key == Key.Escape) { Picker.Escape(); if (!Picker.IsOpen) ClosePicker(); }
            else if (e.Key == Key.Enter) Picker.Submit();
            else return;
            e.Handled = true;
            return;
        }
        bool ctrl = Keyboard.Modifiers.HasFlag(ModifierKeys.Control);
        switch (e.Key)
        {
            case Key.Escape: Finish(CaptureAction.Cancel); break;
            // Enter copies only while editing; otherwise it falls to default and stays unhandled.
            case Key.Enter when _editing: Finish(CaptureAction.Copy); break;
            case Key.C when ctrl: Finish(CaptureAction.Copy); break;
            case Key.S when ctrl: Finish(CaptureAction.Save); break;
            case Key.Z when ctrl: Undo(); break;
            default: return;
        }
        e.Handled = true;
    }

    private void Finish(CaptureAction action)
    {
        // A finished overlay ignores further actions, such as a second keypress during closing.
        if (_finished) return;
        CommitText();

        if (action == CaptureAction.Cancel)
        {
            Complete();
            return;
        }
        // Until a region is chosen, only Cancel is meaningful.
        if (!_editing) return;

        // One render serves the clipboard and the chosen action.
        var image = _picture is { } picture
            ? CaptureExporter.RenderPicture(picture, _placed, _selection, _items)
            : CaptureExporter.Render(_snapshot.Image, _selection, _scale, _items);
        // Every action copies to the clipboard, but only Copy and SignIn depend on whether that
        // copy succeeded.
        bool copied = _host!.Copy(image);

        switch (action)
        {
            case CaptureAction.Copy:
                if (copied) Complete(image);
                else ShowStatus(Strings.Shot_CopyFailed);
                break;
            case CaptureAction.SignIn:
                if (copied) { Complete(image); _host.SignIn(); }
                else ShowStatus(Strings.Shot_CopyFailed);
                break;
            case CaptureAction.Save:
                // The overlay is passed to Save, and a failure keeps the overlay open with a
                // status.
                switch (_host.Save(image, this))
                {
                    case SaveOutcome.Saved: Complete(image); break;
                    case SaveOutcome.Failed: ShowStatus(Strings.Shot_SaveFailed); break;
                    // Cancelled: the dialog is the whole feedback.
                }
                break;
            case CaptureAction.Pin:
                // The pinned image's position is in desktop pixels, converted to DIPs with this
                // window's DPI.
                var rect = AppPixels();
                var dpi = VisualTreeHelper.GetDpi(this);
                // A picture is pinned at its selection's size in DIPs.
                var now = _picture is null
                    ? new Size(rect.Width / dpi.DpiScaleX, rect.Height / dpi.DpiScaleY) : _selection.Size;
                _host.Pin(image, new Point(rect.X / dpi.DpiScaleX, rect.Y / dpi.DpiScaleY), now);
                Complete(image);
                break;
            case CaptureAction.Link:
                _host.ShareLink(image);
                Complete(image);
                break;
            case CaptureAction.Send:
                _host.Send(image, _sendTo);
                Complete(image);
                break;
        }
    }

    // Closes, then hands the edited image back.
    private void Complete(BitmapSource image)
    {
        // The window closes before the edited image is handed over.
        Complete();
        _edited?.Invoke(image);
    }

    // Hands the picked rect, in desktop pixels, back and closes.
    private void ReportPick()
    {
        var pick = _pick;
        _pick = null;
        pick?.Invoke(AppPixels());
        Complete();
    }

    private Int32Rect AppPixels()
    {
        var origin = _snapshot.Bounds;
        // The selection is scaled to desktop pixels and offset by the monitor origin. For example,
        // (100, 50) DIPs at _appScale 1.5 on a monitor at X 1920 gives (2070, 75).
        var px = CaptureGeometry.ToPixels(_selection, _appScale, origin.Width, origin.Height);
        return new Int32Rect(origin.X + px.X, origin.Y + px.Y, px.Width, px.Height);
    }

    // However the window closes, a pending pick cancels and the sibling
    // overlays close with it.
    protected override void OnClosed(EventArgs e)
    {
        // The flag is set before anything else, so siblings closing in turn skip this window.
        _finished = true;
        base.OnClosed(e);
        var pick = _pick;
        _pick = null;
        // Null tells a waiting picker that nothing was picked.
        pick?.Invoke(null);
        // Each sibling's Complete marks it finished before closing, so its own OnClosed skips
        // every window already handled and the loop ends.
        foreach (var other in _group.Where(o => !o._finished)) other.Complete();
    }

    private void Complete()
    {
        // Marking this window finished before Close lets OnClosed and Finish see it as done.
        _finished = true;
        _statusTimer.Stop();
        Close();
    }
}
