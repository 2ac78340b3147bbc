using System.Collections.Concurrent;
using System.Net;
using System.Text;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.Tests.Core;

/// <summary>
/// Runs InboxWatcher against InboxServer; downloads, the inbox data and saved files all live under
/// one temp directory that Dispose removes.
/// </summary>
public sealed class InboxWatcherTests : IDisposable
{
    private static readonly Uri Origin = new("https://share.test/");
    private readonly string _dir = Directory.CreateTempSubdirectory("inbox-watcher-").FullName;
    private readonly InboxServer _server = new();

    public void Dispose() => Directory.Delete(_dir, recursive: true);

    [Fact]
    public async Task AcceptedBatchIsDownloadedAndDroppedAsTaken()
    {
        await using var watcher = Watcher();
        var offer = await NextOfferAsync(watcher);

        Assert.Equal("Pixel", offer.SenderName);
        // The "document" entry is not offered as a file: its body becomes the offer text, so only
        // a.txt and b.bin are listed.
        Assert.Equal(["a.txt", "b.bin"], offer.Files.Select(f => f.Name));
        Assert.Equal("hello", offer.Text);
        Assert.True(offer.ViaQr);

        // AcceptAsync resolves to the saved paths in offer order, and the .part download file is
        // gone once it does.
        var saved = await offer.AcceptAsync().WaitAsync(TimeSpan.FromSeconds(10));

        Assert.Equal([Path.Combine(_dir, "a.txt"), Path.Combine(_dir, "b.bin")], saved);
        Assert.Equal("alpha", File.ReadAllText(saved[0]));
        Assert.Equal("beta!", File.ReadAllText(saved[1]));
        Assert.False(File.Exists(saved[0] + ".part"));
        // After the download, the batch is deleted with outcome "taken".
        Assert.Equal("/api/inbox/box1/batch1/taken", await _server.Dropped.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    [Fact]
    public async Task DeclinedBatchIsDroppedAsDeclinedWithoutDownloading()
    {
        await using var watcher = Watcher();
        var offer = await NextOfferAsync(watcher);

        offer.Decline();

        Assert.Equal("/api/inbox/box1/batch1/declined", await _server.Dropped.Task.WaitAsync(TimeSpan.FromSeconds(10)));
        // The note may still be fetched, since it supplies the offer text, but no file body is.
        Assert.DoesNotContain(_server.Requests, r => r.StartsWith("/files/", StringComparison.Ordinal) && r != "/files/note");
        Assert.Empty(Directory.GetFiles(_dir));
    }

    private InboxWatcher Watcher()
    {
        var share = new ShareClient(new HttpClient(_server), Origin, "key", new LocalFiles(Path.Combine(_dir, "data")), TimeProvider.System);
        var inbox = new Inbox("box1", new Uri(Origin, "inbox/box1"), DateTimeOffset.UtcNow.AddMinutes(10));
        // Saved files go straight into _dir under their offered names.
        return new InboxWatcher(share, inbox, name => Path.Combine(_dir, name), "someone", NullCompanionLog.Instance);
    }

    private static async Task<LanFileOffer> NextOfferAsync(InboxWatcher watcher)
    {
        // RunContinuationsAsynchronously keeps the awaiting test from running on the watcher's
        // event-raising thread.
        var received = new TaskCompletionSource<LanFileOffer>(TaskCreationOptions.RunContinuationsAsynchronously);
        watcher.OfferReceived += offer => received.TrySetResult(offer);
        watcher.Start();
        return await received.Task.WaitAsync(TimeSpan.FromSeconds(10));
    }

    /// <summary>
    /// Stands in for the share server, with its sign-up: one inbox holding one batch of two files and a text.
    /// </summary>
    private sealed class InboxServer : HttpMessageHandler
    {
        public ConcurrentQueue<string> Requests { get; } = new();
        public TaskCompletionSource<string> Dropped { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var path = request.RequestUri!.AbsolutePath;
            Requests.Enqueue(path);
            // Dated ten minutes ahead so neither the inbox nor the batch has expired.
            var expires = DateTimeOffset.UtcNow.AddMinutes(10).ToString("O");
            // Only the first DELETE is answered; TrySetResult fails after that, so later DELETEs
            // fall through to 404.
            return Task.FromResult((request.Method.Method, path) switch
            {
                ("POST", "/v1/accounts:signUp") => Json("""{"idToken":"token","refreshToken":"refresh","expiresIn":"3600"}"""),
                ("GET", "/api/inbox/box1") => Json($$"""
                    {"expiresAt":"{{expires}}","pending":0,"batches":[{"id":"batch1","from":"Pixel","expiresAt":"{{expires}}","files":[
                      {"url":"https://share.test/files/a","name":"a.txt","size":5},
                      {"url":"https://share.test/files/note","name":"note","size":5,"kind":"document"},
                      {"url":"https://share.test/files/b","name":"b.bin","size":5}]}]}
                    """),
                ("GET", "/files/a") => Text("alpha"),
                ("GET", "/files/b") => Text("beta!"),
                ("GET", "/files/note") => Text("hello"),
                ("DELETE", _) when Dropped.TrySetResult(path) => Json("{}"),
                _ => new HttpResponseMessage(HttpStatusCode.NotFound),
            });
        }

        private static HttpResponseMessage Json(string body) =>
            new(HttpStatusCode.OK) { Content = new StringContent(body, Encoding.UTF8, "application/json") };

        private static HttpResponseMessage Text(string body) =>
            new(HttpStatusCode.OK) { Content = new StringContent(body) };
    }
}
