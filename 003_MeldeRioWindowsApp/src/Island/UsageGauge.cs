using System.Windows.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// One gauge in the island, resolved for the view: label, percentage, reset text, arc dash,
/// ring brush.
/// </summary>
internal sealed record UsageGauge(
    string Label,
    string Reset,
    string Percent,
    DoubleCollection Dash,
    Brush Ring,
    string Tip)
{
    /// <summary>
    /// Returns the tooltip, so any text-based display or automation read of a gauge shows its
    /// tooltip.
    /// </summary>
    public override string ToString() => Tip;
}
