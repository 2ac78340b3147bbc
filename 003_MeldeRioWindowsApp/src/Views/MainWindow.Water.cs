/*
 * Binds the water-garden settings page to a shared WaterGarden: AttachGarden stores the garden and
 * redraws whenever the garden or the plan changes, marshalling onto the UI thread first. FillWater
 * copies the settings and data into the controls while _fillingWater is set, so control events
 * fired by those assignments are not written back through ChangeGarden. User edits flow through
 * ChangeGarden into the garden, whose Changed event then refreshes the page. Text boxes commit
 * when they lose keyboard focus, and Enter clears focus to force that commit.
 */
using System.Windows;
using System.Globalization;
using System.Windows.Automation;
using System.Windows.Controls.Primitives;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Views;

/// Water — the desktop settings of the water garden. The island works on
/// the same WaterGarden, so both show the same state.
internal sealed partial class MainWindow
{
    public void AttachGarden(WaterGarden garden, Action openInIsland, Action openGround)
    {
        _garden = garden;
        _openGarden = openInIsland;
        _openGround = openGround;
        // Changed may fire off the UI thread, so the refresh is queued on the dispatcher instead
        // of run directly.
        garden.Changed += () => Dispatcher.BeginInvoke(FillWater);
        Plan.Changed += () => Dispatcher.BeginInvoke(FillWater);

        WireSegment(WaterCupThumb, WaterCupOptions);
        WaterSeed.Source = GardenSprites.Plot(new Plot { State = PlotState.Growing }, GardenSprites.FirstSpecies);
        // The mini garden is drawn at half size.
        _mini.LayoutTransform = new System.Windows.Media.ScaleTransform(0.5, 0.5);
        WaterMiniGarden.Children.Add(_mini);
        FillWater();
    }

    private void LocalizeWater()
    {
        NavWater.Content = WaterHeading.Text = Strings.Nav_Water;
        WaterSubtitle.Text = Strings.Water_Subtitle;
        WaterSetupTitle.Text = Strings.Water_SetupTitle;
        WaterSetupBody.Text = Strings.Water_SetupBody;
        WaterSetupButton.Content = Strings.Water_SetupInIsland;
        WaterSetupFoot.Text = Strings.Water_SetupFoot;
        LabelRow(WaterEnabledCheck, WaterEnabledTitle, Strings.Water_Garden);
        LabelRow(WaterRemindersCheck, WaterRemindersTitle, Strings.Water_Reminders);
        LabelRow(WaterShareCheck, WaterShareTitle, Strings.Water_Share);
        WaterShareSignIn.Content = Strings.Water_ShareSignIn;
        WaterDayGroup.Text = Strings.Water_YourDay;
        WaterGoalTitle.Text = Strings.Garden_Goal;
        WaterUseButton.Content = Strings.Garden_Use;
        WaterCupTitle.Text = Strings.Garden_Cup;
        WaterCupText.Text = Strings.Water_CupHelp;
        WaterCupCustom.Content = Strings.Garden_Custom;
        WaterDayStartTitle.Text = Strings.Water_DayStart;
        WaterDayStartText.Text = Strings.Water_DayStartHelp;
        WaterGardenGroup.Text = Strings.Water_YourGarden;
        WaterPagesText.Text = Strings.Water_Pages;
        WaterNewGardenButton.Content = Strings.Water_NewGarden;
        AutomationProperties.SetName(WaterGoalBox, Strings.Garden_Goal);
        AutomationProperties.SetName(WaterWeightBox, Strings.Garden_Weight);
        AutomationProperties.SetName(WaterCustomCupBox, Strings.Garden_Cup);
        // Refilling is needed because FillWater picks localized texts, such as the on and off
        // lines, that the assignments above do not set.
        FillWater();
    }

    private void FillWater()
    {
        // Nothing is drawn until AttachGarden has supplied a garden.
        if (_garden is not { } g)
        {
            return;
        }
        _fillingWater = true;
        var data = g.Data;
        var s = g.Settings;
        WaterSetupCard.Visibility = Visible(!data.SetUp);
        WaterOn.Visibility = Visible(data.SetUp);

        WaterEnabledCheck.IsChecked = s.Enabled;
        WaterEnabledText.Text = s.Enabled ? Strings.Water_GardenOn : Strings.Water_GardenOff;
        WaterRemindersCheck.IsChecked = s.Reminders;
        WaterRemindersCheck.IsEnabled = s.Enabled;
        WaterRemindersText.Text = s.Enabled ? Strings.Water_RemindersText : Strings.Water_RemindersNeed;
        var friendsReady = _friendsState?.SignedIn ?? false;
        // Sharing shows as checked only while signed in, even if the stored setting is on.
        WaterShareCheck.IsChecked = s.ShareWithFriends && friendsReady;
        WaterShareCheck.IsEnabled = friendsReady && s.Enabled;
        WaterShareSignIn.Visibility = Visible(!friendsReady);
        WaterShareText.Text = !friendsReady ? Strings.Water_ShareSignedOut
            : s.ShareWithFriends ? Strings.Water_ShareOn : Strings.Water_ShareOff;
        WaterDetails.Opacity = s.Enabled ? 1.0 : 0.45;
        WaterDetails.IsEnabled = s.Enabled;

        // A box the user is typing in is left alone, so a refresh triggered elsewhere never
        // overwrites a half-typed value.
        if (!WaterGoalBox.IsKeyboardFocused)
        {
            WaterGoalBox.Text = s.GoalMl.ToString(CultureInfo.InvariantCulture);
        }
        if (!WaterWeightBox.IsKeyboardFocused)
        {
            WaterWeightBox.Text = s.WeightKg?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        }
        FillSuggestion();
        // Each preset radio button's Tag holds its cup size in millilitres as text; when none
        // matches, for example a stored 400 ml, Custom is checked and its box is shown.
        var preset = new[] { WaterCup200, WaterCup250, WaterCup330, WaterCup500 }
            .FirstOrDefault(r => int.Parse((string)r.Tag!, CultureInfo.InvariantCulture) == s.CupMl);
        (preset ?? WaterCupCustom).IsChecked = true;
        WaterCustomCupBox.Visibility = Visible(preset is null);
        if (!WaterCustomCupBox.IsKeyboardFocused)
        {
            WaterCustomCupBox.Text = s.CupMl.ToString(CultureInfo.InvariantCulture);
        }
        WaterDayStartButton.Content = $"{s.DayStartHour:00}:00";

        // Zero pages still counts as one, so the page line never shows a total of zero.
        var pages = Math.Max(1, data.Pages.Count);
        WaterPagesTitle.Text = Strings.Format(Strings.Garden_Page, data.CurrentPage + 1, pages);
        // The mini garden draws only what the current plan allows.
        var premium = Plan.IsPremium;
        var ground = GardenPolicy.ShownGround(s.Ground, premium);
        _mini.SetGround(ground, false);
        // An out-of-range current page draws no page, and before setup the current plot is 0.
        _mini.Draw(data.CurrentPage < data.Pages.Count ? data.Pages[data.CurrentPage] : null,
            data.SetUp ? data.CurrentPlot : 0,
            species => GardenPolicy.Shown(species, premium));
        _mini.Animate(0, motion: false, new FieldEffects(false));
        WaterGroundButton.Content = Strings.Format(Strings.Water_GroundLine,
            ground == "sunset" ? Strings.Garden_Ground_sunset : Strings.Garden_Ground_meadow);
        _fillingWater = false;
    }

