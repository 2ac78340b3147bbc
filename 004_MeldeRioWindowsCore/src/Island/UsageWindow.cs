namespace MeldeRio.Windows.Core.Island;

/// <summary>One rate-limit window as the CLI reported it.</summary>
/// <param name="LeftPercent">What is left of the window, 0–100.</param>
/// <param name="ResetsAt">When the window rolls over, UTC.</param>
public sealed record UsageWindow(double LeftPercent, DateTimeOffset ResetsAt);
