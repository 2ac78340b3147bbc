namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// A whole garden grid: its plots, the plot growing now, today's pace, the day it was started and
/// its ground ("doctor" or "normal").
/// </summary>
public sealed record GardenSnapshot(
    IReadOnlyList<GardenPlotView> Plots, int Current, GardenPace Today, DateOnly Since, string Ground);
