using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using Brush = System.Windows.Media.Brush;
using Brushes = System.Windows.Media.Brushes;
using Color = System.Windows.Media.Color;
using Cursor = System.Windows.Input.Cursor;
using Cursors = System.Windows.Input.Cursors;
using Pen = System.Windows.Media.Pen;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace MeldeRio.Windows.App.Island;

/// <summary>The zoom cursors: a magnifier ring with a plus sign, or without — one bitmap each.</summary>
static class ZoomCursors
{
    /// <summary>
    /// The cursor format stores width and height in one byte each, so this size must stay at 255 or
    /// below.
    /// </summary>
    private const int Size = 32;

    public static Cursor In { get; } = Make(plus: true);

    public static Cursor Out { get; } = Make(plus: false);

    /// <summary>Builds the cursor from a drawn bitmap; falls back to the hand cursor when it cannot be loaded.</summary>
    private static Cursor Make(bool plus)
    {
        try
        {
            // The hot spot at 12 sits on the ring's centre, so the lens is where a click lands.
            return new Cursor(new MemoryStream(CurFile(Draw(plus), hotSpot: 12)));
        }
        catch (Exception ex) when (ex is ArgumentException or IOException or NotSupportedException or COMException)
        {
            return Cursors.Hand;
        }
    }

    /// <summary>Draws the magnifier as 32×32 BGRA pixels: a white outline under a black ring, handle and sign.</summary>
    private static byte[] Draw(bool plus)
    {
        static Pen Round(Brush brush, double width) =>
            new(brush, width) { StartLineCap = PenLineCap.Round, EndLineCap = PenLineCap.Round };

        var visual = new DrawingVisual();
        using (var dc = visual.RenderOpen())
        {
            var ring = new EllipseGeometry(new Point(12, 12), 8, 8);
            var handle = new LineGeometry(new Point(18, 18), new Point(27, 27));
            var sign = new GeometryGroup();
            sign.Children.Add(new LineGeometry(new Point(8, 12), new Point(16, 12)));
            if (plus)
            {
                sign.Children.Add(new LineGeometry(new Point(12, 8), new Point(12, 16)));
            }
            // White outlines go down first and wider, so the black strokes on top keep a light
            // halo on dark backgrounds.
            dc.DrawGeometry(null, Round(Brushes.White, 4.5), ring);
            dc.DrawGeometry(null, Round(Brushes.White, 6), handle);
            // A faint translucent fill makes the lens visible without hiding what is under it.
            dc.DrawGeometry(new SolidColorBrush(Color.FromArgb(64, 255, 255, 255)), Round(Brushes.Black, 2), ring);
            dc.DrawGeometry(null, Round(Brushes.Black, 3.5), handle);
            dc.DrawGeometry(null, Round(Brushes.Black, 2), sign);
        }

        var bitmap = new RenderTargetBitmap(Size, Size, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        var pixels = new byte[Size * Size * 4];
        // Cursor files take straight BGRA, while RenderTargetBitmap only renders premultiplied
        // Pbgra32, so the pixels are converted before copying.
        new FormatConvertedBitmap(bitmap, PixelFormats.Bgra32, null, 0).CopyPixels(pixels, Size * 4, 0);
        return pixels;
    }

    /// <summary>Wraps the pixels in a single-image .cur file with the given hot spot.</summary>
    private static byte[] CurFile(byte[] bgra, short hotSpot)
    {
        // One mask bit per pixel: 32 × 32 / 8 = 128 bytes, with 32-pixel rows already a multiple
        // of four bytes.
        const int maskLength = Size * Size / 8;
        using var stream = new MemoryStream();
        using var writer = new BinaryWriter(stream);
        // Directory header: reserved, type 2 (cursor), one image.
        writer.Write((short)0);
        writer.Write((short)2);
        writer.Write((short)1);
        // Directory entry: size, no palette, hot spot, data length and offset.
        writer.Write((byte)Size);
        writer.Write((byte)Size);
        writer.Write((short)0);
        writer.Write(hotSpot);
        writer.Write(hotSpot);
        // Image data length is the 40-byte header, 4096 colour bytes and a 128-byte AND mask, so
        // 4264 for a 32×32 cursor.
        writer.Write(40 + bgra.Length + maskLength);
        // The image data starts right after the 6-byte directory header and the one 16-byte entry,
        // at offset 22.
        writer.Write(22);
        // Bitmap header: the height counts the colour and mask halves together.
        writer.Write(40);
        writer.Write(Size);
        writer.Write(Size * 2);
        writer.Write((short)1);
        writer.Write((short)32);
        writer.Write(0);
        writer.Write(bgra.Length + maskLength);
        writer.Write(new byte[16]);
        // Rows are stored bottom-up.
        for (int row = Size - 1; row >= 0; row--)
        {
            writer.Write(bgra, row * Size * 4, Size * 4);
        }
        // An all-zero AND mask leaves the alpha channel alone to decide which pixels show.
        writer.Write(new byte[maskLength]);
        writer.Flush();
        return stream.ToArray();
    }
}

/// <summary>An enlarged photo on a card over a dimmed backdrop that covers the island's screen.</summary>
internal sealed partial class PhotoZoomWindow
{
    /// <summary>Widest the photo may be shown.</summary>
    private const double MaxPhotoW = 900;

