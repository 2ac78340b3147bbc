namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>
/// Where updating stands: busy while a check or download runs, the last result, and the download's
/// percent while one runs (null otherwise).
/// </summary>
internal sealed record UpdateState(bool Busy, UpdateResult? Result, int? Progress);
