/*
 * Listens on a per-user named pipe, reads one newline-terminated message per connection and hands
 * it to the sink. Start creates the first pipe instance and a background accept loop, which passes
 * each connected instance to HandleAsync on its own task. Ordinary events go to OnEvent;
 * permission requests wait for the sink's answer, written back as one line. DisposeAsync cancels
 * the shared stop token that bounds the loop and every handler.
 */
using System.IO.Pipes;
using System.Security.Principal;
using System.Text;
using Microsoft.Win32.SafeHandles;

using MeldeRio.Windows.Core.Diagnostics;
namespace MeldeRio.Windows.Core.Island;

/// <summary>Current-user named-pipe listener.  Each message is independent; the final app owns the user action UI.</summary>
public sealed class IslandPipeServer(string pipeName, IIslandEventSink sink, ICompanionLog log) : IAsyncDisposable
{
    readonly CancellationTokenSource _stop = new();
    Task? _acceptLoop;

    public void Start()
    {
        NamedPipeServerStream first;
        // With FirstPipeInstance, creation fails when the name already has an instance; that
        // access error is rethrown as IOException.
        try { first = Create(firstInstance: true); }
        catch (UnauthorizedAccessException ex) { throw new IOException("unable to start Island hook pipe", ex); }
        _acceptLoop = Task.Run(() => AcceptLoopAsync(first));
    }

    public async ValueTask DisposeAsync()
    {
        _stop.Cancel();
        // Only the accept loop is awaited; handler tasks see the cancelled token but are not
        // waited for.
        if (_acceptLoop is not null) try { await _acceptLoop.ConfigureAwait(false); } catch (OperationCanceledException) { }
        _stop.Dispose();
    }

    NamedPipeServerStream Create(bool firstInstance)
    {
        var options = PipeOptions.CurrentUserOnly | PipeOptions.Asynchronous;
        if (firstInstance) options |= PipeOptions.FirstPipeInstance;
        return new NamedPipeServerStream(pipeName, PipeDirection.InOut, NamedPipeServerStream.MaxAllowedServerInstances,
            PipeTransmissionMode.Byte, options);
    }

    async Task AcceptLoopAsync(NamedPipeServerStream first)
    {
        var pipe = first;
        while (!_stop.IsCancellationRequested)
        {
            try { await pipe.WaitForConnectionAsync(_stop.Token).ConfigureAwait(false); }
            catch (OperationCanceledException) { await pipe.DisposeAsync().ConfigureAwait(false); return; }
            catch (IOException ex)
            {
                // A failed connection must not disable hooks for the whole login session; the next client gets a
                // fresh pipe instance.
                log.Warn("island hook pipe connection failed; listener will retry", ex);
                await pipe.DisposeAsync().ConfigureAwait(false);
                pipe = Create(firstInstance: false);
                continue;
            }

            NamedPipeServerStream connected = pipe;
            // The next instance exists before the handler starts, so another client can connect
            // while this one is served.
            pipe = Create(firstInstance: false);
            _ = Task.Run(() => HandleAsync(connected));
        }

        await pipe.DisposeAsync().ConfigureAwait(false);
    }

    async Task HandleAsync(NamedPipeServerStream pipe)
    {
        await using var owned = pipe.ConfigureAwait(false);
        try
        {
            using var readTimeout = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token);
            // A client that connects but sends no full line within five seconds is dropped.
            readTimeout.CancelAfter(TimeSpan.FromSeconds(5));
            var line = await LineReader.ReadLineAsync(pipe, IslandProtocol.MaxMessageBytes, readTimeout.Token).ConfigureAwait(false);
            if (line is null) return;
            var message = HookMessage.Parse(line);
            // Tool payloads can be large; only the event kind is logged, and PostToolUse not at all.
            if (message.Kind != HookEventKind.PostToolUse)
                log.Info("island hook received " + message.Kind);
            if (message.Kind != HookEventKind.PermissionRequest)
            {
                sink.OnEvent(message);
                return;
            }

            await HandlePermissionAsync(pipe, message).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is IOException or OperationCanceledException or IslandProtocolException)
        {
            log.Warn("island hook connection dropped", ex);
            return;
        }
        catch (Exception ex)
        {
            log.Error("island hook connection faulted", ex);
        }
    }

    async Task HandlePermissionAsync(NamedPipeServerStream pipe, HookMessage message)
    {
        using var lifetime = CancellationTokenSource.CreateLinkedTokenSource(_stop.Token);
        lifetime.CancelAfter(IslandProtocol.PermissionWait);
        // This one-byte read completes when the client closes the pipe or sends anything more,
        // serving as a disconnect signal while the sink decides.
        var disconnect = pipe.ReadAsync(new byte[1], lifetime.Token).AsTask();

        var request = sink.OnPermissionRequest(message, lifetime.Token);
        // If the read finishes first, only this request's lifetime token is cancelled; the shared
        // stop token is untouched.
        if ((await Task.WhenAny(request, disconnect).ConfigureAwait(false)) != request)
        {
            // Connection disappeared.  Cancel only this invocation.
            lifetime.Cancel();
            return;
        }

        PermissionReply? reply;
        try { reply = await request.ConfigureAwait(false); }
        catch (OperationCanceledException) { reply = PermissionDecision.AskInAgent; }

        var bytes = Utf8Lines.Encoding.GetBytes(DecisionLine.ToLine(reply));
        // CancellationToken.None lets the reply go out even if lifetime has fired; the final
        // Cancel then ends the pending one-byte read.
        await pipe.WriteAsync(bytes, CancellationToken.None).ConfigureAwait(false);
        await pipe.FlushAsync(CancellationToken.None).ConfigureAwait(false);
        lifetime.Cancel();
    }
}

static class LineReader
{
    /// <summary>
    /// Reads 4096-byte chunks until one holds a newline, keeping only the bytes before it; anything
    /// after the newline in that chunk is dropped. A line of exactly maxBytes passes, one byte more
    /// throws. End of stream before a newline returns null, even after partial data.
    /// </summary>
    public static async Task<string?> ReadLineAsync(Stream stream, int maxBytes, CancellationToken cancellationToken)
    {
        using var buffer = new MemoryStream();
        var one = new byte[4096];
        int read, line;
        do
        {
            read = await stream.ReadAsync(one, cancellationToken).ConfigureAwait(false);
            if (read == 0) return null;
            line = Array.IndexOf(one, (byte)'\n', 0, read);
            var length = line >= 0 ? line : read;
            if (buffer.Length + length > maxBytes) throw new IslandProtocolException("Island message exceeds the byte cap");
            buffer.Write(one, 0, length);
        }
        while (line < 0);
        // Bytes that the encoding rejects surface as DecoderFallbackException and become a
        // protocol error.
        try { return Utf8Lines.Encoding.GetString(buffer.GetBuffer(), 0, (int)buffer.Length); }
        catch (DecoderFallbackException) { throw new IslandProtocolException("Island message is not UTF-8"); }
    }
}
