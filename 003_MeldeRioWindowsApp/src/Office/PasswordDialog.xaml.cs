/*
 * Asks for a PDF's password, in warning style when the previous attempt failed; the caller reads
 * Password once Open sets DialogResult to true. With a visible owner, the dialog covers the
 * owner's area except a 40-unit strip at the top.
 */
using System.Windows;
using System.Windows.Automation;

using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfPasswordDialog : Window
{
    internal string Password => PasswordInput.Password;

    internal PdfPasswordDialog(Window? owner, string file, bool wrong)
    {
        InitializeComponent();
        // A hidden owner cannot host the dialog, so the dialog then keeps its default placement.
        if (owner is not null && owner.IsVisible)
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
        Title = Strings.Tools_PasswordTitle;
        TitleText.Text = Strings.Tools_PasswordMessage;
        FileText.Text = System.IO.Path.GetFileName(file);
        HintText.Text = wrong ? Strings.Tools_PasswordWrong : Strings.Tools_PasswordHint;
        if (wrong)
        {
            HintIcon.Visibility = Visibility.Visible;
            HintText.FontWeight = FontWeights.SemiBold;
            HintText.SetResourceReference(ForegroundProperty, "ToolsWarningBrush");
            PasswordInput.SetResourceReference(BorderBrushProperty, "ToolsWarningBrush");
        }
        AutomationProperties.SetName(PasswordInput, Strings.Tools_Password);
        CancelButton.Content = Strings.Tools_Cancel;
        OpenButton.Content = Strings.Tools_Open;
        // Focus and the entrance animation wait for Loaded, when the visual tree exists.
        Loaded += (_, _) =>
        {
            PasswordInput.Focus();
            ToolsVisual.Enter(Card, 0, 0, 320);
        };
    }

    /// <summary>
    /// Setting DialogResult closes the modal window and makes ShowDialog return true.
    /// </summary>
    private void OnOpen(object sender, RoutedEventArgs e) => DialogResult = true;
}
