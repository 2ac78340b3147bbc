namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>The answer of an update check: the outcome and, when one is offered, its version.</summary>
internal sealed record UpdateResult(UpdateOutcome Outcome, string? LatestVersion = null);
