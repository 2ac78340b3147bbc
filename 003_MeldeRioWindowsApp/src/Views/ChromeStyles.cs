namespace MeldeRio.Windows.App.Views;

/// <summary>Resource keys of the settings window's button styles.</summary>
internal static class ChromeStyles
{
    public const string Secondary = "ChromeSecondaryButton";
    public const string Danger = "ChromeDangerButton";
}
