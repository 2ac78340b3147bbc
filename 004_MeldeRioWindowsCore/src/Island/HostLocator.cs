using System.Diagnostics;

namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Finds where the agent that runs this hook lives: its entrypoint, the window of the terminal or
/// IDE it runs in, and that window's process. Fast and fail-open: any failure gives window 0.
/// </summary>
public static class HostLocator
{
    /// <summary>Set by Claude Code for the processes it starts, hooks included.</summary>
    private const string EntrypointVariable = "CLAUDE_CODE_ENTRYPOINT";

    public static HostContext Find()
    {
        var entrypoint = Environment.GetEnvironmentVariable(EntrypointVariable) is { Length: > 0 } e ? e : "cli";
        if (!OperatingSystem.IsWindows()) return new HostContext(entrypoint, 0, "");
        try
        {
            // The hook inherits the agent's console. Under a pseudo console (Windows Terminal, an
            // IDE terminal) that window is owned by the host's own window, so the root owner is it.
            var console = NativeMethods.GetConsoleWindow();
            if (console == IntPtr.Zero) return new HostContext(entrypoint, 0, "");
            var root = NativeMethods.GetAncestor(console, NativeMethods.GA_ROOTOWNER);
            var window = root != IntPtr.Zero ? root : console;
            NativeMethods.GetWindowThreadProcessId(window, out var pid);
            using var process = Process.GetProcessById((int)pid);
            return new HostContext(entrypoint, window.ToInt64(), process.ProcessName);
        }
        catch (Exception)
        {
            return new HostContext(entrypoint, 0, "");
        }
    }
}
