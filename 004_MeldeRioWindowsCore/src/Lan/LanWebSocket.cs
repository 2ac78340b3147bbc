/*
 * Runs a WebSocket server for the LAN path directly on a TcpListener. Start binds to a port, and
 * an accept loop hands each TCP client to a handler, with concurrent connections capped by an
 * interlocked counter. The handler reads the HTTP upgrade request, validates it with LanHandshake
 * and replies 101 or 400. It then wraps the stream in a server-side WebSocket and passes a
 * WebSocketLanSocket to the caller's callback, closing it afterwards. The wrapper serializes sends
 * and reassembles text messages under a size limit with strict UTF-8 decoding. One cancellation
 * source, cancelled on dispose, stops the loop, handshakes and callbacks.
 */
using System.Buffers;
using System.Net;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Security.Cryptography;
using System.Text;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Protocol;

namespace MeldeRio.Windows.Core.Lan;

/// <summary>
/// LAN 経路の WebSocket 接続。
/// </summary>
public interface ILanSocket : IAsyncDisposable
{
    Task SendAsync(string json, CancellationToken cancellationToken);

    /// <summary>クライアントが閉じた場合・接続が失われた場合は null。</summary>
    Task<string?> ReceiveAsync(CancellationToken cancellationToken);

    Task CloseAsync();
}

/// <summary>
/// WebSocket ハンドシェイクのサーバー側を TCP 上に自前実装する。
/// 拡張ネゴシエーションは受け付けず、不正なリクエストは false を返す。
/// </summary>
internal static class LanHandshake
{
    /// <summary>
    /// Bounds the bytes read while looking for the blank line that ends the headers. A request that
    /// fills this much without one is rejected.
    /// </summary>
    public const int MaxHeaderBytes = 8 * 1024;

    /// <summary>
    /// Sent for every failed upgrade. It declares an empty body and closes, so the client does not
    /// wait for more.
    /// </summary>
    public static readonly byte[] BadRequestResponse =
        Encoding.ASCII.GetBytes(
            "HTTP/1.1 400 Bad Request\r\nConnection: close\r\nContent-Length: 0\r\n\r\n");

    /// <summary>
    /// The fixed GUID from RFC 6455 that is appended to the client key before hashing.
    /// </summary>
    private const string AcceptGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

    /// <summary>
    /// SHA-1 of key plus GUID, Base64-encoded. The 20-byte hash always encodes to 28 characters.
    /// </summary>
    public static string ComputeAccept(string key)
    {
        byte[] hash = SHA1.HashData(Encoding.ASCII.GetBytes(key + AcceptGuid));
        return Convert.ToBase64String(hash);
    }

    public static bool TryParse(string request, out string key)
    {
        key = string.Empty;
        // A well-formed request ends with a blank line, so the split leaves trailing empty
        // strings. Fewer than two elements means there was no CRLF at all.
        string[] lines = request.Split("\r\n");
        if (lines.Length < 2)
        {
            return false;
        }

        // Requires exactly three space-separated parts, with case-sensitive GET and HTTP/1.1. The
        // request target is not examined.
        string[] requestLine = lines[0].Split(' ');
        if (requestLine.Length != 3 ||
            !requestLine[0].Equals("GET", StringComparison.Ordinal) ||
            !requestLine[2].Equals("HTTP/1.1", StringComparison.Ordinal))
        {
            return false;
        }

        Dictionary<string, string> headers = new(StringComparer.OrdinalIgnoreCase);
        // Headers are read up to the first empty line. A header line with no colon, or starting
        // with one, rejects the whole request.
        foreach (string line in lines.Skip(1).TakeWhile(l => l.Length > 0))
        {
            int colon = line.IndexOf(':', StringComparison.Ordinal);
            if (colon <= 0)
            {
                return false;
            }

            // 重複ヘッダーは先着を残し後着を捨てる。
            headers.TryAdd(line[..colon].Trim(), line[(colon + 1)..].Trim());
        }

        // Any extension offer rejects the request rather than being ignored, since the 101
        // response never agrees to one.
        if (headers.ContainsKey("Sec-WebSocket-Extensions"))
        {
            return false;
        }

        // Connection may be a list such as "keep-alive, Upgrade", so its comma-separated tokens
        // are checked. The version must be exactly "13".
        if (!headers.TryGetValue("Upgrade", out string? upgrade) ||
            !upgrade.Equals("websocket", StringComparison.OrdinalIgnoreCase) ||
            !headers.TryGetValue("Connection", out string? connection) ||
            !connection.Split(',').Any(token => token.Trim().Equals("Upgrade", StringComparison.OrdinalIgnoreCase)) ||
            !headers.TryGetValue("Sec-WebSocket-Version", out string? wsVersion) ||
            wsVersion != "13" ||
            !headers.TryGetValue("Sec-WebSocket-Key", out string? webSocketKey))
        {
            return false;
        }

        try
        {
            // The key must decode to 16 bytes, which is 24 Base64 characters. Malformed Base64
            // throws FormatException and also yields false.
            if (Convert.FromBase64String(webSocketKey).Length != 16)
            {
                return false;
            }
        }
        catch (FormatException)
        {
            return false;
        }

        // The key is kept as received (trimmed), because the accept hash must be computed over the
        // client's exact string.
        key = webSocketKey;
        return true;
    }

