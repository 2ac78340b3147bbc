/*
 * Shows a screen selection as two topmost, borderless, transparent windows: a click-through
 * outline window and a control window whose canvas holds eight resize handles and a move grip.
 * Pressing a handle or the grip records the current area and cursor position. Each captured mouse
 * move passes the cursor offset to Drag, which computes the new rectangle. Place then repositions
 * both windows and every handle, and AreaChanged reports the new area. Rectangles stay in physical
 * virtual-desktop pixels and are divided by the dpi scale only when set on the canvas.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Screenshot;

namespace MeldeRio.Windows.App.Recording;

/// <summary>所选区域的外框,以及调整和拖动它的手柄。</summary>
/// <remarks>
/// 边框与手柄各自是一块置顶窗口。两块窗口用 SetWindowPos 按虚拟桌面的物理像素摆放;
/// 窗口内各个手柄的位置则要除以 dpi 缩放,换成设备无关像素。
/// </remarks>
internal sealed class RecordingFrame
{
    /// <summary>拖到再小,区域的边长也不会小于这个尺寸。</summary>
    private const int MinSide = 16;

    /// <summary>边框线的粗细(设备无关像素)。</summary>
    private const double Line = 2;

    /// <summary>角与边中点的小方块边长。</summary>
    private const double HandleSize = 10;

    /// <summary>拖动整块区域的手柄尺寸(设备无关像素)。</summary>
    private const double GripWidth = 44, GripHeight = 18;

    /// <summary>GetSystemMetrics 的 SM_YVIRTUALSCREEN。</summary>
    private const int SmYVirtualScreen = 77;

    /// <summary>SetWindowPos 的 SWP_NOACTIVATE。</summary>
    private const uint SwpNoActivate = 0x0010;

    /// <summary>停止图标所用的符号字体。</summary>
    private const string SymbolFont = "Segoe Fluent Icons, Segoe MDL2 Assets";

    /// <summary>
    /// _outline shows only the border line, and _controls hosts _canvas with the handles and the
    /// grip.
    /// </summary>
    private readonly Window _outline, _controls;
    private readonly Canvas _canvas = new();
    /// <summary>
    /// Keyed by the edges each handle moves; Place looks up all eight keys, so the constructor must
    /// add every one before Place runs.
    /// </summary>
    private readonly Dictionary<FrameEdges, FrameworkElement> _handles = [];
    private readonly Border _grip;

    /// <summary>两块窗口都按同一个 dpi 换算,取横向那一份就够了。</summary>
    private double _scale;

    /// <summary>
    /// _dragging, _dragStart and _dragFrom are captured at mouse-down, so each move is computed
    /// from the drag's start rather than added to the last move, and truncation errors do not pile
    /// up.
    /// </summary>
    private Int32Rect _area;
    private FrameEdges _dragging;
    private Point _dragStart;
    private Int32Rect _dragFrom;

    /// <summary>框选被拖动、缩放时发生,参数是新区域;控制窗口随之重排。</summary>
    public event Action<Int32Rect>? AreaChanged;

    public RecordingFrame(Int32Rect area)
    {
        _area = area;
        var accent = (Brush)Application.Current.FindResource(ThemeKeys.Primary);

        // 边框窗口不占界面:鼠标穿透,也不进入嵌入面板的命中区域
        _outline = NewWindow(new Border { BorderBrush = accent, BorderThickness = new Thickness(Line) });
        _controls = NewWindow(_canvas);
        OverlayNative.MakeOverlay(OverlayNative.Handle(_outline), true, false);

        // 控制窗口必须能吃鼠标,否则在停止之前没有任何东西可点
        OverlayNative.MakeOverlay(OverlayNative.Handle(_controls), false, false);

        // Measured here first, and again each time the control window is placed.
        _scale = VisualTreeHelper.GetDpi(_controls).DpiScaleX;

        // Four corners, then four edge midpoints; each key joins the edges that handle moves, and
        // CursorFor turns it into a resize cursor.
        foreach (var edges in new[]
        {
            FrameEdges.Left | FrameEdges.Top,
            FrameEdges.Top | FrameEdges.Right,
            FrameEdges.Left | FrameEdges.Bottom,
            FrameEdges.Right | FrameEdges.Bottom,
            FrameEdges.Left,
            FrameEdges.Right,
            FrameEdges.Top,
            FrameEdges.Bottom,
        })
        {
            var handle = new Rectangle
            {
                Width = HandleSize,
                Height = HandleSize,
                Fill = Brushes.White,
                Stroke = accent,
                StrokeThickness = 1.5,
                Cursor = CursorFor(edges),
            };
            Hook(handle, edges);
            _handles[edges] = handle;
            _canvas.Children.Add(handle);
        }

        // The grip is hooked with FrameEdges.None, so dragging it moves the whole area without
        // resizing.
        _grip = new Border
        {
            Width = GripWidth,
            Height = GripHeight,
            CornerRadius = new CornerRadius(GripHeight / 2),
            Background = accent,
            Cursor = Cursors.SizeAll,
            Child = new TextBlock
            {
                Text = Glyphs.StopSquare,
                FontFamily = new FontFamily(SymbolFont),
                FontSize = 12,
                Foreground = Brushes.White,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            },
        };
        AutomationProperties.SetName(_grip, Strings.Rec_MoveArea);
        Hook(_grip, FrameEdges.None);
        _canvas.Children.Add(_grip);

        _outline.Show();
        _controls.Show();
        // NewWindow sets no size or position, so this first Place call gives both windows their
        // real bounds.
        Place();
    }

    /// <summary>当前框选区域,画面像素。</summary>
    public Int32Rect Area => _area;

    public void Close()
    {
        // Closes the control window first, then the outline.
        _controls.Close();
        _outline.Close();
    }

    /// <summary>
    /// 一次拖动的结果。<paramref name="edges"/> 的各边可以叠加;拉过对边时停在
    /// <see cref="MinSide"/> 处,不会翻转。整块被拖动就是 <see cref="FrameEdges.None"/>。
    /// </summary>
    public static Int32Rect Drag(Int32Rect from, FrameEdges edges, int dx, int dy)
    {
        // A whole-area move keeps the size and does no clamping, so the area can leave the
        // desktop.
        if (edges == FrameEdges.None) return new Int32Rect(from.X + dx, from.Y + dy, from.Width, from.Height);

        var left = from.X;
        var top = from.Y;
        var right = from.X + from.Width;
        var bottom = from.Y + from.Height;

        // Each moved side stops MinSide short of its opposite side, e.g. from (100,100,200,150)
        // with Left and dx 250: left+dx is 350, right−MinSide is 284, so left becomes 284 and the
        // width is 16.
        if (edges.HasFlag(FrameEdges.Left)) left = Math.Min(left + dx, right - MinSide);
        if (edges.HasFlag(FrameEdges.Right)) right = Math.Max(right + dx, left + MinSide);
        if (edges.HasFlag(FrameEdges.Top)) top = Math.Min(top + dy, bottom - MinSide);
        if (edges.HasFlag(FrameEdges.Bottom)) bottom = Math.Max(bottom + dy, top + MinSide);

        // Any moved side leaves that dimension at least MinSide; an unmoved dimension keeps its
        // original size.
        return new Int32Rect(left, top, right - left, bottom - top);
    }

    private static Window NewWindow(UIElement content) => new()
    {
        WindowStyle = WindowStyle.None,
        AllowsTransparency = true,
        Background = Brushes.Transparent,
        ResizeMode = ResizeMode.NoResize,
        ShowInTaskbar = false,
        ShowActivated = false,
        Topmost = true,
        Content = content,
    };

    /// <summary>
    /// Left|Top and Right|Bottom use the NW–SE cursor, and the other two corners fall through to
    /// NE–SW.
    /// </summary>
    private static Cursor CursorFor(FrameEdges edges) => edges switch
    {
        FrameEdges.Left or FrameEdges.Right => Cursors.SizeWE,
        FrameEdges.Top or FrameEdges.Bottom => Cursors.SizeNS,
        FrameEdges.Left | FrameEdges.Top or FrameEdges.Right | FrameEdges.Bottom => Cursors.SizeNWSE,
        _ => Cursors.SizeNESW,
    };

    private void Hook(FrameworkElement element, FrameEdges edges)
    {
        element.MouseLeftButtonDown += (_, e) =>
        {
            _dragging = edges;
            _dragFrom = _area;
            // The press is marked handled only if the cursor was read and capture succeeded;
            // without capture, MouseMove ignores the drag.
            e.Handled = OverlayNative.TryGetCursor(out _dragStart) && element.CaptureMouse();
        };
        element.MouseMove += (_, _) =>
        {
            if (!element.IsMouseCaptured || !OverlayNative.TryGetCursor(out var point)) return;

            // The offset is truncated to whole pixels before Drag clamps it.
            var area = Drag(_dragFrom, _dragging, (int)(point.X - _dragStart.X), (int)(point.Y - _dragStart.Y));
            // Moves that round to no change, or that stay clamped at MinSide, skip relayout and
            // raise no event.
            if (area == _area) return;

            _area = area;
            Place();
            AreaChanged?.Invoke(area);
        };
        // Releasing capture ends the drag, and _dragging keeps its value until the next press.
        element.MouseLeftButtonUp += (_, _) => element.ReleaseMouseCapture();
    }

    /// <summary>按当前<see cref="_area"/> 摆放外框、拖动手柄和各个缩放手柄。</summary>
    private void Place()
    {
        // left and top are the control window's origin; Put converts physical pixels to canvas
        // units relative to it, so both must be assigned before the first Put.
        int left, top;
        int Px(double dip) => (int)Math.Round(dip * _scale);
        void Put(FrameworkElement element, int x, int y)
        {
            Canvas.SetLeft(element, (x - left) / _scale);
            Canvas.SetTop(element, (y - top) / _scale);
        }

        // DIP sizes become physical pixels at the current scale; at 1.5, margin is 3, handle is 15
        // and gripHeight is 27.
        var margin = Px(Line);
        var handle = Px(HandleSize);
        var gripHeight = Px(GripHeight);
        var area = _area;

        // The outline window reaches margin past each side, so the border line is drawn outside
        // the selected pixels.
        SetBounds(_outline, area.X - margin, area.Y - margin, area.Width + 2 * margin, area.Height + 2 * margin);

        // 拖动手柄贴在框外:上方放得下就放在上方,否则放到下方
        var above = area.Y - margin - gripHeight >= NativeMethods.GetSystemMetrics(SmYVirtualScreen);

        // 控制窗口绕框留出手柄的位置,放拖动手柄的那一侧再多留出它的高度
        var spaceSide = margin + handle;
        // At scale 1.5 with the grip above, spaceTop is 3+max(15,27)=30, spaceBottom is 18 and
        // spaceSide is 18.
        var spaceTop = margin + (above ? Math.Max(handle, gripHeight) : handle);
        var spaceBottom = margin + (above ? handle : Math.Max(handle, gripHeight));
        left = area.X - spaceSide;
        top = area.Y - spaceTop;
        var right = area.X + area.Width;
        var bottom = area.Y + area.Height;
        SetBounds(_controls, left, top, area.Width + 2 * spaceSide, area.Height + spaceTop + spaceBottom);
        // The scale is read again after the move because the window may now have a different dpi;
        // Put uses the new value, while the pixel sizes above were computed with the old one.
        _scale = VisualTreeHelper.GetDpi(_controls).DpiScaleX;

        // l and t put the left and top handles fully outside the outline, and cx and cy centre the
        // midpoint handles using integer division.
        var l = area.X - margin - handle;
        var t = area.Y - margin - handle;
        var cx = area.X + area.Width / 2 - handle / 2;
        var cy = area.Y + area.Height / 2 - handle / 2;
        Put(_handles[FrameEdges.Left | FrameEdges.Top], l, t);
        Put(_handles[FrameEdges.Top | FrameEdges.Right], right + margin, t);
        Put(_handles[FrameEdges.Left | FrameEdges.Bottom], l, bottom + margin);
        Put(_handles[FrameEdges.Right | FrameEdges.Bottom], right + margin, bottom + margin);
        Put(_handles[FrameEdges.Left], l, cy);
        Put(_handles[FrameEdges.Right], right + margin, cy);
        Put(_handles[FrameEdges.Top], cx, t);
        Put(_handles[FrameEdges.Bottom], cx, bottom + margin);

        // 拖动手柄那一侧的边中点手柄会与它重叠,收起
        _handles[FrameEdges.Top].Visibility = above ? Visibility.Collapsed : Visibility.Visible;
        // Only the midpoint on the grip's side is hidden, because the grip covers it.
        _handles[FrameEdges.Bottom].Visibility = above ? Visibility.Visible : Visibility.Collapsed;

        // The grip is centred horizontally; above, its bottom meets the outline's top, and
        // otherwise it sits just under the outline.
        Put(_grip, area.X + area.Width / 2 - Px(GripWidth) / 2, above ? area.Y - margin - gripHeight : bottom + margin);
    }

    /// <summary>
    /// SWP_NOACTIVATE leaves focus where it is, and HwndTopmost reasserts topmost order on every
    /// placement.
    /// </summary>
    private static void SetBounds(Window window, int x, int y, int width, int height) =>
        NativeMethods.SetWindowPos(OverlayNative.Handle(window), NativeMethods.HwndTopmost, x, y, width, height,
            SwpNoActivate);
}
