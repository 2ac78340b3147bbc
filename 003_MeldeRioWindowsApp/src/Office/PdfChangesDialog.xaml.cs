/*
 * Asks the user what to do with unsaved PDF changes before leaving a document, or before a file is
 * replaced, and reports the answer through Choice together with DialogResult. The kind argument
 * selects between the replace and unsaved wording, and it also selects the button label and style.
 * Cancel closes the dialog with DialogResult false and leaves Choice at its default value.
 */
using System.Windows;
using System.Windows.Controls;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
namespace MeldeRio.Windows.App.Office;

internal sealed partial class PdfChangesDialog : Window
{
    internal PdfChangesChoice Choice { get; private set; }

    internal PdfChangesDialog(Window owner, string path, PdfLeaveDialog kind)
    {
        InitializeComponent();
        // Only a visible owner is adopted: the dialog then covers the owner's area, minus a
        // 40-unit strip at the top, instead of using its own size and position.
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
        // Any of the three replace kinds uses the replace wording. Every other kind uses the
        // unsaved-changes wording.
        var replace = kind is PdfLeaveDialog.Replace or PdfLeaveDialog.ReplaceNormal or PdfLeaveDialog.ReplaceSigned;
        Title = TitleText.Text = replace ? Strings.Tools_ReplaceTitle : Strings.Tools_UnsavedTitle;
        MessageText.Text = Strings.Format(replace ? Strings.Tools_ReplaceMessage : Strings.Tools_UnsavedMessage, Path.GetFileName(path));
        if (kind == PdfLeaveDialog.ReplaceSigned)
            MessageText.Text += Environment.NewLine + Strings.Tools_SignaturesLost;
        CancelButton.Content = Strings.Tools_Cancel;
        DiscardButton.Content = replace ? Strings.Tools_Replace : Strings.Tools_DontSave;
        // In replace mode the discard button gets the danger style, because it overwrites the
        // existing file.
        if (replace) DiscardButton.SetResourceReference(StyleProperty, ToolsKeys.DangerButton);
        SaveAsButton.Content = Strings.Tools_SaveAs;
        // Focus and the entry animation wait for Loaded, since the visual tree is not ready inside
        // the constructor.
        Loaded += (_, _) =>
        {
            SaveAsButton.Focus();
            ToolsVisual.Enter(Card, 0d, 0, duration: 320, spring: Motion.Bounce);
        };
    }

    private void OnCancel(object sender, RoutedEventArgs e) => DialogResult = false;

    private void OnDiscard(object sender, RoutedEventArgs e)
    {
        Choice = PdfChangesChoice.Discard;
        DialogResult = true;
    }

    private void OnSaveAs(object sender, RoutedEventArgs e)
    {
        Choice = PdfChangesChoice.SaveAs;
        DialogResult = true;
    }
}
