namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>The answer of an update check: its outcome and, when one was found, the newest version.</summary>
internal sealed record UpdateResult(UpdateOutcome Outcome, string? LatestVersion = null);
