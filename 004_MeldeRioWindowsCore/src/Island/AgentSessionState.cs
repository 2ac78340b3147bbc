namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Where an agent session stands as far as the island is concerned.
/// </summary>
public enum AgentSessionState
{
    /// <summary>The session has started but is not doing anything yet.</summary>
    Idle,

    /// <summary>The session is busy and needs nothing from the user.</summary>
    Working,

    /// <summary>The agent stopped to ask the user a question.</summary>
    NeedsInput,

    /// <summary>The agent is blocked on a tool permission.</summary>
    NeedsApproval,

    /// <summary>The turn finished.</summary>
    Done,

    /// <summary>The process is gone.</summary>
    Ended,
}
