/*
 * Wraps one clipboard image for the image tray, exposing its thumbnail, a pixel size label such as
 * 1920 × 1080, and localized tooltip texts for binding.
 */
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Notes;

/// <summary>
/// 画像トレイの 1 枚。
/// </summary>
internal sealed record ImageTile(ClipImage Image, bool Picked)
{
    public System.Windows.Media.ImageSource Thumbnail => Image.Thumbnail;
    public string Size => $"{Image.PixelWidth} × {Image.PixelHeight}";
    public string CopyTip => Strings.Detail_CopyImage;
    public string RemoveTip => Strings.Detail_Remove;
}
