namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>How the last update check or install ended. The About page shows step 4 + the value.</summary>
internal enum UpdateOutcome
{
    UpToDate,
    Available,
    /// <summary>Not an installed copy (run from a build folder): there is nothing to update.</summary>
    NotInstalled,
    Failed,
    InstallFailed,
}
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