    /// <summary>
    /// The reply carries only the upgrade headers and the accept hash, with no subprotocol or
    /// extension headers.
    /// </summary>
    public static byte[] SwitchingProtocolsResponse(string key) => Encoding.ASCII.GetBytes(
        "HTTP/1.1 101 Switching Protocols\r\n" +
        "Upgrade: websocket\r\n" +
        "Connection: Upgrade\r\n" +
        $"Sec-WebSocket-Accept: {ComputeAccept(key)}\r\n\r\n");
}

/// <summary>WebSocket 上の ILanSocket 実装（テキストメッセージのみ扱う）。</summary>
internal sealed class WebSocketLanSocket : ILanSocket
{
    /// <summary>
    /// Throws on invalid bytes instead of substituting U+FFFD. Only received messages are decoded
    /// with it.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 = new(encoderShouldEmitUTF8Identifier: false, throwOnInvalidBytes: true);
    private WebSocket _socket;
    /// <summary>
    /// Allows one send at a time, so concurrent SendAsync callers do not overlap on the WebSocket,
    /// which permits only one outstanding send.
    /// </summary>
    private readonly SemaphoreSlim _sendLock = new(1, 1);

    public WebSocketLanSocket(WebSocket socket)
    {
        _socket = socket;
    }

    public async Task SendAsync(string json, CancellationToken cancellationToken)
    {
        // Encoding happens before taking the lock. Each call becomes one complete text message.
        byte[] bytes = Encoding.UTF8.GetBytes(json);
        await _sendLock.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            await _socket.SendAsync(bytes, WebSocketMessageType.Text, endOfMessage: true, cancellationToken)
                .ConfigureAwait(false);
        }
        finally
        {
            _sendLock.Release();
        }
    }

    public async Task<string?> ReceiveAsync(CancellationToken cancellationToken)
    {
        // One 8 KB rented buffer is reused for every fragment, while the MemoryStream accumulates
        // the whole message.
        byte[] rented = ArrayPool<byte>.Shared.Rent(8 * 1024);
        try
        {
            using MemoryStream message = new();
            while (true)
            {
                WebSocketReceiveResult result =
                    await _socket.ReceiveAsync(rented, cancellationToken).ConfigureAwait(false);
                // A close frame yields null, the same result as a lost connection.
                if (result.MessageType == WebSocketMessageType.Close)
                {
                    return null;
                }
                if (result.MessageType != WebSocketMessageType.Text)
                {
                    throw new ProtocolException(LanErrorMessages.LanBinaryNotSupported);
                }
                message.Write(rented, 0, result.Count);
                // The limit applies to the total across fragments. It is checked after each
                // append, so the stream can pass the limit by at most one fragment before the
                // throw.
                if (message.Length > LanProtocol.MaxFrameBytes)
                {
                    throw new ProtocolException(LanErrorMessages.LanMessageTooLarge);
                }
                if (result.EndOfMessage)
                {
                    break;
                }
            }

            // 不正なバイト列は文字置換せず拒否する。
            try
            {
                // GetBuffer may return an array longer than the data, so only the first Length
                // bytes are decoded. An empty message gives an empty string.
                return StrictUtf8.GetString(message.GetBuffer(), 0, (int)message.Length);
            }
            catch (DecoderFallbackException)
            {
                throw new ProtocolException(LanErrorMessages.LanNonUtf8Message);
            }
        }
        catch (WebSocketException)
        {
            return null;
        }
        finally
        {
            // The buffer goes back to the pool without clearing, so the last received bytes remain
            // in it.
            ArrayPool<byte>.Shared.Return(rented, clearArray: false);
        }
    }

    /// <summary>
    /// Sends the close frame without waiting for the peer's reply, capped at two seconds. Failure
    /// or timeout is swallowed, so calling this from a finally block does not throw.
    /// </summary>
    public async Task CloseAsync()
    {
        using CancellationTokenSource timeout = new(TimeSpan.FromSeconds(2));
        try
        {
            await _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "done", timeout.Token)
                .ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is WebSocketException or OperationCanceledException)
        {
        }
    }

    /// <summary>
    /// Disposes immediately without waiting for any send or receive in progress.
    /// </summary>
    public ValueTask DisposeAsync()
    {
        _socket.Dispose();
        _sendLock.Dispose();
        return ValueTask.CompletedTask;
    }
}

