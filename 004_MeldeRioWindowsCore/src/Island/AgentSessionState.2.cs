namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Status shown for a coding-agent session, driven by hook events.
/// </summary>
public enum AgentSessionState
{
    Idle,
    Working,
    NeedsApproval,
    NeedsInput,
    Done,
}

public enum HookEventKind
{
    SessionStart,
    UserPromptSubmit,
    PermissionRequest,
    PostToolUse,
    Notification,
    Stop,
    SessionEnd,
}
