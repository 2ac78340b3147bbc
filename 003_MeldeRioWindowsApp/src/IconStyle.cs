namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the friends panel's camera and video glyphs (geometries) and its button styles.</summary>
internal static class IconStyle
{
    public const string CameraGlyph = "IconStyle.CameraGlyph";
    public const string IconButton = "IconButton";
    public const string TileButton = "IconStyle.TileButton";
    public const string VideoGlyph = "IconStyle.VideoGlyph";
}
