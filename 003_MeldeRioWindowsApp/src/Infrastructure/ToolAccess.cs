namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>The answer of the free-use gate for a tool: Open (also read as Available) may run.</summary>
internal enum ToolAccess
{
    Open,
    Available = Open,
    Offline,
    UsedUp,
}
