/*
 * A text box for typing PDF text annotations that hides the native caret and draws its own in
 * OnRender. The box also underlines an active IME composition. A timer blinks the caret only while
 * the control is loaded. Selection, text and composition events force a redraw, so the caret and
 * underline follow the input.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;

namespace MeldeRio.Windows.App.Office;

internal sealed class PdfDrawTextBox : TextBox
{
    private readonly DispatcherTimer _blink = new() { Interval = TimeSpan.FromMilliseconds(500) };
    private bool _caretVisible = true;
    private int _compositionStart;
    private int _compositionLength;
    internal bool HasComposition => _compositionLength > 0;

    internal PdfDrawTextBox()
    {
        CaretBrush = Brushes.Transparent;
        _blink.Tick += (_, _) =>
        {
            // When Motion is disabled the expression stays true, so the caret is drawn steadily
            // instead of blinking.
            _caretVisible = !Motion.Enabled || !_caretVisible;
            InvalidateVisual();
        };
        Loaded += (_, _) => _blink.Start();
        Unloaded += (_, _) => _blink.Stop();
        // Any edit or caret move shows the caret at once, so it never disappears mid-typing.
        SelectionChanged += (_, _) => { _caretVisible = true; InvalidateVisual(); };
        TextChanged += (_, _) => { _caretVisible = true; InvalidateVisual(); };
        System.Windows.Input.TextCompositionManager.AddPreviewTextInputStartHandler(this, (_, e) =>
        {
            // The composition is assumed to start at the caret. Its length is updated as the IME
            // changes the text.
            _compositionStart = CaretIndex;
            _compositionLength = e.TextComposition.CompositionText.Length;
            InvalidateVisual();
        });
        System.Windows.Input.TextCompositionManager.AddPreviewTextInputUpdateHandler(this, (_, e) =>
        {
            _compositionLength = e.TextComposition.CompositionText.Length;
            InvalidateVisual();
        });
        // The final text input ends the composition, so the underline is cleared.
        PreviewTextInput += (_, _) => { _compositionLength = 0; InvalidateVisual(); };
    }

    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
        // The caret is hidden while text is selected. Its height scales with the font: at FontSize
        // 15 it is 18 units tall.
        if (_caretVisible && SelectionLength == 0)
        {
            var caret = GetRectFromCharacterIndex(CaretIndex);
            if (!caret.IsEmpty)
            {
                dc.DrawRectangle(new SolidColorBrush(Color.FromRgb(11, 28, 49)), null,
                    new Rect(caret.X, caret.Y, 1.5, 18 * FontSize / 15));
            }
        }
        if (_compositionLength > 0)
        {
            // Both ends are clamped to the text length, so a stale composition range cannot
            // request an index past the end.
            var start = GetRectFromCharacterIndex(Math.Min(_compositionStart, Text.Length));
            var end = GetRectFromCharacterIndex(Math.Min(_compositionStart + _compositionLength, Text.Length));
            if (!start.IsEmpty && !end.IsEmpty)
                dc.DrawLine(new Pen(Foreground, 2), new Point(start.Left, start.Bottom), new Point(end.Left, end.Bottom));
        }
    }
}
