namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// The host window this pairing telemetry was captured from - which entrypoint the
/// agent runs in, the host window's HWND, and its process name.
/// </summary>
/// <param name="Entrypoint">Agent entrypoint label, e.g. "desktop", "cli".</param>
/// <param name="Window">HWND of the resolved visible host window, as a signed 64-bit integer.</param>
/// <param name="ProcessName">Process name of the host window's owning process.</param>
public sealed record HostContext(
    string Entrypoint,
    long Window,
    string ProcessName);
