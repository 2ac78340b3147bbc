namespace MeldeRio.Windows.App.Design;

/// <summary>Theme brush keys of the glass action buttons (<see cref="Island.GlassAction"/>).</summary>
internal static class MeldeRioBrushKeys
{
    /// <summary>The progress arc.</summary>
    public const string InformationBrushKey = "AccentBrush";

    /// <summary>The done tick.</summary>
    public const string WinUiBasicHighBrushKey = "TextPrimary";

    /// <summary>The button's background off a picture.</summary>
    public const string RibbonTabHoverBackgroundThemeBrushKey = "CBHoverBrush";

    /// <summary>The button's text off a picture.</summary>
    public const string RibbonLabelThemeBrushKey = "TextSecondary";

    /// <summary>A failure.</summary>
    public const string ErrorBrushKey = "TextDanger";
}
