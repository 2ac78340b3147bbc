namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the garden card's icons (geometries).</summary>
internal static class IconKeys
{
    public const string IcAlert = "IconKeys.IcAlert";
    public const string IcCheck = "IconKeys.IcCheck";
    public const string IcDelete = "IconKeys.IcDelete";
    public const string IcGlassWater = "IconKeys.IcGlassWater";
    public const string IcHandDrink = "IconKeys.IcHandDrink";
}
