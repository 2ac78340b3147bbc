namespace MeldeRio.Windows.App.Design;

/// <summary>Style keys of busy indicators.</summary>
internal static class Stats
{
    public const string StatsSpinnerStyleKey = "CBSpinner";
}
