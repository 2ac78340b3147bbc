/*
 * Resolves a process id to its full executable path, returning null when the process cannot be
 * opened or queried.
 */
using Microsoft.Win32.SafeHandles;

namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Native Win32 process services used by the hook's untrusted-pipe guard.
/// </summary>
public static class ProcessPaths
{
    public static string? TryGetImagePath(int processId)
    {
        var process = NativeMethods.OpenProcess(NativeMethods.PROCESS_QUERY_LIMITED_INFORMATION, false, processId);
        if (process == IntPtr.Zero) return null;
        try
        {
            var buffer = new System.Text.StringBuilder(1024);
            var capacity = buffer.Capacity;
            // capacity goes in as the buffer size and comes back as the count of characters
            // written, so only that prefix is returned.
            return NativeMethods.QueryFullProcessImageName(process, 0, buffer, ref capacity) ? buffer.ToString(0, capacity) : null;
        }
        finally { NativeMethods.CloseHandle(process); }
    }
}
