namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>The language setting: System follows the Windows UI language.</summary>
internal enum LanguagePreference
{
    System,
    English,
    Vietnamese,
}
