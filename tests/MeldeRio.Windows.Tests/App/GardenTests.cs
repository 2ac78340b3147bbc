using System.Text.Json;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.Tests.App;

public class GardenTests
{
    private sealed class NoLog : ICompanionLog
    {
        public void Info(string eventCode) { }
        public void Warn(string eventCode, Exception? exception = null) { }
        public void Error(string eventCode, Exception? exception = null) { }
    }

    /// <summary>
    /// Local times, so the garden's day boundary follows the local clock whatever the machine's
    /// zone.
    /// </summary>
    private static DateTimeOffset At(int day, int hour, int minute = 0) =>
        new(new DateTime(2026, 3, day, hour, minute, 0, DateTimeKind.Local));

    /// <summary>
    /// A fresh temp folder per garden, so tests never share a saved file.
    /// </summary>
    private static WaterGarden NewGarden() =>
        new(Path.Combine(Path.GetTempPath(), "garden-test-" + Guid.NewGuid().ToString("N"), WaterGarden.FileName), new NoLog());

    /// <summary>An hour of sitting at the desk: a tick a minute.</summary>
    private static void SitAnHour(WaterGarden garden, int day)
    {
        // Sixty-two ticks, 9:00 through 10:01, a minute apart: just over one active hour.
        for (var i = 0; i <= 61; i++) garden.Tick(At(day, 9).AddMinutes(i), TimeSpan.Zero);
    }

    [Fact]
    public void WaterGarden_judges_each_finished_day_against_the_goal_when_it_rolls_over()
    {
        var garden = NewGarden();
        // A goal of 2000 ml and 250 ml cups, so eight drinks meet the goal exactly.
        garden.Start(2000, 250, null, At(1, 8).LocalDateTime);
        Assert.True(garden.Plant(GardenPolicy.BasicSpecies, At(1, 8).LocalDateTime));

        // Day 1: the goal met over an active hour.
        SitAnHour(garden, 1);
        // 8 × 250 ml = 2000 ml.
        for (var i = 0; i < 8; i++) garden.Drink(At(1, 12, i * 5));
        Assert.Equal(2000, garden.Data.Today.Ml);

        // Day 2 (the day starts at 4 o'clock): the first tick closes day 1 as good.
        garden.Tick(At(2, 9), TimeSpan.Zero);
        // 9 o'clock is past the 4 o'clock start, so this tick falls on day 2.
        Assert.Equal(GardenPolicy.DayOf(At(2, 9).LocalDateTime, 4), garden.Data.Today.Day);
        Assert.Empty(garden.Data.Today.Cups);
        Assert.Equal(GardenReport.Grew, garden.TakeReport());
        // A report is handed over once; the next read gives None.
        Assert.Equal(GardenReport.None, garden.TakeReport());
        Assert.Equal(1, garden.Data.Current!.Stage);

        // Day 2: under half the goal; day 3 finds the tree thirsty.
        SitAnHour(garden, 2);
        // Two cups, 500 ml, under the 1000 ml half of the goal, so day 2 is judged Bad.
        garden.Drink(At(2, 12));
        garden.Drink(At(2, 13));
        garden.Tick(At(3, 9), TimeSpan.Zero);
        Assert.Equal(GardenReport.Thirsty, garden.TakeReport());
        Assert.Equal(1, garden.Data.Current!.Wilt);

        // Day 3: never an active hour, so it is not judged at all.
        garden.Tick(At(3, 10), TimeSpan.Zero);
        garden.Tick(At(4, 9), TimeSpan.Zero);
        // Only days 1 and 2 were counted, one of them good; day 3 had two ticks and no active
        // hour.
        Assert.Equal((2, 1), (garden.Data.CountedDays, garden.Data.GoodDays));
        Assert.Equal(1, garden.Data.Current!.Wilt);
        Assert.Equal(GardenReport.None, garden.TakeReport());
    }

