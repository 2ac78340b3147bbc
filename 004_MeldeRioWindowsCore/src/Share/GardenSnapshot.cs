namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// A whole garden grid: its plots, the plot growing now, today's pace, the day it was started and
/// its ground, as the App's garden names it ("meadow" or "sunset"; empty when none was sent).
/// </summary>
public sealed record GardenSnapshot(
    IReadOnlyList<GardenPlotView> Plots, int Current, GardenPace Today, DateOnly Since, string Ground);
