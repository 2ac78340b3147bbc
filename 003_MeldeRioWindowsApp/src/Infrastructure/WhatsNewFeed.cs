using System.Text.Json.Serialization;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>One item of a version's what's-new message: a caption and body per language, with an
/// optional icon and clip.</summary>
internal sealed record WhatsNewItem(
    [property: JsonPropertyName("title")] Dictionary<string, string> Title,
    [property: JsonPropertyName("body")] Dictionary<string, string> Body,
    [property: JsonPropertyName("icon")] string? Icon = null,
    [property: JsonPropertyName("video")] string? Video = null)
{
    /// <summary>The caption for a culture; a missing translation falls back to English, then to any one.</summary>
    public string TitleIn(bool vietnamese) => Pick(Title, vietnamese);

    public string BodyIn(bool vietnamese) => Pick(Body, vietnamese);

    /// <summary>
    /// Order: requested language, then English, then any entry, then empty, so an item with no text
    /// at all still yields a string rather than null.
    /// </summary>
    private static string Pick(Dictionary<string, string> text, bool vietnamese)
        => text.GetValueOrDefault(vietnamese ? "vi" : "en") ?? text.GetValueOrDefault("en") ?? text.Values.FirstOrDefault() ?? string.Empty;
}

/// <summary>A version's message — the items that version ships.</summary>
internal sealed record WhatsNewRelease(
    [property: JsonPropertyName("version")] string Version,
    [property: JsonPropertyName("items")] List<WhatsNewItem> Items);
