/*
 * Builds the garden tab of the island window: today's panel, the cup list, page turning, the frame
 * timer behind the garden animations, and the setup form's goal hint. FillGardenToday reads the
 * garden's data and settings and restyles every today control on each call, so it can be called
 * again after any change. A drink records a cup, keeps it in _tabUndo with a deadline and starts
 * the frame timer. Each 50 ms tick settles a fresh planting, advances the water pill and then
 * calls RunFrames again, which stops the timer once nothing is animating. FillSetup raises
 * _fillingSetup so its own text writes are not taken as typing in the goal box.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Infrastructure;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    private void FillGardenToday()
    {
        // Leaves every control as it was unless a garden exists and its data has been set up.
        if (_garden is not { Data.SetUp: true } garden) return;
        GardenData data = garden.Data;
        GardenSettings settings = garden.Settings;
        int ml = data.Today.Ml;
        bool reached = ml >= settings.GoalMl;
        bool waiting = GardenPolicy.Waiting(data);

        // The amount expected by now; it only positions the pace marker on the bar.
        int expected = GardenPolicy.Expected(DateTime.Now, settings.DayStartHour, settings.GoalMl);
        bool thirsty = GardenThirsty();
        GardenMl.Text = ml.ToString(CultureInfo.CurrentCulture);
        GardenGoalText.Text = Strings.Format(Strings.Garden_OfGoal, settings.GoalMl);
        // The bar fills in proportion to today's total and is capped at full width, so 1500 of a
        // 2000 ml goal gives 0.75 of GardenBarWidth, and 2600 ml still gives full width.
        GardenBar.Width = GardenBarWidth * Math.Min(1, (double)ml / settings.GoalMl);
        GardenBar.SetResourceReference(Border.BackgroundProperty, reached ? TokenKeys.CheckFill : TokenKeys.AccentFill);
        GardenBar.Opacity = waiting ? 0.45 : 1;
        GardenPace.Visibility = Visible(!waiting);
        // The marker's left margin is the expected share of the bar, moved one unit left and
        // clamped to 0..206 so it stays on the bar early and late in the day.
        GardenPace.Margin = new Thickness(Math.Clamp(GardenBarWidth * expected / settings.GoalMl - 1, 0, 206), -3, 0, -3);

        (string chip, string fg, string? icon, string text) = (waiting, reached, thirsty) switch
        {
            (true, _, _) => (TokenKeys.SurfaceFill, TokenKeys.SecondaryText, IconKeys.IcHandDrink,
                Strings.Format(Strings.Garden_PlotEmpty, data.CurrentPlot + 1)),
            (false, true, _) => (TokenKeys.GreenWash, TokenKeys.Teal, IconKeys.IcCheck, Strings.Garden_GoalReached),
            (false, false, true) => (TokenKeys.SurfaceFill, TokenKeys.AccentFill, IconKeys.IcAlert, Strings.Garden_Behind),
            (false, false, false) when data.Today.Cups.Count == 0 =>
                (TokenKeys.SurfaceFill, TokenKeys.SecondaryText, null, Strings.Garden_NewDay),
            _ => (TokenKeys.GreenWash, TokenKeys.Teal, IconKeys.IcCheck, Strings.Garden_OnTrack),
        };
        GardenChip.SetResourceReference(Border.BackgroundProperty, chip);
        GardenChipText.SetResourceReference(TextBlock.ForegroundProperty, fg);
        // The icon's stroke takes the same colour key as the chip text so both match.
        GardenChipIcon.SetResourceReference(Shape.StrokeProperty, fg);
        GardenChipIcon.Visibility = Visible(icon != null);
        GardenChipIcon.Data = icon == null ? null : (Geometry)FindResource(icon);
        GardenChipText.Text = text;
        FillTreeLine(data, thirsty);

        // Waiting asks for a seed, a reached goal repeats the goal text, otherwise the normal
        // drink label is shown. The cup size is hidden while waiting.
        GardenDrinkText.Text = waiting ? Strings.Garden_ChooseSeed
                              : reached ? Strings.Garden_GoalReached : Strings.Garden_Drank;
        GardenDrinkCup.Text = waiting ? string.Empty : Strings.Format(Strings.Garden_PlusMl, settings.CupMl);
        GardenDrinkIcon.Data = (Geometry)FindResource(waiting ? IconKeys.IcHandDrink : IconKeys.IcGlassWater);
        // The green style appears only when the goal is reached and no seed is awaited; every
        // other case resets the default style, because this method runs again on each refresh.
        if (reached && !waiting)
        {
            GardenDrinkButton.SetResourceReference(Control.BackgroundProperty, TokenKeys.GreenWash);
            GardenDrinkButton.SetResourceReference(Control.ForegroundProperty, TokenKeys.Teal);
        }
        else
        {
            GardenDrinkButton.SetResourceReference(Control.BackgroundProperty, TokenKeys.CapDefaultFill);
            GardenDrinkButton.SetResourceReference(Control.ForegroundProperty, TokenKeys.AccentText);
        }

        IReadOnlyList<Cup> cups = data.Today.Cups;
        GardenCupsText.Inlines.Clear();
        // Only a count of exactly one uses the singular text; zero goes through the plural format.
        GardenCupsText.Inlines.Add(new Run(cups.Count == 1 ? Strings.Garden_CupsOne : Strings.Format(Strings.Garden_CupsMany, cups.Count)) { FontWeight = FontWeights.Bold });
        // The last cup time is the latest At among the cups, so it is correct whatever order the
        // list is in.
        Run last = new(cups.Count == 0 ? Strings.Garden_NoCupsYet
            : Strings.Format(Strings.Garden_LastCup, Clock(cups.Max(c => c.At))));
        last.SetResourceReference(TextElement.ForegroundProperty, TokenKeys.SecondaryText);
        GardenCupsText.Inlines.Add(last);

        (Cup last, DateTimeOffset deadline)? undo = _tabUndo;
        GardenUndoStrip.Visibility = Visible(undo != null);
        GardenCupsButton.Visibility = Visible(undo == null);
        if (undo is (Cup cup, DateTimeOffset until))
        {
            GardenUndoCup.Inlines.Clear();
            GardenUndoCup.Inlines.Add(new Run(Strings.Format(Strings.Garden_PlusMl, cup.Ml)) { FontWeight = FontWeights.Bold });
            Run when = new(Strings.Space + Clock(cup.At));
            when.SetResourceReference(TextElement.ForegroundProperty, TokenKeys.SecondaryText);
            GardenUndoCup.Inlines.Add(when);
            // Seconds left are rounded up and never shown below 1, so 2.3 s shows 3 and a passed
            // deadline shows 1. The entry itself is not cleared here.
            GardenUndoLeft.Text = Math.Max(1, (int)Math.Ceiling((until - DateTimeOffset.UtcNow).TotalSeconds)) + Strings.Garden_SecondsShort;
        }
    }

    private void FillTreeLine(GardenData data, bool thirsty)
    {
        // Cleared first, so a missing plot leaves the line empty.
        GardenTreeLine.Inlines.Clear();
        Plot? plot = data.Current;
        if (plot == null) return;
        if (plot.State == PlotState.Empty)
        {
            GardenTreeLine.Inlines.Add(new Run(Strings.Garden_NoTree));
            return;
        }
        (string name, string left) = plot.Wilt switch
        {
            >= 2 => (Strings.Garden_Drooping, Strings.Garden_HealsLine),
            1 => (Strings.Garden_Yellowing, Strings.Garden_HealsLine),
            _ => thirsty
                ? (StageName(plot.Stage), Strings.Garden_ThirstyLine)
                : (StageName(plot.Stage),
                   GardenPolicy.DaysToBloom(plot) == 1 ? Strings.Garden_ToBloomOne
                                               : Strings.Format(Strings.Garden_ToBloomMany, GardenPolicy.DaysToBloom(plot))),
        };
        string speciesName = SpeciesName(ShownSpecies(plot.Species));
        // While the user browses a page other than the current one, the species is prefixed with
        // the one-based number of the page that holds the current plot.
        if (_gardenPage is { } shown && shown != data.CurrentPage)
        {
            speciesName = Strings.Format(Strings.Garden_PagePrefix, data.CurrentPage + 1, speciesName);
        }
        Run species = new(speciesName) { FontWeight = FontWeights.Bold };
        species.SetResourceReference(TextElement.ForegroundProperty, TokenKeys.PrimaryText);
        GardenTreeLine.Inlines.Add(species);
        GardenTreeLine.Inlines.Add(new Run(Strings.Space + name + Strings.Space + left));
    }

    private void FillGardenCups()
    {
        if (_garden is not { } garden) return;
        // A sorted copy, newest first, so the day's own list keeps its order.
        List<Cup> cups = garden.Data.Today.Cups.OrderByDescending(c => c.At).ToList();
        GardenCupsTitle.Text = Strings.Format(Strings.Garden_CupsHeader, cups.Count);
        // The day ends at the configured start hour of the next day, so DayStartHour is shown
        // here.
        GardenDayEnds.Text = Strings.Format(Strings.Garden_DayEnds, $"{garden.Settings.DayStartHour.ToString(Strings.HourCharacter)}{Strings.MinuteCharacter}");
        GardenCupList.Children.Clear();
        if (cups.Count == 0)
        {
            GardenCupList.Children.Add(new TextBlock
            {
                Text = Strings.Garden_NoCups,
                Style = (Style)FindResource(TokenKeys.TypeCaption),
                Margin = new Thickness(6, 4, 6, 0),
            });
            return;
        }
        for (int index = 0; index < cups.Count; index++)
        {
            Cup cup = cups[index];
            DockPanel row = new() { Height = 28, Margin = new Thickness(0, 0, 0, 2) };
            Border pill = new() { CornerRadius = new CornerRadius(PillTop), Padding = new Thickness(PillTop, 0, 4, 0), Child = row };
            // Shading only even indexes gives alternating stripes, starting with the newest cup.
            if (index % 2 == 0) pill.SetResourceReference(Border.BackgroundProperty, TokenKeys.SurfaceFill);
            Button remove = new()
            {
                Style = (Style)FindResource(TokenKeys.CapToolbarButton),
                Width = 24,
                Height = 24,
                Tag = FindResource(IconKeys.IcDelete),
                VerticalAlignment = VerticalAlignment.Center,
            };
            remove.SetResourceReference(Control.ForegroundProperty, TokenKeys.SecondaryText);
            System.Windows.Automation.AutomationProperties.SetName(remove,
                Strings.Format(Strings.Garden_RemoveCup, Clock(cup.At)));
            // Each handler captures its own cup and removes it through the garden. This method
            // does not rebuild the list itself.
            remove.Click += (_, _) => garden.Remove(cup);
            // The button must be docked right and added first, so that the amount, the last child,
            // fills the space left after the clock.
            DockPanel.SetDock(remove, Dock.Right);
            row.Children.Add(remove);
            TextBlock clock = new() { Text = Clock(cup.At), Width = 40, FontSize = 12.5, VerticalAlignment = VerticalAlignment.Center };
            clock.SetResourceReference(TextBlock.ForegroundProperty, TokenKeys.SecondaryText);
            row.Children.Add(clock);
            TextBlock amount = new()
            {
                Text = Strings.Format(Strings.Garden_Ml, cup.Ml),
                FontSize = 12.5,
                FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center,
            };
            amount.SetResourceReference(TextBlock.ForegroundProperty, TokenKeys.PrimaryText);
            row.Children.Add(amount);
            GardenCupList.Children.Add(pill);
        }
    }

    /// <summary>
    /// Stored times are converted to local time and then formatted with the invariant culture.
    /// </summary>
    private static string Clock(DateTimeOffset at) =>
        at.ToLocalTime().ToString(Strings.DayClockFormat, CultureInfo.InvariantCulture);

    private void OnGardenDrink(object sender, RoutedEventArgs e)
    {
        if (_garden is not { } garden) return;
        // While waiting for a seed, the button opens the picker and logs nothing.
        if (GardenWaiting) { OpenPicker(false); return; }
        // Decided before the cup is added: at or above 1.5 times the goal (integer maths, so 2000
        // gives 3000) the watering animation is skipped.
        bool berry = garden.Data.Today.Ml >= garden.Settings.GoalMl * 3 / 2;
        Cup cup = garden.Drink(DateTimeOffset.UtcNow);
        // The undo entry lives for UndoFor from now. FillGardenToday reads it to show the strip.
        _tabUndo = (cup, DateTimeOffset.UtcNow + UndoFor);
        _wateringSince = berry ? null : DateTimeOffset.UtcNow;
        // Starts the timer before the refill, so the first frame already sees _wateringSince.
        RunFrames();
        FillGardenToday();
    }

    private void OnGardenUndo(object sender, RoutedEventArgs e)
    {
        // Does nothing without a pending undo. The entry and watering state are cleared before the
        // cup is removed.
        if (_tabUndo is (Cup cup, _))
        {
            _tabUndo = null;
            _wateringSince = null;
            _garden?.Remove(cup);
        }
    }

    private void OnGardenCupsOpen(object sender, RoutedEventArgs e)
    {
        _gardenCupsOpen = true;
        // Marking the garden dirty makes Render rebuild it for the other view.
        _gardenDirty = true;
        Render();
    }

    private void OnGardenCupsBack(object sender, RoutedEventArgs e)
    {
        _gardenCupsOpen = false;
        _gardenDirty = true;
        Render();
    }

    private void OnGardenPrev(object sender, RoutedEventArgs e) => TurnPage(-1);
    private void OnGardenNext(object sender, RoutedEventArgs e) => TurnPage(1);

    private void TurnPage(int by)
    {
        if (_garden is not { } garden) return;
        // Starts from the browsed page or the current one, then clamps to 0..Pages.Count-1. Max
        // keeps the range at 0 when there are no pages. With current page 2 of 3, Next gives 3,
        // clamped to 2.
        int page = Math.Clamp((_gardenPage ?? garden.Data.CurrentPage) + by, 0,
            Math.Max(0, garden.Data.Pages.Count - 1));
        // Null means no browsing, so landing back on the current page drops the browse state.
        _gardenPage = page != garden.Data.CurrentPage ? page : null;
        FillGardenField();
        FillGardenToday();
    }

    private void RunFrames()
    {
        // && binds tighter than ||, so a planting that has not settled keeps frames running even
        // with motion turned off.
        bool running = Motion.Enabled && (_gardenShown || _water == WaterPill.Drinking)
                       || _planted is { Settle: false };
        if (!running) { _gardenFrames?.Stop(); return; }
        if (_gardenFrames == null)
        {
            // Created once and reused: 50 ms ticks at render priority on this window's dispatcher.
            // _framesStart is set only at creation.
            _gardenFrames = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Render, (_, _) => OnGardenFrame(), Dispatcher);
            _framesStart = DateTimeOffset.UtcNow;
        }
        _gardenFrames.Start();
    }

    private void OnGardenFrame()
    {
        DateTimeOffset now = DateTimeOffset.UtcNow;
        // After 420 ms the planting is marked settled with a copied record, then the field is
        // redrawn and the drink button pops in.
        if (_planted is { Settle: false } planted && (now - planted.Since).TotalMilliseconds >= 420)
        {
            _planted = planted with { Settle = true };
            FillGardenField();
            PopDrinkButton();
        }
        if (_gardenShown) DrawPlots(now);
        // After 800 ms of drinking, the pill moves to its after state with its own UndoFor
        // deadline.
        if (_water == WaterPill.Drinking && (now - _waterSince).TotalMilliseconds >= 800)
        {
            _water = WaterPill.After;
            _waterUntil = now + UndoFor;
            FillWater();
            Render();
        }
        // Checked again on each tick, so the timer stops itself once no animation is left.
        RunFrames();
    }

    private void PopDrinkButton()
    {
        TimeSpan begin = TimeSpan.FromMilliseconds(200);
        // The fade always runs after a 200 ms delay. With motion off it uses the CommentMax
        // duration and no scaling follows.
        DoubleAnimation opacity = new(0.4, 1, TimeSpan.FromMilliseconds(Motion.Enabled ? 450 : CommentMax)) { BeginTime = begin };
        GardenDrinkButton.BeginAnimation(OpacityProperty, opacity);
        if (!Motion.Enabled) return;
        ScaleTransform scale = new();
        // A new transform on each call; the same easing animation drives both axes, with a slight
        // overshoot from 0.92 back to 1.
        GardenDrinkButton.RenderTransform = scale;
        DoubleAnimation back = new(0.92, 1, TimeSpan.FromMilliseconds(450))
        {
            BeginTime = begin,
            EasingFunction = new BackEase { EasingMode = EasingMode.EaseOut, Amplitude = 0.5 },
        };
        scale.BeginAnimation(ScaleTransform.ScaleXProperty, back);
        scale.BeginAnimation(ScaleTransform.ScaleYProperty, back);
    }

    private void FillSetup()
    {
        if (_garden is not { } garden) return;
        // Setting the goal text raises TextChanged, so the flag keeps OnGardenGoalChanged from
        // marking the goal as typed.
        _fillingSetup = true;
        GardenSettings settings = garden.Settings;
        GardenGoalBox.Text = settings.GoalMl.ToString(CultureInfo.InvariantCulture);
        GardenWeightBox.Text = settings.WeightKg?.ToString(CultureInfo.InvariantCulture) ?? string.Empty;
        // Picks the radio whose Tag equals the cup size and falls back to the last choice. The
        // custom box is shown only when the picked Tag is 0.
        RadioButton? picked = _cupChoices.FirstOrDefault(c => (int)c.Tag == settings.CupMl) ?? _cupChoices.LastOrDefault();
        if (picked != null) picked.IsChecked = true;
        GardenCustomCupBox.Text = settings.CupMl.ToString(CultureInfo.InvariantCulture);
        GardenCustomCupBox.Visibility = Visible(picked != null && (int)picked.Tag == 0);
        _fillingSetup = false;
        // Runs after the flag is reset, so the hint reflects the values just filled in.
        FillHint();
    }

    private void FillHint()
    {
        GardenHint.Inlines.Clear();
        // Weight must parse with the invariant culture and lie within 20–300 kg; otherwise plain
        // text replaces the hint.
        bool weighed = int.TryParse(GardenWeightBox.Text, CultureInfo.InvariantCulture, out int kilograms)
                       && kilograms is >= 20 and <= 300;
        if (!weighed)
        {
            GardenHint.Text = Strings.Garden_NoWeight;
            return;
        }
        int suggested = GardenPolicy.SuggestedGoal(kilograms);
        GardenHint.Inlines.Add(new Run(Strings.Format(Strings.Garden_WeightHint, kilograms, suggested) + Strings.Space));
        // If the goal box already holds the suggestion, a label shows it is in use. Otherwise a
        // link writes the suggestion into the box, which raises OnGardenGoalChanged, and the hint
        // is rebuilt.
        if (ParseGoal() == suggested)
        {
            Run inUse = new(Strings.Garden_Using) { FontWeight = FontWeights.SemiBold };
            inUse.SetResourceReference(TextElement.ForegroundProperty, TokenKeys.Teal);
            GardenHint.Inlines.Add(inUse);
            return;
        }
        Hyperlink use = new(new Run(Strings.Garden_Use)) { FontWeight = FontWeights.SemiBold, TextDecorations = null, Cursor = Cursors.Hand };
        use.SetResourceReference(TextElement.ForegroundProperty, TokenKeys.AccentForeground);
        use.Click += (_, _) => GardenGoalBox.Text = suggested.ToString(CultureInfo.InvariantCulture);
        GardenHint.Inlines.Add(use);
    }

    /// <summary>
    /// Goals outside 1000–5000 ml, or text that does not parse, give null, which never equals a
    /// suggestion.
    /// </summary>
    private int? ParseGoal() =>
        int.TryParse(GardenGoalBox.Text, CultureInfo.InvariantCulture, out int goal) && goal is >= 1000 and <= 5000
            ? goal : null;

    private void OnGardenGoalChanged(object sender, TextChangedEventArgs e)
    {
        // Ignores writes made by FillSetup; only real edits set _goalTyped and refresh the hint.
        if (_fillingSetup) return;
        _goalTyped = true;
        FillHint();
    }
}
