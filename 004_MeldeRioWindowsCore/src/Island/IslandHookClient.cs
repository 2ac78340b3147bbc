using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Text;

namespace MeldeRio.Windows.Core.Island;

/// <summary>Invisible Codex hook path.  One connection carries one already-bounded JSONL message and at most one reply.</summary>
public static class IslandHookClient
{
    /// <summary>
    /// Kept short so a hook never stalls the agent when the companion is not running.
    /// </summary>
    public static readonly TimeSpan ConnectTimeout = TimeSpan.FromMilliseconds(250);

    /// <param name="trace">
    /// Optional diagnostics callback that receives short descriptions of what the hook did or why it gave up.
    /// The identity decision itself is never altered by it.
    /// </param>
    public static PermissionReply? Send(HookMessage message, string pipeName, string expectedServerPath,
        TimeSpan permissionWait, CancellationToken cancellationToken = default, Action<string>? trace = null)
    {
        try
        {
            // CurrentUserOnly makes the client refuse a pipe owned by another user.
            using var pipe = new System.IO.Pipes.NamedPipeClientStream(".", pipeName, System.IO.Pipes.PipeDirection.InOut,
                System.IO.Pipes.PipeOptions.CurrentUserOnly);
            pipe.Connect((int)ConnectTimeout.TotalMilliseconds);
            // The pipe name alone is not trusted: the server process image must match the expected
            // executable before any payload is written. The check is a Win32 one; elsewhere the
            // current-user-only pipe is all there is.
            if (OperatingSystem.IsWindows() && !ServerIsExpected(pipe, expectedServerPath, trace)) return null;
            var line = Utf8Lines.Encoding.GetBytes(message.ToJsonLine());
            // Local guard too: an oversized payload is never sent to the server.
            if (line.Length > IslandProtocol.MaxMessageBytes) return null;
            pipe.Write(line);
            pipe.Flush();
            trace?.Invoke($"island hook wrote {message.Kind}; payloadBytes={line.Length}");
            // Non-permission events expect no reply; waiting for drain keeps the message from
            // being lost when the process exits right after (Windows only: a socket keeps what was
            // written after close).
            if (message.Kind != HookEventKind.PermissionRequest) { if (OperatingSystem.IsWindows()) pipe.WaitForPipeDrain(); return null; }
            using var wait = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
            wait.CancelAfter(permissionWait);
            // Blocks up to permissionWait; a timeout throws OperationCanceledException and ends
            // with a null decision.
            return DecisionLine.Parse(LineReader.ReadLineAsync(pipe, IslandProtocol.MaxMessageBytes, wait.Token).GetAwaiter().GetResult());
        }
        catch (Exception ex) when (ex is IOException or TimeoutException or UnauthorizedAccessException
            or OperationCanceledException or IslandProtocolException or System.ComponentModel.Win32Exception)
        {
            trace?.Invoke($"{ex.GetType().Name}: {ex.Message}");
            // Any timeout, cancellation, malformed or untrusted state yields no decision.
            return null;
        }
    }

    static bool ServerIsExpected(System.IO.Pipes.NamedPipeClientStream pipe, string expectedServerPath, Action<string>? trace)
    {
        if (!NativeMethods.GetNamedPipeServerProcessId(pipe.SafePipeHandle, out var serverPid))
        {
            trace?.Invoke($"island hook could not resolve named-pipe server process; Win32Error={Marshal.GetLastWin32Error()}");
            return false;
        }

        var image = ProcessPaths.TryGetImagePath((int)serverPid);
        // Both paths are normalized and compared case-insensitively, since Windows paths are not
        // case-sensitive.
        var isExpected = image is not null && string.Equals(Path.GetFullPath(image), Path.GetFullPath(expectedServerPath), StringComparison.OrdinalIgnoreCase);
        if (!isExpected)
            trace?.Invoke($"island hook rejected pipe server image '{image ?? "<unknown>"}'; expected '{expectedServerPath}'");
        return isExpected;
    }
}
