/*
 * Converts garden data to and from the relay's JSON shape. Doc writes a whole GardenData, and
 * TryRead reads one back, turning a missing property or a wrong value kind into null. Op writes
 * one pending op with only the fields its kind uses. Days travel as yyyy-MM-dd strings, instants
 * as Unix milliseconds and enums as lower-case names, which the reader accepts in any case.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MeldeRio.Windows.App.Garden;

internal static class GardenWire
{
    public static JsonObject Doc(GardenData d)
    {
        var root = new JsonObject
        {
            ["setUp"] = d.SetUp,
            ["settings"] = Settings(d.Settings),
            ["pages"] = new JsonArray(d.Pages.Select(page => (JsonNode)new JsonArray(page.Select(p => (JsonNode)new JsonObject
            {
                ["state"] = p.State.ToString().ToLowerInvariant(),
                ["stage"] = p.Stage,
                ["wilt"] = p.Wilt,
                ["planted"] = Day(p.PlantedOn),
                ["ended"] = Day(p.EndedOn),
                ["species"] = p.Species,
            }).ToArray())).ToArray()),
            ["currentPage"] = d.CurrentPage,
            ["currentPlot"] = d.CurrentPlot,
            ["today"] = new JsonObject
            {
                ["day"] = Day(d.Today.Day),
                ["cups"] = new JsonArray(d.Today.Cups.Select(c => (JsonNode)Cup(c)).ToArray()),
                ["seconds"] = new JsonObject { [d.Device] = d.Today.ActiveSeconds },
                ["first"] = d.Today.FirstActive is { } first ? first.ToUnixTimeMilliseconds() : null,
            },
            ["report"] = d.Report.ToString().ToLowerInvariant(),
            ["days"] = d.CountedDays,
            ["good"] = d.GoodDays,
            ["bursts"] = d.Bursts,
        };
        return root;
    }

    /// <summary>
    /// The one reader. A document that doesn't have the expected shape yields null.
    /// </summary>
    public static GardenData? TryRead(JsonElement g)
    {
        // GetProperty throws KeyNotFoundException for a missing property, and the typed getters
        // throw InvalidOperationException for a wrong value kind and FormatException for a number
        // out of range. Sum throws OverflowException when the device seconds exceed Int32; all
        // four become null.
        try { return Read(g); }
        catch (Exception e) when (e is KeyNotFoundException or InvalidOperationException
            or FormatException or OverflowException) { return null; }
    }

    private static GardenData Read(JsonElement g)
    {
        var s = g.GetProperty("settings");
        var t = g.GetProperty("today");
        var d = new GardenData
        {
            Version = GardenData.CurrentVersion,
            SetUp = g.GetProperty("setUp").GetBoolean(),
            Settings = new GardenSettings
            {
                Enabled = s.GetProperty("enabled").GetBoolean(),
                Reminders = s.GetProperty("reminders").GetBoolean(),
                GoalMl = s.GetProperty("goalMl").GetInt32(),
                CupMl = s.GetProperty("cupMl").GetInt32(),
                DayStartHour = s.GetProperty("dayStartHour").GetInt32(),
                ShareWithFriends = s.GetProperty("shareWithFriends").GetBoolean(),
                Ground = s.TryGetProperty("ground", out var gr) && Array.IndexOf(GardenPolicy.Grounds, gr.GetString()) >= 0
                    ? gr.GetString()! : GardenPolicy.FreeGrounds[0],
            },
            Pages = g.GetProperty("pages").EnumerateArray().Select(page =>
                page.EnumerateArray().Select(p => new Plot
                {
                    State = Name<PlotState>(p.GetProperty("state")),
                    Stage = p.GetProperty("stage").GetInt32(),
                    Wilt = p.GetProperty("wilt").GetInt32(),
                    PlantedOn = ReadDay(p.GetProperty("planted")),
                    EndedOn = ReadDay(p.GetProperty("ended")),
                    Species = p.GetProperty("species").GetString() ?? GardenPolicy.BasicSpecies,
                }).ToList()).ToList(),
            CurrentPage = g.GetProperty("currentPage").GetInt32(),
            CurrentPlot = g.GetProperty("currentPlot").GetInt32(),
            Today = new GardenToday
            {
                Day = ReadDay(t.GetProperty("day")).GetValueOrDefault(),
                Cups = t.GetProperty("cups").EnumerateArray().Select(c => new Cup
                {
                    Id = c.GetProperty("id").GetString() ?? global::MeldeRio.Windows.App.Garden.Cup.NewId(),
                    At = DateTimeOffset.FromUnixTimeMilliseconds(c.GetProperty("at").GetInt64()),
                    Ml = c.GetProperty("ml").GetInt32(),
                }).ToList(),
                ActiveSeconds = t.GetProperty("seconds").EnumerateObject().Sum(x => x.Value.GetInt32()),
                FirstActive = t.GetProperty("first").ValueKind == JsonValueKind.Number
                    ? DateTimeOffset.FromUnixTimeMilliseconds(t.GetProperty("first").GetInt64()) : null,
            },
            Report = Name<GardenReport>(g.GetProperty("report")),
            CountedDays = g.GetProperty("days").GetInt32(),
            GoodDays = g.GetProperty("good").GetInt32(),
            Bursts = g.GetProperty("bursts").GetInt32(),
        };
        return d;
    }

    public static JsonObject Op(GardenOp op)
    {
        // Every op carries id and op; an op kind not listed below carries nothing else.
        var o = new JsonObject { ["id"] = op.Id, ["op"] = op.Op };
        switch (op.Op)
        {
            // Close and Configure ops are expected to carry a cup and settings respectively.
            case GardenOp.Close: o["cup"] = Cup(op.Cup!); o["day"] = Day(op.Day); break;
            case GardenOp.Undo: o["cup"] = op.CupId; break;
            case GardenOp.Time:
                o["day"] = Day(op.Day);
                o["seconds"] = op.Seconds;
                // A null first time is written as JSON null.
                o["first"] = op.First?.ToUnixTimeMilliseconds();
                break;
            case GardenOp.Configure: o["settings"] = Settings(op.Settings!); break;
            case GardenOp.NewDay: o["day"] = Day(op.Day); o["goalMl"] = op.GoalMl; o["cupMl"] = op.CupMl; break;
            case GardenOp.Start: o["day"] = Day(op.Day); break;
            case GardenOp.Pick: o["day"] = Day(op.Day); o["species"] = op.Species; break;
        }
        return o;
    }

    private static JsonObject Settings(GardenSettings s) => new()
    {
        ["enabled"] = s.Enabled,
        ["reminders"] = s.Reminders,
        ["goalMl"] = s.GoalMl,
        ["cupMl"] = s.CupMl,
        ["dayStartHour"] = s.DayStartHour,
        ["shareWithFriends"] = s.ShareWithFriends,
        ["ground"] = s.Ground,
    };

    private static JsonObject Cup(Cup c) => new()
    {
        ["id"] = c.Id,
        ["at"] = c.At.ToUnixTimeMilliseconds(),
        ["ml"] = c.Ml,
    };

    /// <summary>
    /// Case-insensitively; a name that isn't a defined member decodes to the default one.
    /// </summary>
    private static T Name<T>(JsonElement e) where T : struct, Enum
    {
        // IsDefined is needed because TryParse also accepts numeric strings, so "7" would parse
        // even with no member of that value. A null or unknown name falls to default(T), and a
        // non-string element throws InvalidOperationException, which TryRead catches.
        return Enum.TryParse<T>(e.GetString(), ignoreCase: true, out var v)
            && Enum.IsDefined(v) ? v : default;
    }

    /// <summary>
    /// Null stays null, which Doc writes as JSON null.
    /// </summary>
    private static string? Day(DateOnly? day)
        => day?.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture);

    /// <summary>
    /// Anything but a string in exactly the yyyy-MM-dd form, such as a number or null, reads as
    /// null instead of throwing.
    /// </summary>
    private static DateOnly? ReadDay(JsonElement e)
        => e.ValueKind != JsonValueKind.String || !DateOnly.TryParseExact(
            e.GetString(), "yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture,
            System.Globalization.DateTimeStyles.None, out var d) ? null : d;
}
