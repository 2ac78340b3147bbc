namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// Lays out a room's sticks on the 320-wide incense stage: burning sticks stand in the censer's
/// mouth (x 82..238, feet y 115..127), burnt ones leave stubs in the same spots. The layout is a
/// pure function of its input, so a stick keeps its spot across refreshes and the stage can match
/// old and new scenes by stick id.
/// </summary>
public static class IncenseScene
{
    public sealed record Arrangement(
        IReadOnlyList<PlacedStick> Sticks, IReadOnlyList<PlacedStub> Stubs, int More, bool Crowd, double Glow, PlacedStick? Mine);

    /// <summary>
    /// X/Y is the stick's foot; BodyDip the body still left to burn (drawn 4 + BodyDip + 24 tall).
    /// Back sticks stand in the rear row and are shaded; Ending marks the last minute.
    /// </summary>
    public sealed record PlacedStick(
        IncenseStick Stick, double X, double Y, int Z, int BodyDip, bool Back, bool Ending, int PhaseMs, int MinutesLeft);

    public sealed record PlacedStub(IncenseStick Stick, double X, double Y, int Z, int HeightDip);

    /// <summary>Body length of a fresh stick.</summary>
    public const int FullBody = 36;

    /// <summary>From this many burning sticks the room counts as crowded (clouds instead of smoke).</summary>
    public const int CrowdFrom = 8;

    /// <summary>
    /// The spots in the censer: a rear row of 6 at y 117 between the 7 front spots at y 125.
    /// Rear spots come first, so Z (the spot index) draws them behind the front row.
    /// </summary>
    private static readonly (double X, double Y, bool Back)[] Spots =
    [
        (102, 117, true), (122, 117, true), (142, 117, true), (178, 117, true), (198, 117, true), (218, 117, true),
        (92, 125, false), (115, 125, false), (138, 125, false), (160, 125, false), (182, 125, false), (205, 125, false), (228, 125, false),
    ];

    /// <summary>The most spots a room can fill; further burning sticks are counted in More.</summary>
    public static int Capacity => Spots.Length;

    public static Arrangement Arrange(IReadOnlyList<IncenseStick> sticks, string? me, DateTimeOffset now, TimeSpan burn)
    {
        // A repeated id would break the stage's matching by id; the first copy wins.
        var all = sticks.GroupBy(s => s.Id).Select(g => g.First())
            .OrderBy(s => s.LitAt).ThenBy(s => s.Id).ToList();
        var home = Homes(all, burn);

        var burning = all.Where(s => IsBurning(s, now, burn)).ToList();
        var taken = new Dictionary<int, IncenseStick>();
        foreach (var s in burning)
            if (home[s.Id] is { } spot) taken[spot] = s;

        // Sticks lit while the censer was full take a spot freed since, the viewer's own first.
        var mine = burning.LastOrDefault(s => me != null && s.Uid == me);
        var homeless = burning.Where(s => home[s.Id] == null).OrderBy(s => s == mine ? 0 : 1).ToList();
        foreach (var s in homeless)
        {
            var free = Enumerable.Range(0, Spots.Length).Where(i => !taken.ContainsKey(i)).ToList();
            if (free.Count > 0) { taken[free[0]] = s; continue; }
            if (s != mine) break;
            // A full censer still shows the viewer's stick: it stands in for the latest lit other one.
            var latest = taken.OrderByDescending(p => p.Value.LitAt).ThenByDescending(p => p.Value.Id).First().Key;
            taken[latest] = s;
        }

        var placed = taken.OrderBy(p => p.Key).Select(p => Place(p.Value, p.Key, now, burn)).ToList();

        // Each free spot shows the newest stub whose stick stood there.
        var stubs = new Dictionary<int, IncenseStick>();
        foreach (var s in all.Where(s => !IsBurning(s, now, burn)))
            if (home[s.Id] is { } spot && !taken.ContainsKey(spot)) stubs[spot] = s;
        var placedStubs = stubs.OrderBy(p => p.Key).Select(p => new PlacedStub(
            p.Value, Spots[p.Key].X + Jitter(p.Value.Id), Spots[p.Key].Y, p.Key, 4 + 2 * (int)(Mix(p.Value.Id) % 3))).ToList();

        return new Arrangement(placed, placedStubs,
            More: burning.Count - placed.Count,
            Crowd: burning.Count >= CrowdFrom,
            Glow: Math.Min(1, burning.Count / 6.0),
            Mine: placed.FirstOrDefault(p => p.Stick == mine));
    }

