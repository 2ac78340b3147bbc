using System.Windows;

namespace MeldeRio.Windows.App.Island;

/// <summary>Where the island's shell is, for the windows that leave it and come back (pet, bubble, toast).</summary>
/// <param name="Bounds">The shell's rectangle in device pixels.</param>
/// <param name="CornerRadius">The shell's corner radius in device pixels.</param>
/// <param name="Morphing">The shell is still changing shape.</param>
/// <param name="Size">The island's scale.</param>
internal readonly record struct PetAnchor(Rect Bounds, double CornerRadius, bool Morphing, double Size);
