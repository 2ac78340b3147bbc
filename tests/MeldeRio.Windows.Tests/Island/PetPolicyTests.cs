using MeldeRio.Windows.App.Island;
using MeldeRio.Windows.Core.Island;

namespace MeldeRio.Windows.Tests.Island;

public class PetPolicyTests
{
    /// <summary>
    /// A fixed instant keeps every session's age exact, so the 5 s and 9 s cases never drift.
    /// </summary>
    static readonly DateTimeOffset Now = new(2026, 1, 1, 12, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// The last argument is Now minus secondsAgo, the age the mood rules read.
    /// </summary>
    static AgentSession Session(string id, AgentSessionState state, double secondsAgo = 0) =>
        new(id, AgentIds.Claude, "shop", null, 0, null, state, Now.AddSeconds(-secondsAgo));

    static IslandSnapshot Snapshot(params AgentSession[] sessions) => new(sessions, []);

    [Fact]
    public void MoodFollowsTheMostUrgentSession()
    {
        var pending = new PendingPermission("r1", "a", "shop", "Bash", "{}", false, 0, Now);
        // A pending permission outranks a working session even when no session is in
        // NeedsApproval.
        Assert.Equal(PetMood.NeedsApproval, PetPolicy.MoodFor(new IslandSnapshot([Session("a", AgentSessionState.Working)], [pending]), Now));
        Assert.Equal(PetMood.NeedsApproval, PetPolicy.MoodFor(Snapshot(Session("a", AgentSessionState.NeedsApproval), Session("b", AgentSessionState.NeedsInput)), Now));
        Assert.Equal(PetMood.NeedsInput, PetPolicy.MoodFor(Snapshot(Session("a", AgentSessionState.Working), Session("b", AgentSessionState.NeedsInput)), Now));
        // A session finished one second ago still loses to one that is working.
        Assert.Equal(PetMood.Working, PetPolicy.MoodFor(Snapshot(Session("a", AgentSessionState.Done, 1), Session("b", AgentSessionState.Working)), Now));
    }

    /// <summary>
    /// A finish 5 s old is still Happy. By 9 s it has faded to Sleeping, or to Listening when the
    /// listening flag is set.
    /// </summary>
    [Theory]
    [InlineData(5, false, "Happy")]
    [InlineData(9, false, "Sleeping")]
    [InlineData(9, true, "Listening")]
    public void AFinishIsHappyOnlyForAWhile(double secondsAgo, bool listening, string mood) =>
        Assert.Equal(mood, PetPolicy.MoodFor(Snapshot(Session("a", AgentSessionState.Done, secondsAgo)), Now, listening).ToString());

    [Fact]
    public void OnlyASessionThatTurnsDoneCountsAsJustFinished()
    {
        var working = Snapshot(Session("a", AgentSessionState.Working));
        var done = Snapshot(Session("a", AgentSessionState.Done));
        Assert.True(PetPolicy.AnyJustFinished(working, done));
        Assert.False(PetPolicy.AnyJustFinished(done, done));
        // A session missing from the previous snapshot does not count. Only a change from Working
        // to Done does.
        Assert.False(PetPolicy.AnyJustFinished(Snapshot(), done));
    }
}
