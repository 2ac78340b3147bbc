using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// Every upload the app makes goes through here.
/// 
/// The account is Firebase anonymous. There is no sign-in screen and no web page
/// to make one on: an identity token is minted against the Auth REST API on first
/// use and kept refreshed, so all a person ever sees is the one-time-code area.
/// The user never has to know a login exists. A sign-in form would put a password
/// or a Google button in their way, and they would close the app instead.
/// </summary>
public sealed class ShareClient
{
    private HttpClient _http;
    private Uri _origin;
    private string _apiKey;
    private LocalFiles _files;
    private TimeProvider _time;

    /// <summary>
    /// Five minutes before expiry a token is treated as already stale.
    /// </summary>
    private static readonly TimeSpan ExpirySlack = TimeSpan.FromMinutes(5);

    // How long one request may sit with no answer, or with the caller gone. A transfer
    // gets the longer clock: a slow line uploading a capped film is still moving.
    private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(60);
    private static readonly TimeSpan TransferTimeout = TimeSpan.FromMinutes(30);

    // Tokens are written with share-auth.bin. A Google account's blob is JSON; an older one
    // is a bare refresh-token string, and both are read.
    public const string FileName = "share-auth.bin";
    /// <summary>
    /// The DPAPI purpose string. A blob protected under another purpose does not unprotect here.
    /// </summary>
    private const string Purpose = "share-auth-v1";
    /// <summary>
    /// Guards _idToken, _idTokenExpires and the stored account file. Only one holder at a time, and
    /// it is never taken twice by the same flow.
    /// </summary>
    private readonly SemaphoreSlim _gate = new(1, 1);
    private string? _idToken;
    private DateTimeOffset _idTokenExpires;

    /// <summary>A still image only. Larger than this and the server re-encodes it.</summary>
    public const int MaxBytes = 5 * 1024 * 1024;

    /// <summary>What a Premium image may weigh: 10 MB.</summary>
    public const int PremiumMaxBytes = 10 * 1024 * 1024;

    /// <summary>The largest file worth sending by a single request. Anything above this is sent in
    /// pieces below: a single request carrying a capped film stalls on a slow line, and once
    /// its connection has stopped moving nothing brings it back.</summary>
    public const long MaxFileBytes = 100L * 1000 * 1000;

    /// <summary>What a free account may put in a file (500 MB), and what Premium's is. These are the
    /// server's ceilings — the client mirrors them so a file that could never
    /// upload is not started.</summary>
    public const long FreeMaxFileBytes = 500L * 1000 * 1000;
    public const long PremiumMaxFileBytes = 2000L * 1000 * 1000;

    /// <summary>The largest video a single upload may weigh. A film is heavy, and the daily
    /// limit is small; the client refuses one bigger before the bytes leave the PC.</summary>
    public const long MaxVideoBytes = 500L * 1000 * 1000;

    /// <summary>What the server says when an account has spent its day's uploads. The caller shows the
    /// polit's own sentence for it, not this code.</summary>
    public const string DailyLimit = "share.daily_limit";

    /// <summary>What a ready-made message may weigh, in characters.</summary>
    public const int MaxTextChars = 10000;

    // One part that will not go through is retried this many times. Retrying the whole film is no
    // answer: a line slow enough to time a part out would time a whole film out too, and the bytes
    // already over are over.
    private const int PartAttempts = 3;

    public ShareClient(HttpClient http, Uri shareOrigin, string firebaseApiKey, LocalFiles files, TimeProvider time)
    {
        _http = http;
        _origin = shareOrigin;
        _apiKey = firebaseApiKey;
        _files = files;
        _time = time;
    }

