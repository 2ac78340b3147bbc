/*
 * Asks the user to pick another folder or stop, with the drive name shown in the title. A chosen
 * folder is stored in Folder and closes the dialog with a true result. Cancel or Escape close it
 * with false.
 */
using System.Windows;
using System.Windows.Input;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class DiskFullDialog : Window
{
	internal string? Folder { get; private set; }

	internal DiskFullDialog(Window? owner, string drive)
	{
		InitializeComponent();
		// A null or hidden owner keeps the XAML defaults. Otherwise the dialog covers the owner
		// except a 40-pixel top strip. For example, an 800x600 owner gives an 800x560 dialog
		// placed 40 pixels below the owner's origin.
		if (owner is { IsVisible: true })
		{
			Owner = owner;
			WindowStartupLocation = WindowStartupLocation.Manual;
			SizeToContent = SizeToContent.Manual;
			Point origin = OwnerOrigin.Of(owner);
			Left = origin.X;
			Top = origin.Y + 40;
			Width = owner.ActualWidth;
			Height = owner.ActualHeight - 40;
		}
		Title = TitleText.Text = Strings.Format(Strings.Tools_DiskTitle, drive);
		MessageText.Text = Strings.Tools_DiskMessage;
		CancelButton.Content = Strings.Tools_CancelRest;
		ChooseButton.Content = Strings.Tools_AnotherFolder;
		Loaded += (_, _) =>
		{
			ChooseButton.Focus();

			ToolsVisual.Enter(Card, 0, 0, 320, 0, Motion.Bounce);
			// The entrance animation runs every time, but the scale pop only runs when motion is
			// enabled.
			if (!Motion.Enabled)
				return;

			var scale = new System.Windows.Media.ScaleTransform();
			Card.RenderTransform = scale;
			// Centring the origin makes the card grow from its middle, not its top-left corner.
			Card.RenderTransformOrigin = new Point(0.5, 0.5);
			scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, Motion.FromTo(0.94, 1, 320, Motion.Bounce));
			scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, Motion.FromTo(0.94, 1, 320, Motion.Bounce));
		};
	}
	private void OnChoose(object sender, RoutedEventArgs e)
	{
		var folder = ToolsVisual.ChooseFolder(this);
		// A null result means the picker was dismissed, and the dialog stays open for another try.
		if (folder is null)
			return;
		Folder = folder;
		DialogResult = true;
	}
	private void OnCancel(object sender, RoutedEventArgs e) => DialogResult = false;
	private void OnKeyDown(object sender, KeyEventArgs e)
	{
		if (e.Key != Key.Escape)
			return;
		DialogResult = false;
		// Marking it handled keeps Escape from reaching other handlers.
		e.Handled = true;
	}
}
