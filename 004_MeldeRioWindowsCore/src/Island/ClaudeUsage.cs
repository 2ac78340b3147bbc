/*
 * Reads a local OAuth credentials file, sends its access token to a usage endpoint and turns the
 * reply into an AgentUsage holding the remaining share of a five-hour and a seven-day window.
 * FetchAsync drives the chain: Token picks the token and rejects an expired one, Parse reads the
 * reply, and Window converts each window. Each failure type listed in the catch yields null
 * instead of an exception.
 */
using System.Globalization;
using System.Net.Http.Headers;
using System.Text.Json;

namespace MeldeRio.Windows.Core.Island;

/// <summary>Fetches Anthropic's official used percentages.  Missing or stale OAuth silently disables only this provider.</summary>
public static class ClaudeUsage
{
    static readonly Uri Endpoint = new("https://api.anthropic.com/api/oauth/usage");
    /// <summary>
    /// A non-empty CLAUDE_CONFIG_DIR replaces the default folder under the user profile; the file
    /// name is appended either way.
    /// </summary>
    public static string DefaultCredentials => Path.Combine(Environment.GetEnvironmentVariable("CLAUDE_CONFIG_DIR")
        is { Length: > 0 } config ? config : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".claude"),
        ".credentials.json");

    public static async Task<AgentUsage?> FetchAsync(HttpClient http, string credentialsPath, DateTimeOffset now,
        CancellationToken cancel = default)
    {
        try
        {
            // A malformed credentials file makes JsonDocument.Parse throw JsonException, which the
            // catch below turns into null.
            var token = Token(await File.ReadAllTextAsync(credentialsPath, cancel).ConfigureAwait(false), now);
            if (token is null) return null;
            using var request = new HttpRequestMessage(HttpMethod.Get, Endpoint);
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            request.Headers.Add("anthropic-beta", "oauth-2025-04-20");
            using var response = await http.SendAsync(request, cancel).ConfigureAwait(false);
            // A non-success status gives null without reading the body.
            return response.IsSuccessStatusCode ? Parse(await response.Content.ReadAsStringAsync(cancel).ConfigureAwait(false), now) : null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or HttpRequestException
            or TaskCanceledException or JsonException or FormatException)
        { return null; }
    }

    internal static string? Token(string credentials, DateTimeOffset now)
    {
        using var json = JsonDocument.Parse(credentials);
        if (!json.RootElement.TryGetProperty("claudeAiOauth", out var oauth) || oauth.ValueKind != JsonValueKind.Object
            || !oauth.TryGetProperty("accessToken", out var access) || access.ValueKind != JsonValueKind.String)
            return null;
        // A missing expiresAt is accepted as non-expiring; a present one must be a millisecond
        // Unix time later than now.
        if (oauth.TryGetProperty("expiresAt", out var expiresAt)
            && (!JsonNumber.TryLong(expiresAt, out var millis) || UnixTime.FromMilliseconds(millis) is not { } expires || expires <= now))
            return null;
        return access.GetString();
    }

    internal static AgentUsage? Parse(string json, DateTimeOffset now)
    {
        using var doc = JsonDocument.Parse(json);
        var root = doc.RootElement;
        if (root.ValueKind != JsonValueKind.Object) return null;
        var five = Window(root, "five_hour", now);
        var week = Window(root, "seven_day", now);
        return five is null && week is null ? null : new AgentUsage(AgentIds.Claude, five, week);
    }

    static UsageWindow? Window(JsonElement root, string name, DateTimeOffset now)
    {
        // A window whose reset is past or unparseable counts as absent; Parse returns null only
        // when both windows are absent.
        if (!root.TryGetProperty(name, out var window) || window.ValueKind != JsonValueKind.Object
            || !window.TryGetProperty("utilization", out var utilization) || !JsonNumber.TryDouble(utilization, out var used)
            || !window.TryGetProperty("resets_at", out var resets) || resets.ValueKind != JsonValueKind.String
            || !DateTimeOffset.TryParse(resets.GetString(), CultureInfo.InvariantCulture,
                DateTimeStyles.AssumeUniversal, out var reset) || reset <= now)
            return null;
        // Utilization is the used percentage, so the window stores what is left: 37.5 becomes
        // 62.5, and 120 clamps to 0.
        return new UsageWindow(Math.Clamp(100 - used, 0, 100), reset);
    }
}
