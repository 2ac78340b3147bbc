/*
 * Shows clipboard entries as a card beside a given cursor point, animating a small round drop into
 * the full card and back. Open fills the list, measures the card, picks the side of the cursor
 * where the card fits in the working area, positions the window, and starts a per-frame loop.
 * OnFrame moves Pop → Grow → Open, and after Dismiss moves Shrink → Vanish, ending in Cancel. When
 * the card is open, clicking a row dismisses it and raises Picked, while pressing and dragging a
 * row starts a text drag-and-drop instead. Esc is registered as a hotkey while the card is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Screenshot;
using WinForms = System.Windows.Forms;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class QuickPasteWindow : Window
{
    /// <summary>
    /// Pop, Grow and Open count as open; Shrink and Vanish run after Dismiss and end in Cancel,
    /// which returns to Hidden.
    /// </summary>
    enum Phase
    {
        Hidden, Pop, Grow, Open, Shrink, Vanish
    }

    const double CardWidth = 300;
    const double CardRadius = 16;
    const double DropRadius = 12;
    /// <summary>
    /// Margin around the card inside the window, so the drop and blob can sit outside the card's
    /// rectangle; Room equals the drop's diameter.
    /// </summary>
    const double Room = 24;
    const double Gap = 6;              // distance between the cursor and the card's edge
    const double PopSeconds = 0.16;
    const double GrowSeconds = 0.34;
    const double ShrinkSeconds = 0.18;
    const double VanishSeconds = 0.14;
    const uint VkEscape = 0x1B;

    /// <summary>
    /// Phase progress is measured in elapsed seconds from this clock, not in frames.
    /// </summary>
    readonly System.Diagnostics.Stopwatch _clock = System.Diagnostics.Stopwatch.StartNew();
    HotkeyListener? _escape;
    Phase _phase;
    TimeSpan _phaseStart;
    bool _subscribed;
    double _cardHeight;

    // Where the pill sits inside the window, and which way it grows.
    Point _drop;
    /// <summary>
    /// True when the card opens to the right of, or below, the cursor.
    /// </summary>
    bool _right, _down;

    // drag -> transfer
    DragGhostWindow? _dragGhost;
    /// <summary>
    /// Row armed for a drag by a left press; cleared on click, when a drag starts, or when drag
    /// conditions fail.
    /// </summary>
    QuickPasteRow? _pressedRow;
    Point _pressPoint;

    public event Action<ClipboardEntry>? Picked;

    public bool IsOpen => _phase is Phase.Pop or Phase.Grow or Phase.Open;

    public QuickPasteWindow()
    {
        InitializeComponent();
        // The card stays at (Room, Room) inside the window; only the window moves.
        Canvas.SetLeft(Card, Room);
        Canvas.SetTop(Card, Room);
        SourceInitialized += (_, _) => OverlayNative.MakeOverlay(new WindowInteropHelper(this).Handle,
            clickThrough: false, activatable: false);
    }

    public void Open(IReadOnlyList<ClipboardEntry> items, Point cursor)
    {
        // Resets any running animation and hides the window, so every Open starts from Hidden.
        Cancel();

        List.ItemsSource = items.Select(e => new QuickPasteRow(e, IslandWindow.CollapseWhitespace(e.Text ?? ""))).ToList();
        Scroller.Visibility = items.Count > 0 ? Visibility.Visible : Visibility.Collapsed;
        Empty.Visibility = items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        Empty.Text = Strings.QuickPaste_Empty;
        Scroller.ScrollToTop();

        var nativeHandle = OverlayNative.Handle(this);
        // Device pixels per DIP, floored at 0.5, or 1 when the window has no presentation source
        // yet; the cursor arrives in device pixels and is divided by this.
        var scale = PresentationSource.FromVisual(this)?.CompositionTarget is { } target
            ? Math.Max(0.5, target.TransformToDevice.M11)
            : 1;

        // The height of the card is the height of the content, rounded up; the width is fixed.
        Card.Height = double.NaN;
        // The height was reset to auto so Measure reports the content's natural height, not the
        // last fixed one; e.g. 183.4 becomes 184.
        Card.Measure(new Size(CardWidth, double.PositiveInfinity));
        _cardHeight = Math.Ceiling(Card.DesiredSize.Height);
        Card.Height = _cardHeight;

        Width = CardWidth + 2 * Room;
        Height = _cardHeight + 2 * Room;

        // The screen is looked up with the device-pixel cursor; its working area bounds the
        // placement below.
        var cursorScreen = WinForms.Screen.FromPoint(new System.Drawing.Point((int)cursor.X, (int)cursor.Y))
            .WorkingArea;
        var cursorDip = new Point(cursor.X / scale, cursor.Y / scale);

        // Example: cursor X 1700 DIP, working right 1920: 1700 + 6 + 300 = 2006 > 1920, so the
        // card opens to the left.
        _right = cursorDip.X + Gap + CardWidth <= cursorScreen.Right / scale;
        _down = cursorDip.Y + Gap + _cardHeight <= cursorScreen.Bottom / scale;

        // Cursor offset from the window's corner: with _right the card's left edge is Gap right of
        // the cursor (24 − 6 = 18); otherwise its right edge is Gap left of it (24 + 300 + 6 =
        // 330).
        var inset = new Point(_right ? Room - Gap : Room + CardWidth + Gap,
                              _down ? Room - Gap : Room + _cardHeight + Gap);
        var left = cursorDip.X - inset.X;
        // Top is clamped so the card itself stays within the working area vertically; only the
        // Room margin may overhang.
        var top = Math.Max(cursorScreen.Top / scale - Room,
                           Math.Min(cursorDip.Y - inset.Y, cursorScreen.Bottom / scale - Height + Room));

        Left = left;
        Top = top;
        // Cursor position inside the window; when top was clamped this differs from the inset, so
        // the drop still sits at the cursor.
        _drop = new Point(cursorDip.X - left, cursorDip.Y - top);

        // Rows must receive the mouse while open; Dismiss turns click-through back on for the
        // closing animation.
        OverlayNative.SetClickThrough(nativeHandle, false);
        Enter(Phase.Pop);
        // Drawing the drop at radius 0 before Show keeps the first visible frame from showing a
        // leftover blob.
        DrawDrop(0);
        Show();
        Subscribe();

        // Esc dismisses the card; the key is taken only once the window is shown.
        _escape ??= CreateEscape();
        _escape.TryRegister(new HotkeySpec(0, VkEscape));
    }

    public bool ContainsCursor()
    {
        // False when hidden or the cursor can't be read; the test rectangle is the card's corners
        // in screen coordinates.
        if (!IsVisible || !OverlayNative.TryGetCursor(out var cursor)) return false;

        var topLeft = Card.PointToScreen(new Point(0, 0));
        var bottomRight = Card.PointToScreen(new Point(Card.ActualWidth, Card.ActualHeight));
        return new Rect(topLeft, bottomRight).Contains(cursor);
    }

    public void Dismiss()
    {
        // Only open phases react, so repeated calls during Shrink or Vanish are ignored.
        if (!IsOpen) return;
        _escape?.Unregister();
        OverlayNative.SetClickThrough(OverlayNative.Handle(this), true);
        Enter(Phase.Shrink);
        Subscribe();
    }

    public void Cancel()
    {
        // Esc is released even if the window is already hidden.
        _escape?.Unregister();
        if (_phase == Phase.Hidden) return;
        _phase = Phase.Hidden;
        Unsubscribe();
        Hide();
    }

    protected override void OnClosed(EventArgs e)
    {
        Unsubscribe();
        _escape?.Dispose();
        base.OnClosed(e);
    }

    HotkeyListener CreateEscape()
    {
        var listener = new HotkeyListener();
        listener.Pressed += Dismiss;
        return listener;
    }

    // ---- row -> click -> paste; row -> press and drag -> transfer -----------------------------------------------

    void OnRowClick(object sender, MouseButtonEventArgs e)
    {
        // A completed click disarms the drag.
        _pressedRow = null;
        if (!IsOpen) return;
        if (sender is FrameworkElement { Tag: QuickPasteRow row })
        {
            // The card starts closing before Picked handlers run.
            Dismiss();
            Picked?.Invoke(row.Entry);
        }
    }

    void OnRowDown(object sender, MouseButtonEventArgs e)
    {
        if (sender is FrameworkElement { Tag: QuickPasteRow row })
        {
            _pressedRow = row;
            _pressPoint = e.GetPosition(this);
        }
    }

    void OnRowMove(object sender, MouseEventArgs e)
    {
        var moved = e.GetPosition(this) - _pressPoint;
        // Drag starts once the pointer moves past the system drag distance on either axis.
        if (Math.Abs(moved.X) >= SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs(moved.Y) >= SystemParameters.MinimumVerticalDragDistance)
        {
            TryStartDrag(sender, e);
        }
    }

    /// <summary>
    /// Leaving the row with the button held starts the drag at once, whatever the distance.
    /// </summary>
    void OnRowLeave(object sender, MouseEventArgs e) => TryStartDrag(sender, e);

    void TryStartDrag(object sender, MouseEventArgs e)
    {
        var row = _pressedRow;
        // A drag needs an armed row, an open card and the left button still down; otherwise the
        // armed row is dropped.
        if (row == null || !IsOpen || e.LeftButton != MouseButtonState.Pressed)
        {
            _pressedRow = null;
            return;
        }

        _pressedRow = null;

        // Always dragged as text.
        var data = ClipboardTransfer.CreateDragData(row.Entry with { Kind = ClipboardKind.Text }, TimeProvider.System);
        if (data == null) return;

        // Hidden at once, with no shrink animation, before the blocking drag loop.
        Cancel();

        var source = (DependencyObject)sender;
        _dragGhost ??= new DragGhostWindow();
        _dragGhost.Begin(Icons.Get(Icons.Name.TextAlignLeft), row.Preview);

        // Forwards drag feedback to the ghost while dragging.
        GiveFeedbackEventHandler feedback = (_, args) => _dragGhost.Feedback(args);
        DragDrop.AddGiveFeedbackHandler(source, feedback);
        try
        {
            // Blocks until the drop completes or is cancelled; only Copy is offered.
            DragDrop.DoDragDrop(source, data, DragDropEffects.Copy);
        }
        catch (COMException)
        {
            // The drag could not start; nothing else to do.
        }
        finally
        {
            // Runs even when the drag failed to start, so the handler and ghost never outlive the
            // drag.
            DragDrop.RemoveGiveFeedbackHandler(source, feedback);
            _dragGhost.End();
        }
    }

    // ---- the animation itself ----------------------------------------------------------------

    void Enter(Phase phase)
    {
        _phase = phase;
        _phaseStart = _clock.Elapsed;
    }

    void Subscribe()
    {
        // Keeps OnFrame from being attached twice.
        if (_subscribed) return;
        _subscribed = true;
        CompositionTarget.Rendering += OnFrame;
    }

    void Unsubscribe()
    {
        if (!_subscribed) return;
        _subscribed = false;
        CompositionTarget.Rendering -= OnFrame;
    }

    void OnFrame(object? sender, EventArgs e)
    {
        var t = (_clock.Elapsed - _phaseStart).TotalSeconds;

        switch (_phase)
        {
            case Phase.Pop:
                // The drop radius grows to DropRadius with a slight overshoot from EaseOutBack.
                var pop = Math.Min(1, t / PopSeconds);
                DrawDrop(DropRadius * EaseOutBack(pop));
                if (pop >= 1) Enter(Phase.Grow);
                break;

            case Phase.Grow:
                var grow = Math.Min(1, t / GrowSeconds);
                // Smooth(grow/0.85) reaches 1 at grow 0.85; the sine bump runs from grow 0.55 to 1
                // and peaks at 0.035 around grow 0.775, so the width overshoots a little, then
                // settles.
                var s = Smooth(grow / 0.85) + 0.035 * Math.Sin(Math.PI * Math.Clamp((grow - 0.55) / 0.45, 0, 1));
                // Height starts rising only after grow 0.12; rounding follows grow directly.
                Morph(spread: s, rise: Smooth((grow - 0.12) / 0.88), round: Smooth(grow));
                // The content fades in while the container grows.
                Card.Opacity = Smooth((grow - 0.45) / 0.55);
                // The final frame is drawn at exact end values and the loop stops, since Open
                // needs no per-frame work.
                if (grow >= 1)
                {
                    Morph(1, 1, 1);
                    Card.Opacity = 1;
                    Enter(Phase.Open);
                    Unsubscribe();
                }
                break;

            case Phase.Shrink:
                var shrink = Math.Min(1, t / ShrinkSeconds);
                // All three morph inputs shrink together.
                var eased = 1 - Smooth(shrink);
                Morph(eased, eased, eased);
                // Content fades over the first half; e.g. shrink 0.25 gives Smooth(0.5) = 0.5, so
                // opacity 0.5.
                Card.Opacity = 1 - Smooth(shrink / 0.5);
                if (shrink >= 1) Enter(Phase.Vanish);
                break;

            case Phase.Vanish:
                var vanish = Math.Min(1, t / VanishSeconds);
                DrawDrop(DropRadius * (1 - Smooth(vanish)));
                // After the drop reaches radius 0, Cancel hides the window and stops the loop.
                if (vanish >= 1) Cancel();
                break;

            default:
                // Hidden and Open need no frames.
                Unsubscribe();
                break;
        }
    }

    // ---- geometry ----------------------------------------------------------------

    void DrawDrop(double radius)
    {
        // A negative radius is treated as 0.
        radius = Math.Max(0, radius);
        DrawBlob(new Rect(_drop.X - radius, _drop.Y - radius, 2 * radius, 2 * radius), radius);
        // Before the drop grows there's no content at all — hiding the card.
        Card.Opacity = 0;
    }

    // Grows the blob from the drop towards the card's place.
    void Morph(double spread, double rise, double round)
    {
        // Sizes go from Room (the drop's diameter) to the card's size.
        var width = Lerp(Room, CardWidth, spread);
        var height = Lerp(Room, _cardHeight, rise);
        // The anchored edge moves from the drop's side nearest the card to the card's edge; the
        // rectangle then extends right or left, down or up from it.
        var x = _right ? Lerp(_drop.X - DropRadius, Room, spread) : Lerp(_drop.X + DropRadius, Room + CardWidth, spread);
        var y = _down ? Lerp(_drop.Y - DropRadius, Room, rise) : Lerp(_drop.Y + DropRadius, Room + _cardHeight, rise);

        var rect = new Rect(_right ? x : x - width, _down ? y : y - height, Math.Max(0, width), Math.Max(0, height));
        // Corner radius goes from 12 to 16.
        DrawBlob(rect, Lerp(DropRadius, CardRadius, round));
    }

    void DrawBlob(Rect rect, double radius)
    {
        // Capped at half the shorter side; e.g. a 24×10 rectangle gets radius 5.
        radius = Math.Min(radius, Math.Min(rect.Width, rect.Height) / 2);
        // The clip below uses the same rectangle shifted by −Room, because the card sits at (Room,
        // Room) on the canvas.
        Blob.Width = rect.Width;
        Blob.Height = rect.Height;
        Blob.CornerRadius = new CornerRadius(radius);
        Canvas.SetLeft(Blob, rect.X);
        Canvas.SetTop(Blob, rect.Y);

        // The content is clipped to the same outline — so that it doesn't poke out past the edge before the container has dilated to it.
        Card.Clip = new RectangleGeometry(new Rect(rect.X - Room, rect.Y - Room, rect.Width, rect.Height),
            radius, radius);
    }

    /// <summary>
    /// Not clamped: k above 1 extrapolates, which the spread overshoot relies on.
    /// </summary>
    static double Lerp(double from, double to, double k) => from + (to - from) * k;

    /// <summary>
    /// Smoothstep with clamping, so shifted inputs like (grow − 0.45)/0.55 stay 0 until grow
    /// reaches 0.45.
    /// </summary>
    static double Smooth(double t)
    {
        t = Math.Clamp(t, 0, 1);
        return t * t * (3 - 2 * t);
    }

    /// <summary>
    /// Gives 0 at t = 0 and 1 at t = 1, exceeding 1 in between; e.g. t = 0.8: shoot = −0.2, 1 −
    /// 0.0256 + 0.088 = 1.0624.
    /// </summary>
    static double EaseOutBack(double t)
    {
        t = Math.Clamp(t, 0, 1);
        var shoot = t - 1;
        return 1 + 3.2 * shoot * shoot * shoot + 2.2 * shoot * shoot;
    }
}
