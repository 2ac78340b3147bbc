namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>The theme setting: Auto follows the Windows app theme.</summary>
internal enum ThemePreference
{
    Auto,
    Light,
    Dark,
}
