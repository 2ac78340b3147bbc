namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the incense room cards: their inks, hover and danger fills, and the icon button style.</summary>
internal static class WindowResources
{
    public const string ActionDoneBrush = "WindowResources.ActionDoneBrush";
    public const string DangerSkinBrush = "WindowResources.DangerSkinBrush";
    public const string IslandIconButtonStyle = "WindowResources.IslandIconButtonStyle";
    public const string MenuItemHoverBackground = "WindowResources.MenuItemHoverBackground";

    /// <summary>A null resource: a focus visual style that draws nothing.</summary>
    public const string NullResource = "WindowResources.NullResource";
    public const string SwitchThumbBrush = "WindowResources.SwitchThumbBrush";
    public const string TextPrimary = ThemeKeys.TextPrimary;
    public const string TextSecondary = ThemeKeys.TextSecondary;
}
