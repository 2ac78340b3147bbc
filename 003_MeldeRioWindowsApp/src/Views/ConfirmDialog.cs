using System.Windows;
using System.Windows.Controls;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Views;

/// <summary>
/// A small modal question or notice over its owner window. Ask answers true only when the confirm
/// button is pressed; Escape, closing and the cancel button all answer false.
/// </summary>
internal sealed class ConfirmDialog : Window
{
    private ConfirmDialog(Window? owner, string title, string message)
    {
        Owner = owner;
        Title = title;
        // CenterOwner needs an owner, so a null owner centers the dialog on the screen instead.
        WindowStartupLocation = owner is null ? WindowStartupLocation.CenterScreen : WindowStartupLocation.CenterOwner;
        SizeToContent = SizeToContent.WidthAndHeight;
        ResizeMode = ResizeMode.NoResize;
        ShowInTaskbar = false;
        // With SizeToContent the width would follow the longest line; the cap makes long messages
        // wrap.
        MaxWidth = 440;
        SetResourceReference(BackgroundProperty, "CBPageBrush");
        var heading = new TextBlock { Text = title, FontSize = 16, FontWeight = FontWeights.SemiBold, TextWrapping = TextWrapping.Wrap };
        heading.SetResourceReference(TextBlock.ForegroundProperty, ThemeKeys.TextPrimary);
        var body = new TextBlock { Text = message, FontSize = 13, Margin = new Thickness(0, 8, 0, 20), TextWrapping = TextWrapping.Wrap };
        body.SetResourceReference(TextBlock.ForegroundProperty, ThemeKeys.TextSecondary);
        Buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
        Content = new StackPanel { Margin = new Thickness(24, 20, 24, 20), Children = { heading, body, Buttons } };
    }

    private StackPanel Buttons { get; }

    private Button AddButton(string text, string style, bool answer, bool isDefault)
    {
        var button = new Button
        {
            Content = text, MinWidth = 88, Height = 32, Margin = new Thickness(8, 0, 0, 0),
            IsDefault = isDefault, IsCancel = !answer,
        };
        button.SetResourceReference(StyleProperty, style);
        // Setting DialogResult on a window shown with ShowDialog also closes it.
        button.Click += (_, _) => DialogResult = answer;
        Buttons.Children.Add(button);
        return button;
    }

    /// <summary>Asks a yes/no question; a destructive confirm takes the danger look.</summary>
    public static bool Ask(Window? owner, string title, string message, string confirm, bool destructive = false)
    {
        var dialog = new ConfirmDialog(owner, title, message);
        dialog.AddButton(Strings.Dialog_Cancel, ChromeStyles.Secondary, false, false);
        // A destructive confirm is not the default, so Enter cannot trigger it.
        dialog.AddButton(confirm, destructive ? ChromeStyles.Danger : "PrimaryButton", true, !destructive);
        return dialog.ShowDialog() == true;
    }

    /// <summary>Tells the user something that needs no answer.</summary>
    public static void Tell(Window owner, string title, string message)
    {
        var dialog = new ConfirmDialog(owner, title, message);
        // The single button is both default and cancel, so Enter and Escape both dismiss; the
        // result is ignored.
        dialog.AddButton(Strings.Dialog_Ok, "PrimaryButton", true, true).IsCancel = true;
        dialog.ShowDialog();
    }
}
