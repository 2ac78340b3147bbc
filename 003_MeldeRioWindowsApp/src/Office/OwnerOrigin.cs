using System.Windows;

namespace MeldeRio.Windows.App.Office;

/// <summary>Where the owner of a dialog that covers it sits on screen.</summary>
internal static class OwnerOrigin
{
	/// <summary>
	/// The owner's top-left corner. A maximized owner reports its restored Left/Top, so its on-screen
	/// origin is used instead.
	/// </summary>
	public static Point Of(Window owner) =>
		owner.WindowState == WindowState.Maximized && PresentationSource.FromVisual(owner)?.CompositionTarget is { } target
			? target.TransformFromDevice.Transform(owner.PointToScreen(new Point(0, 0)))
			: new Point(owner.Left, owner.Top);
}
