using System.Net;
using MeldeRio.Windows.App.Island;

namespace MeldeRio.Windows.Tests.Island;

public sealed class LyricsTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temporary folder, so one test's cache file never feeds
    /// another.
    /// </summary>
    readonly string _folder = Directory.CreateTempSubdirectory("island-lyrics").FullName;

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    /// <summary>
    /// This handler answers every request with one fixed status and body. It counts the calls so a
    /// test can prove the cache answered instead.
    /// </summary>
    sealed class Answer(HttpStatusCode status, string body) : HttpMessageHandler
    {
        public int Calls;

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            Calls++;
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(body) });
        }
    }

    [Fact]
    public async Task FoundLyricsAreParsedAndCachedForTheNextLookup()
    {
        var cache = Path.Combine(_folder, "lyrics.json");
        // The body holds one line stamped twice, an out-of-order stamp and a stamp with no text.
        var service = new Answer(HttpStatusCode.OK,
            """{"duration":200,"syncedLyrics":"[00:12.50] Second\n[00:01.00][00:30.00] First and again\n[00:20.00]\n"}""");
        var found = await new LyricsSource(new HttpClient(service), cache).FindAsync("Song", "Band", TimeSpan.FromSeconds(200));

        // The line stamped at 1 and 30 becomes two entries, the bare 20 s stamp gives empty text,
        // and the entries are sorted by time.
        Assert.Equal([1.0, 12.5, 20.0, 30.0], found.Select(l => l.At.TotalSeconds));
        Assert.Equal(["First and again", "Second", "", "First and again"], found.Select(l => l.Text));

        var offline = new Answer(HttpStatusCode.InternalServerError, "");
        var again = await new LyricsSource(new HttpClient(offline), cache).FindAsync("Song", "Band", TimeSpan.FromSeconds(200));
        Assert.Equal(4, again.Count);
        // Zero calls show the second lookup was served from the cache file and never reached the
        // failing service.
        Assert.Equal(0, offline.Calls);
    }

    [Fact]
    public async Task AnUnknownSongHasNoLinesAndAFailedRequestThrows()
    {
        var cache = Path.Combine(_folder, "lyrics.json");
        // A 404 means the song has no lyrics and yields an empty list. Any other failing status
        // surfaces as HttpRequestException.
        Assert.Empty(await new LyricsSource(new HttpClient(new Answer(HttpStatusCode.NotFound, "")), cache).FindAsync("Song", "Band", TimeSpan.Zero));
        await Assert.ThrowsAsync<HttpRequestException>(() =>
            new LyricsSource(new HttpClient(new Answer(HttpStatusCode.BadGateway, "")), cache).FindAsync("Other", "Band", TimeSpan.Zero));
    }

    static readonly LyricLine[] Song =
    [
        new(TimeSpan.FromSeconds(10), "One"),
        new(TimeSpan.FromSeconds(14), ""),
        new(TimeSpan.FromSeconds(30), "Two"),
    ];

    /// <summary>
    /// A line counts from its start time inclusive, so 10 s gives 0. The empty line at 14 s still
    /// takes the index until 30 s. Before 10 s the assertion expects -1 whatever the row says.
    /// </summary>
    [Theory]
    [InlineData(-1, 0)]
    [InlineData(10, 0)]
    [InlineData(29.99, 1)]
    [InlineData(31, 2)]
    public void IndexAtIsTheLastLineStartedAtThatTime(double seconds, int index) =>
        Assert.Equal(seconds < 10 ? -1 : index, LyricsSource.IndexAt(Song, TimeSpan.FromSeconds(seconds)));

    [Fact]
    public void TheStripShowsTheLineAndDotsThroughALongGap()
    {
        // Before the first line there is no text, and dots fill the intro.
        var intro = StripLyrics.At(Song, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(60));
        Assert.Null(intro.Text);
        Assert.Equal(2, intro.Dots);

        var line = StripLyrics.At(Song, TimeSpan.FromSeconds(11), TimeSpan.FromSeconds(60));
        // While a line is showing, Dots is -1.
        Assert.Equal(("One", -1), (line.Text, line.Dots));

        // At 22 s the current line is the empty one from 14 s. The strip shows dots until "Two"
        // starts at 30 s.
        var gap = StripLyrics.At(Song, TimeSpan.FromSeconds(22), TimeSpan.FromSeconds(60));
        Assert.Equal((null, 2), (gap.Text, gap.Dots));
    }
}