    private void FillSuggestion()
    {
        // The suggestion follows the box text rather than the stored weight, so it updates while
        // the user types; only 20 to 300 kg counts.
        if (int.TryParse(WaterWeightBox.Text, CultureInfo.InvariantCulture, out var kg) && kg is >= 20 and <= 300)
        {
            var suggested = GardenPolicy.SuggestedGoal(kg);
            WaterGoalText.Text = Strings.Format(Strings.Water_Suggested, suggested, kg);
            // The Use button is hidden when the goal already equals the suggestion, and the Tag
            // carries the value that OnWaterUseSuggestion applies.
            WaterUseButton.Visibility = Visible(_garden?.Settings.GoalMl != suggested);
            WaterUseButton.Tag = suggested;
        }
        else
        {
            WaterGoalText.Text = Strings.Garden_NoWeight;
            WaterUseButton.Visibility = Visibility.Collapsed;
        }
    }

    private void ChangeGarden(Action<GardenSettings> change)
    {
        // Edits made while FillWater is pushing state are ignored, which stops programmatic
        // assignments from echoing back into the settings.
        if (!_fillingWater)
        {
            _garden?.ChangeSettings(change);
        }
    }

    private void OnWaterSetup(object sender, RoutedEventArgs e) => _openGarden?.Invoke();

    private void OnWaterEnabledChanged(object sender, RoutedEventArgs e) =>
        ChangeGarden(s => s.Enabled = WaterEnabledCheck.IsChecked == true);

    private void OnWaterRemindersChanged(object sender, RoutedEventArgs e) =>
        ChangeGarden(s => s.Reminders = WaterRemindersCheck.IsChecked == true);

    private void OnWaterShareChanged(object sender, RoutedEventArgs e) =>
        ChangeGarden(s => s.ShareWithFriends = WaterShareCheck.IsChecked == true);

    private void OnWaterShareSignIn(object sender, RoutedEventArgs e)
    {
        // Selecting the account navigation entry is the only effect; sharing itself stays
        // unchanged.
        NavAccount.IsChecked = true;
    }

    private void OnWaterFieldKey(object sender, System.Windows.Input.KeyEventArgs e)
    {
        if (e.Key == System.Windows.Input.Key.Enter)
        {
            System.Windows.Input.Keyboard.ClearFocus();
        }
    }

    private void OnWaterGoalCommit(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
        if (int.TryParse(WaterGoalBox.Text, CultureInfo.InvariantCulture, out var goal))
        {
            // Integer division truncates to whole hundreds before clamping: 2345 becomes 2300, 750
            // becomes 700 and then 1000, and 9999 becomes 9900 and then 5000.
            ChangeGarden(s => s.GoalMl = Math.Clamp(goal / 100 * 100, 1_000, 5_000));
        }
        // Refreshing afterwards shows the stored goal, so unparsable text does not stay in the
        // box.
        FillWater();
    }

    private void OnWaterWeightChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
    {
        // FillWater calls FillSuggestion itself once the box is set, so a recompute in the middle
        // of the fill is skipped.
        if (!_fillingWater)
        {
            FillSuggestion();
        }
    }

    private void OnWaterWeightCommit(object sender, System.Windows.Input.KeyboardFocusChangedEventArgs e)
    {
        var text = WaterWeightBox.Text.Trim();
        int? kg = int.TryParse(text, CultureInfo.InvariantCulture, out var n) && n is >= 20 and <= 300 ? n : null;
        // An empty box clears the weight, while unparsable or out-of-range text leaves the stored
        // weight as it was.
        if (kg is not null || text.Length == 0)
        {
            ChangeGarden(s => s.WeightKg = kg);
        }
        FillWater();
    }

    private void OnWaterUseSuggestion(object sender, RoutedEventArgs e)
    {
        // The Tag is an int only after FillSuggestion accepted a weight.
        if (WaterUseButton.Tag is int suggested)
        {
            ChangeGarden(s => s.GoalMl = suggested);
        }
    }

}
