/*
 * Handles the PDF reflow helper by its full or 8.3 short process name. Running snapshots helper
 * ids before work starts. KillStartedSince later kills helpers whose ids are not in that snapshot
 * and logs each kill. AcceptNotice posts OK to standard dialogs that a helper process owns.
 */
using System.Diagnostics;
using System.Text;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.Office.Engines;

/// <summary>The PDF reflow helper Word's PDF import starts; its processes and its notice are handled here.</summary>
internal static class PdfReflow
{
    const int IdOk = 1;

    static bool IsReflow(Process process)
    {
        // ProcessName throws InvalidOperationException for an exited process, so such a process
        // counts as not being the helper.
        try
        {
            // The helper may also show up under its 8.3 short name.
            return process.ProcessName.Equals("PDFREFLOW", StringComparison.OrdinalIgnoreCase) ||
                process.ProcessName.StartsWith("PDFREF~", StringComparison.OrdinalIgnoreCase);
        }
        catch (InvalidOperationException) { return false; }
    }

    internal static HashSet<int> Running()
    {
        var found = new HashSet<int>();
        foreach (var process in Process.GetProcesses())
            using (process) if (IsReflow(process)) found.Add(process.Id);
        return found;
    }

    /// <summary>Kills reflow processes that were not running before.</summary>
    internal static void KillStartedSince(IReadOnlySet<int> before)
    {
        foreach (var process in Process.GetProcesses())
            using (process)
            {
                // Ids from the earlier Running snapshot are skipped, so only helpers started
                // afterwards are killed.
                if (before.Contains(process.Id) || !IsReflow(process)) continue;
                // Kill failures from an exited process or denied access are swallowed, so one
                // process cannot stop the sweep.
                try { process.Kill(); OfficeTelemetry.Kill("msoffice"); }
                catch (Exception error) when (error is InvalidOperationException or System.ComponentModel.Win32Exception) { }
            }
    }

    internal static void AcceptNotice()
    {
        OfficeDialogMonitor.EnumWindows((window, _) =>
        {
            if (!OfficeDialogMonitor.IsWindowVisible(window)) return true;
            var classBuffer = new System.Text.StringBuilder(8);
            // The 8-character buffer plus an exact length of 6 rejects longer class names that
            // would come back truncated.
            if (OfficeDialogMonitor.GetClassName(window, classBuffer, classBuffer.Capacity) != 6 || classBuffer.ToString() != "#32770") return true;
            var button = OfficeDialogMonitor.GetDlgItem(window, IdOk);
            if (button == IntPtr.Zero) return true;
            OfficeDialogMonitor.GetWindowThreadProcessId(window, out var owner);
            // Only a dialog owned by a helper gets IDOK posted; an owner that has already exited
            // throws ArgumentException, which is ignored.
            try { using var process = Process.GetProcessById((int)owner); if (IsReflow(process)) OfficeDialogMonitor.PostMessage(window, 0x0111, new IntPtr(1), button); }
            catch (ArgumentException) { }
            return true;
        }, IntPtr.Zero);
    }
}
