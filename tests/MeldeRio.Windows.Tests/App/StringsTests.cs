using System.Globalization;
using System.Reflection;
using System.Text.Json;
using AppStrings = MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.Tests.App;

public class StringsTests
{
    [Fact]
    public void EachKeyFormReadsItsEnglishText()
    {
        // One property from each piece: ToolsAndTrayKeys, "X", ThemesAndSharingKeys, TopBarAndBookmarksKeys, ResourceKeys() and nameof keys.
        (string Key, string Text)[] read =
        [
            (nameof(AppStrings.Tools_SavedAs), AppStrings.Tools_SavedAs),
            (nameof(AppStrings.Pairing_Title), AppStrings.Pairing_Title),
            (nameof(AppStrings.Upload_Failed), AppStrings.Upload_Failed),
            (nameof(AppStrings.Battery_SettingsTitle), AppStrings.Battery_SettingsTitle),
            (nameof(AppStrings.Photo_Loading), AppStrings.Photo_Loading),
            (nameof(AppStrings.Incense_Close), AppStrings.Incense_Close),
        ];
        foreach (var (key, text) in read)
        {
            // Text equal to its key means the lookup missed, as the fallback test shows.
            Assert.False(string.IsNullOrWhiteSpace(text), key);
            Assert.NotEqual(key, text);
        }
    }

    [Fact]
    public void KeyWithoutTextComesBackAsTheKey()
    {
        // A missing key comes back unchanged; AvatarName looks up "Avatar." followed by the name.
        Assert.Equal("Tools_NoSuchKey", AppStrings.Get("Tools_NoSuchKey"));
        Assert.Equal("Avatar.nobody", AppStrings.AvatarName("nobody"));
    }

    [Fact]
    public void OtherLanguageWithoutTextFallsBackToEnglish()
    {
        var english = AppStrings.Pairing_Title;
        var before = AppStrings.Culture;
        try
        {
            // This relies on "vi" having no text of its own for Pairing_Title.
            AppStrings.Culture = CultureInfo.GetCultureInfo("vi");
            Assert.Equal(english, AppStrings.Pairing_Title);
        }
        finally
        {
            // Culture is static, so it is restored even when the assertion fails.
            AppStrings.Culture = before;
        }
    }

    [Fact]
    public void EveryPropertyHasEnglishTextThatFormats()
    {
        // The English table is embedded in the app assembly under this exact resource name.
        using var stream = typeof(AppStrings).Assembly.GetManifestResourceStream("Strings.en.json")!;
        var english = JsonSerializer.Deserialize<Dictionary<string, string>>(stream)!;
        // Every public static string property must be a key in that table.
        var properties = typeof(AppStrings).GetProperties(BindingFlags.Public | BindingFlags.Static)
            .Where(p => p.PropertyType == typeof(string));
        foreach (var property in properties)
        {
            Assert.True(english.ContainsKey(property.Name), property.Name + " has no text");
            // Callers pass up to four values; a stray brace would throw here as it would in Format.
            _ = AppStrings.Format((string)property.GetValue(null)!, 1, 2, 3, 4);
        }
    }
}
