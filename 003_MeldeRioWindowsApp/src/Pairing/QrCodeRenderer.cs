using System.Windows;
using System.Windows.Media;
using QRCoder;

namespace MeldeRio.Windows.App.Pairing;

/// <summary>Draws a QR code as a frozen vector image that stays sharp at any size.</summary>
internal static class QrCodeRenderer
{
    private static readonly Brush Ink = Frozen(new SolidColorBrush(Color.FromRgb(0x11, 0x11, 0x14)));

    /// <summary>
    /// The QR code for <paramref name="text"/>, dark modules with the quiet zone around them; on a
    /// white card when <paramref name="light"/>, otherwise on a clear background for a card that
    /// is already light.
    /// </summary>
    public static ImageSource Render(string text, bool light)
    {
        using var generator = new QRCodeGenerator();
        using QRCodeData data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M);
        var modules = data.ModuleMatrix;
        int size = modules.Count;
        var geometry = new StreamGeometry();
        using (var ctx = geometry.Open())
        {
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    if (!modules[y][x]) continue;
                    // Runs of dark modules in a row become one rectangle, so the geometry stays small.
                    int run = x;
                    while (run + 1 < size && modules[y][run + 1]) run++;
                    ctx.BeginFigure(new Point(x, y), true, true);
                    ctx.PolyLineTo([new Point(run + 1, y), new Point(run + 1, y + 1), new Point(x, y + 1)], false, false);
                    x = run;
                }
            }
        }
        geometry.Freeze();
        var group = new DrawingGroup();
        // The background covers the whole matrix, quiet zone included, so the image keeps its square size.
        group.Children.Add(new GeometryDrawing(light ? Brushes.White : Brushes.Transparent, null, new RectangleGeometry(new Rect(0, 0, size, size))));
        group.Children.Add(new GeometryDrawing(Ink, null, geometry));
        var image = new DrawingImage(group);
        image.Freeze();
        return image;
    }

    private static T Frozen<T>(T freezable) where T : Freezable
    {
        freezable.Freeze();
        return freezable;
    }
}
