namespace MeldeRio.Windows.App.Island;

using System.Windows;

/// <summary>Where the card's drop starts.</summary>
/// <param name="BottomCenter">The neck starts here, which is where the lily stops being flat and starts hanging.</param>
internal readonly record struct DropAnchor(Point BottomCenter, double HalfFlat, Rect Bounds);
