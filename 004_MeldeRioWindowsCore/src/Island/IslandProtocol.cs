using System.Security.Principal;

namespace MeldeRio.Windows.Core.Island;

/// <summary>Bounds and names shared by the hook and the pipe server.</summary>
public static class IslandProtocol
{
    public const int Version = 1;
    public const int MaxMessageBytes = 512 * 1024;
    public const int MaxToolInputChars = 64 * 1024;
    public const string HookMarkerArgument = "--melderio-island";
    /// <summary>
    /// 570 seconds, shared by the server's wait and the hook's read.
    /// </summary>
    public static readonly TimeSpan PermissionWait = TimeSpan.FromSeconds(570);

    /// <summary>
    /// Suffixing with the user SID gives each login a separate pipe; the user name is the fallback
    /// only when no SID is available (and off Windows, where there is none).
    /// </summary>
    public static string PipeName(string? userSid = null) =>
        @"\\.\pipe\MeldeRio.Island." + (userSid ?? (OperatingSystem.IsWindows() ? WindowsIdentity.GetCurrent().User?.Value : null) ?? Environment.UserName);
}
