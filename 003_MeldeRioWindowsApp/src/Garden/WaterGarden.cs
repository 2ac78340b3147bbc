using System.Text.Json;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.App.Garden;

// The garden's own file and the rules over the Data it holds. A change reaches the
// disk and then, once, the screen.
internal sealed class WaterGarden(string path, ICompanionLog log)
{
    static readonly TimeSpan ActiveSaveEvery = TimeSpan.FromMinutes(5);

    readonly string file = path;
    readonly ICompanionLog log = log;

    public GardenData Data { get; private set; } = new();
    public event Action? Changed;

    // A missing or unreadable file is the garden before it was planted.
    public const string FileName = "garden.bin";
    const string Purpose = "garden";
    const int PendingMax = 1000;
    public void Load()
    {
        try
        {
            if (File.Exists(file)
                && JsonSerializer.Deserialize<GardenData>(DpapiProtector.Unprotect(File.ReadAllBytes(file), Purpose)) is
                    { } data)
            {
                // Files older than version 3 are upgraded in memory and written back at once, so
                // the next load reads the current shape.
                var @new = data.Version < GardenData.CurrentVersion;
                data.Upgrade();
                Data = data;
                if (@new) Save();
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException
            or System.Security.Cryptography.CryptographicException or JsonException)
        {
            log.Warn("Failed to read the garden file.", e);
        }
    }
    public GardenSettings Settings => Data.Settings;

    public bool Active => Data.SetUp && Settings.Enabled;

    public bool Syncing { get; set; }
    public bool Tied => Data.Account is not null;

    public void Start(int goalMl, int cupMl, int? weightKg, DateTime local)
    {
        Settings.GoalMl = goalMl;
        Settings.CupMl = cupMl;
        Settings.WeightKg = weightKg;
        Settings.Enabled = true;
        Roll(local);
        GardenPolicy.Start(Data);
        Record(new GardenOp { Op = "start", Day = Data.Today.Day, GoalMl = goalMl, CupMl = cupMl });
        Commit();
    }

    public bool Plant(string species, DateTime local)
    {
        Roll(local);
        if (!GardenPolicy.Plant(Data, species, Data.Today.Day)) return false;
        Record(new GardenOp { Op = "plant", Day = Data.Today.Day, Species = species });
        Commit();
        return true;
    }

    public void ChangeSettings(Action<GardenSettings> change)
    {
        change(Settings);
        Record(new GardenOp { Op = "settings", Settings = Settings.Copy() });
        Commit();
    }

    public void StartNewGarden(DateTime local)
    {
        var day = GardenPolicy.DayOf(local, Settings.DayStartHour);
        GardenPolicy.StartNewPage(Data);
        Record(new GardenOp { Op = "new", Day = day });
        Commit();
    }

    // A Burst is a cup within BurstWithin of the last one.
    public Cup Drink(DateTimeOffset now)
    {
        Roll(now.LocalDateTime);
        var cups = Data.Today.Cups;
        // Compared with the latest cup rather than the last added, since cups merged from other
        // desks need not be in time order.
        if (cups.Count > 0 && now - cups.Max(c => c.At) < GardenPolicy.BurstWithin)
            Data.Bursts++;

        var cup = new Cup { At = now, Ml = Settings.CupMl };
        cups.Add(cup);
        Record(new GardenOp { Op = "drink", Cup = cup, Day = Data.Today.Day });
        Commit();
        return cup;
    }

    public void Remove(Cup cup)
    {
        if (Data.Today.Cups.RemoveAll(c => c.Id == cup.Id) > 0)
        {
            Record(new GardenOp { Op = "undrink", CupId = cup.Id });
            Commit();
        }
    }

    public void Reminded(DateTimeOffset now)
    {
        Data.LastReminderAt = now;
        Commit();
    }

    public GardenReport TakeReport()
    {
        var report = Data.Report;
        if (report != GardenReport.None)
        {
            Data.Report = GardenReport.None;
            Record(new GardenOp { Op = "take" });
            Commit();
        }
        return report;
    }

    public void Tick(DateTimeOffset now, TimeSpan idle)
    {
        // The page is rolled first and always.
        var rolled = Roll(now.LocalDateTime);
        var last = _lastTick;
        // The first tick after start or Reset has no previous tick, so it credits nothing.
        var span = last is { } previous ? now - previous : TimeSpan.Zero;
        _lastTick = now;

        // At most a minute is credited per tick.
        if (Active && idle < GardenPolicy.ActiveWithin && span > TimeSpan.Zero)
        {
            var today = Data.Today;
            today.FirstActive ??= now;
            // Capping at 60 means a gap such as sleep or a stalled timer cannot credit hours at
            // once; a 10-minute gap adds 60 seconds.
            var credited = (int)Math.Min(span.TotalSeconds, 60);
            today.ActiveSeconds += credited;
            today.MyActiveSeconds += credited;

            // Active time is written at most every five minutes; the early return skips the roll
            // commit, since this commit already saved.
            if (now - _lastActiveSave >= ActiveSaveEvery)
            {
                _lastActiveSave = now;
                Record(new GardenOp { Op = "active", Day = today.Day, Seconds = today.MyActiveSeconds, First = today.FirstActive });
                Commit();
                return;
            }
        }
        if (rolled) Commit();
    }
    // The last tick, and when the active clock was last written.
    DateTimeOffset? _lastTick;
    DateTimeOffset _lastActiveSave;

    public System.Text.Json.Nodes.JsonObject? TakeClaim()
    {
        if (Tied || !Data.SetUp) return null;
        // The whole garden goes out as one document, so the queued changes it already contains are
        // dropped.
        Data.Pending.Clear();
        return GardenWire.Doc(Data);
    }

    // adopted is null when there is no account Data to adopt: this Data ties itself to
    // the uid and keeps its own unacknowledged changes.
    public void Adopt(GardenData? account, string uid, IReadOnlyCollection<string> acked, DateTime local)
    {
        // Data tied to a different uid is dropped first, so one account's garden and pending
        // changes never carry into another's.
        if (Data.Account is { } tied && tied != uid) Data = new GardenData { Version = GardenData.CurrentVersion };

        var localData = Data;
        // Only changes the server has not acknowledged are replayed; acknowledged ones are already
        // in the account's Data.
        var unsaid = localData.Pending.Where(p => !acked.Contains(p.Id)).ToList();
        // With no account Data the local Data is kept as it is, with its own unacknowledged
        // changes still pending.
        var data = account ?? localData;
        if (account is not null)
        {
            // Device, reminder time and weight belong to this desk and are carried over onto the
            // account's Data.
            data.Device = localData.Device;
            data.LastReminderAt = localData.LastReminderAt;
            data.Settings.WeightKg = localData.Settings.WeightKg;
            // The account's page is moved to today first, so today's changes land on it.
            data.Account = uid;
            Data = data;
            Roll(local);
            // the active clock is about this desk, so the device's own minutes are not
            // set back by whatever another desk of the account added today.
            if (data.Today.Day == localData.Today.Day) data.Today.MyActiveSeconds = localData.Today.MyActiveSeconds;
            // Replayed after the merge so changes made while signed out land on the account's Data
            // rather than being lost.
            foreach (var op in unsaid) ApplyAgain(data, op);
        }

        data.Account = uid;
        data.Pending = [.. unsaid];
        Data = data;
        // Rolled after adopting, since the account's Data may still hold a page from a day that
        // has already passed.
        Roll(local);
        Commit();
    }

    public void Reset()
    {
        Data = new GardenData { Version = GardenData.CurrentVersion };
        // Cleared so the first tick after a reset credits no span measured against the old garden.
        _lastTick = null;
        Commit();
    }

    // Replays what this desk did while signed out onto the account's Data.
    static void ApplyAgain(GardenData data, GardenOp op)
    {
        var today = data.Today;
        switch (op.Op)
        {
            case "start":
                if (!data.SetUp)
                {
                    data.Settings.GoalMl = op.GoalMl;
                    data.Settings.CupMl = op.CupMl;
                    data.Settings.Enabled = true;
                    GardenPolicy.Start(data);
                }
                break;

            case "new":
                if (data.SetUp) GardenPolicy.StartNewPage(data);
                break;

            // drunk while signed out: only still that day, and only once.
            case "drink":
                // A cup is replayed only on the day it was drunk and only if its Id is not already
                // there, so a replay never doubles it.
                if (op.Day == today.Day && op.Cup is { } cup
                    && today.Cups.All(c => c.Id != cup.Id))
                {
                    today.Cups.Add(cup);
                }
                break;

            case "undrink":
                today.Cups.RemoveAll(c => c.Id == op.CupId);
                break;

            // the higher of the two counts is kept, so a desk that reported less does
            // not undo what the other added.
            case "active":
                if (op.Day == today.Day)
                    today.MyActiveSeconds = Math.Max(today.MyActiveSeconds, op.Seconds);
                break;

            // the weight stays this desk's own.
            case "settings":
                if (op.Settings is { } s)
                {
                    var weight = data.Settings.WeightKg;
                    data.Settings = s.Copy();
                    data.Settings.WeightKg = weight;
                }
                break;

            case "plant":
                if (op.Species is { } species)
                    GardenPolicy.Plant(data, species, op.Day ?? today.Day);
                break;

            case "take":
                data.Report = GardenReport.None;
                break;
        }
    }
    void Record(GardenOp op)
    {
        if (!Syncing) return;
        var pending = Data.Pending;
        // Only the latest active count per day is queued, since each one carries the day's full
        // total rather than a step.
        if (op.Op is "active") pending.RemoveAll(p => p.Op == "active" && p.Day == op.Day);
        pending.Add(op);
        // The queue keeps at most PendingMax entries; the oldest are dropped first, so a long
        // offline spell loses its earliest changes.
        if (pending.Count > PendingMax) pending.RemoveRange(0, pending.Count - PendingMax);
    }

    // Opens a new page when the day has moved on; a free garden that was active for an
    // hour or more settles the finished day first.
    bool Roll(DateTime local)
    {
        var day = GardenPolicy.DayOf(local, Settings.DayStartHour);
        var today = Data.Today;
        // A page is only ever opened forward; a clock set back to an earlier day leaves today's
        // page in place.
        if (day <= today.Day) return false;

        // Only an untied garden settles days here, and only after an hour of active time, so an
        // idle day is never judged.
        if (!Tied && Active && today.ActiveSeconds >= GardenPolicy.CountedAfterSeconds)
        {
            var result = GardenPolicy.ResultOf(today.Ml, Settings.GoalMl);
            var settled = GardenPolicy.Settle(Data, result, today.Day);
            if (settled != GardenReport.None)
                Data.Report = settled;
        }

        Data.Today = new GardenToday { Day = day };
        return true;
    }

    void Commit()
    {
        Save();
        Changed?.Invoke();
    }
    void Save()
    {
        try
        {
            // Every save stamps version 3, matching what Load checks before upgrading.
            Data.Version = GardenData.CurrentVersion;
            var sealedBytes = DpapiProtector.Protect(JsonSerializer.SerializeToUtf8Bytes(Data), Purpose);

            Directory.CreateDirectory(Path.GetDirectoryName(file)!);
            // Written to a temporary file and moved over the old one, so a failed write leaves the
            // previous file whole.
            var tmp = file + ".tmp";
            File.WriteAllBytes(tmp, sealedBytes);
            File.Move(tmp, file, true);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Security.Cryptography.CryptographicException)
        {
            log.Warn("Failed to save the garden file.", e);
        }
    }
}
