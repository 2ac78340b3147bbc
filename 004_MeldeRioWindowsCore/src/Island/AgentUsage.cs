namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// The rate-limit windows one agent's CLI last reported.
/// </summary>
public sealed record AgentUsage(
    string Agent,
    UsageWindow? FiveHour,
    UsageWindow? Week);
