/*
 * Shows a modal card for one catalog tool, either as an upgrade invitation or as a notice that
 * there is no connection. The constructor looks up the tool's name, fills the title, message,
 * buttons and fact rows for the chosen mode, and sets the window's accessible name and help text
 * from the same title and message. On Loaded it focuses the main button and runs the entry
 * animations. The main button records acceptance and closes with a true result, while "Not now"
 * and Escape close with a false one, so callers read Accepted once the dialog returns.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;

namespace MeldeRio.Windows.App.Office;

/// <summary>
/// La invitación del catálogo y el aviso de que no hay conexión: tarjeta
/// estrecha con el logo aterrizando encima, los datos en filas y dos salidas,
/// con «Ahora no» por delante.
/// </summary>
internal sealed partial class ToolInviteDialog : Window
{
    /// <summary>
    /// Only OnMain sets this to true, so it stays false for cancel, Escape or any other close.
    /// </summary>
    private bool accepted;

    /// <summary>Si la decisión fue aceptar.</summary>
    internal bool Accepted => accepted;

    internal ToolInviteDialog(Window? owner, string tool, bool offline, string? kept)
    {
        InitializeComponent();
        // With a visible owner the card covers it below a 40-pixel band. An owner of 800x600 whose
        // OwnerOrigin is (100, 50) gives Left 100, Top 90, Width 800 and Height 560. Otherwise the
        // placement from the XAML stays.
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
        // First throws if the id is not in ToolsCatalog.All, so callers must pass a catalog id.
        var name = ToolsCatalog.All.First(t => t.Id == tool).Name;
        CancelButton.Content = Strings.Tools_NotNow;

        if (offline)
        {
            Mark.Visibility = Visibility.Collapsed;
            OfflineMark.Visibility = Visibility.Visible;
            TitleText.Text = Strings.Tools_OfflineTitle;
            MessageText.Text = Strings.Format(Strings.Tools_OfflineBody, name);
            // Fact runs before Add, so it sees the rows that already exist, and this first row
            // gets no top line.
            Facts.Children.Add(Fact(new PremiumBadge { Width = 16, Height = 15, Still = true }, Strings.Tools_OfflinePremium));
            MoreText.Visibility = Visibility.Collapsed;
            MainButton.Content = Strings.Tools_TryAgain;
            MainButton.SetResourceReference(StyleProperty, "PrimaryButton");
        }
        else
        {
            TitleText.Text = Strings.Format(Strings.Tools_InviteTitle, name);
            MessageText.Text = Strings.Format(Strings.Tools_InviteBody, name, Verb(tool));
            // The next free use is worked out from the current local time when the dialog is
            // built.
            Facts.Children.Add(Fact(ToolsVisual.Glyph("Clock", "TextTertiary", 16, 2), Strings.Format(Strings.Tools_InviteNext, FreeToolUses.NextUseText(DateTimeOffset.Now, false))));
            MoreText.Text = Strings.Tools_InviteOthers;
            MainButton.Content = Strings.Tools_Upgrade;
        }
        // Both branches have already added one row, so this extra row always gets the separating
        // line.
        if (kept is not null)
        {
            Facts.Children.Add(Fact(ToolsVisual.Glyph("Save", "TextTertiary", 16, 2), kept));
        }
        // Es un cuadro que te interrumpe: el anuncio y el diálogo lo nombran igual
        // que la pantalla, para que el lector no tenga que recomponerlo de las filas.
        Title = TitleText.Text;
        AutomationProperties.SetName(this, TitleText.Text);
        AutomationProperties.SetHelpText(this, MessageText.Text);
        // The cast holds because both branches set Content to a string just above.
        AutomationProperties.SetName(MainButton, (string)MainButton.Content);
        AutomationProperties.SetName(CancelButton, Strings.Tools_NotNow);

        Loaded += (_, _) =>
        {
            MainButton.Focus();
            // El telón aparece y la tarjeta aterriza sobre él.
            Scrim.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 200, Motion.EaseOut));
            ToolsVisual.Enter(Card, 0, 0, 320, 0, Motion.Bounce);
            // With motion disabled, the scale and logo effects are skipped, but the scrim and
            // Enter calls above still run.
            if (!Motion.Enabled) return;
            var card = new ScaleTransform();
            Card.RenderTransform = card;
            Card.RenderTransformOrigin = new Point(0.5, 0.5);
            card.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(0.94, 1, 320, Motion.Bounce));
            card.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(0.94, 1, 320, Motion.Bounce));
            // The offline card skips the logo bounce.
            if (offline) return;
            // Y un rebote para el logo.
            var bounce = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames
            {
                BeginTime = TimeSpan.FromMilliseconds(80),
            };
            // After an 80 ms delay the logo jumps to 0.6, overshoots to 1.08 by 300 ms and settles
            // at 1 by 500 ms. Both axes share the timeline, so it scales evenly.
            bounce.KeyFrames.Add(new System.Windows.Media.Animation.DiscreteDoubleKeyFrame(0.6, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.Zero)));
            bounce.KeyFrames.Add(new System.Windows.Media.Animation.EasingDoubleKeyFrame(1.08, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(300)), Motion.Bounce));
            bounce.KeyFrames.Add(new System.Windows.Media.Animation.EasingDoubleKeyFrame(1, System.Windows.Media.Animation.KeyTime.FromTimeSpan(TimeSpan.FromMilliseconds(500)), Motion.EaseOut));
            // This cast needs the XAML to give Logo a ScaleTransform and throws otherwise.
            var logo = (ScaleTransform)Logo.RenderTransform;
            logo.BeginAnimation(ScaleTransform.ScaleXProperty, bounce);
            logo.BeginAnimation(ScaleTransform.ScaleYProperty, bounce);
        };
    }

    /// <summary>El verbo de la acción.</summary>
    private static string Verb(string tool) => tool switch
    {
        "pdf-to-word" => Strings.Tools_Verb_pdf_to_word,
        "pdf-to-pictures" => Strings.Tools_Verb_pdf_to_pictures,
        "organize-pdf" => Strings.Tools_Verb_organize_pdf,
        "merge-pdf" => Strings.Tools_Verb_merge_pdf,
        "split-pdf" => Strings.Tools_Verb_split_pdf,
        _ => Strings.Tools_Verb_compress_pdf,
    };

    /// <summary>Una fila del aviso: glifo, texto y, salvo en la primera, una línea arriba.</summary>
    private FrameworkElement Fact(FrameworkElement icon, string text)
    {
        icon.Margin = new Thickness(0, 0, 10, 0);
        icon.VerticalAlignment = VerticalAlignment.Center;
        var body = new TextBlock { Text = text, FontSize = 13, TextWrapping = TextWrapping.Wrap, VerticalAlignment = VerticalAlignment.Center };
        body.SetResourceReference(TextBlock.ForegroundProperty, "TextSecondary");
        var panel = new DockPanel { MinHeight = 40 };
        panel.Children.Add(icon);
        panel.Children.Add(body);
        // The count is read before the caller adds the row, which is why only the first row goes
        // without a border.
        if (Facts.Children.Count == 0) return panel;
        var border = new Border { BorderThickness = new Thickness(0, 1, 0, 0), Child = panel };
        border.SetResourceReference(Border.BorderBrushProperty, "Border");
        return border;
    }

    private void OnMain(object sender, RoutedEventArgs e)
    {
        accepted = true;
        // Setting DialogResult closes a window shown with ShowDialog.
        DialogResult = true;
    }

    private void OnCancel(object sender, RoutedEventArgs e) => DialogResult = false;

    private void OnKeyDown(object sender, KeyEventArgs e)
    {
        // Marking the key as handled stops Escape from reaching other handlers once the dialog is
        // closed.
        if (e.Key != Key.Escape) return;
        DialogResult = false;
        e.Handled = true;
    }
}
