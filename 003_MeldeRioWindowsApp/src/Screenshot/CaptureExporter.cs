using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// Flattens a capture and its annotations into one image and encodes it.
///
/// <see cref="Render(BitmapSource, Rect, double,
/// IEnumerable{Annotation})"/> yields a <see cref="BitmapSource"/> that is
/// frozen on return, and <see cref="Encode"/> turns that immutable copy into
/// the bytes of the file.
/// </summary>
internal static class CaptureExporter
{
    /// <summary>The font text marks are drawn in, in the editor and in the file alike.</summary>
    public const string ImageTypeface = "Segoe UI";

    /// <summary>What a saved or sent capture is by default.</summary>
    public const string Ext = ".png";

    /// <summary>The save dialog's choice of formats; <see cref="Encode"/> picks by the extension.</summary>
    public const string SaveFilter = "PNG (*.png)|*.png|JPEG (*.jpg)|*.jpg;*.jpeg";

    /// <summary>Flatten a full-screen freeze down to the selected region.</summary>
    public static BitmapSource Render(
        BitmapSource screen, Rect selectionDip, double scale,
        IEnumerable<Annotation> annotations)
    {
        var px = CaptureGeometry.ToPixels(selectionDip, scale, screen.PixelWidth, screen.PixelHeight);
        return Draw(new CroppedBitmap(screen, px), px.Width, px.Height,
            new Vector(px.X, px.Y), scale, annotations);
    }

    /// <summary>
    /// Flatten a picture chosen (or pasted) on its own, cropped to the part of
    /// it the selection still covers.
    /// </summary>
    public static BitmapSource RenderPicture(
        BitmapSource picture, Rect placedDip, Rect selectionDip,
        IEnumerable<Annotation> annotations)
    {
        // Device pixels per DIP of the placed picture; a 2000-pixel-wide picture placed 500 DIP
        // wide gives 4.
        var scale = picture.PixelWidth / placedDip.Width;
        var px = CaptureGeometry.Crop(selectionDip, placedDip, picture.PixelWidth, picture.PixelHeight);

        // When the selection covers the whole picture it is drawn as it is, with no CroppedBitmap
        // wrapped around it.
        var isWhole = px.X == 0 && px.Y == 0
            && px.Width == picture.PixelWidth && px.Height == picture.PixelHeight;

        // Annotations are in screen DIP, so the shift is the crop's origin in picture pixels plus
        // the placement's top-left scaled into those pixels.
        return Draw(
            isWhole ? picture : new CroppedBitmap(picture, px),
            px.Width, px.Height,
            (Vector)placedDip.TopLeft * scale + new Vector(px.X, px.Y),
            scale, annotations);
    }

    /// <summary>
    /// Draw the cropped image, then the annotations shifted and scaled into
    /// the image's pixel frame, all clipped to the image.
    /// </summary>
    private static BitmapSource Draw(
        BitmapSource image, int width, int height, Vector shift, double scale,
        IEnumerable<Annotation> annotations)
    {
        var viewport = new Rect(0, 0, width, height);
        var visual = new DrawingVisual();
        using (var context = visual.RenderOpen())
        {
            // Everything drawn after this is clipped to the image, so annotations running past the
            // selection are cut off at its edge.
            context.PushClip(new RectangleGeometry(viewport));
            context.DrawImage(image, viewport);
            // The translate is pushed before the scale, so annotation points are scaled from DIP
            // to pixels first and then shifted by the crop origin.
            context.PushTransform(new TranslateTransform(-shift.X, -shift.Y));
            context.PushTransform(new ScaleTransform(scale, scale));

            foreach (var annotation in annotations)
                AnnotationRenderer.Draw(context, annotation, scale);

            // Three pops match the clip and two transforms pushed above.
            context.Pop();
            context.Pop();
            context.Pop();
        }

        // At 96 DPI one DIP of the drawing is one pixel, so the bitmap is exactly width by height
        // pixels.
        var bitmap = new RenderTargetBitmap(width, height, 96, 96, PixelFormats.Pbgra32);
        bitmap.Render(visual);
        // Freezing makes the result immutable, as the class summary promises for what Encode
        // receives.
        bitmap.Freeze();
        return bitmap;
    }

    /// <summary>
    /// Encode the flattened image as PNG or JPEG, chosen by the extension of
    /// the path.
    /// </summary>
    public static byte[] Encode(BitmapSource image, string path)
    {
        var extension = Path.GetExtension(path).ToLowerInvariant();
        // Any extension other than .png or .tmp, including none, is encoded as JPEG at quality 92.
        BitmapEncoder encoder = extension is ".png" or ".tmp"
            ? new PngBitmapEncoder()
            : new JpegBitmapEncoder { QualityLevel = 92 };

        encoder.Frames.Add(BitmapFrame.Create(image));
        using var stream = new MemoryStream();
        encoder.Save(stream);
        return stream.ToArray();
    }
}
