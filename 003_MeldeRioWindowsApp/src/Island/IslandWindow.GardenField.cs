/*
 * Keeps the garden part of the island window in step with garden state: it sizes and labels the
 * compact pots, records water drinks from pot and pill clicks, and refreshes the garden panel and
 * its field drawing. SyncGarden picks which sub-panels show and refills them only when needed.
 * FillGardenField draws the chosen page and names all 32 plot slots. DrawPlots passes thirst,
 * watering, sparkle and planting timings to the field animation. Fields such as _water, _waterCup,
 * _gardenPage, _picking and _groundOpen carry state between handlers and drawing.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Share;
namespace MeldeRio.Windows.App.Island;
internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    private static string LastEnded(GardenData data)
    {
        // Flattens every page and takes the stump with the latest EndedOn; with no stumps MaxBy
        // yields null, so FirstSpecies is used, and either result passes through ShownSpecies.
        return ShownSpecies(data.Pages.SelectMany(page => page).Where(p => p.State == PlotState.Stump)
            .MaxBy(p => p.EndedOn)?.Species ?? GardenSprites.FirstSpecies);
    }

    /// <summary>
    /// Caches PotFrame in _potFrame, then updates all three pots, showing only the one matching the
    /// view and its condition. Each pot's neighbour element gets a right margin of 6 when the pot
    /// shows and 14 when it does not. For example, width 300 in Rest view with onPage returns 338.
    /// </summary>
    private double CompactGardenWidth(IslandView view, double width)
    {
        _potFrame = PotFrame();
        var (onPage, yours, cupsMl, bare) = _potFrame;
        // Bare means no seed has been chosen yet; otherwise the tip names the cup size, using 250
        // when there is no garden.
        var tip = bare ? Strings.Garden_ChooseSeed : Strings.Format(Strings.Garden_PotTip, _garden?.Settings.CupMl ?? 250);
        foreach (var (pot, shown, child) in new (Button, bool, FrameworkElement)[]
            { (RestPot, onPage && view == IslandView.Rest, RestClock),
              (WorkingPot, (yours || bare) && view == IslandView.Working, CompactPet),
              (MusicPot, (yours || bare) && view == IslandView.Music, Equalizer) })
        {
            pot.Visibility = Visible(shown);
            pot.ToolTip = tip;
            AutomationProperties.SetName(pot, tip);
            // Relies on the child order built by PotImage, image first and badge second; any other
            // content leaves the sprite and badge untouched.
            if (shown && pot.Content is Grid { Children.Count: 2 } grid && grid.Children[0] is Image image && grid.Children[1] is FrameworkElement slot)
            {
                image.Source = bare ? GardenSprites.PotEmpty() : GardenSprites.Pot(cupsMl, yours);
                slot.Visibility = Visible(bare);
            }
            var m = child.Margin; child.Margin = new Thickness(m.Left, m.Top, shown ? 6 : 14, m.Bottom);
        }
        // Water widths are fixed per pill state; a Report that is neither bloomed nor died keeps
        // the incoming width.
        return view switch
        {
            IslandView.Rest when onPage => width + 38,
            IslandView.Working or IslandView.Music when yours || bare => width + 36,
            IslandView.Water when _water is WaterPill.Drinking or WaterPill.After
                => bare ? 476 : _waterAgent != null ? 500 : 372,
            IslandView.Water when _water == WaterPill.TurnedOn => 360,
            IslandView.Water when _water == WaterPill.Report => _waterReport switch { GardenReport.Bloomed => 340, GardenReport.Died => 270, _ => width },
            _ => width,
        };
    }

    /// <summary>
    /// Builds a 36 by 38 grid with a bottom-aligned pot image and a collapsed badge in the
    /// top-right corner; CompactGardenWidth depends on this child order.
    /// </summary>
    private static Grid PotImage()
    {
        var image = new Image
        {
            Width = 21, Height = 38,
            Stretch = Stretch.Uniform, VerticalAlignment = VerticalAlignment.Bottom,
        };
        RenderOptions.SetBitmapScalingMode(image, BitmapScalingMode.HighQuality);
        var badge = new Border
        {
            Width = ZoneGap, Height = ZoneGap, CornerRadius = new CornerRadius(6),
            Background = Brushes.White, HorizontalAlignment = HorizontalAlignment.Right,
            VerticalAlignment = VerticalAlignment.Top, Margin = new Thickness(0, 2, 1, 0), Visibility = Visibility.Collapsed,
            Effect = new DropShadowEffect { BlurRadius = 3, ShadowDepth = 1, Direction = 270, Opacity = 0.3 },
            Child = new TextBlock
            {
                Text = GardenSprites.FirstSpecies, FontSize = 11, FontWeight = FontWeights.ExtraBold,
                Foreground = new SolidColorBrush(Color.FromRgb(31, 138, 62)),
                HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
                Margin = new Thickness(0, -2, 0, 0),
            },
        };
        var panel = new Grid { Width = 36, Height = 38 };
        panel.Children.Add(image);
        panel.Children.Add(badge);
        return panel;
    }

    private bool GardenThirsty()
    {
        var g = _garden;
        // No garden or an inactive one is never thirsty.
        if (g is null || !g.Active) return false;
        var s = g.Settings;
        // Compares today's millilitres with the amount expected by now, given the day start hour
        // and the goal.
        return GardenPolicy.Thirsty(g.Data.Today.Ml, GardenPolicy.Expected(DateTime.Now, s.DayStartHour, s.GoalMl), s.CupMl, s.GoalMl);
    }

    // 浇水(原位换成喷水再变样)
    private void OnPotClick(object sender, RoutedEventArgs e)
    {
        var garden = _garden; if (garden is null) return;
        // While a seed choice is pending, a click opens the picker instead of recording a drink.
        if (GardenWaiting) { OpenPicker(false); return; }
        _waterCup = garden.Drink(DateTimeOffset.UtcNow);
        // Clearing the agent makes the Water width 372, or 476 when bare, rather than 500.
        _waterAgent = null;
        StartWater(WaterPill.After, DateTimeOffset.UtcNow, UndoFor);
    }
    private void OnWaterDrank(object sender, RoutedEventArgs e)
    {
        var garden = _garden; if (garden is null) return;
        // The pill is reset to None before the picker opens, so no water width stays in effect.
        if (GardenWaiting) { _water = WaterPill.None; OpenPicker(false); return; }
        _waterCup = garden.Drink(DateTimeOffset.UtcNow);
        // With motion off, the Drinking animation is skipped and the pill goes straight to After.
        if (!Motion.Enabled) { StartWater(WaterPill.After, DateTimeOffset.UtcNow, UndoFor); return; }
        StartWater(WaterPill.Drinking, DateTimeOffset.UtcNow, UndoFor);
    }
    private void OnWaterLater(object sender, RoutedEventArgs e) => EndWater();
    /// <summary>
    /// Converts millilitres to litres with up to two decimals in the app culture, for example 1250
    /// gives 1.25 and 2000 gives 2.
    /// </summary>
    private static string Litres(int ml) => (ml / 1000.0).ToString("0.##", Strings.Culture);
    private void OnWaterUndo(object sender, RoutedEventArgs e)
    {
        // Undoing the turned-on pill switches the garden back off; any cup recorded by the last
        // drink is also removed before the pill closes.
        if (_water == WaterPill.TurnedOn)
            _garden?.ChangeSettings(s => s.Enabled = false);
        if (_waterCup is { } c) _garden?.Remove(c);
        EndWater();
    }
    private void OnWaterClick(object sender, MouseButtonEventArgs e)
    {
        // Clicks act only on the report pill, which then returns to the garden.
        if (_water != WaterPill.Report) return;
        _water = WaterPill.None; ShowGarden();
    }

    private void SyncGarden(bool shown)
    {
        // True only on the change from hidden to shown.
        var arriving = shown && !_gardenShown;
        _gardenShown = shown;
        if (!shown || _garden is null)
        {
            // Hiding ends any visit and resets the picker, ground popup, page choice and cups
            // view; RunFrames still runs on both early exits.
            if (!shown) { EndVisit(); ClosePicker(); _groundOpen = false; _gardenPage = null; _gardenCupsOpen = false; }
            RunFrames(); return;
        }
        // Restarts the sparkle clock so its animation plays from the moment of arrival.
        if (arriving && _sparkle is { } sp) _sparkle = sp with { At = DateTimeOffset.UtcNow };
        var trees = _garden!.Data.SetUp;
        var mine = !Visiting;
        var picking = mine && _picking;
        // For the own garden when not picking, exactly one of setup, today or cups shows; while
        // visiting, none of them does.
        GardenSetup.Visibility = Visible(mine && !trees && !picking);
        GardenToday.Visibility = Visible(mine && trees && !_gardenCupsOpen && !picking);
        GardenCups.Visibility = Visible(mine && trees && _gardenCupsOpen && !picking);
        GardenPick.Visibility = GardenPicker.Visibility = Visible(picking);
        GardenGroundButton.Visibility = Visible(mine && !picking);
        GardenGroundPop.Visibility = Visible(mine && _groundOpen && !picking);
        if (!trees && arriving) FillSetup();
        // Panels refill only on arrival, when marked dirty, or when the dark theme has changed
        // since the last fill.
        if (arriving || _gardenDirty || IslandDark() != _gardenDark)
        {
            _gardenDirty = false;
            FillGardenField();
            FillGardenToday();
            FillVisit();
            FillGround();
            if (_picking) FillPicker();
            if (_gardenCupsOpen) FillGardenCups();
        }
        RunFrames();
    }

    private void FillGardenField()
    {
        var garden = _garden; if (garden is null) return;
        // Recorded so SyncGarden can detect a later theme change.
        _gardenDark = IslandDark();
        PaintGroundButton();
        if (Visiting) { _visitDrawn = null; DrawPlots(DateTimeOffset.UtcNow); return; }
        var data = garden.Data;
        _field.SetGround(GardenPolicy.ShownGround(garden.Settings.Ground, Plan.IsPremium), _gardenShown && Motion.Enabled);
        // Counting at least one page keeps the clamp range valid: with no pages and _gardenPage 3,
        // page becomes 0 and plots is null.
        var pages = Math.Max(1, data.Pages.Count);
        var page = Math.Clamp(_gardenPage ?? data.CurrentPage, 0, pages - 1);
        var plots = data.SetUp && page < data.Pages.Count ? data.Pages[page] : null;
        // Before setup, slot 0 reads as the waiting plot; pages other than the current one have no
        // current slot (-1).
        var current = !data.SetUp ? 0 : page == data.CurrentPage ? data.CurrentPlot : -1;
        // Only an unbloomed planting on this page is drawn as growing.
        var growing = _planted is { Bloom: false, Page: var grown } && grown == page ? _planted.Value.Plot : -1;
        _field.Draw(plots, current, ShownSpecies, growing, true);
        // Every one of the 32 slots is named; slots past the page's list get the empty-plot name.
        for (var i = 0; i < 32; i++)
        {
            var plot = plots != null && i < plots.Count ? plots[i] : null;
            _field.NamePlot(i, PlotName(plot, i, i == current));
        }
        GardenPager.Visibility = Visible(data.Pages.Count > 1 && !Visiting);
        GardenPageText.Text = Strings.Format(Strings.Garden_Page, page + 1, pages);
        GardenPrev.IsEnabled = page > 0; GardenNext.IsEnabled = page < pages - 1;
        DrawPlots(DateTimeOffset.UtcNow);
    }

    private void DrawPlots(DateTimeOffset now)
    {
        if (Visiting) { DrawVisitPlots(now); return; }
        // Field animation pauses while the picker or ground popup covers it.
        var garden = _garden; if (garden is null || _picking || _groundOpen) return;
        var data = garden.Data;
        var page = Math.Clamp(_gardenPage ?? data.CurrentPage, 0, Math.Max(0, data.Pages.Count - 1));
        var own = data.SetUp && page == data.CurrentPage;
        // Elapsed time stays 0 with motion off, so the animation holds its first frame.
        var elapsed = Motion.Enabled ? (now - _framesStart).TotalMilliseconds : 0.0;
        static double? Since(DateTimeOffset? at, DateTimeOffset now) => at is { } t ? (now - t).TotalMilliseconds : null;
        (int Page, int Plot, DateTimeOffset At)? sparkle = _sparkle is { } s && s.Page == page && s.At != DateTimeOffset.MinValue ? s : null;
        var planted = _planted is { } p && p.Page == page ? p : ((int Page, int Plot, DateTimeOffset Since, bool Bloom, bool Settle)?)null;
        // Thirst and watering effects show only on the current page of a set-up garden.
        _field.Animate(elapsed, Motion.Enabled, new FieldEffects(own && GardenThirsty(), own ? Since(_wateringSince, now) : null,
            Since(sparkle?.At, now), sparkle?.Plot ?? -1, Since(planted?.Since, now), planted?.Plot ?? -1));
    }

    private static string PlotName(Plot plot, int index, bool current)
    {
        // An empty current slot says it is waiting, numbered from 1.
        if (plot == null || plot.State == PlotState.Empty) return current ? Strings.Format(Strings.Garden_PlotWaiting, index + 1) : Strings.Format(Strings.Garden_Plot, index + 1, Strings.Garden_EmptyPlot);
        // A bloomed plot always uses the stage 5 name, whatever its Stage value.
        var stage = plot.State == PlotState.Bloomed ? StageName(5)
            : plot.State == PlotState.Stump ? Strings.Garden_Stump : StageName(plot.Stage);
        var species = SpeciesName(ShownSpecies(plot.Species));
        return Strings.Format(current ? Strings.Garden_PlotCurrent : Strings.Garden_Plot, index + 1, $"{species}{Strings.CommaSep}{stage}");
    }

    /// <summary>
    /// Any stage outside 0 to 4 maps to the stage 5 name.
    /// </summary>
    private static string StageName(int stage) => stage switch
    {
        0 => Strings.Garden_Stage0, 1 => Strings.Garden_Stage1, 2 => Strings.Garden_Stage2,
        3 => Strings.Garden_Stage3, 4 => Strings.Garden_Stage4, _ => Strings.Garden_Stage5,
    };

    /// <summary>
    /// Unknown species fall back to the basic name.
    /// </summary>
    private static string SpeciesName(string species) => species switch
    {
        GardenSprites.Xmas => Strings.Garden_Species_xmas,
        GardenSprites.Rose => Strings.Garden_Species_rose,
        GardenSprites.Peach => Strings.Garden_Species_peach,
        _ => Strings.Garden_Species_basic,
    };

    /// <summary>
    /// Unknown species fall back to the basic plant label.
    /// </summary>
    private static string PlantLabel(string species) => Strings.Format(Strings.Garden_Plant, species switch
    {
        GardenSprites.Xmas => Strings.Garden_PlantName_xmas,
        GardenSprites.Rose => Strings.Garden_PlantName_rose,
        GardenSprites.Peach => Strings.Garden_PlantName_peach,
        _ => Strings.Garden_PlantName_basic,
    });
}
