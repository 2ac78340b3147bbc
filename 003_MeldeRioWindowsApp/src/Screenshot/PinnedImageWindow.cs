using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Screenshot;

/// <summary>
/// A capture pinned over the desktop: borderless, always on top, dragged by any point of the picture.
/// The menu copies it back to the clipboard or closes the pin; Escape and a double click close it too.
/// </summary>
internal sealed class PinnedImageWindow : Window
{
    public PinnedImageWindow(BitmapSource image, Point topLeft, Func<BitmapSource, bool> copy, Size? size)
    {
        WindowStyle = WindowStyle.None;
        ResizeMode = ResizeMode.NoResize;
        AllowsTransparency = true;
        Background = Brushes.Transparent;
        Topmost = true;
        ShowInTaskbar = false;
        ShowActivated = false;
        WindowStartupLocation = WindowStartupLocation.Manual;
        Left = topLeft.X;
        Top = topLeft.Y;
        // Without a size the picture shows one image pixel per device pixel.
        var natural = size ?? new Size(image.PixelWidth * 96.0 / image.DpiX, image.PixelHeight * 96.0 / image.DpiY);
        Width = natural.Width;
        Height = natural.Height;
        Content = new Image { Source = image, Stretch = Stretch.Fill };

        var copyItem = new MenuItem { Header = Strings.Shot_Copy };
        copyItem.Click += (_, _) => copy(image);
        var closeItem = new MenuItem { Header = Strings.Shot_Close };
        closeItem.Click += (_, _) => Close();
        ContextMenu = new ContextMenu { Items = { copyItem, closeItem } };

        MouseLeftButtonDown += (_, e) =>
        {
            if (e.ClickCount == 2) { Close(); return; }
            DragMove();
        };
        KeyDown += (_, e) => { if (e.Key == Key.Escape) Close(); };
    }
}
