namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// The agent a hook message stands for when it names none.
/// </summary>
public static class Agents
{
    public const string Default = AgentIds.Claude;
}
