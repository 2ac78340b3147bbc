/*
 * Watches an Office process for new visible top-level windows and turns them into ignore, retry or
 * fail decisions. Watch picks the process and takes a baseline of its windows, and Check compares
 * the injected enumerator's current windows against that baseline. For an owned process, one
 * standard dialog that names the current file gets Yes once per file and joins the baseline. Any
 * other new window is reported once: Retry the first time for an owned process, Fail otherwise.
 * PdfReflow reuses the Win32 imports declared here.
 */
using System.Runtime.InteropServices;
using System.Text;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.Office.Engines;

enum OfficeDialogAction { None, Retry, Fail }

/// <summary>Watches an Office engine process for the one modal a worker must answer.</summary>
internal sealed class OfficeDialogMonitor
{
    internal delegate bool EnumWindowsCallback(IntPtr window, IntPtr parameter);
    internal const uint WmCommand = 0x0111;
    const int IdYes = 6;
    [DllImport("user32.dll")] internal static extern bool EnumWindows(EnumWindowsCallback callback, IntPtr parameter);
    [DllImport("user32.dll")] static extern bool EnumChildWindows(IntPtr parent, EnumWindowsCallback callback, IntPtr parameter);
    [DllImport("user32.dll")] internal static extern bool IsWindowVisible(IntPtr window);
    [DllImport("user32.dll")] internal static extern uint GetWindowThreadProcessId(IntPtr window, out uint processId);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] internal static extern int GetClassName(IntPtr window, StringBuilder name, int capacity);
    [DllImport("user32.dll", CharSet = CharSet.Unicode)] static extern int GetWindowText(IntPtr window, StringBuilder text, int capacity);
    [DllImport("user32.dll")] internal static extern IntPtr GetDlgItem(IntPtr dialog, int id);
    [DllImport("user32.dll")] internal static extern bool PostMessage(IntPtr window, uint message, IntPtr wParam, IntPtr lParam);

    /// <summary>
    /// Supplies the visible windows for a process id; both Watch and Check call it.
    /// </summary>
    readonly Func<int, IReadOnlySet<IntPtr>> visibleWindows;
    readonly Func<IntPtr, string, bool> acceptReopenPrompt;
    int pid;
    /// <summary>
    /// reported silences Check until Watch switches process or ResetWatch runs; retried is never
    /// cleared, so one monitor gives at most one Retry.
    /// </summary>
    bool owned, reported, retried;
    /// <summary>
    /// Holds paths whose prompt was already answered, so each path, compared case-insensitively, is
    /// auto-answered at most once.
    /// </summary>
    readonly HashSet<string> acceptedFiles = new(StringComparer.OrdinalIgnoreCase);
    string? fileName;

    public OfficeDialogMonitor(Func<int, IReadOnlySet<IntPtr>> visibleWindows, Func<IntPtr, string, bool>? acceptReopenPrompt = null)
    {
        this.visibleWindows = visibleWindows;
        this.acceptReopenPrompt = acceptReopenPrompt ?? AcceptReopenPrompt;
    }

    internal string? FileName
    {
        get => fileName;
        set
        {
            // Changing the file while watching an owned process empties the baseline, so windows
            // kept for the previous file count as new again.
            if (owned && !string.Equals(fileName, value, StringComparison.OrdinalIgnoreCase)) existing.Clear();
            fileName = value;
        }
    }
    HashSet<IntPtr> existing = [];

    internal void Watch(int pid, bool owned)
    {
        if (this.pid == pid && this.owned == owned) return;
        this.pid = pid; this.owned = owned; reported = false;
        // An owned process starts with an empty baseline, so every visible window counts as new;
        // otherwise windows already open are ignored.
        existing = owned ? [] : [.. visibleWindows(pid)];
    }
    internal void ResetWatch() { pid = 0; reported = false; }

    internal OfficeDialogAction Check()
    {
        if (pid == 0 || reported) return OfficeDialogAction.None;
        var appeared = visibleWindows(pid).Except(existing).ToArray();
        if (appeared.Length == 0) return OfficeDialogAction.None;
        // Example: owned, fileName a.docx, one new standard dialog naming a.docx gets Yes and
        // joins the baseline; a later new window gives Retry; after ResetWatch and Watch, the next
        // one gives Fail.
        if (owned && fileName is { Length: > 0 } path && !acceptedFiles.Contains(path) &&
            appeared.Length == 1 && acceptReopenPrompt(appeared[0], path))
        {
            acceptedFiles.Add(path);
            existing.Add(appeared[0]);
            return OfficeDialogAction.None;
        }
        reported = true;
        if (!owned || retried) return OfficeDialogAction.Fail;
        retried = true;
        return OfficeDialogAction.Retry;
    }

    /// <summary>Visible top-level windows a single Office process owns, less its progress bar and hidden helper windows.</summary>
    internal static IReadOnlySet<IntPtr> VisibleWindows(int pid)
    {
        var windows = new HashSet<IntPtr>();
        EnumWindows((window, _) =>
        {
            GetWindowThreadProcessId(window, out var owner);
            // EnumWindows visits top-level windows only; returning true keeps the enumeration
            // going.
            if (owner == pid && IsWindowVisible(window) && !IsQuietWindow(window)) windows.Add(window);
            return true;
        }, IntPtr.Zero);
        return windows;
    }

    static bool IsQuietWindow(IntPtr window)
    {
        var name = new StringBuilder(64);
        GetClassName(window, name, name.Capacity);
        var text = name.ToString();
        return text is "CMsoProgressBarWindow" or "Internet Explorer_Hidden";
    }

    static bool AcceptReopenPrompt(IntPtr dialog, string fileName)
    {
        var cls = new StringBuilder(64);
        GetClassName(dialog, cls, cls.Capacity);
        // #32770 is the standard Windows dialog class, and the Yes button has control id 6.
        if (cls.ToString() != "#32770") return false;
        var button = GetDlgItem(dialog, IdYes);
        if (button == IntPtr.Zero) return false;
        // Do not recover arbitrary modals: the caller is converting this document.
        var namesFile = false;
        EnumChildWindows(dialog, (child, _) =>
        {
            var text = new StringBuilder(2048);
            GetWindowText(child, text, text.Capacity);
            namesFile |= text.ToString().Contains(fileName, StringComparison.OrdinalIgnoreCase);
            // Returning false stops the child enumeration once any child's text names the file.
            return !namesFile;
        }, IntPtr.Zero);
        // WM_COMMAND with the button id as wParam and its handle as lParam acts like a click on
        // Yes; the result is true only if the post succeeds.
        return namesFile && PostMessage(dialog, WmCommand, new IntPtr(6), button);
    }
}