    [Fact]
    public void Settle_grows_wilts_kills_and_blooms_the_current_tree()
    {
        var data = new GardenData();
        GardenPolicy.Start(data);
        var day = new DateOnly(2026, 3, 1);
        Assert.True(GardenPolicy.Plant(data, GardenPolicy.Xmas, day));
        // The plot already holds a tree, so a second planting is refused.
        Assert.False(GardenPolicy.Plant(data, GardenPolicy.Xmas, day));

        // Below half the goal is Bad, from half Fair, the full goal Good.
        Assert.Equal(DayResult.Bad, GardenPolicy.ResultOf(999, 2000));
        Assert.Equal(DayResult.Fair, GardenPolicy.ResultOf(1000, 2000));
        Assert.Equal(DayResult.Good, GardenPolicy.ResultOf(2000, 2000));

        Assert.Equal(GardenReport.Thirsty, GardenPolicy.Settle(data, DayResult.Bad, day));
        // A good day first undoes the wilt, then grows.
        Assert.Equal(GardenReport.None, GardenPolicy.Settle(data, DayResult.Good, day));
        // A fair day neither grows nor wilts.
        Assert.Equal(GardenReport.None, GardenPolicy.Settle(data, DayResult.Fair, day));
        // Each good day before the last grows a stage; the last one blooms.
        for (var stage = 1; stage < GardenPolicy.Bloomed; stage++)
            Assert.Equal(GardenReport.Grew, GardenPolicy.Settle(data, DayResult.Good, day));
        Assert.Equal(GardenReport.Bloomed, GardenPolicy.Settle(data, DayResult.Good, day));
        Assert.Equal(PlotState.Bloomed, data.Pages[0][0].State);
        // A bloomed tree moves the current plot on, and the garden waits for a new planting.
        Assert.Equal(1, data.CurrentPlot);
        Assert.True(GardenPolicy.Waiting(data));
        Assert.Equal(GardenPolicy.Xmas, GardenPolicy.LastSpecies(data));

        GardenPolicy.Plant(data, GardenPolicy.BasicSpecies, day);
        // Each bad day before DeadAt reports Thirsty; the DeadAt-th kills the tree and leaves a
        // stump.
        for (var bad = 1; bad < GardenPolicy.DeadAt; bad++)
            Assert.Equal(GardenReport.Thirsty, GardenPolicy.Settle(data, DayResult.Bad, day));
        Assert.Equal(GardenReport.Died, GardenPolicy.Settle(data, DayResult.Bad, day));
        Assert.Equal(PlotState.Stump, data.Pages[0][1].State);
        Assert.Equal(2, data.CurrentPlot);
        // With no tree planted, a bad day reports nothing.
        Assert.Equal(GardenReport.None, GardenPolicy.Settle(data, DayResult.Bad, day));
    }

    [Fact]
    public void Pace_and_snapshot_use_the_ids_friends_read_back()
    {
        var data = new GardenData();
        GardenPolicy.Start(data);
        var morning = new DateTime(2026, 3, 1, 4, 0, 0);
        // At exactly 4 o'clock the new day has begun.
        data.Today.Day = GardenPolicy.DayOf(morning, 4);
        GardenPolicy.Plant(data, GardenPolicy.Rose, data.Today.Day);
        data.Settings.Ground = GardenPolicy.Sunset;

        Assert.Equal(GardenPace.Ok, GardenPolicy.Pace(data, morning));
        // Twelve hours into the day with no cups, the pace reads Thirsty.
        Assert.Equal(GardenPace.Thirsty, GardenPolicy.Pace(data, morning.AddHours(12)));
        data.Today.Cups.Add(new Cup { Ml = 2000 });
        Assert.Equal(GardenPace.Goal, GardenPolicy.Pace(data, morning.AddHours(12)));

        var premium = GardenPolicy.Snapshot(data, morning, premium: true, out var off)!;
        var free = GardenPolicy.Snapshot(data, morning, premium: false, out _)!;

        Assert.False(off);
        Assert.Equal((GardenPolicy.Sunset, GardenPolicy.Rose, "growing"), (premium.Ground, premium.Plots[0].Species, premium.Plots[0].State));
        // Without premium the snapshot shows the plain ground and the basic species instead of the
        // chosen ones.
        Assert.Equal((GardenPolicy.Meadow, GardenPolicy.BasicSpecies), (free.Ground, free.Plots[0].Species));
        Assert.Equal(GardenPace.Goal, premium.Today);
        Assert.True(GardenPolicy.CanChoose(GardenPolicy.Sunset, true));
        // Peach needs premium, Xmas does not, and a name the garden does not know is refused even
        // with premium.
        Assert.False(GardenPolicy.CanChoose(GardenPolicy.Peach, false));
        Assert.True(GardenPolicy.CanChoose(GardenPolicy.Xmas, false));
        Assert.False(GardenPolicy.CanChoose("bluebell", true));

        data.Settings.ShareWithFriends = false;
        // Sharing off gives no snapshot, and off tells the caller why.
        Assert.Null(GardenPolicy.Snapshot(data, morning, true, out off));
        Assert.True(off);
    }

