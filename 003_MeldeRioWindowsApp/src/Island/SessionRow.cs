using System.Windows.Media;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Island;

namespace MeldeRio.Windows.App.Island;

/// <summary>One post-session row in the session list: the agent's mark, the task title, the host
/// that produced the session, a state pill, and the session itself for a context menu.</summary>
internal sealed record SessionRow(
    string Title,
    string Host,
    string State,
    Brush PillBrush,
    Brush PillInk,
    AgentSession Session)
{
    /// <summary>The agent behind the session — <c>Claude</c>, <c>Codex</c>… — for the list cell's
    /// tooltip, which spells it out without shortening the title.</summary>
    public string Agent => Session.Agent;

    /// <summary>Whether the agent is at work — drives the cell's activity marker.</summary>
    public bool Working => Session.State == AgentSessionState.Working;

    /// <summary>The cell's dismiss tooltip — resolved per row, the way <see cref="UsageGauge.Tip"/>
    /// is per gauge, so the list view stays language-free.</summary>
    public string DismissTip => Strings.Session_Dismiss;
}
