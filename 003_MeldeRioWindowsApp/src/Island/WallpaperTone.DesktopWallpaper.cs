using System.Runtime.InteropServices;

namespace MeldeRio.Windows.App.Island;

internal static partial class WallpaperTone
{
    /// <summary>The shell's DesktopWallpaper coclass, which serves <see cref="IDesktopWallpaper"/>.</summary>
    [ComImport, Guid("C2CF3110-460E-4fc1-B9D0-8A1C0C9CC4BD")]
    private class DesktopWallpaperClass
    {
    }
}