    [Fact]
    public void GardenWire_reads_back_what_it_writes()
    {
        var data = new GardenData();
        GardenPolicy.Start(data);
        var day = new DateOnly(2026, 3, 1);
        data.Today.Day = day;
        GardenPolicy.Plant(data, GardenPolicy.Peach, day);
        GardenPolicy.Settle(data, DayResult.Good, day);
        data.Settings.Ground = GardenPolicy.Sunset;
        data.Settings.GoalMl = 1800;
        data.Today.Cups.Add(new Cup { At = DateTimeOffset.FromUnixTimeMilliseconds(1_772_000_000_000), Ml = 300 });
        data.Report = GardenReport.Grew;

        using var doc = JsonDocument.Parse(GardenWire.Doc(data).ToJsonString());
        var back = GardenWire.TryRead(doc.RootElement)!;

        Assert.Equal((GardenPolicy.Sunset, 1800), (back.Settings.Ground, back.Settings.GoalMl));
        var plot = back.Pages[0][0];
        Assert.Equal((PlotState.Growing, 1, GardenPolicy.Peach, (DateOnly?)day), (plot.State, plot.Stage, plot.Species, plot.PlantedOn));
        // A page comes back with all PlotsPerPage plots, even with one planted.
        Assert.Equal(GardenPolicy.PlotsPerPage, back.Pages[0].Count);
        Assert.Equal(data.Today.Cups[0].Id, back.Today.Cups[0].Id);
        // The one settled good day counts once as counted and once as good.
        Assert.Equal((day, 300, GardenReport.Grew, 1, 1), (back.Today.Day, back.Today.Ml, back.Report, back.CountedDays, back.GoodDays));

        // A ground the garden does not know falls back to the plain one; a broken document reads as nothing.
        var json = GardenWire.Doc(data);
        json["settings"]!["ground"] = "lava";
        using var odd = JsonDocument.Parse(json.ToJsonString());
        Assert.Equal(GardenPolicy.Meadow, GardenWire.TryRead(odd.RootElement)!.Settings.Ground);
        // Without "today" the whole document reads as null rather than partly.
        json.Remove("today");
        using var broken = JsonDocument.Parse(json.ToJsonString());
        Assert.Null(GardenWire.TryRead(broken.RootElement));
    }

    [Fact]
    public void Synced_changes_go_out_as_ops_with_the_fields_their_names_need()
    {
        var garden = NewGarden();
        // With Syncing on, each change is queued in Pending as an op.
        garden.Syncing = true;
        garden.Start(2000, 250, null, At(1, 8).LocalDateTime);
        garden.Plant(GardenPolicy.Rose, At(1, 8).LocalDateTime);
        garden.Drink(At(1, 9));
        garden.ChangeSettings(s => s.Ground = GardenPolicy.Sunset);

        // ToDictionary throws on a repeated op name, so each kind must be queued once here.
        var ops = garden.Data.Pending.Select(GardenWire.Op).ToDictionary(o => (string)o["op"]!);

        Assert.Equal(2000, (int?)ops[GardenOp.NewDay]["goalMl"]);
        Assert.Equal(GardenPolicy.Rose, (string?)ops[GardenOp.Pick]["species"]);
        // The drink goes out as a Close op carrying the 250 ml cup from Start and its day.
        Assert.Equal(250, (int?)ops[GardenOp.Close]["cup"]!["ml"]);
        Assert.NotNull((string?)ops[GardenOp.Close]["day"]);
        Assert.Equal(GardenPolicy.Sunset, (string?)ops[GardenOp.Configure]["settings"]!["ground"]);
    }

    [Fact]
    public void Adopting_an_account_with_yesterdays_page_keeps_todays_cups()
    {
        var garden = NewGarden();
        garden.Syncing = true;
        garden.Start(2000, 250, null, At(2, 8).LocalDateTime);
        garden.Drink(At(2, 9));
        // The account's page is still on day 1 while the local clock is on day 2.
        var account = new GardenData { Version = 3 };
        GardenPolicy.Start(account);
        account.Today.Day = GardenPolicy.DayOf(At(1, 9).LocalDateTime, 4);

        // Adopting moves the account onto the current day and keeps the cup drunk locally.
        garden.Adopt(account, "uid", [], At(2, 10).LocalDateTime);

        Assert.Equal(GardenPolicy.DayOf(At(2, 10).LocalDateTime, 4), garden.Data.Today.Day);
        Assert.Single(garden.Data.Today.Cups);
    }
}
