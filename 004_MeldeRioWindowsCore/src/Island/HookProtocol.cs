namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Arguments written into an agent's hook entry.
/// </summary>
internal static class HookProtocol
{
    /// <summary>Marks the hook entries that are ours; the hook program ignores it.</summary>
    public const string IslandFlag = IslandProtocol.HookMarkerArgument;

    /// <summary>Precedes the agent name in the shell-form command; the hook program looks for it.</summary>
    public const string AgentFlag = "--agent";
}
