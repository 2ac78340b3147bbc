using MeldeRio.Windows.App.Island;

namespace MeldeRio.Windows.Tests.Island;

public sealed class SessionTitlesTests : IDisposable
{
    readonly string _root = Directory.CreateTempSubdirectory("island-titles").FullName;

    public void Dispose() => Directory.Delete(_root, recursive: true);

    [Fact]
    public void ClaudeReadsTheTitleFromATranscriptLineByLine()
    {
        // The transcript lives at projects/<project>/<session>.jsonl below the root that is passed
        // in.
        var project = Directory.CreateDirectory(Path.Combine(_root, "projects", "shop")).FullName;
        File.WriteAllLines(Path.Combine(project, "s1.jsonl"),
        [
            """{"type":"user","sessionId":"s1","message":"fix the cart"}""",
            """{"type":"summary","sessionId":"s1","aiTitle":"Fix cart totals"}""",
            """{"type":"summary","sessionId":"s1","aiTitle":"Fix cart totals and tax"}""",
            """{"type":"summary","sessionId":"s2","aiTitle":"Other session"}""",
        ]);

        // Of several summary lines for s1 the last wins. The s2 line in the same file is skipped.
        Assert.Equal("Fix cart totals and tax", SessionTitles.Claude("s1", _root));
        // A session with no transcript gives null rather than an error.
        Assert.Null(SessionTitles.Claude("s3", _root));
    }

    [Fact]
    public void CodexTakesTheLastTitleTheIndexGivesTheSession()
    {
        File.WriteAllLines(Path.Combine(_root, "session_index.jsonl"),
        [
            """{"id":"019e","thread_name":"First name"}""",
            """{"id":"019f","thread_name":"Another"}""",
            """{"id":"019e","thread_name":"Renamed"}""",
        ]);

        // The index can name one id more than once, and the last entry wins, so a rename replaces
        // the first name.
        Assert.Equal("Renamed", SessionTitles.Codex("019e", _root));
    }

    /// <summary>
    /// Runs of spaces collapse, and a truncated caption matches only while enough of the title
    /// remains. Not every leading word is dropped: "Claude" is, but "v2" blocks the match.
    /// </summary>
    [Theory]
    [InlineData("Fix cart totals", "Fix cart totals", true)]
    [InlineData("Claude Fix   cart totals", "Fix cart totals", true)]
    [InlineData("Fix cart to…", "Fix cart totals", true)]
    [InlineData("Fix…", "Fix cart totals", false)]
    [InlineData("v2 Fix cart totals", "Fix cart totals", false)]
    public void MatcherDropsLeadingWordsAndAcceptsLongTruncations(string caption, string title, bool match) =>
        Assert.Equal(match, SessionTitleMatcher.Matches(caption, title));
}