/// <summary>LAN 接続を受け付ける自前 TCP WebSocket サーバー。</summary>
public sealed class LanWebSocketServer : IAsyncDisposable
{
    /// <summary>
    /// Used both as the listen backlog and as the cap on concurrently handled clients.
    /// </summary>
    private const int MaxConnections = 16;

    private readonly TcpListener _listener;
    private readonly Func<ILanSocket, CancellationToken, Task> _onConnection;
    private readonly ICompanionLog _log;
    private readonly Task _acceptLoop;
    /// <summary>
    /// The number of clients currently being handled. The accept loop increments it, and each
    /// handler's finally block decrements it.
    /// </summary>
    private int _connections;
    /// <summary>
    /// Shared by the accept loop, handshake timeouts, handshake writes and every connection
    /// callback.
    /// </summary>
    private readonly CancellationTokenSource _stop = new();

    private LanWebSocketServer(TcpListener listener, Func<ILanSocket, CancellationToken, Task> onConnection,
        ICompanionLog log)
    {
        _listener = listener;
        _onConnection = onConnection;
        _log = log;
        // Read from the bound endpoint, so it reports the actual port the OS chose when 0 was
        // requested.
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        // The accept loop starts here, so connections are accepted as soon as Start returns.
        _acceptLoop = Task.Run(AcceptLoopAsync);
    }

    public int Port { get; }

    /// <summary>preferredPort が使えなければ OS 任意ポートへ退避する。</summary>
    public static LanWebSocketServer Start(IPAddress bindAddress, int preferredPort,
        Func<ILanSocket, CancellationToken, Task> onConnection, ICompanionLog log)
    {
        // Tries the preferred port, then 0 (any free port). Distinct avoids a second attempt when
        // 0 was preferred. Only AddressAlreadyInUse moves on to the next candidate; other socket
        // errors propagate.
        foreach (int port in new[] { preferredPort, 0 }.Distinct())
        {
            TcpListener listener = new(bindAddress, port);
            try
            {
                listener.Start(MaxConnections);
                return new LanWebSocketServer(listener, onConnection, log);
            }
            catch (SocketException ex) when (ex.SocketErrorCode == SocketError.AddressAlreadyInUse)
            {
                listener.Stop();
                log.Warn(ErrorIds.LanPortInUse, ex);
            }
        }

        throw new LanUnavailableException(LanErrorMessages.LanNoPort);
    }

