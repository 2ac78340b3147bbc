namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the design tokens: brushes and the caption, toolbar and scroll styles.</summary>
internal static class TokenKeys
{
    /// <summary>
    /// Each value must equal the key its dictionary entry is registered under; a dynamic reference
    /// to a missing key falls back silently rather than failing, so a mismatch shows only on
    /// screen.
    /// </summary>
    public const string AccentFill = "Token.AccentFill";
    public const string AccentForeground = "Token.AccentForeground";
    public const string AccentPrimary = "Token.AccentPrimary";
    public const string AccentText = "Token.AccentText";
    public const string BackgroundWash = "Token.BackgroundWash";
    public const string BorderHairline = "Token.BorderHairline";
    public const string CapDefaultFill = "Token.CapDefaultFill";
    public const string CapToolbarButton = "Token.CapToolbarButton";
    public const string CheckFill = "Token.CheckFill";
    public const string GreenWash = "Token.GreenWash";
    public const string ImmersiveScrollViewer = "Token.ImmersiveScrollViewer";
    public const string PrimaryText = "Token.PrimaryText";
    public const string SecondaryText = "Token.SecondaryText";
    public const string SurfaceFill = "Token.SurfaceFill";
    public const string Teal = "Token.Teal";
    public const string TypeCaption = "Token.TypeCaption";
}
