using System.Net;
using MeldeRio.Windows.Core.Island;

namespace MeldeRio.Windows.Tests.Core;

public class AgentUsageTests
{
    static readonly DateTimeOffset Now = new(2026, 12, 13, 12, 0, 0, TimeSpan.Zero);

    [Fact]
    public void Codex_ReadsTheLatestRateLimitsFromRolloutFiles()
    {
        var home = Directory.CreateTempSubdirectory("codex").FullName;
        // Rollout files live under sessions/year/month/day.
        var day = Directory.CreateDirectory(Path.Combine(home, "sessions", "2026", "12", "13")).FullName;
        var fiveReset = Now.AddHours(2).ToUnixTimeSeconds();
        var weekReset = Now.AddDays(3).ToUnixTimeSeconds();
        // The earlier line holds an old reading; the later one must win.
        File.WriteAllLines(Path.Combine(day, "rollout-1.jsonl"),
        [
            """{"timestamp":"2026-12-13T11:00:00Z","payload":{"rate_limits":{"primary":{"used_percent":90,"resets_at":1,"window_minutes":300}}}}""",
            """{"timestamp":"2026-12-13T11:30:00Z","payload":{"rate_limits":{"primary":{"used_percent":25,"resets_at":FIVE,"window_minutes":300},"secondary":{"used_percent":60,"resets_at":WEEK,"window_minutes":10080}}}}"""
                .Replace("FIVE", $"{fiveReset}").Replace("WEEK", $"{weekReset}"),
        ]);

        var usage = CodexUsage.Read(home, Now);

        // Remaining is 100 minus used: 25% used leaves 75, 60% leaves 40.
        Assert.Equal(new AgentUsage(AgentIds.Codex,
            new UsageWindow(75, DateTimeOffset.FromUnixTimeSeconds(fiveReset)),
            new UsageWindow(40, DateTimeOffset.FromUnixTimeSeconds(weekReset))), usage);
    }

    [Fact]
    public async Task Claude_AsksTheUsageApiWithTheCredentialsToken()
    {
        var credentials = Path.Combine(Directory.CreateTempSubdirectory("claude").FullName, ".credentials.json");
        File.WriteAllText(credentials, $$$"""{"claudeAiOauth":{"accessToken":"tok-1","expiresAt":{{{Now.AddHours(1).ToUnixTimeMilliseconds()}}}}}""");
        var api = new UsageApi("""{"five_hour":{"utilization":30,"resets_at":"2026-12-13T14:00:00Z"},"seven_day":{"utilization":100,"resets_at":"2026-12-16T00:00:00Z"}}""");

        var usage = await ClaudeUsage.FetchAsync(new HttpClient(api), credentials, Now);

        Assert.Equal("Bearer tok-1", api.Authorization);
        // Utilization 30 leaves 70; utilization 100 leaves 0.
        Assert.Equal(new AgentUsage(AgentIds.Claude,
            new UsageWindow(70, new DateTimeOffset(2026, 12, 13, 14, 0, 0, TimeSpan.Zero)),
            new UsageWindow(0, new DateTimeOffset(2026, 12, 16, 0, 0, 0, TimeSpan.Zero))), usage);
    }

    [Fact]
    public async Task Claude_ExpiredTokenOrRefusedCall_GivesNoUsage()
    {
        var credentials = Path.Combine(Directory.CreateTempSubdirectory("claude").FullName, ".credentials.json");
        // The token expired an hour ago: no call goes out, so no Authorization header is recorded.
        File.WriteAllText(credentials, $$$"""{"claudeAiOauth":{"accessToken":"tok-1","expiresAt":{{{Now.AddHours(-1).ToUnixTimeMilliseconds()}}}}}""");
        var api = new UsageApi("{}");
        Assert.Null(await ClaudeUsage.FetchAsync(new HttpClient(api), credentials, Now));
        Assert.Null(api.Authorization);

        // With no expiry the call is made, and a 401 answer gives null.
        File.WriteAllText(credentials, """{"claudeAiOauth":{"accessToken":"tok-1"}}""");
        Assert.Null(await ClaudeUsage.FetchAsync(new HttpClient(new UsageApi("{}", HttpStatusCode.Unauthorized)), credentials, Now));
    }

    /// <summary>Stands in for Anthropic's usage endpoint.</summary>
    sealed class UsageApi(string body, HttpStatusCode status = HttpStatusCode.OK) : HttpMessageHandler
    {
        public string? Authorization { get; private set; }

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Authorization = request.Headers.Authorization?.ToString();
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
        }
    }
}
