using System.Windows.Media.Imaging;

namespace MeldeRio.Windows.App.Island;

/// What the panel is covering, for the frosted panel to blur, with its luminance.
internal sealed record Backdrop(BitmapSource Picture, double Luminance);
