/*
 * Narrows the window into an icon rail for the PDF workspace and widens it back. SetPdfWorkspace
 * stores the flag in a dependency property, tightens the sidebar margins and hides the text parts.
 * It then calls LocalizePdfNavigation and resizes the navigation between 248 and 64. Once on the
 * narrow rail, each nav button shows its label as a tooltip instead.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.App.Media;

using Strings = MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.App.Views;


/// <summary>PDF workspace: the window narrows to a rail of navigation icons.</summary>
internal sealed partial class MainWindow
{
	public bool PdfWorkspaceActive => (bool)GetValue(PdfWorkspaceActiveProperty);

	/// <summary>Switches the window between its full settings layout and the narrow rail.</summary>
	internal void SetPdfWorkspace(bool active)
	{
		// Repeating the current state returns early, so no margins change and no animation
		// restarts.
		if (PdfWorkspaceActive == active) return;
		SetValue(PdfWorkspaceActiveProperty, active);
		Sidebar.Margin = new Thickness(active ? 6d : 14d, 8d, active ? 6d : 14d, 18d);
		SidebarHeader.Margin = new Thickness(active ? 4d : 6d, 0d, 0d, 18d);
		SidebarLogo.Margin = new Thickness(0d, 0d, active ? 0d : 10d, 0d);
		SidebarBrand.Visibility = SidebarFooter.Visibility = NavSettingsLabel.Visibility = active ? Visibility.Collapsed : Visibility.Visible;
		NavSelection.Height = active ? 44d : 36d;
		LocalizePdfNavigation();

		var width = active ? 64.0 : 248.0;
		// When motion is off, passing null removes any running width animation, so the value set
		// next shows at once.
		BeginAnimation(NavigationWidthProperty, Motion.Enabled ? Motion.To(width, 500, Motion.SpringIsland) : null);
		SetValue(NavigationWidthProperty, width);
		// The selection highlight is re-aligned to the checked button, because its height just
		// changed.
		if (NavItems.Children.OfType<RadioButton>().FirstOrDefault(b => b.IsChecked == true) is { } current) MoveNavSelection(current, false);
	}

	private void LocalizePdfNavigation()
	{
		foreach (var button in NavItems.Children.OfType<RadioButton>())
		{
			button.ToolTip = PdfWorkspaceActive ? button.Content : null;
			ToolTipService.SetShowsToolTipOnKeyboardFocus(button, PdfWorkspaceActive);
			// NavTools is left out. Other buttons get their text content as an accessible name, or
			// Tools_Settings when the content is not a string.
			if (button != NavTools) AutomationProperties.SetName(button, button.Content as string ?? Strings.Tools_Settings);
		}
	}
}
