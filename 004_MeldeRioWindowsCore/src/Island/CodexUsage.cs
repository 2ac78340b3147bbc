/*
 * Finds the newest rate-limit snapshot in recent local rollout logs and turns it into an
 * AgentUsage. Read lists at most twelve rollout files from the two newest day folders and reads
 * only a tail of each. LastLimits scans that tail backwards for the last line carrying rate
 * limits. Across files, the snapshot with the latest event timestamp wins.
 */
using System.Buffers;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MeldeRio.Windows.Core.Island;

/// <summary>Extracts the latest local Codex window quotas without starting Codex.</summary>
public static class CodexUsage
{
    const int ShortTail = 32 * 1024, LongTail = 256 * 1024, MaxFiles = 12;

    public static string DefaultHome => Environment.GetEnvironmentVariable("CODEX_HOME") is { Length: > 0 } home
        ? home : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".codex");

    public static AgentUsage? Read(string codexHome, DateTimeOffset now)
    {
        IEnumerable<string> files;
        // RecentRollouts materializes its list, so directory errors surface inside this try and
        // give null.
        try { files = RecentRollouts(Path.Combine(codexHome, "sessions")); }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { return null; }
        (DateTimeOffset stamp, AgentUsage? usage)? best = null;
        foreach (var file in files)
        {
            try
            {
                // Two bounded passes cover larger events without ever loading a full rollout.
                var hit = LastLimits(ReadTail(file, ShortTail), now) ?? LastLimits(ReadTail(file, LongTail), now);
                // A tail that starts mid-line leaves a broken first line that simply fails to
                // parse. A hit with a stamp but no usable window still stops the long pass and can
                // outrank older files, making Read return null.
                if (hit is { } found && (best is null || found.stamp > best.Value.stamp)) best = found;
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
        return best?.usage;
    }

    internal static (DateTimeOffset stamp, AgentUsage? usage)? LastLimits(string text, DateTimeOffset now)
    {
        // Each pass finds the last marker before end, cuts out its whole line and moves end to
        // that line's start, so earlier lines are tried only when later ones fail.
        for (int end = text.Length; end > 0;)
        {
            int marker = text.LastIndexOf("\"rate_limits\"", end - 1, StringComparison.Ordinal);
            if (marker < 0) return null;
            int start = text.LastIndexOf('\n', marker) + 1;
            int next = text.IndexOf('\n', marker);
            var line = text.AsMemory(start, (next < 0 ? text.Length : next) - start);
            end = start;
            try
            {
                using var doc = JsonDocument.Parse(line);
                var root = doc.RootElement;
                if (!root.TryGetProperty("payload", out var payload) || payload.ValueKind != JsonValueKind.Object
                    || !payload.TryGetProperty("rate_limits", out var limits) || limits.ValueKind != JsonValueKind.Object
                    || !root.TryGetProperty("timestamp", out var stamp)
                    || !DateTimeOffset.TryParse(stamp.GetString(), CultureInfo.InvariantCulture,
                        DateTimeStyles.AssumeUniversal, out var parsedStamp))
                    continue;

                UsageWindow? five = null, week = null;
                foreach (var name in new[] { "primary", "secondary" })
                {
                    if (Window(limits, name, now) is { } found)
                    {
                        // Up to 1440 minutes, one day, fills the short slot, anything longer the
                        // weekly one: 300 goes to five, 10080 to week. If both entries are short,
                        // secondary overwrites primary.
                        if (found.minutes <= 1440) five = found.window;
                        else week = found.window;
                    }
                }
                // The first line with payload, rate_limits and a timestamp ends the search even
                // when neither window is usable.
                return (parsedStamp, five is null && week is null ? null : new AgentUsage(AgentIds.Codex, five, week));
            }
            catch (JsonException) { }
            catch (InvalidOperationException) { }
        }
        return null;
    }

    static (double minutes, UsageWindow window)? Window(JsonElement limits, string name, DateTimeOffset now)
    {
        if (!limits.TryGetProperty(name, out var window) || window.ValueKind != JsonValueKind.Object
            || !window.TryGetProperty("used_percent", out var percent) || !JsonNumber.TryDouble(percent, out var used)
            || !window.TryGetProperty("resets_at", out var resets) || !JsonNumber.TryLong(resets, out var epoch)
            || !window.TryGetProperty("window_minutes", out var duration) || !JsonNumber.TryDouble(duration, out var minutes)
            || UnixTime.FromSeconds(epoch) is not { } reset || reset <= now)
            return null;
        return (minutes, new UsageWindow(Math.Clamp(100 - used, 0, 100), reset));
    }

    static IEnumerable<string> RecentRollouts(string sessions)
    {
        // Codex stores rollouts below descending year/month/day directories.  Only the two newest days are scanned
        // to keep idle work bounded.
        static IEnumerable<string> Desc(string dir) => Directory.EnumerateDirectories(dir).OrderByDescending(Path.GetFileName, StringComparer.Ordinal);
        if (!Directory.Exists(sessions)) return [];
        // Years, months and days are each ordered by name descending, only the first two day
        // folders are kept, and their rollout files are ordered the same way before the cap of
        // twelve.
        return Desc(sessions).SelectMany(Desc).SelectMany(Desc).Take(2)
            .SelectMany(day => Directory.EnumerateFiles(day, "rollout-*.jsonl").OrderByDescending(Path.GetFileName, StringComparer.Ordinal))
            .Take(MaxFiles).ToList();
    }

    static string ReadTail(string path, int bytes)
    {
        using var stream = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        // Reading starts that many bytes before the end, or at the start of a shorter file: a
        // 102400-byte file read with ShortTail starts at 69632. The share flags let the read
        // proceed while another process still writes the file.
        stream.Seek(Math.Max(0, stream.Length - bytes), SeekOrigin.Begin);
        using var reader = new StreamReader(stream, Encoding.UTF8);
        return reader.ReadToEnd();
    }
}
