using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Island;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using Strings = MeldeRio.Windows.App.Resources.Strings;

namespace MeldeRio.Windows.App.Views;

internal sealed partial class MainWindow
{
    /// <summary>
    /// Shows the size as a whole percentage in the user's culture and scales the preview to match,
    /// e.g. 85 gives a 0.85 preview scale.
    /// </summary>
    private void ShowIslandSize(int percent)
    {
        IslandSizeValue.Text = percent.ToString(CultureInfo.CurrentCulture) + pelbera.byw.Bs();
        // 85 is treated as the default: at 85 the reset link hides and the default marker shows
        // instead, so the two are never visible together.
        IslandSizeReset.Visibility = percent == AppSettings.DefaultIslandScale ? Visibility.Collapsed : Visibility.Visible;
        IslandSizeDefault.Visibility = percent == AppSettings.DefaultIslandScale ? Visibility.Visible : Visibility.Collapsed;
        PreviewScale.ScaleX = PreviewScale.ScaleY = percent / 100d;
    }

    private void OnIslandShapeChanged(object sender, RoutedEventArgs e)
    {
        // _rendering guards against echoing programmatic state back as a user command; unchecked
        // buttons also raise the event, so only the newly checked one acts.
        if (!_rendering && sender is RadioButton b && b.IsChecked == true)
        {
            _commands.SetIslandNotch(ReferenceEquals(b, IslandShapeNotch));
            // Size+strip belong to the colour style only — lock them out while the
            // Notch is selected, and swap the strip copy on a live change.
            LockIslandRows(ReferenceEquals(b, IslandShapeNotch));
        }
    }

    // Size + the strip's two options are the colour style's settings only — the
    // Notch hugs the camera cut-out and ignores them — so they lock while it's on.
    // The size row's copy swaps with it for the same reason.
    private void LockIslandRows(bool notch)
    {
        IslandSizeControls.IsEnabled = !notch;
        IslandSizeControls.Opacity = notch ? 0.45 : 1;
        IslandSizeText.Text = notch ? Strings.Settings_IslandSize_Notch : Strings.Settings_IslandSize_Text;
        // Active only as a Notch: it swaps the rails' text for a button between the
        // cut-out and the edges. In the colour style it's a false promise.
        IslandTopBarCheck.IsEnabled = notch;
        IslandTopBarRow.Opacity = notch ? 1 : 0.45;
        IslandTopBarText.Text = notch ? Strings.Desc_IslandTopBar : Strings.Desc_IslandTopBar_Pill;
        // The primary Notch strip's top button stands off where needed, so it gives no
        // screen back – the row is only meaningful for the pill or a secondary Notch.
        bool primaryStrip = IslandWindow.HasStrip(notch, _islandTopBar);
        IslandYieldCheck.IsEnabled = !primaryStrip;
        IslandYieldRow.Opacity = primaryStrip ? 0.45 : 1;
        IslandYieldText.Text = primaryStrip ? Strings.Desc_IslandYield_TopBar : Strings.Desc_IslandYield;
    }

    private void OnLanguageChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering && sender is RadioButton b && b.IsChecked == true)
        {
            _commands.SetLanguage(ReferenceEquals(b, LanguageVietnamese) ? LanguagePreference.Vietnamese
                : ReferenceEquals(b, LanguageEnglish) ? LanguagePreference.English : LanguagePreference.System);
            Localize();
        }
    }

    private void OnExit(object sender, RoutedEventArgs e) => _commands.Exit();
}
