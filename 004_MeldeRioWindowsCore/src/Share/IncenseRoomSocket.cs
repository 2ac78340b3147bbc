/*
 * Parses room codes and room links, and keeps a WebSocket open to a room's event stream, turning
 * each JSON text message into a RoomMessage record. After Start, a background loop connects with a
 * bearer token, receives and parses messages, and raises Received and ConnectionChanged from that
 * loop's thread. A failed or dropped connection is retried after a growing delay, and the loop
 * stops for good on cancellation, on a kicked or gone answer, or on a "forgotten" close.
 * DisposeAsync cancels the loop and waits for it to finish.
 */
using System.Net.WebSockets;
using System.Text;
using System.Text.Json;

namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// Carries the uid field of a "removed" message, or an empty string when that field is JSON null.
/// </summary>
public sealed record RoomRemoved(string Uid) : RoomMessage;

public sealed record RoomKicked : RoomMessage;

public sealed record RoomGone : RoomMessage;

public static partial class IncenseCodes
{
    /// <summary>
    /// Parse accepts only these 30 characters, which leave out the digits 0 and 1 and the letters
    /// I, L, O and U.
    /// </summary>
    private const string Alphabet = "23456789ABCDEFGHJKMNPQRSTVWXYZ";

    /// <summary>
    /// Captures exactly six ASCII letters or digits after "/room/", followed by a slash, query,
    /// fragment or the end of input; e.g. "h/room/abc234?x" captures "abc234". Whether those six
    /// are in Alphabet is checked later by Parse.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex(@"/room/([A-Za-z0-9]{6})(?:[/?#]|\s*$)", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex LinkPattern();

    /// A code typed or pasted, or a room link, in any case.
    public static string? Parse(string input)
    {
        // A link wins: when it matches, only the captured six characters are used and any dashes
        // elsewhere in the input are irrelevant.
        var link = LinkPattern().Match(input);
        // Without a link, dashes are removed and the result is trimmed and upper-cased, so "
        // abc-234" becomes "ABC234".
        var bare = (link.Success
                ? link.Groups[1].Value
                : input.Replace("-", string.Empty, StringComparison.Ordinal).Trim())
            .ToUpperInvariant();
        // A pasted code may carry the "CBC-" prefix: with the dashes gone it is the first three of
        // nine characters, so a code that itself starts with CBC stays whole.
        if (bare.Length == 9 && bare.StartsWith("CBC", StringComparison.Ordinal)) bare = bare[3..];
        // "ABC234" passes; "AB1234" returns null because 1 is not in Alphabet.
        return bare.Length == 6 && bare.All(Alphabet.Contains) ? bare : null;
    }

    /// <summary>
    /// True for any link shape, even one whose code Parse would reject.
    /// </summary>
    public static bool IsLink(string input) => LinkPattern().IsMatch(input);

    /// <summary>
    /// Only six-character codes get a dash after the third character ("ABC234" becomes "ABC-234");
    /// any other length comes back unchanged.
    /// </summary>
    public static string Format(string code) =>
        code.Length == 6 ? code.Substring(0, 3) + "-" + code.Substring(3) : code;

    /// Short link with no scheme prefix: host, "/room/", then the code without dashes.
    public static string Link(Uri origin, string code) =>
        origin.Host + "/room/" + code.Replace("-", string.Empty, StringComparison.Ordinal);
}

/// The room socket: reconnects with a 1s doubling backoff capped at 60s,
/// and pings every 45 seconds while connected.
public sealed class IncenseRoomSocket : IAsyncDisposable
{
    private ShareClient share;

    private Uri shareOrigin;

    private string code;

    private TimeProvider time;

    /// <summary>
    /// Cap on one reassembled message; a larger one makes ReceiveAsync throw.
    /// </summary>
    private const int MaxFrame = 1024 * 1024;

    private static readonly TimeSpan PingEvery = TimeSpan.FromSeconds(45);

    private static readonly TimeSpan FirstRetry = TimeSpan.FromSeconds(1);

    private static readonly TimeSpan LastRetry = TimeSpan.FromMinutes(1);

    /// <summary>
    /// Non-null between Start and DisposeAsync; Start uses it to ignore repeat calls.
    /// </summary>
    private CancellationTokenSource? _run;

    private Task? _loop;

    public IncenseRoomSocket(ShareClient share, Uri shareOrigin, string code, TimeProvider time)
    {
        this.share = share;
        this.shareOrigin = shareOrigin;
        this.code = code;
        this.time = time;
    }

    public event Action<RoomMessage>? Received;

    public event Action<bool>? ConnectionChanged;

    public void Start()
    {
        if (_run is null)
        {
            var run = new CancellationTokenSource();
            _run = run;
            _loop = Task.Run(() => RunAsync(run.Token));
        }
    }

