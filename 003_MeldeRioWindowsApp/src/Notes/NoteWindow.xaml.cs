using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Services;
using MeldeRio.Windows.Core.Activity;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Paste;
using MenuItem = System.Windows.Controls.MenuItem;
using UserControl = System.Windows.Controls.UserControl;
using Button = System.Windows.Controls.Button;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;

namespace MeldeRio.Windows.App.Notes;

/// <summary>
/// 画像トレイの 1 枚。
/// </summary>
internal sealed record ImageTile(ClipImage Image, bool Picked)
{
    public System.Windows.Media.ImageSource Thumbnail => Image.Thumbnail;
    /// <summary>
    /// Shown as width × height in pixels, for example "1920 × 1080".
    /// </summary>
    public string Size => $"{Image.PixelWidth} × {Image.PixelHeight}";
    public string CopyTip => Strings.Detail_CopyImage;
    public string RemoveTip => Strings.Detail_Remove;
}
