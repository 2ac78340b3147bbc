using System.Runtime.InteropServices;
using System.Windows.Automation;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Island;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// Brings a session's terminal to the front when its row is clicked on the island, and where the
/// terminal has tabs, selects the tab whose caption carries the session's title.
/// </summary>
internal sealed class SessionFocuser(ICompanionLog log)
{
    // GA_ROOTOWNER: the hook's handle may descend from the window to activate (Electron apps
    // such as Codex), so the owner chain is followed up to the real top-level window.
    private const uint GaRootOwner = 3;
    private const int SwRestore = 9;

    /// <summary>Activates the session's host window; a failure is logged and otherwise ignored.</summary>
    public void Focus(AgentSession session)
    {
        nint window = (nint)session.HostWindow;
        if (window == 0) return;
        try
        {
            nint root = GetAncestor(window, GaRootOwner);
            if (root != 0) window = root;
            if (!IsWindow(window)) return;
            if (IsIconic(window)) ShowWindow(window, SwRestore);
            Activate(window);
            SelectTab(window, session);
        }
        catch (Exception e) when (e is ElementNotAvailableException or InvalidOperationException or COMException)
        {
            log.Warn("Session focus failed.", e);
        }
    }

    /// <summary>
    /// Windows only lets the foreground app hand the foreground on; joining the foreground
    /// thread's input for the call lets the island, which just took the click, pass it on.
    /// </summary>
    private static void Activate(nint window)
    {
        nint current = GetForegroundWindow();
        uint target = GetWindowThreadProcessId(window, out _);
        uint owner = current == 0 ? 0 : GetWindowThreadProcessId(current, out _);
        bool joined = owner != 0 && owner != target && AttachThreadInput(owner, target, true);
        try
        {
            BringWindowToTop(window);
            SetForegroundWindow(window);
        }
        finally
        {
            if (joined) AttachThreadInput(owner, target, false);
        }
    }

    /// <summary>Picks the terminal tab whose caption matches the session's own title, when both are known.</summary>
    private static void SelectTab(nint window, AgentSession session)
    {
        string? title = session.Agent == AgentIds.Codex ? SessionTitles.Codex(session.Id) : SessionTitles.Claude(session.Id);
        if (string.IsNullOrWhiteSpace(title)) return;
        var tabs = AutomationElement.FromHandle(window).FindAll(TreeScope.Descendants,
            new PropertyCondition(AutomationElement.ControlTypeProperty, ControlType.TabItem));
        foreach (AutomationElement tab in tabs)
        {
            if (!SessionTitleMatcher.Matches(tab.Current.Name, title)) continue;
            if (tab.TryGetCurrentPattern(SelectionItemPattern.Pattern, out var pattern))
                ((SelectionItemPattern)pattern).Select();
            return;
        }
    }

    [DllImport("user32.dll")] private static extern nint GetAncestor(nint window, uint flags);
    [DllImport("user32.dll")] private static extern nint GetForegroundWindow();
    [DllImport("user32.dll")] [return: MarshalAs(UnmanagedType.Bool)] private static extern bool IsWindow(nint window);
    [DllImport("user32.dll")] [return: MarshalAs(UnmanagedType.Bool)] private static extern bool IsIconic(nint window);
    [DllImport("user32.dll")] [return: MarshalAs(UnmanagedType.Bool)] private static extern bool ShowWindow(nint window, int command);
    [DllImport("user32.dll")] [return: MarshalAs(UnmanagedType.Bool)] private static extern bool BringWindowToTop(nint window);
    [DllImport("user32.dll")] [return: MarshalAs(UnmanagedType.Bool)] private static extern bool SetForegroundWindow(nint window);
    [DllImport("user32.dll")] private static extern uint GetWindowThreadProcessId(nint window, out uint process);
    [DllImport("user32.dll")] [return: MarshalAs(UnmanagedType.Bool)] private static extern bool AttachThreadInput(uint from, uint to, bool attach);
}
