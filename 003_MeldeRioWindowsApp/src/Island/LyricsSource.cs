using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// Synced lyrics for a song, looked up on the LRCLIB service and kept in a small cache file, so a
/// song is asked for once. A song the service does not know gives no lines; a failed request throws.
/// </summary>
internal sealed partial class LyricsSource
{
    private const string Endpoint = "https://lrclib.net/api/get";

    /// <summary>Durations the service knows may differ from the player's by this much.</summary>
    private const int DurationSlack = 2;

    private readonly HttpClient _http;
    private readonly string _cachePath;
    private readonly SemaphoreSlim _gate = new(1, 1);
    private Dictionary<string, string>? _cache;

    public LyricsSource(HttpClient http, string cachePath)
    {
        _http = http;
        _cachePath = cachePath;
    }

    /// <summary>The user agent the service asks clients to send.</summary>
    public static string UserAgent => "MeldeRio-Island/" + (typeof(LyricsSource).Assembly.GetName().Version?.ToString(3) ?? "1.0");

    public async Task<IReadOnlyList<LyricLine>> FindAsync(string title, string artist, TimeSpan duration)
    {
        if (string.IsNullOrWhiteSpace(title)) return [];
        string key = $"{title}\u0000{artist}\u0000{(int)duration.TotalSeconds}";
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            _cache ??= LoadCache();
            if (_cache.TryGetValue(key, out var known)) return Parse(known);
        }
        finally { _gate.Release(); }

        string synced = await AskAsync(title, artist, duration).ConfigureAwait(false);
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            _cache![key] = synced;
            SaveCache(_cache);
        }
        finally { _gate.Release(); }
        return Parse(synced);
    }

    /// <summary>The index of the last line that has started at <paramref name="position"/>, or -1 before the first.</summary>
    public static int IndexAt(IReadOnlyList<LyricLine> lines, TimeSpan position)
    {
        // Lines are sorted by time, so a binary search finds the last one at or before the position.
        int lo = 0, hi = lines.Count - 1, found = -1;
        while (lo <= hi)
        {
            int mid = (lo + hi) / 2;
            if (lines[mid].At <= position) { found = mid; lo = mid + 1; }
            else hi = mid - 1;
        }
        return found;
    }

    /// <summary>The synced lyrics text (LRC) of a song, or empty when the service has none.</summary>
    private async Task<string> AskAsync(string title, string artist, TimeSpan duration)
    {
        var query = $"{Endpoint}?track_name={Uri.EscapeDataString(title)}&artist_name={Uri.EscapeDataString(artist)}";
        if (duration > TimeSpan.Zero)
            query += "&duration=" + ((int)Math.Round(duration.TotalSeconds)).ToString(CultureInfo.InvariantCulture);
        using var response = await _http.GetAsync(query).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.NotFound) return string.Empty;
        response.EnsureSuccessStatusCode();
        await using var body = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
        using var json = await JsonDocument.ParseAsync(body).ConfigureAwait(false);
        var root = json.RootElement;
        if (duration > TimeSpan.Zero && root.TryGetProperty("duration", out var length) && length.ValueKind == JsonValueKind.Number
            && Math.Abs(length.GetDouble() - duration.TotalSeconds) > DurationSlack)
            return string.Empty;
        return root.TryGetProperty("syncedLyrics", out var synced) && synced.ValueKind == JsonValueKind.String
            ? synced.GetString() ?? string.Empty
            : string.Empty;
    }

    /// <summary>Reads LRC text: each line carries one or more <c>[mm:ss.xx]</c> stamps before its words.</summary>
    private static List<LyricLine> Parse(string lrc)
    {
        var lines = new List<LyricLine>();
        foreach (var raw in lrc.Split('\n'))
        {
            var stamps = Stamp().Matches(raw);
            if (stamps.Count == 0) continue;
            string text = raw[(stamps[^1].Index + stamps[^1].Length)..].Trim();
            foreach (Match stamp in stamps)
            {
                int minutes = int.Parse(stamp.Groups[1].Value, CultureInfo.InvariantCulture);
                double seconds = double.Parse(stamp.Groups[2].Value, CultureInfo.InvariantCulture);
                lines.Add(new LyricLine(TimeSpan.FromMinutes(minutes) + TimeSpan.FromSeconds(seconds), text));
            }
        }
        // Stable sort keeps lines that share a stamp in the file's order.
        return [.. lines.OrderBy(l => l.At)];
    }

    private Dictionary<string, string> LoadCache()
    {
        try
        {
            if (File.Exists(_cachePath))
                return JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_cachePath)) ?? [];
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or JsonException) { }
        return [];
    }

    private void SaveCache(Dictionary<string, string> cache)
    {
        try
        {
            if (Path.GetDirectoryName(_cachePath) is { Length: > 0 } folder) Directory.CreateDirectory(folder);
            File.WriteAllText(_cachePath, JsonSerializer.Serialize(cache));
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException) { }
    }

    [GeneratedRegex(@"\[(\d+):(\d+(?:\.\d+)?)\]")]
    private static partial Regex Stamp();
}
