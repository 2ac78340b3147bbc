namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the friends panel's palette: text, lines, accent and the vivid status colours.</summary>
internal static class IslandPalette
{
    public const string Accent = "IslandPalette.Accent";
    public const string Line = "IslandPalette.Line";
    public const string Text = "IslandPalette.Text";
    public const string VividOrange = "IslandPalette.VividOrange";
    public const string VividRed = "IslandPalette.VividRed";
}
