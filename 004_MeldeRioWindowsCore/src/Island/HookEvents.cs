namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Values the agents put in their hook payloads.
/// </summary>
public static class HookEvents
{
    /// <summary>Values of a Notification hook's <c>notification_type</c>.</summary>
    public static class NotificationTypes
    {
        public const string PermissionPrompt = "permission_prompt";
        public const string IdlePrompt = "idle_prompt";
        public const string ElicitationDialog = "elicitation_dialog";
    }
}