    public static bool IsBurning(IncenseStick stick, DateTimeOffset now, TimeSpan burn) => stick.LitAt + burn > now;

    /// <summary>Whole minutes left, rounded up, so a stick reads 1 until it goes out; 0 once out.</summary>
    public static int MinutesLeft(DateTimeOffset litAt, DateTimeOffset now, TimeSpan burn) =>
        Math.Max(0, (int)Math.Ceiling((litAt + burn - now).TotalMinutes));

    /// <summary>
    /// "Room name 2024-05-01 21.30.05.png", with characters Windows refuses in file names left out.
    /// </summary>
    public static string PictureFileName(string? room, DateTime at)
    {
        var name = new string((room ?? string.Empty).Where(c => !char.IsControl(c) && !"<>:\"/\\|?*".Contains(c)).ToArray()).Trim().TrimEnd('.');
        if (name.Length == 0) name = "Incense";
        return $"{name} {at:yyyy-MM-dd HH.mm.ss}.png";
    }

    /// <summary>The latest wishes that have words, newest first.</summary>
    public static IEnumerable<IncenseStick> PictureWishes(IReadOnlyList<IncenseStick> sticks, int count) =>
        sticks.Where(s => !string.IsNullOrWhiteSpace(s.Wish))
            .OrderByDescending(s => s.LitAt).ThenByDescending(s => s.Id).Take(count);

    /// <summary>
    /// The spot each stick took when it was lit: the first free one, probing from a spot picked by
    /// its id, among those held by sticks lit earlier and still burning then. Later sticks never
    /// change it, so a stick keeps its spot and its stub lands there too. Null when the censer
    /// was full.
    /// </summary>
    private static Dictionary<long, int?> Homes(List<IncenseStick> ordered, TimeSpan burn)
    {
        var homes = new Dictionary<long, int?>();
        for (var i = 0; i < ordered.Count; i++)
        {
            var s = ordered[i];
            var held = new HashSet<int>();
            for (var j = 0; j < i; j++)
                if (homes[ordered[j].Id] is { } spot && IsBurning(ordered[j], s.LitAt, burn)) held.Add(spot);
            int? found = null;
            var start = (int)(Mix(s.Id) % (ulong)Spots.Length);
            for (var k = 0; k < Spots.Length && found == null; k++)
                if (!held.Contains((start + k) % Spots.Length)) found = (start + k) % Spots.Length;
            homes[s.Id] = found;
        }
        return homes;
    }

    private static PlacedStick Place(IncenseStick s, int spot, DateTimeOffset now, TimeSpan burn)
    {
        var left = s.LitAt + burn - now;
        var share = burn > TimeSpan.Zero ? Math.Clamp(left / burn, 0, 1) : 0;
        return new PlacedStick(s, Spots[spot].X + Jitter(s.Id), Spots[spot].Y, spot,
            BodyDip: (int)Math.Round(FullBody * share),
            Back: Spots[spot].Back,
            Ending: left < TimeSpan.FromMinutes(1),
            PhaseMs: (int)((Mix(s.Id) >> 8) % 1200),
            MinutesLeft: MinutesLeft(s.LitAt, now, burn));
    }

    /// <summary>-2..2 units so the rows do not look ruled.</summary>
    private static int Jitter(long id) => (int)((Mix(id) >> 4) % 5) - 2;

    /// <summary>A fixed integer mix (not string.GetHashCode, which changes per process).</summary>
    private static ulong Mix(long id)
    {
        var x = (ulong)id + 0x9E3779B97F4A7C15UL;
        x = (x ^ (x >> 30)) * 0xBF58476D1CE4E5B9UL;
        x = (x ^ (x >> 27)) * 0x94D049BB133111EBUL;
        return x ^ (x >> 31);
    }
}
