using System.Drawing;
using System.Linq;
using System.Windows;

namespace MeldeRio.Windows.App.Screenshot
{
    sealed record ScreenSnapshot(System.Windows.Media.Imaging.BitmapSource Image, System.Windows.Int32Rect Bounds);

    /// <summary>One capture rectangle, kept in both coordinate spaces it has to be true to.</summary>
    /// <remarks>
    /// The two differ only on a scaled display, and on such a display the DIP rectangle maps onto a
    /// fractional region of the backing bitmap, so a whole pixel of it is blended with what it covers.
    /// They are computed once, when the rectangle is fixed, and carried on together from then on, so
    /// the stroke cannot be made of a colour that was never sampled and the file cannot be one pixel
    /// thinner than the screen shows.
    /// </remarks>
    readonly record struct CaptureArea(Rectangle App, Rectangle Real);
}
