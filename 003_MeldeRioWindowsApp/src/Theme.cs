using System.Windows;
using System.Windows.Media;

namespace MeldeRio.Windows.App;

/// <summary>
/// Resource keys of the island's inks and tiles, and the brush a key names in the application's
/// current theme.
/// </summary>
internal sealed class Theme
{
    public const string Accent = "Theme.Accent";
    public const string Hairline = "Theme.Hairline";
    public const string Ink = "Theme.Ink";
    public const string InkSoft = "Theme.InkSoft";
    public const string TileFill = "Theme.TileFill";
    public const string TileOutline = "Theme.TileOutline";

    /// <summary>The keys of the theme in use.</summary>
    public static Theme Current { get; } = new();

    public string Muted => "Theme.Muted";

    /// <summary>The brush the key names in the application's resources.</summary>
    public static Brush Brush(string key) => (Brush)Application.Current.FindResource(key);
}
