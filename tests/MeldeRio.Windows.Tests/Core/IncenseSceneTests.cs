using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.Tests.Core;

public class IncenseSceneTests
{
    /// <summary>
    /// A fixed Now keeps the minutes-left results exact.
    /// </summary>
    private static readonly DateTimeOffset Now = new(2026, 3, 1, 20, 0, 0, TimeSpan.Zero);
    private static readonly TimeSpan Burn = TimeSpan.FromMinutes(30);

    private static IncenseStick Stick(long id, double minutesAgo, string uid = "u", string wish = "w") =>
        new(id, uid + id, Now.AddMinutes(-minutesAgo), wish);

    [Fact]
    public void Arrange_stands_burning_sticks_in_the_censer_and_keeps_their_spots()
    {
        // Lit 20, 12 and 5 minutes ago with a 30-minute burn, so 10, 18 and 25 minutes are left.
        var sticks = new List<IncenseStick> { Stick(1, 20), Stick(2, 12), Stick(3, 5) };

        var first = IncenseScene.Arrange(sticks, null, Now, Burn);

        Assert.Equal(3, first.Sticks.Count);
        Assert.All(first.Sticks, s =>
        {
            // Every stick stands within the censer's bounds.
            Assert.InRange(s.X, 82, 238);
            Assert.InRange(s.Y, 115, 127);
        });
        Assert.Equal(3, first.Sticks.Select(s => s.Z).Distinct().Count());
        // The body left follows the time left: the stick lit last stands tallest.
        Assert.True(first.Sticks.Single(s => s.Stick.Id == 3).BodyDip > first.Sticks.Single(s => s.Stick.Id == 1).BodyDip);
        Assert.Equal(10, first.Sticks.Single(s => s.Stick.Id == 1).MinutesLeft);
        Assert.Empty(first.Stubs);
        Assert.Equal(0, first.More);
        Assert.False(first.Crowd);
        Assert.InRange(first.Glow, 0.01, 1);

        // A minute later, with a new stick and the input in another order, the old sticks stay put.
        var later = IncenseScene.Arrange([Stick(4, 0), .. sticks.AsEnumerable().Reverse()], null, Now.AddMinutes(1), Burn);
        foreach (var before in first.Sticks)
        {
            var after = later.Sticks.Single(s => s.Stick.Id == before.Stick.Id);
            Assert.Equal((before.X, before.Y, before.Z, before.PhaseMs), (after.X, after.Y, after.Z, after.PhaseMs));
        }
        Assert.Equal(4, later.Sticks.Select(s => (s.X, s.Y)).Distinct().Count());
    }

    [Fact]
    public void Arrange_counts_sticks_past_the_censer_and_marks_a_crowd()
    {
        var few = IncenseScene.Arrange([Stick(1, 1), Stick(2, 1)], null, Now, Burn);
        // Capacity + 3 burning sticks: only Capacity are shown, the other 3 are counted in More,
        // and none share a spot.
        var many = Enumerable.Range(1, IncenseScene.Capacity + 3).Select(i => Stick(i, 25 - i)).ToList();

        var crowded = IncenseScene.Arrange(many, null, Now, Burn);

        Assert.Equal(IncenseScene.Capacity, crowded.Sticks.Count);
        Assert.Equal(3, crowded.More);
        Assert.True(crowded.Crowd);
        Assert.False(few.Crowd);
        Assert.True(crowded.Glow > few.Glow);
        Assert.Equal(IncenseScene.Capacity, crowded.Sticks.Select(s => (s.X, s.Y)).Distinct().Count());
    }

    [Fact]
    public void Arrange_always_shows_the_viewers_own_burning_stick()
    {
        // The censer is full before the viewer lights theirs.
        var others = Enumerable.Range(1, IncenseScene.Capacity).Select(i => Stick(i, 20)).ToList();
        var mine = new IncenseStick(99, "me", Now.AddMinutes(-1), "mine");

        var scene = IncenseScene.Arrange([.. others, mine], "me", Now, Burn);

        Assert.NotNull(scene.Mine);
        Assert.Equal(99, scene.Mine!.Stick.Id);
        Assert.Contains(scene.Sticks, s => s.Stick.Id == 99);
        // The viewer's stick takes a place in a full censer, so one other stick is pushed into
        // More.
        Assert.Equal(1, scene.More);
        // With no viewer uid, no stick counts as Mine.
        Assert.Null(IncenseScene.Arrange([.. others, mine], null, Now, Burn).Mine);
        // Burnt out, it is the viewer's no longer.
        Assert.Null(IncenseScene.Arrange([mine], "me", Now.AddMinutes(30), Burn).Mine);
    }

    [Fact]
    public void Arrange_leaves_a_stub_where_a_burnt_stick_stood()
    {
        // Lit 28 minutes ago, so 2 minutes are left. 90 s later half a minute remains: MinutesLeft
        // still shows 1 and the stick is marked Ending. At 2 minutes it has burnt out.
        var stick = Stick(7, 28);
        var burning = IncenseScene.Arrange([stick], null, Now, Burn).Sticks.Single();
        Assert.True(burning.Ending is false && burning.MinutesLeft == 2);
        var ending = IncenseScene.Arrange([stick], null, Now.AddSeconds(90), Burn).Sticks.Single();
        Assert.True(ending.Ending);
        Assert.Equal(1, ending.MinutesLeft);

        var burnt = IncenseScene.Arrange([stick], null, Now.AddMinutes(2), Burn);

        Assert.Empty(burnt.Sticks);
        Assert.Equal(0, burnt.Glow);
        var stub = Assert.Single(burnt.Stubs);
        // The stub takes exactly the spot the burning stick held.
        Assert.Equal((burning.X, burning.Y, burning.Z), (stub.X, stub.Y, stub.Z));
        Assert.InRange(stub.HeightDip, 2, 10);
        Assert.False(IncenseScene.IsBurning(stick, Now.AddMinutes(2), Burn));
        Assert.Equal(0, IncenseScene.MinutesLeft(stick.LitAt, Now.AddMinutes(2), Burn));
    }

    [Fact]
    public void Picture_takes_the_latest_wishes_and_a_file_name_windows_accepts()
    {
        // A whitespace-only wish is skipped; the picture takes the newest wishes first.
        var sticks = new List<IncenseStick> { Stick(1, 9, wish: "old"), Stick(2, 5, wish: " "), Stick(3, 3, wish: "new"), Stick(4, 1, wish: "newest") };

        Assert.Equal(["newest", "new"], IncenseScene.PictureWishes(sticks, 2).Select(s => s.Wish));
        // Characters Windows forbids in file names (':' and '?') are removed, and the time uses
        // dots instead of colons.
        Assert.Equal("Tea room 2026-03-01 20.05.09.png", IncenseScene.PictureFileName("Tea: room?", new DateTime(2026, 3, 1, 20, 5, 9)));
        Assert.EndsWith(".png", IncenseScene.PictureFileName(null, new DateTime(2026, 3, 1)));
    }
}