    /// <summary>
    /// Uploads an image the user dragged onto the share window. The bytes never
    /// touch disk: the app already holds them and a second copy would have to be
    /// cleaned up. What comes back is the link that goes in front of the polit.
    /// </summary>
    public async Task<Uri> UploadAsync(
        byte[] image, string contentType, CancellationToken cancellationToken = default, IProgress<double>? progress = null)
    {
        var token = await GetIdTokenAsync(cancellationToken).ConfigureAwait(false);

        using var request = new HttpRequestMessage(HttpMethod.Post, new Uri(_origin, "api/upload"));

        // The bytes go up in place, no copy. A known body for the common case; a
        // reporting one only when a caller wants the bar. The length has to be right
        // either way: HttpClient holds a request of the wrong size until the whole
        // thing is read, which for a carried file is never.
        HttpContent content;
        if (progress != null)
        {
            // The stream is read-only over the caller's array, so no copy is made and the array
            // cannot be changed through it.
            content = new ProgressContent(new MemoryStream(image, writable: false), image.Length, Reporter(image.Length, progress));
            content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        }
        else
        {
            content = new ByteArrayContent(image);
            content.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        }
        request.Content = content;

        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);

        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);

        // A 401 drops the cached token so the next call refreshes it. This call still fails.
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            _idToken = null;

        if (!response.IsSuccessStatusCode)
            throw new ShareException(await ErrorAsync(response, cancellationToken).ConfigureAwait(false) == DailyLimit ? DailyLimit : 
                "share.upload_failed", response.StatusCode);

        var body = await ReadAsync<UploadResponse>(response, cancellationToken).ConfigureAwait(false);
        return HttpsUrl(body.Url);
    }

    /// <summary>
    /// Uploads a file for another PC. What comes back is a code to type there and the link it
    /// points at; both run out together.
    /// </summary>
    public async Task<SentFile> SendFileAsync(string path, IProgress<double>? progress = null, CancellationToken cancellationToken = default)
    {
        // The file goes up without loading: a capped film does not fit in a byte[].
        await using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, useAsync: true);
        // The name is taken from the path once, and used both in the header and as the fallback
        // name.
        var name = Path.GetFileName(path);
        var report = Reporter(file.Length, progress);

        // One request up to the ceiling: the fewest things that can go wrong on a line that is not
        // good. Above it the file goes up in pieces, because a request that big is what an uploader
        // waits on until it times out.
        var sent = file.Length > MaxFileBytes
            ? await SendInPartsAsync<SendResponse>(file, "api/send/start",
                r => r.Headers.Add("X-MeldeRio-Name", Uri.EscapeDataString(name)), report, cancellationToken).ConfigureAwait(false)
            : await SendWholeAsync<SendResponse>(file, "api/send", "application/octet-stream",
                r => r.Headers.Add("X-MeldeRio-Name", Uri.EscapeDataString(name)), report, cancellationToken).ConfigureAwait(false);

        // A code must be exactly six characters and come with an expiry, or the send counts as
        // failed even on a 2xx.
        if (sent.Code is not { Length: 6 } || sent.ExpiresAt is not { } expires)
            throw new ShareException("share.upload_failed");
        return new SentFile(sent.Code, HttpsUrl(sent.Url), sent.Name ?? name, expires);
    }

    /// <summary>A ready-made message for the other PC: the code to type and the page the text is on,
    /// with the exact copy that was handed over.</summary>
    public async Task<SentFile> SendTextAsync(string text, CancellationToken cancellationToken = default)
    {
        // A text is a document, not a photo, and not a byte stream: it goes up as its own kind.
        using var content = new ByteArrayContent(Encoding.UTF8.GetBytes(text))
        {
            Headers = { ContentType = new MediaTypeHeaderValue("text/plain") { CharSet = "utf-8" } },
        };
        // A text is sent to the same endpoint as a file, told apart only by the kind header.
        using var request = await AuthorizedAsync(HttpMethod.Post, "api/send", content, cancellationToken).ConfigureAwait(false);
        request.Headers.Add("X-MeldeRio-Kind", "document");
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        var body = await ReadAuthorizedAsync<SendResponse>(response, "share.upload_failed", cancellationToken).ConfigureAwait(false);
        if (body.Code is not { Length: 6 } || body.ExpiresAt is not { } expires)
            throw new ShareException("share.upload_failed");
        // The text itself is returned with the code, so the caller holds exactly what was sent.
        return new SentFile(body.Code, HttpsUrl(body.Url), "document", expires, text);
    }

    /// <summary>A ready-made message someone has sent this PC, as text. Held only up to the limit a
    /// text can be.</summary>
    public async Task<string> ReadTextAsync(Uri url, CancellationToken cancellationToken = default)
    {
        using var buffer = new MemoryStream();
        await DownloadAsync(url, buffer, cancellationToken, received =>
        {
            // The limit is counted in bytes while the text is still arriving, because one UTF-8
            // character takes at most 4 bytes. 10,000 characters therefore allow at most 40,000
            // bytes, and anything larger is stopped before it is all held in memory.
            if (received > MaxTextChars * 4)
                throw new ShareException("share.upload_failed");
        }).ConfigureAwait(false);
        // GetBuffer hands back the stream's whole internal array, which can be longer than the
        // data. Only Length bytes are decoded.
        return Encoding.UTF8.GetString(buffer.GetBuffer(), 0, (int)buffer.Length);
    }

    /// <summary>
    /// Uploads a short film for the site, under the same one-time link as a photo. It keeps
    /// its own type so the page plays it in a player rather than showing it as a picture.
    /// </summary>
    public async Task<Uri> UploadVideoAsync(string path, IProgress<double>? progress, CancellationToken cancellationToken)
    {
        var type = VideoContentType(path) ?? throw new ShareException("share.upload_uploaded",
            HttpStatusCode.UnsupportedMediaType);

        await using var file = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.Read, 81920, useAsync: true);
        var report = Reporter(file.Length, progress);

        var video = file.Length > MaxFileBytes
            ? await SendInPartsAsync<UploadResponse>(file, "api/video/start",
                r => { r.Content = new ByteArrayContent(Array.Empty<byte>()) { Headers = { ContentType = new MediaTypeHeaderValue(type) } }; }, report, cancellationToken).ConfigureAwait(false)
            : await SendWholeAsync<UploadResponse>(file, "api/video", type, _ => { }, report, cancellationToken).ConfigureAwait(false);

        return HttpsUrl(video.Url);
    }

    /// <summary>The film types the app uploads, by the file's extension. Anything else is null.</summary>
    public static string? VideoContentType(string path) => Path.GetExtension(path).ToLowerInvariant() switch
    {
        ".mp4" => "video/mp4",
        ".m4v" => "video/mp4",
        ".mov" => "video/quicktime",
        ".mkv" => "video/x-matroska",
        _ => null,
    };

    // The last whole percent reported, so a byte count the size of a MB does not fire the bar a million times.
    private static Action<long> Reporter(long total, IProgress<double>? progress)
    {
        // Starting at -1 guarantees that the first call, even at 0%, reports.
        var percent = -1;
        return bytes =>
        {
            // A zero-length body reports 100% at once instead of dividing by zero. Integer percent
            // means a 1,000,000-byte file reports at most 101 times, from 0 through 100.
            var p = total == 0 ? 100 : (int)(bytes * 100 / total);
            if (p != percent)
            {
                percent = p;
                progress?.Report(p / 100d);
            }
        };
    }


    // One request carrying the whole file, at or below the ceiling.
    private async Task<T> SendWholeAsync<T>(
        FileStream file, string path, string contentType, Action<HttpRequestMessage> describe,
        Action<long> sent, CancellationToken cancellationToken) where T : class
    {
        var content = new ProgressContent(file, file.Length, sent) { Headers = { ContentType = new MediaTypeHeaderValue(contentType) } };
        using var request = await AuthorizedAsync(HttpMethod.Post, path, content, cancellationToken).ConfigureAwait(false);
        describe(request);
        using var response = await SendAsync(request, cancellationToken, TransferTimeout).ConfigureAwait(false);
        return await ReadAuthorizedAsync<T>(response, "share.upload_failed", cancellationToken).ConfigureAwait(false);
    }

    // One part per request, the file sent in order; the bar is computed here from the bytes
    // each part has sent.
    private async Task<T> SendInPartsAsync<T>(
        FileStream file, string startPath, Action<HttpRequestMessage> describe,
        Action<long> sent, CancellationToken cancellationToken) where T : class
    {
        using var open = await AuthorizedAsync(HttpMethod.Post, startPath, null, cancellationToken).ConfigureAwait(false);
        describe(open);
        // The total size is declared before any part is sent, and the server answers with the part
        // size to use.
        open.Headers.Add("X-MeldeRio-Size", file.Length.ToString(CultureInfo.InvariantCulture));
        using var opened = await SendAsync(open, cancellationToken).ConfigureAwait(false);
        var start = await ReadAuthorizedAsync<StartResponse>(opened, "share.upload_failed", cancellationToken).ConfigureAwait(false);
        // A session with no id, or a part size of zero or less, could never finish, so it fails
        // before any bytes are read.
        if (start.Id is not { Length: > 0 } session || start.PartSize <= 0)
            throw new ShareException("share.upload_failed");

        // The session id is escaped because it is put into the path of every part, the finish call
        // and the discard.
        var root = "api/parts/" + Uri.EscapeDataString(session);
        try
        {
            var parts = new List<PartResponse>();
            // One buffer serves every part, sized to the smaller of the part size and the whole
            // file, so a file just over the ceiling never allocates a full part it cannot fill.
            // Each part is read into the front of it and sent before the next read overwrites it.
            var buffer = new byte[(int)Math.Min(start.PartSize, file.Length)];
            var number = 1;
            while (file.Position < file.Length)
            {
                var offset = file.Position;
                // The last part is whatever is left. For example, a 250,000,000-byte file with a
                // part size of 100,000,000 goes up as parts of 100,000,000, 100,000,000 and
                // 50,000,000 bytes, numbered 1, 2 and 3.
                var length = (int)Math.Min(start.PartSize, file.Length - offset);
                await file.ReadExactlyAsync(buffer.AsMemory(0, length), cancellationToken).ConfigureAwait(false);
                // Parts are sent strictly in order and collected in that order. The finish call
                // lists them by number with the tag each one got back.
                parts.Add(await SendPartAsync($"{root}/{number}", buffer, length,
                    written => sent(offset + written), cancellationToken).ConfigureAwait(false));
                number++;
            }

            using var finish = await AuthorizedAsync(HttpMethod.Post, root + "/finish", JsonContent.Create(new { Parts = parts }), cancellationToken).ConfigureAwait(false);
            using var done = await SendAsync(finish, cancellationToken).ConfigureAwait(false);
            return await ReadAuthorizedAsync<T>(done, "share.upload_failed", cancellationToken).ConfigureAwait(false);
        }
        catch
        {
            // An upload that did not finish leaves its parts where they landed; a film is too big for those
            // to be left on the server to age out. Best effort: the failure already on its way is the real one.
            try
            {
                using var discard = await AuthorizedAsync(HttpMethod.Delete, root, null, CancellationToken.None).ConfigureAwait(false);
                using (await SendAsync(discard, CancellationToken.None).ConfigureAwait(false)) { }
            }
            catch (ShareException) { }
            throw;
        }
    }

    /// <summary>Sends one part, retried up to <see cref="PartAttempts"/> times.</summary>
    private async Task<PartResponse> SendPartAsync(
        string path, byte[] buffer, int length, Action<long> sent, CancellationToken cancellationToken)
    {
        // Each attempt builds its own request: one is consumed by the send. 
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                using var request = await AuthorizedAsync(HttpMethod.Post, path, null, cancellationToken).ConfigureAwait(false);
                // The MemoryStream wraps the shared buffer with no copy. Each attempt rereads the
                // same bytes from position zero, which is why a retry can resend the part.
                var content = new ProgressContent(new MemoryStream(buffer, 0, length, writable: false), length, sent)
                {
                    Headers = { ContentType = new MediaTypeHeaderValue("application/octet-stream") },
                };
                request.Content = content;
                using var response = await SendAsync(request, cancellationToken, TransferTimeout).ConfigureAwait(false);
                // A missing session is not worth retrying as a plain upload failure would be. It
                // is turned into a ShareException here, and because it still passes through the
                // retry filter it is retried like any other ShareException.
                if (response.StatusCode == HttpStatusCode.NotFound)
                    throw new ShareException("share.upload_failed");
                return await ReadAuthorizedAsync<PartResponse>(response, "share.upload_failed", cancellationToken).ConfigureAwait(false);
            }
            catch (ShareException) when (attempt < PartAttempts && !cancellationToken.IsCancellationRequested) { }
        }
    }

    // A request to the share site with the current identity token on it.
    private async Task<HttpRequestMessage> AuthorizedAsync(
        HttpMethod method, string path, HttpContent? content, CancellationToken cancellationToken)
    {
        var token = await GetIdTokenAsync(cancellationToken).ConfigureAwait(false);

        var request = new HttpRequestMessage(method, new Uri(_origin, path)) { Content = content };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return request;
    }

    // On a 401 the cached token is forgotten, so the next call signs in again.
    private async Task<T> ReadAuthorizedAsync<T>(HttpResponseMessage response, string failure, CancellationToken cancellationToken) where T : class
    {
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            _idToken = null;

        // A 2xx with an empty or null JSON body still throws in ReadAsync, so callers never see a
        // null T.
        return response.IsSuccessStatusCode
            ? await ReadAsync<T>(response, cancellationToken).ConfigureAwait(false)
            : throw new ShareException(await ErrorAsync(response, cancellationToken).ConfigureAwait(false) == DailyLimit ? DailyLimit : failure, response.StatusCode);
    }

    // What the server said when it refused. The caller matches on this, not on the wording next to it.
    private static async Task<string?> ErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        try
        {
            return (await response.Content.ReadFromJsonAsync<ErrorResponse>(cancellationToken).ConfigureAwait(false))?.Error;
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException or HttpRequestException)
        {
            return null;
        }
    }

    // --- share capability: someone sent this PC something -------------------

    /// <summary>Looks up the file behind a code typed here. Gone or expired is <c>null</c>.</summary>
    public async Task<SharedFile?> FindFileAsync(string code, CancellationToken cancellationToken = default)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(_origin, "api/receive/" + Uri.EscapeDataString(code)));
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        // On the receiving side a 404 is the normal answer for a wrong or lapsed code, so it
        // returns null instead of throwing. This lookup sends no token.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;
        if (!response.IsSuccessStatusCode)
            throw new ShareException("share.upload_failed", response.StatusCode);

        var found = await ReadAsync<FindResponse>(response, cancellationToken).ConfigureAwait(false);
        // Missing names become "file", and only the kind "document" counts as a text.
        return new SharedFile(HttpsUrl(found.Url), found.Name ?? "file", found.Size, found.Kind == "document", found.ExpiresAt);
    }

    /// <summary>Opens this PC's inbox on the share site under its name.</summary>
    public async Task<Inbox> OpenInboxAsync(string pcName, CancellationToken cancellationToken)
    {
        using var request = await AuthorizedAsync(HttpMethod.Post, "api/inbox",
            JsonContent.Create(new { Name = pcName }), cancellationToken).ConfigureAwait(false);
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        var body = await ReadAuthorizedAsync<InboxResponse>(response, "share.upload_failed", cancellationToken).ConfigureAwait(false);
        if (body is not { Id.Length: > 0 } || body.ExpiresAt is not { } expires)
            throw new ShareException("share.upload_failed");
        return new Inbox(body.Id, HttpsUrl(body.Url), expires);
    }

    /// <summary>
    /// This PC's inbox with what is in it. null when the id is unknown or lapsed; the caller
    /// opens a new one then.
    /// </summary>
    public async Task<InboxState?> GetInboxAsync(string id, CancellationToken cancellationToken)
    {
        using var request = await AuthorizedAsync(HttpMethod.Get, "api/inbox/" + Uri.EscapeDataString(id), null, cancellationToken).ConfigureAwait(false);
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The 404 is checked before ReadAuthorizedAsync, which would otherwise throw on it.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;
        var body = await ReadAuthorizedAsync<InboxStateResponse>(response, "share.upload_failed", cancellationToken).ConfigureAwait(false);
        // Batches without an id are dropped, since they could not be taken or declined later.
        // Missing lists become empty.
        var batches = (body.Batches ?? [])
            .Where(b => b.Id is { Length: > 0 })
            .Select(b => new InboxBatch(
                b.Id!, b.From ?? string.Empty, b.ExpiresAt,
                (b.Files ?? [])
                    .Select(f => new SharedFile(HttpsUrl(f.Url), f.Name ?? "file", f.Size, f.Kind == "document", null))
                    .ToList()))
            .ToList();
        return new InboxState(body.ExpiresAt, body.Pending, batches, body.PendingFrom ?? string.Empty);
    }

    /// <summary>Forgets a batch, whose files were taken. declined says this PC said no rather than that it
    /// took them.</summary>
    public async Task DropInboxBatchAsync(string inboxId, string batchId, bool declined, CancellationToken cancellationToken)
    {
        // The last path segment tells the server whether the batch was taken or declined.
        var tail = declined ? "/declined" : "/taken";
        var path = "api/inbox/" + Uri.EscapeDataString(inboxId) + "/" + Uri.EscapeDataString(batchId) + tail;
        using var request = await AuthorizedAsync(HttpMethod.Delete, path, null, cancellationToken).ConfigureAwait(false);
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        // The body is read only to surface a failure. A successful reply's content is ignored.
        await ReadAuthorizedAsync<ErrorResponse>(response, "share.upload_failed", cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Downloads a file the server served, into <paramref name="destination"/>.
    /// </summary>
    public async Task DownloadAsync(Uri url, Stream destination, CancellationToken cancellationToken,
        Action<long>? received = null)
    {
        // The transfer's own clock, under the caller's: a download that has stalled stops there rather
        // than holding its bytes and its handle.
        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The linked source fires on whichever comes first, the caller's cancellation or 30
        // minutes.
        limit.CancelAfter(TransferTimeout);
        try
        {
            // The headers are read first so the body streams straight to the destination and is
            // never buffered whole in memory.
            using var response = await _http.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, limit.Token).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
                throw new ShareException("share.download_failed", response.StatusCode);
            if (received is null)
            {
                // With no callback, the body is copied straight through on the transfer clock.
                await response.Content.CopyToAsync(destination, limit.Token).ConfigureAwait(false);
                return;
            }

            await using var source = await response.Content.ReadAsStreamAsync(limit.Token).ConfigureAwait(false);
            var buffer = new byte[81920];
            long total = 0;
            int read;
            while ((read = await source.ReadAsync(buffer, limit.Token).ConfigureAwait(false)) > 0)
            {
                await destination.WriteAsync(buffer.AsMemory(0, read), limit.Token).ConfigureAwait(false);
                // The running total counts bytes written so far, so the callback can stop a
                // download by throwing.
                total += read;
                received(total);
            }
        }
        catch (HttpRequestException ex)
        {
            throw new ShareException("share.upload_failed", null, ex);
        }
        // The stall clock's own exit. Not the caller's token: that says the polit walked
        // away, and shows nothing.
        catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            throw new ShareException("share.files.stalled", null, ex);
        }
    }

    // --- account -------------------------------------------------------

    /// <summary>The email of the Google account signed in on this machine, or null for an anonymous one;
    /// the share window shows it, so the polit can see whose page their links open.</summary>
    public string? SignedInEmail() => LoadAccount()?.Email;

    /// <summary>
    /// Upgrades the anonymous account to Google: a fresh IdP sign-in under the anonymous identity
    /// turns that identity into a Google one, so the uid and every file already up stay the same.
    /// An id the account has spent before is not an error — the second sign-in is the answer.
    /// </summary>
    public async Task<string> SignInWithGoogleAsync(string googleIdToken, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        var googleName = (string?)null;
        try
        {
            // A stored account with no email is an anonymous one, and only then is its token
            // fetched to link under. signUp is false so that this never mints a new anonymous
            // account just to link it. _gate is already held here, so the public GetIdTokenAsync,
            // which would wait on it again, cannot be used.
            var anonymous = LoadAccount() is { Email: null } ? await CurrentIdTokenAsync(signUp: false, cancellationToken).ConfigureAwait(false) : null;
            var response = await SignInWithIdpAsync(googleIdToken, anonymous, cancellationToken).ConfigureAwait(false);
            // A 400 from a linked sign-in comes back as null. It is retried once without the
            // anonymous id, so that a Google account already known to Firebase still signs in
            // instead of failing.
            if (response is null && anonymous is not null)
                response = await SignInWithIdpAsync(googleIdToken, null, cancellationToken).ConfigureAwait(false);
            if (response is null || string.IsNullOrEmpty(response.IdToken) || string.IsNullOrEmpty(response.RefreshToken))
                throw new ShareException("share.claim.failed");

            // A missing email is stored as "share.google" instead of null. A null email is how
            // LoadAccount's callers recognise an anonymous account, so a Google one must never
            // store null.
            var email = string.IsNullOrEmpty(response.Email) ? "share.google" : response.Email;
            SaveAccount(new StoredAccount(response.RefreshToken, email));
            _idToken = response.IdToken;
            // Google's expiresIn is a string of seconds, parsed by Seconds. Anything unreadable or
            // not positive becomes one hour.
            _idTokenExpires = _time.GetUtcNow() + Seconds(response.ExpiresIn);
            googleName = response.FullName ?? response.DisplayName;
            return email;
        }
        finally
        {
            // The gate is released before the name is saved. FriendsCallAsync takes the gate again
            // through GetIdTokenAsync, and SemaphoreSlim is not re-entrant, so holding it here
            // would deadlock.
            _gate.Release();
            // The polit's own name from Google. Best effort: the sign-in must not fail because the
            // name could not be saved.
            if (googleName is { Length: > 0 })
                try { await FriendsCallAsync<ErrorResponse>(HttpMethod.Put, "api/me", new { Name = googleName }, cancellationToken).ConfigureAwait(false); }
                catch (Exception ex) when (ex is ShareException or FriendsException) { }
        }
    }

    /// <summary>Sign out: drop the stored refresh token and the cached one, so the next upload mints a
    /// fresh anonymous account.</summary>
    public async Task SignOutAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            // Deleting the file and the cached token together means the next GetIdTokenAsync finds
            // nothing and signs up anonymously.
            _files.Delete(FileName);
            _idToken = null;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// The account as the server sees it (api/me): email, Premium, the device token, name, avatar
    /// and friend code. deviceId asks for this PC's device token.
    /// </summary>
    public async Task<AccountStatus> GetAccountAsync(string? deviceId, CancellationToken cancellationToken)
    {
        var token = await GetIdTokenAsync(cancellationToken).ConfigureAwait(false);

        var path = deviceId is null ? "api/me" : "api/me?device=" + Uri.EscapeDataString(deviceId);
        using var request = new HttpRequestMessage(HttpMethod.Get, new Uri(_origin, path));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);

        if (response.StatusCode == HttpStatusCode.Unauthorized)
            _idToken = null;

        if (!response.IsSuccessStatusCode)
            throw new ShareException("share.me.failed", response.StatusCode);

        var me = await ReadAsync<MeResponse>(response, cancellationToken).ConfigureAwait(false);
        return new AccountStatus(me.Email, me.SignedIn, me.Premium, me.PeriodEnd, me.DeviceToken, me.DeviceTokenExpiresAt,
            me.Name, me.Avatar, me.FriendCode, me.ShowInvite ?? true, me.Uid);
    }

    /// <summary>Which tools this account has spent for today, and when the day resets (api/tools).</summary>
    public async Task<ToolUses> GetToolUsesAsync(CancellationToken cancellationToken)
    {
        var body = await FriendsCallAsync<ToolUsesResponse>(HttpMethod.Get, "api/tools", null, cancellationToken).ConfigureAwait(false);
        // A tool counts as spent once its uses reach the limit, so a limit of zero lists it as
        // spent from the start.
        return new ToolUses(body.Premium, body.ResetsAt,
            (body.Tools ?? []).Where(t => t.Value.Used >= t.Value.Limit).Select(t => t.Key).ToArray());
    }

    /// <summary>
    /// Spends one use of a tool.
    /// </summary>
    public Task UseToolAsync(string tool, CancellationToken cancellationToken) =>
        FriendsCallAsync<ErrorResponse>(HttpMethod.Post, "api/tools/" + Uri.EscapeDataString(tool) + "/use", null, cancellationToken);

    /// <summary>
    /// A fresh bearer token for the app's own page, signing up first if there is no account yet.
    /// </summary>
    public Task<string> GetTokenAsync(CancellationToken cancellationToken) => GetIdTokenAsync(cancellationToken);

    /// <summary>Drops the cached token after the page says it went stale, so the next call mints anew.</summary>
    public void ForgetToken() => _idToken = null;

    public Task SetAvatarAsync(string avatar, CancellationToken cancellationToken) =>
        FriendsCallAsync<ErrorResponse>(HttpMethod.Put, "api/me", new Dictionary<string, object?> { ["avatar"] = avatar }, cancellationToken);

    /// <summary>Tells the host whether this PC wants its invitation offered.</summary>
    public Task SetShowInviteAsync(bool show, CancellationToken cancellationToken) =>
        FriendsCallAsync<ErrorResponse>(HttpMethod.Put, "api/me", new { ShowInvite = show }, cancellationToken);

    /// <summary>A new friend code, with which the earlier one stops working.</summary>
    public async Task<string> RotateFriendCodeAsync(CancellationToken cancellationToken) =>
        (await FriendsCallAsync<CodeResponse>(HttpMethod.Post, "api/friends/code", null, cancellationToken).ConfigureAwait(false)).Code
        ?? throw new ShareException("share.upload_failed");

    /// <summary>An invite link for a friend, and when it dies. The pet and face go with it as one card,
    /// or not at all.</summary>
    public async Task<FriendInvite> CreateInviteAsync(string? pet, string? face, CancellationToken cancellationToken)
    {
        // Both, or neither: a widget shows one card, and two that could disagree are not a card.
        var card = pet is null || face is null ? null : new { Pet = pet, Face = face };
        var body = await FriendsCallAsync<InviteResponse>(HttpMethod.Post, "api/friends/invite", new { Card = card },
            cancellationToken).ConfigureAwait(false);
        // An invite without a code or an expiry is not usable, even on a 2xx.
        if (body is not { Code: not null } || body.ExpiresAt is not { } expires)
            throw new ShareException("share.upload_failed");
        return new FriendInvite(body.Code, HttpsUrl(body.Url), expires);
    }

    /// <summary>Shares a photo with friends; hold keeps it back until the hold is over.</summary>
    public async Task PostPhotoAsync(byte[] photo, IProgress<double>? progress, CancellationToken cancellationToken, byte[]? thumb = null, bool hold = false)
    {
        var report = Reporter(photo.Length, progress);
        using var content = new ProgressContent(new MemoryStream(photo, false), photo.Length, report)
        {
            Headers = { ContentType = new MediaTypeHeaderValue("application/octet-stream") },
        };
        // A held share goes to its own endpoint. Only that endpoint's item can be taken back with
        // UndoHeldStoryAsync.
        using var request = await AuthorizedAsync(HttpMethod.Post, hold ? "api/stories/photo/held" : "api/stories/photo", content, cancellationToken).ConfigureAwait(false);
        AddThumb(request, thumb);
        using var response = await SendAsync(request, cancellationToken, TransferTimeout).ConfigureAwait(false);
        await ThrowUnlessFriendsOkAsync(response, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Sets the account's picture from an uploaded image. Returns the name the server gave it.</summary>
    public async Task<string> UploadAvatarAsync(byte[] picture, CancellationToken cancellationToken)
    {
        using var content = new ByteArrayContent(picture) { Headers = { ContentType = new MediaTypeHeaderValue("application/octet-stream") } };
        using var request = await AuthorizedAsync(HttpMethod.Post, "api/me/avatar", content, cancellationToken).ConfigureAwait(false);
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        await ThrowUnlessFriendsOkAsync(response, cancellationToken).ConfigureAwait(false);
        var name = (await ReadAsync<AvatarResponse>(response, cancellationToken).ConfigureAwait(false)).Avatar;
        // The returned name must start with "u-" and come back unchanged from
        // LanFileService.AvatarId. Anything else is refused before it is used as a name.
        if (name is null || !name.StartsWith("u-", StringComparison.Ordinal) || LanFileService.AvatarId(name) != name)
            throw new ShareException("share.upload_failed");
        return name;
    }

    /// <summary>Opens the phone mode: a link that takes photos from a phone into the tray, and when
    /// it dies.</summary>
    public async Task<PhotoCode> CreatePhotoCodeAsync(CancellationToken cancellationToken)
    {
        var opened = await FriendsCallAsync<PhotoCodeResponse>(HttpMethod.Post, "api/photo-code", null, cancellationToken).ConfigureAwait(false);
        if (opened.ExpiresAt is not { } expires)
            throw new ShareException("share.upload_failed");
        return new PhotoCode(HttpsUrl(opened.Url), expires);
    }

    /// <summary>A shared photo's bytes; null when there is no photo to take.</summary>
    public async Task<byte[]?> OpenPhotoAsync(string uid, CancellationToken cancellationToken)
    {
        using var request = await AuthorizedAsync(HttpMethod.Get, "api/photos/" + Uri.EscapeDataString(uid), null, cancellationToken).ConfigureAwait(false);
        using var response = await SendAsync(request, cancellationToken, TransferTimeout).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;
        await ThrowUnlessFriendsOkAsync(response, cancellationToken).ConfigureAwait(false);
        return await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false);
    }

    /// <summary>A shared item's thumb and, when the server gives it, its length in seconds; null when
    /// it is gone.</summary>
    public async Task<MediaThumb?> OpenThumbAsync(string uid, CancellationToken cancellationToken)
    {
        using var request = await AuthorizedAsync(HttpMethod.Get, "api/thumbs/" + Uri.EscapeDataString(uid), null, cancellationToken).ConfigureAwait(false);
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (response.StatusCode == HttpStatusCode.NotFound)
            return null;
        await ThrowUnlessFriendsOkAsync(response, cancellationToken).ConfigureAwait(false);
        // A missing or unreadable seconds header gives a thumb with no length, not an error.
        var seconds = response.Headers.TryGetValues("X-MeldeRio-Seconds", out var values) && int.TryParse(values.FirstOrDefault(), out var s) ? s : (int?)null;
        return new MediaThumb(await response.Content.ReadAsByteArrayAsync(cancellationToken).ConfigureAwait(false), seconds);
    }

    // A shared photo or film may carry its thumb, base64 in a header.
    private static void AddThumb(HttpRequestMessage request, byte[]? thumb)
    {
        if (thumb is not null)
            request.Headers.Add("X-MeldeRio-Thumb", Convert.ToBase64String(thumb));
    }

    /// <summary>
    /// Shares a short film with friends, as a photo is shared; hold keeps it back until the hold is over.
    /// </summary>
    public async Task PostVideoAsync(Stream video, long length, IProgress<double>? progress, CancellationToken cancellationToken,
        byte[]? thumb = null, bool hold = false)
    {
        var report = Reporter(length, progress);
        // The caller's stream is read from its current position for exactly length bytes, and is
        // not disposed here.
        using var content = new ProgressContent(video, length, report)
        {
            Headers = { ContentType = new MediaTypeHeaderValue("application/octet-stream") },
        };
        using var request = await AuthorizedAsync(HttpMethod.Post, hold ? "api/stories/video/held" : "api/stories/video", content, cancellationToken).ConfigureAwait(false);
        AddThumb(request, thumb);
        using var response = await SendAsync(request, cancellationToken, TransferTimeout).ConfigureAwait(false);
        await ThrowUnlessFriendsOkAsync(response, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>Takes a held share back. False is too late, not a failure: the hold was already over.</summary>
    public async Task<bool> UndoHeldStoryAsync(CancellationToken cancellationToken)
    {
        using var request = await AuthorizedAsync(HttpMethod.Delete, "api/stories/held", null, cancellationToken).ConfigureAwait(false);
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        // 409 is how the server says the hold is already over. It is an answer, not a failure.
        if (response.StatusCode == HttpStatusCode.Conflict)
            return false;
        await ThrowUnlessFriendsOkAsync(response, cancellationToken).ConfigureAwait(false);
        return true;
    }



    /// <summary>Saves a shared film into a stream; false when the account no longer has it.</summary>
    public async Task<bool> SaveVideoAsync(string uid, Stream destination, CancellationToken cancellationToken)
    {
        using var request = await AuthorizedAsync(HttpMethod.Get, "api/videos/" + Uri.EscapeDataString(uid), null, cancellationToken).ConfigureAwait(false);
        using var response = await SendAsync(request, cancellationToken, TransferTimeout).ConfigureAwait(false);
        // 404 is checked before the OK check so that a missing film is false instead of a
        // FriendsException.
        if (response.StatusCode == HttpStatusCode.NotFound)
            return false;
        await ThrowUnlessFriendsOkAsync(response, cancellationToken).ConfigureAwait(false);
        await response.Content.CopyToAsync(destination, cancellationToken).ConfigureAwait(false);
        return true;
    }

    /// <summary>Adds a contact by the code they handed out and returns who they are; the status
    /// sentence comes from FriendsException.</summary>
    public async Task<FriendInfo> RedeemFriendCodeAsync(string code, CancellationToken cancellationToken)
    {
        var body = await FriendsCallAsync<RedeemResponse>(HttpMethod.Post, "api/friends/code/redeem",
            new { Code = code }, cancellationToken).ConfigureAwait(false);
        // The friend is parsed from raw JSON by FriendsClient.Friend. An entry with no uid is
        // treated as a failed redeem.
        if (body.Friend is not { } entry || FriendsClient.Friend(entry) is not { Uid.Length: > 0 } friend)
            throw new ShareException("share.upload_failed");
        return friend;
    }

    public Task RemoveFriendAsync(string uid, CancellationToken cancellationToken) =>
        FriendsCallAsync<ErrorResponse>(HttpMethod.Delete, "api/friends/" + Uri.EscapeDataString(uid), null, cancellationToken);

    // --- incense rooms -------------------------------------------------

    /// <summary>The rooms this account is in, with the server's clock and how long a stick burns.</summary>
    public async Task<IncenseRoomList> ListIncenseRoomsAsync(CancellationToken cancellationToken)
    {
        var body = await FriendsCallAsync<RoomsResponse>(HttpMethod.Get, "api/incense/rooms", null, cancellationToken).ConfigureAwait(false);
        return new IncenseRoomList(
            (body.Rooms ?? Array.Empty<RoomRowResponse>())
                .Select(r => new IncenseRoomRow(r.Code, r.Name, r.Admin, r.People, r.Burning,
                    r.MineLitAt is { } lit ? DateTimeOffset.FromUnixTimeMilliseconds(lit) : null))
                .ToList(),
            DateTimeOffset.FromUnixTimeMilliseconds(body.Now), TimeSpan.FromMilliseconds(body.BurnMs));
    }

    public async Task<(string Code, string Name)> CreateIncenseRoomAsync(string name, CancellationToken cancellationToken)
    {
        var room = await FriendsCallAsync<RoomRefResponse>(HttpMethod.Post, "api/incense/rooms", new { Name = name }, cancellationToken).ConfigureAwait(false);
        return (room.Code, room.Name);
    }

    public async Task<(string Code, string Name)> JoinIncenseRoomAsync(string code, CancellationToken cancellationToken)
    {
        var room = await FriendsCallAsync<RoomRefResponse>(HttpMethod.Post, "api/incense/join", new { Code = code }, cancellationToken).ConfigureAwait(false);
        return (room.Code, room.Name);
    }

    /// <summary>Lights a stick in a room with a wish; returns the stick and the lighter's row.</summary>
    public async Task<(IncenseStick Stick, IncensePerson Person)> LightIncenseAsync(string code, string wish, CancellationToken cancellationToken)
    {
        var lit = await FriendsCallAsync<LitResponse>(HttpMethod.Post, "api/incense/rooms/" + Uri.EscapeDataString(code) + "/light",
            new { Wish = wish }, cancellationToken).ConfigureAwait(false);
        var stick = lit.Stick;
        var person = lit.Person;
        return (new IncenseStick(stick.Id, stick.Uid, DateTimeOffset.FromUnixTimeMilliseconds(stick.LitAt), stick.Wish),
            new IncensePerson(person.Uid, person.Name, person.Avatar, person.Sticks, DateTimeOffset.FromUnixTimeMilliseconds(person.LastAt)));
    }

    public Task KickFromIncenseRoomAsync(string code, string uid, CancellationToken cancellationToken) =>
        FriendsCallAsync<ErrorResponse>(HttpMethod.Delete,
            "api/incense/rooms/" + Uri.EscapeDataString(code) + "/members/" + Uri.EscapeDataString(uid), null, cancellationToken);

    public Task LeaveIncenseRoomAsync(string code, CancellationToken cancellationToken) =>
        FriendsCallAsync<ErrorResponse>(HttpMethod.Post, "api/incense/rooms/" + Uri.EscapeDataString(code) + "/leave", null, cancellationToken);

    public Task DeleteIncenseRoomAsync(string code, CancellationToken cancellationToken) =>
        FriendsCallAsync<ErrorResponse>(HttpMethod.Delete, "api/incense/rooms/" + Uri.EscapeDataString(code), null, cancellationToken);

    private async Task<T> FriendsCallAsync<T>(HttpMethod method, string path, object? body, CancellationToken cancellationToken) where T : class
    {
        // A call without a body leaves Content null rather than sending an empty JSON one.
        using var request = await AuthorizedAsync(method, path, body is null ? null : JsonContent.Create(body), cancellationToken).ConfigureAwait(false);
        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        await ThrowUnlessFriendsOkAsync(response, cancellationToken).ConfigureAwait(false);
        // A 204 has no body to parse. Callers that expect one get an empty ErrorResponse cast to
        // T, which only ErrorResponse callers can take.
        return response.StatusCode == HttpStatusCode.NoContent ? (T)(object)new ErrorResponse(null) : await ReadAsync<T>(response, cancellationToken).ConfigureAwait(false);
    }

    private async Task ThrowUnlessFriendsOkAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.StatusCode == HttpStatusCode.Unauthorized)
            _idToken = null;
        if (!response.IsSuccessStatusCode)
        {
            var body = await ReadErrorAsync(response, cancellationToken).ConfigureAwait(false);
            // Unlike ReadAuthorizedAsync, friends calls pass the server's own error code, and who
            // it concerns, through to the caller.
            throw new FriendsException(body?.Error ?? "share.upload_failed", body?.Who, response.StatusCode);
        }
    }

    private static async Task<ErrorResponse?> ReadErrorAsync(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        try
        {
            return await response.Content.ReadFromJsonAsync<ErrorResponse>(cancellationToken).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is JsonException or NotSupportedException or HttpRequestException)
        {
            return null;
        }
    }

    /// <summary>Only ever over TLS: an endpoint that came back over plain HTTP is not one the share
    /// site is known to serve from.</summary>
    private static Uri HttpsUrl(string? value)
    {
        // Any URL the server returns must be absolute https, or the call fails as an upload
        // failure.
        if (!Uri.TryCreate(value, UriKind.Absolute, out var url) ||
            url.Scheme != Uri.UriSchemeHttps)
        {
            throw new ShareException("share.upload_failed");
        }
        return url;
    }

    // --- tokens --------------------------------------------------------

    private async Task<string> GetIdTokenAsync(CancellationToken cancellationToken)
    {
        // Every token read and write, and the stored file, goes through this one gate. Two
        // concurrent uploads therefore never both sign up and overwrite each other's account.
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // With signUp true, CurrentIdTokenAsync either returns a token or throws, so the
            // null-forgiving operator holds.
            return (await CurrentIdTokenAsync(signUp: true, cancellationToken).ConfigureAwait(false))!;
        }
        finally
        {
            _gate.Release();
        }
    }

    // Caller holds _gate. signUp false reads the state without making an account: the sign-in path asks
    // first so an already signed-in machine keeps its anonymous id when the Google sign-in runs
    // under it, and an unsigned one learns it has none.
    private async Task<string?> CurrentIdTokenAsync(bool signUp, CancellationToken cancellationToken)
    {
        // A cached token is used only while more than five minutes of its life remain. For
        // example, a token that expires at 12:00 is replaced from 11:55 on, so it cannot lapse
        // while a request is in flight.
        if (_idToken is not null && _time.GetUtcNow() < _idTokenExpires - ExpirySlack)
            return _idToken;

        var saved = LoadAccount();
        // A refresh refused with 400 returns null and falls through to a fresh sign-up. Any other
        // failure throws instead, so a server outage never swaps this PC onto a new account.
        var tokens = saved is null ? null : await RefreshAsync(saved.RefreshToken, cancellationToken).ConfigureAwait(false);
        if (tokens is null)
        {
            // No account, or its token was refused (deleted, or migrated to another project): a fresh
            // anonymous account is made rather than leaving this PC locked out.
            if (!signUp)
                return null;
            tokens = await SignUpAsync(cancellationToken).ConfigureAwait(false);
            // A fresh sign-up must not inherit the old account's email. Clearing saved makes the
            // account below save as anonymous.
            saved = null;
        }
        if (string.IsNullOrEmpty(tokens.IdToken) || string.IsNullOrEmpty(tokens.RefreshToken))
            throw new ShareException("share.upload_failed");

        // A Google account keeps its own email; a fresh anonymous one clears it.
        SaveAccount(new StoredAccount(tokens.RefreshToken, saved?.Email));
        _idToken = tokens.IdToken;
        _idTokenExpires = _time.GetUtcNow() + tokens.ExpiresIn;
        return _idToken;
    }

    // Signs in with the Google ID token itself. linkTo names the anonymous identity, which migrates;
    // null is the re-sign-in path. null back also covers "the account has spent this id before": the
    // caller retries without linking.
    private async Task<IdpResponse?> SignInWithIdpAsync(string googleIdToken, string? linkTo, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post,
            "https://identitytoolkit.googleapis.com/v1/accounts:signInWithIdp?key=" + Uri.EscapeDataString(_apiKey))
        {
            Content = JsonContent.Create(new IdpRequest(
                "id_token=" + Uri.EscapeDataString(googleIdToken) + "&providerId=google.com",
                "http://localhost", true, linkTo)),
        };

        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        // Firebase answers 400 for a Google token it will not take, including one already used. It
        // comes back as null so the caller can retry.
        if (response.StatusCode == HttpStatusCode.BadRequest)
            return null;
        if (!response.IsSuccessStatusCode)
            throw new ShareException("share.claim.failed", response.StatusCode);

        return await ReadAsync<IdpResponse>(response, cancellationToken).ConfigureAwait(false);
    }

    // The polit's own name on Google, longest first: fullName, then displayName. Both exist only on
    // some sign-ins.
    private sealed record IdpResponse(
        [property: JsonPropertyName("idToken")] string IdToken,
        [property: JsonPropertyName("refreshToken")] string RefreshToken,
        [property: JsonPropertyName("expiresIn")] string ExpiresIn,
        [property: JsonPropertyName("email")] string? Email,
        [property: JsonPropertyName("fullName")] string? FullName = null,
        [property: JsonPropertyName("displayName")] string? DisplayName = null);

    private sealed record IdpRequest(
        [property: JsonPropertyName("postBody")] string PostBody,
        [property: JsonPropertyName("requestUri")] string RequestUri,
        [property: JsonPropertyName("returnSecureToken")] bool ReturnSecureToken,
        [property: JsonPropertyName("idToken"), JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)] string? IdToken);

    private async Task<Tokens> SignUpAsync(CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post,
            "https://identitytoolkit.googleapis.com/v1/accounts:signUp?key=" + Uri.EscapeDataString(_apiKey))
        {
            Content = JsonContent.Create(new { ReturnSecureToken = true }),
        };

        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw new ShareException("share.account.failed", response.StatusCode);
        var body = await ReadAsync<SignUpResponse>(response, cancellationToken).ConfigureAwait(false);

        return new Tokens(body.IdToken, body.RefreshToken, Seconds(body.ExpiresIn));
    }

    private async Task<Tokens?> RefreshAsync(string refreshToken, CancellationToken cancellationToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post,
            "https://securetoken.googleapis.com/v1/token?key=" + Uri.EscapeDataString(_apiKey))
        {
            Content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "refresh_token"),
                new KeyValuePair<string, string>("refresh_token", refreshToken),
            }),
        };

        using var response = await SendAsync(request, cancellationToken).ConfigureAwait(false);

        // 400 means the refresh token was refused, so a new account is made. Other errors throw
        // instead.
        if (response.StatusCode == HttpStatusCode.BadRequest)
            return null;
        if (!response.IsSuccessStatusCode)
            throw new ShareException("share.account.failed", response.StatusCode);

        var body = await ReadAsync<RefreshResponse>(response, cancellationToken).ConfigureAwait(false);
        return new Tokens(body.IdToken, body.RefreshToken, Seconds(body.ExpiresIn));
    }

    // --- transport -----------------------------------------------------

    private async Task<HttpResponseMessage> SendAsync(
        HttpRequestMessage request, CancellationToken cancellationToken, TimeSpan? timeout = null)
    {

        using var limit = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
        // The caller's token stops a request at once; the clock under it stops one that has stalled.
        limit.CancelAfter(timeout ?? RequestTimeout);

        try
        {
            return await _http.SendAsync(request, limit.Token).ConfigureAwait(false);
        }
        catch (HttpRequestException ex)
        {
            throw new ShareException("share.upload_failed", null, ex);
        }
        // A clock's exit, not the caller's: it is reported as a stall.
        catch (OperationCanceledException ex) when (!cancellationToken.IsCancellationRequested)
        {
            throw new ShareException("share.files.stalled", null, ex);
        }
    }

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken) where T : class
    {
        try
        {
            // Content that deserializes to null is treated like malformed JSON.
            return await response.Content.ReadFromJsonAsync<T>(cancellationToken).ConfigureAwait(false) ??
                throw new ShareException("share.upload_failed");
        }
        catch (JsonException ex)
        {
            throw new ShareException("share.upload_failed", null, ex);
        }
    }

    /// <summary>
    /// Firebase sends the lifetime as a string. For example, "3600" becomes one hour, and a
    /// missing, unparsable or non-positive value also falls back to 3600 seconds.
    /// </summary>
    private static TimeSpan Seconds(string? value) =>
        TimeSpan.FromSeconds(int.TryParse(value, out var seconds) && seconds > 0 ? seconds : 3600);

    private StoredAccount? LoadAccount()
    {
        var protectedBytes = _files.ReadAllBytesOrNull(FileName);
        if (protectedBytes is null)
            return null;

        try
        {
            var text = Encoding.UTF8.GetString(DpapiProtector.Unprotect(protectedBytes, Purpose));
            // A blob beginning with '{' is the JSON record. Anything else is the older format, a
            // bare refresh token with no email, which loads as an anonymous account. SaveAccount
            // always writes JSON, so the next save upgrades the file.
            if (text.StartsWith('{')) 
                return JsonSerializer.Deserialize<StoredAccount>(text);
            
            return new StoredAccount(text, null);
        }
        catch (Exception ex) when (ex is System.Security.Cryptography.CryptographicException or JsonException)
        {
            // A blob the store could not place is not an account: sign-in mints a fresh one.
            return null;
        }
    }

    private void SaveAccount(StoredAccount account) => _files.WriteAllBytesAtomic(FileName,
        DpapiProtector.Protect(JsonSerializer.SerializeToUtf8Bytes(account), Purpose));

    private sealed record StoredAccount(
        [property: JsonPropertyName("refreshToken")] string RefreshToken,
        [property: JsonPropertyName("email")] string? Email);

    private sealed record Tokens(string IdToken, string RefreshToken, TimeSpan ExpiresIn);

    private sealed record MeResponse(
        [property: JsonPropertyName("email")] string? Email,
        [property: JsonPropertyName("signedIn")] bool SignedIn,
        [property: JsonPropertyName("premium")] bool Premium,
        [property: JsonPropertyName("periodEnd")] DateTimeOffset? PeriodEnd,
        [property: JsonPropertyName("deviceToken")] string? DeviceToken,
        [property: JsonPropertyName("deviceTokenExpiresAt")] DateTimeOffset? DeviceTokenExpiresAt,
        [property: JsonPropertyName("name")] string? Name = null,
        [property: JsonPropertyName("avatar")] string? Avatar = null,
        [property: JsonPropertyName("friendCode")] string? FriendCode = null,
        [property: JsonPropertyName("showInvite")] bool? ShowInvite = null,
        [property: JsonPropertyName("uid")] string? Uid = null);

    private sealed record CodeResponse([property: JsonPropertyName("code")] string? Code);

    private sealed record AvatarResponse([property: JsonPropertyName("avatar")] string? Avatar);

    /// <summary>
    /// These rows use default property names, so they match the server's JSON only
    /// case-insensitively.
    /// </summary>
    private sealed record RoomRowResponse(string Code, string Name, bool Admin, int People, int Burning, long? MineLitAt);

    /// <summary>
    /// Now and BurnMs are Unix milliseconds and a duration in milliseconds.
    /// </summary>
    private sealed record RoomsResponse(IReadOnlyList<RoomRowResponse>? Rooms, long Now, long BurnMs);

    private sealed record RoomRefResponse(string Code, string Name);

    private sealed record StickResponse(long Id, string Uid, long LitAt, string Wish);

    private sealed record PersonResponse(string Uid, string? Name, string? Avatar, int Sticks, long LastAt);

    private sealed record LitResponse(StickResponse Stick, PersonResponse Person);

    private sealed record PhotoCodeResponse(
        [property: JsonPropertyName("url")] string? Url,
        [property: JsonPropertyName("expiresAt")] DateTimeOffset? ExpiresAt);

    private sealed record InviteResponse(
        [property: JsonPropertyName("code")] string? Code,
        [property: JsonPropertyName("url")] string? Url,
        [property: JsonPropertyName("expiresAt")] DateTimeOffset? ExpiresAt);

    private sealed record RedeemResponse([property: JsonPropertyName("friend")] JsonElement? Friend);

    private sealed record UploadResponse([property: JsonPropertyName("url")] string? Url);

    private sealed record SendResponse(
        [property: JsonPropertyName("code")] string? Code,
        [property: JsonPropertyName("url")] string? Url,
        [property: JsonPropertyName("name")] string? Name,
        [property: JsonPropertyName("expiresAt")] DateTimeOffset? ExpiresAt);

    // A body that reports how much of it has gone, read from its source in chunks of a known total.
    private sealed class ProgressContent : HttpContent
    {
        private const int ChunkBytes = 81920;
        private readonly Stream _source;
        private readonly long _length;
        private readonly Action<long> _written;

        public ProgressContent(Stream source, long length, Action<long> written)
        {
            _source = source;
            _length = length;
            _written = written;
        }

        /// <summary>
        /// The overload without a token exists for callers of the older API; it serializes with no
        /// cancellation.
        /// </summary>
        protected override Task SerializeToStreamAsync(Stream stream, TransportContext? context) =>
            SerializeToStreamAsync(stream, context, CancellationToken.None);

        protected override async Task SerializeToStreamAsync(Stream stream, TransportContext? context, CancellationToken cancellationToken)
        {
            // The buffer is at most 80 KB and at least one byte, so an empty body still gets a
            // valid array and the loop simply never runs.
            var buffer = new byte[(int)Math.Min(ChunkBytes, Math.Max(_length, 1))];
            long sent = 0;
            while (sent < _length)
            {
                var read = await _source.ReadAsync(buffer.AsMemory(0, (int)Math.Min(buffer.Length, _length - sent)), cancellationToken).ConfigureAwait(false);
                // A source that runs dry before the promised length throws. The Content-Length
                // already sent cannot be changed, so a short body would otherwise leave the server
                // waiting.
                if (read == 0)
                    throw new EndOfStreamException();
                await stream.WriteAsync(buffer.AsMemory(0, read), cancellationToken).ConfigureAwait(false);
                sent += read;
                _written(sent);
            }
        }

        /// <summary>
        /// The length is always known. A fixed Content-Length is sent, not chunked encoding.
        /// </summary>
        protected override bool TryComputeLength(out long length)
        {
            length = _length;
            return true;
        }
    }

    private sealed record StartResponse(
        [property: JsonPropertyName("id")] string? Id,
        [property: JsonPropertyName("partSize")] long PartSize);

    /// <summary>
    /// The tag the server gave each part, sent back on finish to assemble the file.
    /// </summary>
    private sealed record PartResponse(
        [property: JsonPropertyName("partNumber")] int PartNumber,
        [property: JsonPropertyName("etag")] string ETag);

    private sealed record ToolUseResponse(int Used, int Limit);

    private sealed record ToolUsesResponse(bool Premium, DateTimeOffset ResetsAt, Dictionary<string, ToolUseResponse>? Tools);

    private sealed record ErrorResponse(
        [property: JsonPropertyName("error")] string? Error,
        [property: JsonPropertyName("who")] string? Who = null);

    private sealed record FindResponse(
        [property: JsonPropertyName("url")] string? Url,
        [property: JsonPropertyName("name")] string? Name,
        [property: JsonPropertyName("size")] long Size,
        [property: JsonPropertyName("kind")] string? Kind = null,
        [property: JsonPropertyName("expiresAt")] DateTimeOffset? ExpiresAt = null);

    private sealed record InboxResponse(
        [property: JsonPropertyName("id")] string? Id,
        [property: JsonPropertyName("url")] string? Url,
        [property: JsonPropertyName("expiresAt")] DateTimeOffset? ExpiresAt);

    private sealed record InboxStateResponse(
        [property: JsonPropertyName("expiresAt")] DateTimeOffset ExpiresAt,
        [property: JsonPropertyName("pending")] int Pending,
        [property: JsonPropertyName("batches")] List<BatchResponse>? Batches,
        [property: JsonPropertyName("pendingFrom")] string? PendingFrom);

    private sealed record BatchResponse(
        [property: JsonPropertyName("id")] string? Id,
        [property: JsonPropertyName("from")] string? From,
        [property: JsonPropertyName("expiresAt")] DateTimeOffset ExpiresAt,
        [property: JsonPropertyName("files")] List<FindResponse>? Files);

    // The JSON Firebase sign-up returns: the client carries it only long enough to
    // lift the two tokens out for storage.
    private sealed record SignUpResponse(
        [property: JsonPropertyName("idToken")] string IdToken,
        [property: JsonPropertyName("refreshToken")] string RefreshToken,
        [property: JsonPropertyName("expiresIn")] string ExpiresIn);

    // Exactly what Firebase's refresh endpoint returns (note the snake_case names).
    private sealed record RefreshResponse(
        [property: JsonPropertyName("id_token")] string IdToken,
        [property: JsonPropertyName("refresh_token")] string RefreshToken,
        [property: JsonPropertyName("expires_in")] string ExpiresIn);
}
