namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>How the last update check or install ended; the About page's step is 4 plus this value.</summary>
internal enum UpdateOutcome
{
    UpToDate,
    Available,
    NotInstalled,
    Failed,
    InstallFailed,
}