    /// <summary>Free space kept on each side of the card.</summary>
    private const double ScreenMargin = 24;

    /// <summary>The card's horizontal padding around the photo.</summary>
    private const double CardPadW = 24;

    /// <summary>The card's chrome above and below the photo: header and padding.</summary>
    private const double CardChromeH = 66;

    /// <summary>Ease for the card's opening motion.</summary>
    private static readonly CubicBezierEase CardEase = new(0.2, 0.8, 0.2, 1);

    private readonly Size _picture;
    private readonly double _islandHeight;
    private bool _closing;

    public PhotoZoomWindow(Window island, ImageSource photo, string title, string meta, string label, double islandHeight)
    {
        InitializeComponent();
        Owner = island;
        Title = label;
        // The source's Width and Height are in device-independent units, which is what Fit
        // compares against.
        _picture = new Size(photo.Width, photo.Height);
        _islandHeight = islandHeight;
        Photo.Source = photo;
        TitleText.Text = title;
        MetaText.Text = meta;
        Loaded += (_, _) =>
        {
            // Taking focus is what lets losing it later close the window.
            Activate();
            Backdrop.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 250));
            Card.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 350, CardEase));
            CardMove.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, Motion.FromTo(-14, 0, 350, CardEase));
            CardScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, Motion.FromTo(0.96, 1, 350, CardEase));
            CardScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, Motion.FromTo(0.96, 1, 350, CardEase));
        };
        AutomationProperties.SetName(this, label);
        AutomationProperties.SetName(Photo, label);
        AutomationProperties.SetName(CloseButton, Strings.Photo_ZoomClose);
        CloseButton.ToolTip = Strings.Photo_ZoomCloseTip;
        Backdrop.Cursor = ZoomCursors.Out;
        SourceInitialized += (_, _) =>
        {
            var overlay = new WindowInteropHelper(this).Handle;
            // The window takes focus, so losing it closes the zoom, and its backdrop takes the
            // click that closes it.
            OverlayNative.MakeOverlay(overlay, clickThrough: false, activatable: true);
            // Sizing to the island's screen here, before the first layout, gives FitPhoto the real
            // screen size.
            OverlayNative.CoverScreenOf(overlay, new WindowInteropHelper(island).Handle);
        };
        // The photo is fitted whenever the window's size changes, including the initial sizing to
        // cover the screen.
        SizeChanged += (_, _) => FitPhoto();
        PreviewKeyDown += (_, e) =>
        {
            // Marked handled so Escape does not also reach the focused close button or other
            // handlers.
            if (e.Key == Key.Escape) { e.Handled = true; CloseOnce(); }
        };
        Deactivated += (_, _) => CloseOnce();
        // Setting the flag here as well means a Deactivated arriving during a close from elsewhere
        // does not call Close again.
        Closing += (_, _) => _closing = true;
    }

    /// <summary>The photo's shown size: at most twice the island's height and <see cref="MaxPhotoW"/> wide, and the whole card inside the screen's margins.</summary>
    internal static Size Fit(Size picture, double islandHeight, Size screen)
    {
        // On a 1080-high screen with a 300-high island this is min(600, 1080 − 66 − 48) = 600.
        double maxHeight = Math.Min(2 * islandHeight, screen.Height - CardChromeH - 2 * ScreenMargin);
        double maxWidth = Math.Min(MaxPhotoW, screen.Width - CardPadW - 2 * ScreenMargin);
        // The smaller ratio keeps the aspect; clamping at zero stops a screen narrower than the
        // margins from producing a negative size.
        double scale = Math.Max(0, Math.Min(maxWidth / picture.Width, maxHeight / picture.Height));
        return new Size(picture.Width * scale, picture.Height * scale);
    }

    /// <summary>Any way off — backdrop, close button, Escape, losing focus; a second call is a no-op.</summary>
    public void CloseOnce()
    {
        // Deactivated fires while the window closes after a button or Escape close, so a second
        // call must return early.
        if (_closing) { return; }
        _closing = true;
        Close();
    }

    private void FitPhoto()
    {
        var size = Fit(_picture, _islandHeight, new Size(ActualWidth, ActualHeight));
        Photo.Width = size.Width;
        Photo.Height = size.Height;
        // The clip's 14 radius rounds the photo's corners inside the card's 20-radius border with
        // 12 padding.
        Photo.Clip = new RectangleGeometry(new Rect(size), 14, 14);
    }

    private void OnBackdropClick(object sender, MouseButtonEventArgs e) => CloseOnce();

    /// <summary>A click on the card itself must not reach the backdrop.</summary>
    private void OnCardClick(object sender, MouseButtonEventArgs e) => e.Handled = true;

    private void OnClose(object sender, RoutedEventArgs e) => CloseOnce();
}
