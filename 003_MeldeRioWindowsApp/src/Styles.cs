namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the island's text styles, inks and button styles.</summary>
internal static class Styles
{
    /// <summary>
    /// Values are resource keys looked up at run time; renaming one without its matching dictionary
    /// entry leaves elements without that resource.
    /// </summary>
    public const string Caption = "Styles.Caption";
    public const string DangerInk = "Styles.DangerInk";
    public const string DisabledFill = "Styles.DisabledFill";
    public const string DisabledInk = "Styles.DisabledInk";
    public const string InkSecondary = "Styles.InkSecondary";
    public const string IslandDispatchButton = "Styles.IslandDispatchButton";
    public const string IslandPageButton = "Styles.IslandPageButton";
    public const string WashMenu = "Styles.WashMenu";
}