    private async Task AcceptLoopAsync()
    {
        while (!_stop.IsCancellationRequested)
        {
            TcpClient client;
            try
            {
                client = await _listener.AcceptTcpClientAsync(_stop.Token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (Exception ex) when (ex is SocketException or ObjectDisposedException)
            {
                // Disposal stops the listener, which can make the accept throw. That case ends the
                // loop quietly, while other failures are logged and accepting continues.
                if (_stop.IsCancellationRequested)
                {
                    break;
                }

                _log.Warn(ErrorIds.LanSocket, ex);
                continue;
            }

            // Increment first, then check. With 16 clients active, the 17th sees 17, undoes its
            // increment and is dropped without any HTTP response.
            if (Interlocked.Increment(ref _connections) > MaxConnections)
            {
                Interlocked.Decrement(ref _connections);
                client.Dispose();
                continue;
            }

            // The handler is not awaited. It catches its own exceptions and releases its slot in
            // the counter.
            _ = Task.Run(() => HandleClientAsync(client));
        }
    }

    private async Task HandleClientAsync(TcpClient client)
    {
        try
        {
            using (client)
            {
                // Disables Nagle's algorithm so that small handshake replies and frames are sent
                // without delay.
                client.NoDelay = true;
                NetworkStream stream = client.GetStream();
                string? key = await ReadUpgradeAsync(stream).ConfigureAwait(false);
                if (key is null)
                {
                    await stream.WriteAsync(LanHandshake.BadRequestResponse, _stop.Token).ConfigureAwait(false);
                    return;
                }

                // The 101 reply must be fully written before the WebSocket takes over the same
                // stream.
                await stream.WriteAsync(LanHandshake.SwitchingProtocolsResponse(key), _stop.Token)
                    .ConfigureAwait(false);
                WebSocket socket = WebSocket.CreateFromStream(stream, new WebSocketCreationOptions
                {
                    IsServer = true,
                    KeepAliveInterval = TimeSpan.Zero,
                });
                await using WebSocketLanSocket socketWrapper = new(socket);
                try
                {
                    // The callback receives the server-wide token, so it is cancelled only when
                    // the whole server is disposed.
                    await _onConnection(socketWrapper, _stop.Token).ConfigureAwait(false);
                }
                finally
                {
                    // Runs whether the callback returns or throws. The await using then disposes
                    // the wrapper, and the using block disposes the client.
                    await socketWrapper.CloseAsync().ConfigureAwait(false);
                }
            }
        }
        catch (Exception ex) when (ex is OperationCanceledException or IOException or SocketException
                                       or ObjectDisposedException or ProtocolException
                                       or WebSocketException or InvalidOperationException)
        {
            // 相手の切断・不正なリクエスト: この接続だけを終わらせる
        }
        catch (Exception ex)
        {
            _log.Error(ErrorIds.HostConnectionFailed, ex);
        }
        finally
        {
            Interlocked.Decrement(ref _connections);
        }
    }

    /// <summary>
    /// 要求ヘッダーを空行まで読み、妥当な Upgrade 要求なら Sec-WebSocket-Key を返す。
    /// 空行の後に余分なバイトが続く要求・時間切れ・上限超過は null。
    /// </summary>
    private async Task<string?> ReadUpgradeAsync(NetworkStream stream)
    {
        using CancellationTokenSource timeout = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token);
        // Gives the handshake five seconds, linked to server shutdown.
        timeout.CancelAfter(UpgradeTimeout);

        byte[] buffer = new byte[LanHandshake.MaxHeaderBytes];
        int length = 0;
        try
        {
            while (length < buffer.Length)
            {
                // Each read fills the space left after the bytes already received.
                int read = await stream.ReadAsync(buffer.AsMemory(length), timeout.Token).ConfigureAwait(false);
                if (read == 0)
                {
                    return null;
                }

                length += read;
                // The whole received prefix is searched each time, so a terminator split across
                // two reads is still found.
                int headerEnd = buffer.AsSpan(0, length).IndexOf("\r\n\r\n"u8);
                if (headerEnd >= 0)
                {
                    // Any bytes after the blank line cause rejection. For example, if the
                    // terminator ends at byte 200 but 210 bytes arrived, the request is refused.
                    if (length != headerEnd + 4)
                    {
                        return null;
                    }

                    // ASCII decoding replaces non-ASCII bytes with '?', and the parser then sees
                    // those characters.
                    string request = Encoding.ASCII.GetString(buffer, 0, headerEnd + 4);
                    return LanHandshake.TryParse(request, out string key) ? key : null;
                }
            }
        }
        catch (OperationCanceledException) when (!_stop.IsCancellationRequested)
        {
            return null; // ハンドシェイク時間切れ
        }

        // The buffer filled up without a terminator.
        return null; // 届かずに上限に達した
    }

    private static readonly TimeSpan UpgradeTimeout = TimeSpan.FromSeconds(5);

    public async ValueTask DisposeAsync()
    {
        // Cancels first so that the loop and handlers see shutdown, then stops the listener to
        // unblock a pending accept.
        await _stop.CancelAsync().ConfigureAwait(false);
        _listener.Stop();
        try
        {
            // Only the accept loop is awaited. Handlers still running observe the cancelled token
            // on their own.
            await _acceptLoop.ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
        }

        _stop.Dispose();
    }
}
