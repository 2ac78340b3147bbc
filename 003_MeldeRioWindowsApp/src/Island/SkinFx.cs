using System.Windows.Media;

namespace MeldeRio.Windows.App.Island;

/// <summary>One moving light of a skin.</summary>
/// <param name="X">Horizontal position in percent of the skin's picture.</param>
/// <param name="Y">Vertical position in percent of the skin's picture.</param>
/// <param name="Size">Diameter in device-independent units.</param>
/// <param name="Seconds">Length of one cycle of its animation.</param>
/// <param name="Delay">Seconds before the first cycle starts.</param>
/// <param name="Layer">Depth: higher layers sit nearer the viewer.</param>
internal sealed record SkinFx(SkinFxKind Kind, double X, double Y, double Size, Color Color, double Seconds, double Delay, int Layer);
