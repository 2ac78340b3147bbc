/*
 * Gives the three answers to a permission request: allow, deny, or ask in the agent.
 */
namespace MeldeRio.Windows.Core.Island;

public enum PermissionDecision
{
    Allow,
    Deny,
    AskInAgent,
}
