using System.Globalization;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>Resolves the language the setting asks for into a concrete culture.</summary>
internal static class LanguageManager
{
    /// <summary>Windows UI language at first launch decides Default; an explicit choice overrides it.</summary>
    public static CultureInfo Resolve(LanguagePreference preference, CultureInfo systemUi) => preference switch
    {
        LanguagePreference.English => CultureInfo.GetCultureInfo("en"),
        LanguagePreference.Vietnamese => CultureInfo.GetCultureInfo("vi"),
        _ => string.Equals(systemUi.TwoLetterISOLanguageName, "vi", StringComparison.OrdinalIgnoreCase)
            ? CultureInfo.GetCultureInfo("vi") : CultureInfo.GetCultureInfo("en"),
    };

    public static void Apply(LanguagePreference preference)
    {
        CultureInfo culture = Resolve(preference, SystemUi);
        Strings.Culture = culture;
        // Sets both the default for new threads and the current thread, so threads started later
        // also resolve Vietnamese or English resources.
        CultureInfo.DefaultThreadCurrentUICulture = culture;
        CultureInfo.CurrentUICulture = culture;
    }

    /// <summary>
    /// Read once when the class first initialises, before Apply changes CurrentUICulture, so
    /// Default keeps following the system language rather than the last applied choice.
    /// </summary>
    private static readonly CultureInfo SystemUi = CultureInfo.CurrentUICulture;
}
