/*
 * Runs the water-garden panel of the island window: the first-time setup fields, a picker of seed
 * tiles, and a menu of grounds. The setup fields feed StartGarden, which rounds and clamps goal,
 * cup and weight before the garden starts. The picker opens through OpenPicker, is repainted by
 * FillPicker and PaintTile, and ends in Plant, which starts the garden first when it was reached
 * from setup. Picker and menu state sit in shared fields (_pick, _picking, _pickSetup,
 * _groundOpen, _gardenDirty) that handlers set before calling Render. Tiles and ground cards are
 * built once and repainted in place by casting into their child trees by index, so the build and
 * paint methods must keep the same layout.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Path = System.Windows.Shapes.Path;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;

namespace MeldeRio.Windows.App.Island;

// Water Garden: the spirit planted in the tile, first-time setup, seed picker,
// and the garden grounds menu.
sealed partial class IslandWindow
{
    private void OnGardenWeightChanged(object sender, TextChangedEventArgs e)
    {
        // _fillingSetup is raised around programmatic writes to the setup boxes, so this handler
        // ignores changes it caused itself.
        if (_fillingSetup) return;                                                 // change typed, not filled
        // Only fills a suggestion while the user has not typed a goal, and only for a weight of 20
        // to 300 kg; anything else leaves the goal box alone but still refreshes the hint.
        if (!_goalTyped && int.TryParse(GardenWeightBox.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var kg) && kg >= 20 && kg <= 300)
        {
            // Raised around the write so handlers that check _fillingSetup, like this one, treat
            // the new goal text as filled rather than typed.
            _fillingSetup = true;
            GardenGoalBox.Text = GardenPolicy.SuggestedGoal(kg).ToString(CultureInfo.InvariantCulture);
            _fillingSetup = false;
        }
        FillHint();
    }

    private void OnGardenCupChecked(object sender, RoutedEventArgs e)
    {
        // Radio buttons carry their cup size in Tag, with 0 meaning Custom; a non-int Tag changes
        // nothing.
        if (sender is RadioButton r && r.Tag is int cup) GardenCustomCupBox.Visibility = Visible(cup == 0);    // the Custom cup reveals its own box
    }

    private void OnGardenFieldPress(object sender, MouseButtonEventArgs e)
    { SetBookmarkFocus(true); }

    private void OnGardenStart(object sender, RoutedEventArgs e)
    {
        // Without a garden there is nothing to set up, so focus and the picker stay as they are.
        if (_garden == null) return;
        SetBookmarkFocus(false);
        OpenPicker(setup: true);
    }

    private void StartGarden(MeldeRio.Windows.App.Garden.WaterGarden garden)
    {
        // A goal that does not parse falls back to the saved GoalMl.
        var goal = ParseGoal() ?? garden.Settings.GoalMl;
        var checkedCup = _cupChoices.FirstOrDefault(c => c.IsChecked == true)?.Tag as int?;
        // No checked cup button means the 250 default.
        var picked = checkedCup ?? 250;
        var cup = picked != 0
            ? picked
            : (int.TryParse(GardenCustomCupBox.Text, CultureInfo.InvariantCulture, out var custom) ? Math.Clamp(custom / 50 * 50, 100, 1000) : 250);
        // A weight outside 20..300 or not a number is passed on as null rather than rejected.
        int? weight = int.TryParse(GardenWeightBox.Text, CultureInfo.InvariantCulture, out var w) && w is >= 20 and <= 300 ? w : null;
        // The goal is rounded down to whole hundreds, so 2150 ml starts as 2100.
        garden.Start(goal / 100 * 100, cup, weight, DateTime.Now);                  // begin the day with this set-up
    }

    // A garden not yet set up goes through the set-up first; otherwise the
    // picker opens for the waiting plot.
    private void OnWaitingPlot()
    {
        // A null garden fails this pattern and falls through to OpenPicker, which then returns
        // early.
        if (_garden is { Data.SetUp: false })
        {
            OnGardenStart(this, new RoutedEventArgs());
            return;
        }
        OpenPicker(setup: false);
    }

    private void OpenPicker(bool setup)
    {
        var garden = _garden;
        if (garden == null) return;
        var lastSpecies = MeldeRio.Windows.App.Garden.GardenPolicy.LastSpecies(garden.Data);
        // Reopens on the last planted species when the plan still allows it, otherwise on the
        // default.
        _pick = MeldeRio.Windows.App.Garden.GardenPolicy.CanChoose(lastSpecies, Plan.IsPremium) ? lastSpecies : GardenPolicy.DefaultSpecies;
        _picking = true;
        _pickSetup = setup;
        // Opening the picker closes the grounds menu and cup list and clears the page, so only the
        // picker shows on the Garden tab.
        _groundOpen = false;
        _gardenCupsOpen = false;
        _gardenPage = null;
        _tab = IslandTab.Garden;
        _hovering = true;
        _gardenDirty = true;                                                       // reopening again with an unchanged tile: rebuild
        SetBookmarkFocus(true);
        Render();
    }

    private void ClosePicker()
    {
        // Guarded so repeated closes do not reset focus or mark the panel dirty a second time.
        if (!_picking) return;
        _picking = false;
        _pickSetup = false;
        SetBookmarkFocus(false);
        _gardenDirty = true;
    }

    private void FillPicker()
    {
        var garden = _garden;
        if (garden == null) return;
        var premium = Plan.IsPremium;
        // Repainting with a pick the plan no longer allows swaps it for the default before any
        // tile shows it selected.
        if (!GardenPolicy.CanChoose(_pick, premium)) _pick = GardenPolicy.DefaultSpecies;   // premium lapsed: fall back

        // The shared tile buttons are added only into an empty panel, so repeated fills never add
        // them twice.
        if (GardenTiles.Children.Count == 0)
            foreach (var tile in _seedTiles) GardenTiles.Children.Add(tile);

        // Setup always plants plot 1; otherwise the zero-based CurrentPlot is shown one-based,
        // e.g. CurrentPlot 2 reads as plot 3.
        var where = _pickSetup ? 1 : garden.Data.CurrentPlot + 1;
        GardenPickSub.Text = _pickSetup ? Strings.Garden_PickSubSetup : Strings.Format(Strings.Garden_PickSub, where);
        GardenPickStep.Text = Strings.Garden_Step2;
        GardenPickStep.Visibility = Visible(_pickSetup);
        GardenPickName.Text = SpeciesName(_pick);
        GardenPickKeys.Text = Strings.Format(Strings.Garden_PickKeys, where);
        GardenPlantText.Text = PlantLabel(_pick);
        GardenPickCancelText.Text = _pickSetup ? Strings.Garden_BackStep : Strings.Garden_Cancel;

        var dark = IslandDark();
        // Each tile's CommandParameter holds its species as set in SeedTile, which is why the cast
        // is valid.
        foreach (var tile in _seedTiles)
            PaintTile(tile, (string)tile.CommandParameter!, premium, dark);
    }

    // A seed tile: the bloom sitting on the ground, then its name and what it
    // costs, with a corner badge.
    private Button SeedTile(string species)
    {
        // The bloom image is taller than its 104-high stage, and the stage clips it to its bounds.
        var stage = new Border { Height = 104, CornerRadius = new CornerRadius(11), ClipToBounds = true, Child = new Image { Width = 84, Height = 168, VerticalAlignment = VerticalAlignment.Bottom, HorizontalAlignment = HorizontalAlignment.Center, Margin = new Thickness(0, 0, 0, -2), Stretch = Stretch.Fill } };
        RenderOptions.SetBitmapScalingMode(stage.Child, BitmapScalingMode.HighQuality);
        var name = new TextBlock { FontSize = 12.5, LineHeight = 15, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap, Height = LyricRow, Margin = new Thickness(3, 6, 0, 0), VerticalAlignment = VerticalAlignment.Bottom };
        name.SetResourceReference(TextBlock.ForegroundProperty, nameof(GardenTileKeys.Deep));
        var cost = new TextBlock { FontSize = 11, Margin = new Thickness(3, 1, 0, 0) };
        cost.SetResourceReference(TextBlock.ForegroundProperty, nameof(GardenTileKeys.Body));

        var badge = new Grid { Width = 22, Height = 21, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 4, 4, 0) };
        // The tree built here is Grid[StackPanel[stage, name, cost], badge]; PaintTile reads it
        // back by those indexes.
        var tile = new Button
        {
            Style = (Style)FindResource(nameof(GardenTileKeys.CutoutButton)),
            Tag = new CornerRadius(16),
            Width = 88, Height = 172,
            Padding = new Thickness(4, 4, 4, 7),
            VerticalAlignment = VerticalAlignment.Top,
            CommandParameter = species,
            Content = new Grid { Children = { new StackPanel { Children = { stage, name, cost } }, badge } },
            RenderTransform = new TranslateTransform()
        };
        tile.Click += (_, _) => OnSeedTile(species);
        tile.MouseEnter += (_, _) => HoverTile(tile, true);
        tile.MouseLeave += (_, _) => HoverTile(tile, false);
        return tile;
    }

    private void PaintTile(Button tile, string species, bool premium, bool dark)
    {
        // Locked tiles still show, with the locked sprite at 0.7 opacity, and clicking one
        // requests premium instead of picking it.
        var locked = !GardenPolicy.CanChoose(species, premium);
        var on = species == _pick;
        var content = (Grid)tile.Content!;
        var stack = (StackPanel)content.Children[0];
        var stage = (Border)stack.Children[0];
        var bloom = (Image)stage.Child!;
        stage.Background = new LinearGradientBrush(
            dark ? Color.FromArgb(26, 127, 166, 245) : Color.FromRgb(234, 241, 253),
            dark ? Color.FromArgb(36, 48, 209, 88) : Color.FromRgb(227, 243, 225), 90);
        bloom.Source = locked ? Garden.GardenSprites.BloomLocked(species) : Garden.GardenSprites.Bloom(species);
        bloom.Opacity = locked ? 0.7 : 1;
        ((TextBlock)stack.Children[1]).Text = SpeciesName(species);
        ((TextBlock)stack.Children[2]).Text = GardenPolicy.IsPremium(species) ? Strings.Garden_PremiumTag : Strings.Garden_Free;

        var badge = (Grid)content.Children[1];
        SetBadge(badge, locked, on, dark);
        // the picked tile takes the selected fill and the accent border
        tile.SetResourceReference(Control.BackgroundProperty,
            on ? nameof(GardenTileKeys.SelectedFill) : tile.IsMouseOver ? nameof(GardenTileKeys.KeyFill) : nameof(GardenTileKeys.Field));
        tile.BorderBrush = on ? (Brush)FindResource(nameof(GardenTileKeys.AccentDot)) : Brushes.Transparent;
        // The accessible name says locked first, then selected, so a screen reader hears the same
        // state the badge shows.
        AutomationProperties.SetName(tile, locked ? Strings.Format(Strings.Garden_LockedSeed, SpeciesName(species)) : on ? Strings.Format(Strings.Garden_Selected, SpeciesName(species)) : SpeciesName(species));
    }

    private void HoverTile(Button tile, bool over)
    {
        var fill = (string)tile.CommandParameter! == _pick;
        // The selected tile keeps its selected fill; only other tiles swap between hover and field
        // fills.
        if (!fill) tile.SetResourceReference(Control.BackgroundProperty, over ? nameof(GardenTileKeys.KeyFill) : nameof(GardenTileKeys.Field));
        // The animation starts from the current offset, so leaving mid-lift slides back from
        // wherever the tile is.
        if (Motion.Enabled && tile.RenderTransform is TranslateTransform t)        // hover lift, slide back with the same ease
            t.BeginAnimation(TranslateTransform.YProperty,
                new DoubleAnimation(over ? -2 : 0, TimeSpan.FromMilliseconds(300)) { EasingFunction = new BackEase { Amplitude = 0.45, EasingMode = EasingMode.EaseOut } });
    }

    private void OnSeedTile(string species)
    {
        // A locked species leaves _pick unchanged and only raises PremiumRequested.
        if (!GardenPolicy.CanChoose(species, Plan.IsPremium))
        { PremiumRequested?.Invoke(); return; }
        _pick = species;
        FillPicker();
    }

    // move to the next seed in the row, leaving any premium one the user hasn't got
    private void MoveTile(int by)
    {
        // Starts from the keyboard-focused tile, or from the current pick when no tile has focus.
        var at = _seedTiles.FindIndex(t => t.IsKeyboardFocused);
        // This indexes GardenPolicy.Species while the result indexes _seedTiles, so both lists
        // must share the same order.
        if (at < 0) at = Array.IndexOf(GardenPolicy.Species, _pick);
        // Wraps both ways; with 5 tiles, moving left from 0 gives ((-1 % 5) + 5) % 5 = 4.
        var i = ((at + by) % _seedTiles.Count + _seedTiles.Count) % _seedTiles.Count;
        var next = GardenPolicy.Species[i];
        // A locked seed still takes focus so the next arrow continues from it, but the pick stays
        // where it was.
        if (GardenPolicy.CanChoose(next, Plan.IsPremium))
        { _pick = next; FillPicker(); }
        _seedTiles[i].Focus();
    }

    private void OnPlant(object sender, RoutedEventArgs e) => Plant();

    private void Plant()
    {
        var garden = _garden;
        if (garden == null) return;
        // Checked again here because Enter can reach Plant without a tile click.
        if (!GardenPolicy.CanChoose(_pick, Plan.IsPremium))
        { PremiumRequested?.Invoke(); return; }
        // On the setup route the garden is started before planting, so the first spirit lands in a
        // started day.
        if (_pickSetup && !garden.Data.SetUp) StartGarden(garden);          // no-op if already set up
        var raised = _pick;
        ClosePicker();
        // The planted position and time are recorded only when the garden accepts the plant.
        if (garden.Plant(raised, DateTime.Now))
            _planted = (garden.Data.CurrentPage, garden.Data.CurrentPlot, DateTimeOffset.UtcNow, false, false);
        _gardenDirty = true;
        // Rendered before RunFrames so the frames play over the updated day.
        Render();                                                       // show the day with its new spirit (or the empty place)
        RunFrames();
    }

    private void OnPickCancel(object sender, RoutedEventArgs e)
    {
        ClosePicker();
        Render();                                                       // the panel is already underneath
    }

    // Esc: step back one layer at a time (grounds menu, then the picker).
    // Returns whether it consumed the key.
    private bool GardenEscape()
    {
        // The grounds menu closes first, so Esc peels one layer per press.
        if (_groundOpen)
        { _groundOpen = false; Render(); return true; }
        // The picker only consumes Esc while its panel is on screen.
        if (_picking && GardenPanel.IsVisible)
        { ClosePicker(); Render(); return true; }
        return false;
    }

    // Enter plants only on a seed tile; a button keeps its own Enter. Arrows walk
    // the row like any tab group.
    private bool GardenKey(Key key)
    {
        // Keys pass through untouched unless the picker is open and visible.
        if (!_picking || !GardenPanel.IsVisible) return false;
        switch (key)
        {
            case Key.Enter:
                // Enter on any other focused button returns false so that button handles it; Enter
                // with focus on a tile or on no button plants.
                if (Keyboard.FocusedElement is ButtonBase focused && !_seedTiles.Contains(focused)) return false;
                Plant(); return true;
            case Key.Left or Key.Right:
                MoveTile(key == Key.Right ? 1 : -1); return true;
        }
        return false;
    }

    // The free / this-one corner badge, replaced by the premium one when locked.
    private static void SetBadge(Grid badge, bool locked, bool on, bool dark)
    {
        // Cleared every paint so repeated repaints never stack badges; a locked state wins over a
        // selected one.
        badge.Children.Clear();
        if (locked) badge.Children.Add(new PremiumBadge { Width = 22, Height = 21, Still = true });
        else if (on) badge.Children.Add(Check(dark));
    }

    // The selected-tile check, inked with the accent in both themes.
    private static Border Check(bool dark)
    {
        var badge = new Border { Width = 20, Height = 20, CornerRadius = new CornerRadius(PillTop), Margin = new Thickness(0, 1, 1, 0),
            Background = new SolidColorBrush(dark ? Color.FromRgb(127, 166, 245) : Color.FromRgb(36, 87, 197)) };
        badge.Child = new Path
        {
            Data = Geometry.Parse("M3 7.5L6.2 10.8L12 3.5"),
            Stroke = Brushes.White, StrokeThickness = 3, StrokeStartLineCap = PenLineCap.Round,
            StrokeEndLineCap = PenLineCap.Round, StrokeLineJoin = PenLineJoin.Round,
            Width = ZoneGap, Height = ZoneGap, Stretch = Stretch.Uniform
        };
        return badge;
    }

    // ---- The grounds menu ----------------------------------------------------

    private void OnGroundButton(object sender, RoutedEventArgs e)
    {
        // Toggles open and shut, repainting the cards and button before the redraw.
        _groundOpen = !_groundOpen;
        FillGround();
        Render();
    }

    private void OnGroundHover(object sender, MouseEventArgs e) => PaintGroundButton();

    // The corner button: filled while the menu is open, the pale day fill
    // otherwise; its name tells the ground in use.
    private void PaintGroundButton()
    {
        var hover = GardenGroundButton.IsMouseOver;
        // While open the button uses theme resources; closed it uses the day brushes directly.
        if (_groundOpen)
        {
            GardenGroundButton.SetResourceReference(Control.BackgroundProperty, nameof(GardenTileKeys.Seagreen));
            GardenGroundIcon.SetResourceReference(Shape.StrokeProperty, nameof(GardenTileKeys.WarmWhite));
        }
        else
        {
            GardenGroundButton.Background = hover ? SnapDayHover : SnapDay;
            GardenGroundIcon.Stroke = SnapInk;
        }
        // Names ShownGround rather than the saved setting, the same value FillGround marks as in
        // use, and Grounds[0] when there is no garden.
        var label = GroundName(_garden is { } garden ? GardenPolicy.ShownGround(garden.Settings.Ground, Plan.IsPremium) : GardenPolicy.Grounds[0]);
        AutomationProperties.SetName(GardenGroundButton, Strings.Format(Strings.Garden_GroundButton, label));
    }

    /// <summary>
    /// Only Grounds[1] maps to sunset; any other value, unknown ones included, is named meadow.
    /// </summary>
    private static string GroundName(string ground) => ground == GardenPolicy.Grounds[1] ? Strings.Garden_Ground_sunset : Strings.Garden_Ground_meadow;

    private Button GroundCard(string ground)
    {
        var strip = new Border { Height = 58, CornerRadius = new CornerRadius(8) };
        var name = new TextBlock { FontSize = ZoneGap, FontWeight = FontWeights.SemiBold, Margin = new Thickness(2, 5, 0, 0) };
        name.SetResourceReference(TextBlock.ForegroundProperty, nameof(GardenTileKeys.Deep));
        var badge = new Grid { Width = 22, Height = 21, HorizontalAlignment = HorizontalAlignment.Right, VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 4, 4, 0) };
        // The tree built here is Grid[StackPanel[strip, name], badge]; FillGround reads it back by
        // those indexes.
        var card = new Button
        {
            Style = (Style)FindResource(nameof(GardenTileKeys.CutoutButton)),
            Tag = new CornerRadius(ZoneGap),
            Padding = new Thickness(4, 4, 4, 6),
            Margin = new Thickness(4, 0, 4, 0),
            CommandParameter = ground,
            Content = new Grid { Children = { new StackPanel { Children = { strip, name } }, badge } }
        };
        card.Click += (_, _) => OnGroundCard(ground);
        return card;
    }

    private void FillGround()
    {
        var garden = _garden;
        if (garden == null) return;
        // Cards are added only into an empty panel, so reopening the menu does not duplicate them.
        if (GardenGroundCards.Children.Count == 0)
            foreach (var c in _groundCards) GardenGroundCards.Children.Add(c);
        var premium = Plan.IsPremium;
        var dark = IslandDark();
        var shown = GardenPolicy.ShownGround(garden.Settings.Ground, premium);
        foreach (var card in _groundCards)
        {
            var ground = (string)card.CommandParameter!;
            var locked = !GardenPolicy.CanChoose(ground, premium);
            var on = ground == shown;
            var content = (Grid)card.Content!;
            var stack = (StackPanel)content.Children[0];
            var strip = (Border)stack.Children[0];
            // The strip shows the top of the ground sprite, filled to the card width.
            strip.Background = new ImageBrush(Garden.GardenSprites.Ground(ground)) { Stretch = Stretch.UniformToFill, AlignmentY = AlignmentY.Top };
            strip.Opacity = locked ? 0.7 : 1;
            ((TextBlock)stack.Children[1]).Text = GroundName(ground);
            var badge = (Grid)content.Children[1];
            SetBadge(badge, locked, on, dark);
            card.SetResourceReference(Control.BackgroundProperty, on ? nameof(GardenTileKeys.SelectedFill) : nameof(GardenTileKeys.Field));
            card.BorderBrush = on ? (Brush)FindResource(nameof(GardenTileKeys.AccentDot)) : Brushes.Transparent;
            AutomationProperties.SetName(card, locked ? Strings.Format(Strings.Garden_GroundLocked, GroundName(ground)) : on ? Strings.Format(Strings.Garden_GroundInUse, GroundName(ground)) : GroundName(ground));
        }
        PaintGroundButton();
    }

    private void OnGroundCard(string ground)
    {
        var garden = _garden;
        if (garden == null) return;
        if (!GardenPolicy.CanChoose(ground, Plan.IsPremium))
        { PremiumRequested?.Invoke(); return; }
        // Settings are written only on a real change, so clicking the ground in use does nothing.
        if (garden.Settings.Ground != ground)
            garden.ChangeSettings(s => s.Ground = ground);
    }
}
