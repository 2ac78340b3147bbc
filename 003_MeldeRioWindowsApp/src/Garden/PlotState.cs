namespace MeldeRio.Windows.App.Garden;

/// <summary>The state of one pot; snapshots carry it lower-case.</summary>
internal enum PlotState
{
    Empty,
    Growing,
    Stump,
    Bloomed,
}
