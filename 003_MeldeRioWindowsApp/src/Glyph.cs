namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the garden visit's glyphs (geometries).</summary>
internal static class Glyph
{
    public const string Alert = "Glyph.Alert";
    public const string BellSlash = "Glyph.BellSlash";
    public const string Checkmark = "Glyph.Checkmark";
    public const string Eye = "Glyph.Eye";
    public const string EyeOff = "Glyph.EyeOff";
    public const string Leaf = "Glyph.Leaf";
    public const string Thirsty = "Glyph.Thirsty";
}
