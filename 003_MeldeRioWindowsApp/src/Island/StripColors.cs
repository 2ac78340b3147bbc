using System.Windows;
using System.Windows.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// Positional record: equality compares all seven values, so any colour or strength change counts
/// as different.
/// </summary>
internal sealed record StripColors(Color Sky, Color A, Color B, Color Bulb, Color Star, Color Bolt, double Strength)
{
    /// <summary>The strip's own colours, before a cover or a skin gives it others.</summary>
    public static readonly StripColors Default = new(
        Color.FromRgb(127, 166, 245), Color.FromRgb(220, 230, 255), Color.FromRgb(127, 166, 245),
        Color.FromRgb(255, 214, 130), Color.FromRgb(243, 232, 255), Colors.White, 1);
}
