using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Win32 calls of the hook: the pipe server's process and image, and the host window.
/// </summary>
internal static class NativeMethods
{
    /// <summary>
    /// Enough access to read a process's image name, and granted on more processes than full query
    /// rights.
    /// </summary>
    public const uint PROCESS_QUERY_LIMITED_INFORMATION = 0x1000;
    /// <summary>
    /// GetAncestor flag that walks the parent and owner chain up to the top window.
    /// </summary>
    public const uint GA_ROOTOWNER = 3;

    /// <summary>
    /// A nonzero handle must be released with CloseHandle; zero means the open failed.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern IntPtr OpenProcess(uint access, bool inherit, int processId);

    /// <summary>
    /// size goes in as the buffer's capacity in characters and comes back as the length written.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern bool QueryFullProcessImageName(IntPtr process, uint flags, StringBuilder name, ref int size);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool CloseHandle(IntPtr handle);

    [DllImport("kernel32.dll", SetLastError = true)]
    public static extern bool GetNamedPipeServerProcessId(SafePipeHandle pipe, out uint serverProcessId);

    [DllImport("kernel32.dll")]
    public static extern IntPtr GetConsoleWindow();

    [DllImport("user32.dll")]
    public static extern IntPtr GetAncestor(IntPtr window, uint flags);

    [DllImport("user32.dll", SetLastError = true)]
    public static extern uint GetWindowThreadProcessId(IntPtr window, out uint processId);
}
