namespace MeldeRio.Windows.Core.Island;

/// <summary>What the island window renders: every known session and whatever is waiting on the user.</summary>
public sealed record IslandSnapshot(
    IReadOnlyList<AgentSession> Sessions,
    IReadOnlyList<PendingPermission> Pending)
{
    /// <summary>
    /// An empty snapshot asks for no attention.
    /// </summary>
    public static readonly IslandSnapshot Empty = new([], []);

    /// <summary>
    /// Something inside the island is asking for the user's attention: a permission
    /// prompt, or a session that has stopped to ask a question or for an approval.
    /// </summary>
    public bool HasAttention => Pending.Count > 0
        || Sessions.Any(s => s.State is AgentSessionState.NeedsApproval or AgentSessionState.NeedsInput);
}
