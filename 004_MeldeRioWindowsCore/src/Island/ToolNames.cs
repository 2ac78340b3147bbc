namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Tool names the island treats specially.
/// </summary>
public static class ToolNames
{
    public const string AskUserQuestion = AgentQuestion.ToolName;
}
