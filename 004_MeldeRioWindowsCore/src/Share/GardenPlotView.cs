namespace MeldeRio.Windows.Core.Share;

/// One plot of a garden grid.
public sealed record GardenPlotView(string State, int Stage, int Wilt, string Species);
