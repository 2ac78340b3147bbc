namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the incense screens' brass fill and the ink on a true white.</summary>
internal static class IslandVisual
{
    public const string Brass = "IslandVisual.Brass";
    public const string OnTrueWhite = "IslandVisual.OnTrueWhite";
}
