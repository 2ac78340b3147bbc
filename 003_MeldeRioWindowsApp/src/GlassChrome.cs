namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the friends panel's glass chrome: inks, hover fill, border and the glyph style.</summary>
internal static class GlassChrome
{
    public const string Accent = "GlassChrome.Accent";
    public const string Border = "GlassChrome.Border";
    public const string GlyphPath = "GlassChrome.GlyphPath";
    public const string Hover = "GlassChrome.Hover";
    public const string Muted = "GlassChrome.Muted";
}
