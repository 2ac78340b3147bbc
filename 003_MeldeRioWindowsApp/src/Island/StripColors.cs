using System.Windows;
using System.Windows.Media;
using MeldeRio.Windows.Core.Theme;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// Positional record: equality compares all seven values, so any colour or strength change counts
/// as different.
/// </summary>
internal sealed record StripColors(Color Sky, Color A, Color B, Color Bulb, Color Star, Color Bolt, double Strength);
