/*
 * Turns a snapshot of agent sessions into a single pet mood by checking states in a fixed priority
 * order. AnyJustFinished compares two snapshots to detect sessions that moved into Done between
 * them.
 */
using MeldeRio.Windows.Core.Island;

namespace MeldeRio.Windows.App.Island;

/// 宠物该是什么心情:纯函数,UI 定时采样喂进来。
internal static class PetPolicy
{
    /// 「做完了」撑多久再睡下去。
    public static readonly TimeSpan HappyFor = TimeSpan.FromSeconds(8);

    public static PetMood MoodFor(IslandSnapshot snapshot, DateTimeOffset now, bool listening = false)
    {
        // Approval outranks input, input outranks working, and working outranks happy. A pending
        // request alone is enough to force NeedsApproval.
        if (snapshot.Pending.Count > 0 || snapshot.Sessions.Any(s => s.State == AgentSessionState.NeedsApproval)) return PetMood.NeedsApproval;
        if (snapshot.Sessions.Any(s => s.State == AgentSessionState.NeedsInput)) return PetMood.NeedsInput;
        if (snapshot.Sessions.Any(s => s.State == AgentSessionState.Working)) return PetMood.Working;
        // Example: with HappyFor set to 8s, a session that finished 5s ago gives Happy, while one
        // that finished 9s ago falls through to Listening or Sleeping.
        if (snapshot.Sessions.Any(s => s.State == AgentSessionState.Done && now - s.UpdatedAt < HappyFor)) return PetMood.Happy;
        return listening ? PetMood.Listening : PetMood.Sleeping;
    }

    /// Running 本身由 MoodFor 兑现;Done 因时而异,只能看两次快照之间有没有翻过线,
    /// 不然回到 Island 时只要还落在 HappyFor 里,宠物就会拿那句「做完了」吓醒。
    public static bool AnyJustFinished(IslandSnapshot before, IslandSnapshot after)
    {
        // ToDictionary throws if before holds duplicate ids. Sessions missing from before never
        // count as just finished.
        var previous = before.Sessions.ToDictionary(s => s.Id, s => s.State, StringComparer.Ordinal);
        return after.Sessions.Any(s => s.State == AgentSessionState.Done
            && previous.TryGetValue(s.Id, out var was) && was != AgentSessionState.Done);
    }
}