    public async ValueTask DisposeAsync()
    {
        var run = _run;
        if (run is null)
        {
            return;
        }

        // Cleared before any await, so a second DisposeAsync returns at once.
        _run = null;
        await run.CancelAsync().ConfigureAwait(false);
        try
        {
            await (_loop ?? Task.CompletedTask).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }

        // Disposed only after the loop has ended, so the loop never touches a disposed token
        // source.
        run.Dispose();
    }

    private async Task RunAsync(CancellationToken stop)
    {
        var backoff = FirstRetry;
        while (!stop.IsCancellationRequested)
        {
            try
            {
                using var socket = new ClientWebSocket();
                // Needed so socket.HttpStatusCode is filled in for the exception filters below.
                socket.Options.CollectHttpResponseDetails = true;
                // Turns off the built-in keep-alive; PingAsync sends its own text "ping" instead.
                socket.Options.KeepAliveInterval = TimeSpan.Zero;
                // The bearer goes in the handshake, not the URL: it is as sensitive
                // as a session token and must not land in logs.
                socket.Options.SetRequestHeader("Authorization", "Bearer " + await share.GetTokenAsync(stop).ConfigureAwait(false));
                var target = new UriBuilder(new Uri(
                    shareOrigin,
                    $"app/share/v1/stick/{Uri.EscapeDataString(code)}/events")) {
                    Scheme = shareOrigin.Scheme == Uri.UriSchemeHttp ? "ws" : "wss"
                }.Uri;
                try
                {
                    await socket.ConnectAsync(target, stop).ConfigureAwait(false);
                }
                catch (WebSocketException) when (socket.HttpStatusCode is
                    System.Net.HttpStatusCode.Forbidden or
                    System.Net.HttpStatusCode.NotFound or
                    System.Net.HttpStatusCode.Gone)
                {
                    // A 403 becomes RoomKicked and a 404 or 410 becomes RoomGone when a handler is
                    // attached; with or without one, the loop stops with no retry.
                    if (Received is { } gone)
                    {
                        gone(socket.HttpStatusCode == System.Net.HttpStatusCode.Forbidden
                            ? new RoomKicked()
                            : new RoomGone());
                    }
                    else
                    {
                        break;
                    }
                    break;
                }
                catch (WebSocketException) when (socket.HttpStatusCode == System.Net.HttpStatusCode.Unauthorized)
                {
                    // Drops the cached token, then rethrows into the general catch below so the
                    // attempt is retried after the backoff.
                    share.ForgetToken();
                    throw;
                }
                // Linked to stop, so pinging ends on disposal or when this connection ends.
                using var pings = CancellationTokenSource.CreateLinkedTokenSource(stop);
                var pinger = PingAsync(socket, pings.Token);
                try
                {
                    // The backoff resets to one second only when a hello arrives, not on the
                    // handshake alone, so a server that accepts and then drops keeps the delay
                    // growing.
                    if (await ReceiveAsync(socket, connected: () => backoff = FirstRetry, stop).ConfigureAwait(false))
                    {
                        break;
                    }
                }
                finally
                {
                    // The pinger is cancelled and awaited before the using disposes the socket.
                    await pings.CancelAsync().ConfigureAwait(false);
                    await pinger.ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException) when (stop.IsCancellationRequested)
            {
                break;
            }
            catch (Exception)
            {
            }
            finally
            {
                // Runs for every attempt, including failed handshakes and the final one before a
                // break, so false can be raised without an earlier true.
                ConnectionChanged?.Invoke(false);
            }
            try
            {
                // The delay runs on the injected TimeProvider; cancellation during the wait ends
                // the loop.
                await Task.Delay(backoff, time, stop).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            // Successive waits are 1, 2, 4, 8, 16, 32, then 60 seconds from then on.
            backoff = TimeSpan.FromTicks(Math.Min(backoff.Ticks * 2, LastRetry.Ticks));
        }
    }

    /// True if the room ended for good (the host closed it): the caller stops retrying.
    private async Task<bool> ReceiveAsync(ClientWebSocket socket, Action connected, CancellationToken stop)
    {
        // Messages arrive in chunks of up to 16 KiB, and frame gathers them until EndOfMessage.
        var buffer = new byte[16 * 1024];
        using var frame = new MemoryStream();
        while (socket.State == WebSocketState.Open)
        {
            var result = await socket.ReceiveAsync(new ArraySegment<byte>(buffer), stop).ConfigureAwait(false);
            if (result.MessageType == WebSocketMessageType.Close)
            {
                // Answers the server's close, then checks whether the reason text was "forgotten".
                await socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None).ConfigureAwait(false);
                var forgotten = result.CloseStatusDescription == "forgotten";
                if (forgotten)
                {
                    Received?.Invoke(new RoomKicked());
                }
                // Any other close returns false, so RunAsync reconnects.
                return forgotten;
            }
            frame.Write(buffer, 0, result.Count);
            // Checked after each chunk, so an oversized message fails before it is fully buffered;
            // the IOException leads to a retry.
            if (frame.Length > MaxFrame)
            {
                throw new IOException("Room frame too long.");
            }
            if (!result.EndOfMessage)
            {
                continue;
            }
            // Decodes straight from the stream's buffer, then resets the length so the same stream
            // holds the next message.
            var text = Encoding.UTF8.GetString(frame.GetBuffer(), 0, (int)frame.Length);
            frame.SetLength(0);
            if (Parse(text) is not { } message)
            {
                continue;
            }
            if (message is RoomHello)
            {
                // Resets the backoff and raises ConnectionChanged(true) before the hello itself
                // goes to Received.
                connected();
                ConnectionChanged?.Invoke(true);
            }
            Received?.Invoke(message);
            if (message is RoomKicked or RoomGone)
            {
                return true;
            }
        }
        // Reached when the socket leaves the Open state without a close message; RunAsync then
        // reconnects.
        return false;
    }

    private static async Task PingAsync(ClientWebSocket socket, CancellationToken stop)
    {
        try
        {
            while (true)
            {
                await Task.Delay(PingEvery, stop).ConfigureAwait(false);
                // Send errors end pinging quietly; the receive side notices a dead socket.
                await socket.SendAsync(new ArraySegment<byte>("ping"u8.ToArray()), WebSocketMessageType.Text, true, stop).ConfigureAwait(false);
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (WebSocketException)
        {
        }
    }

    /// Null for anything malformed: a bad frame must not kill the connection.
    internal static RoomMessage? Parse(string text)
    {
        // The server's answer to a ping is dropped before any JSON parsing.
        if (text == "pong")
        {
            return null;
        }
        try
        {
            using var document = JsonDocument.Parse(text);
            var root = document.RootElement;
            // A missing property raises KeyNotFoundException and a wrong JSON kind raises
            // InvalidOperationException, and both end up as null below; an unknown type also gives
            // null.
            return root.GetProperty("type").GetString() switch {
                "hello" => new RoomHello(
                    Time(root.GetProperty("startedAt")),
                    TimeSpan.FromMilliseconds(root.GetProperty("sticksDurationMs").GetDouble()),
                    root.GetProperty("name").GetString() ?? string.Empty,
                    root.GetProperty("host").GetString() ?? string.Empty,
                    root.GetProperty("hostAppId").GetString() ?? string.Empty,
                    root.GetProperty("people").EnumerateArray().Select(ReadPerson).ToList(),
                    root.GetProperty("sticks").EnumerateArray().Select(ReadStick).ToList()),
                "lit" => new RoomLit(
                    ReadStick(root.GetProperty("stick")),
                    ReadPerson(root.GetProperty("person"))),
                "removed" => new RoomRemoved(
                    root.GetProperty("uid").GetString() ?? string.Empty),
                "kicked" => new RoomKicked(),
                "gone" => new RoomGone(),
                _ => null
            };
        }
        catch (Exception exception) when (exception is JsonException or KeyNotFoundException or InvalidOperationException or FormatException)
        {
            return null;
        }
    }

    /// <summary>
    /// Reads whole milliseconds since the Unix epoch.
    /// </summary>
    private static DateTimeOffset Time(JsonElement value)
        => DateTimeOffset.FromUnixTimeMilliseconds(value.GetInt64());

    /// <summary>
    /// Unlike GetProperty, this returns null when the property is absent or not a string, such as
    /// JSON null or a number.
    /// </summary>
    private static string? Text(JsonElement value, string name)
        => value.TryGetProperty(name, out var result) && result.ValueKind == JsonValueKind.String
            ? result.GetString()
            : null;

    /// Signature optional: a missing one must not throw away the whole hello.
    private static IncenseStick ReadStick(JsonElement value)
        => new(
            value.GetProperty("number").GetInt64(),
            value.GetProperty("uid").GetString() ?? string.Empty,
            Time(value.GetProperty("at")),
            Text(value, "signature"));

    /// <summary>
    /// Name and appId are optional, while uid, sticks and joined must be present or the whole
    /// message parses to null.
    /// </summary>
    private static IncensePerson ReadPerson(JsonElement value)
        => new(
            value.GetProperty("uid").GetString() ?? string.Empty,
            Text(value, "name"),
            Text(value, "appId"),
            value.GetProperty("sticks").GetInt32(),
            Time(value.GetProperty("joined")));
}
