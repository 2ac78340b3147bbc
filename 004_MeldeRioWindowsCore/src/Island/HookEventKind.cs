/*
 * Lists seven hook event kinds, from session start through tool use to session end.
 */
namespace MeldeRio.Windows.Core.Island;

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
