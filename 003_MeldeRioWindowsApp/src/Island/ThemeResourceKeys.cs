namespace MeldeRio.Windows.App.Island;

/// <summary>Theme resource keys of the sent rows (<see cref="SentRow"/>).</summary>
internal static class ThemeResourceKeys
{
    public const string TextDark = ThemeKeys.TextPrimary;
    public const string TextGray = ThemeKeys.TextSecondary;
    public const string Paper = "SurfaceBrush";
}
