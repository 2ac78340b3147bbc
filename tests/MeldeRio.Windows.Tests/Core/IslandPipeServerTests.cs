using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Island;

namespace MeldeRio.Windows.Tests.Core;

public class IslandPipeServerTests
{
    /// <summary>
    /// Tests need no real host details, so a plain CLI context with empty values is enough.
    /// </summary>
    static readonly HostContext Host = new("cli", 0, "");

    /// <summary>
    /// The null-forgiving operator is fine here because every event these tests pass is one that
    /// Map handles.
    /// </summary>
    static HookMessage Message(string json) => AgentHookPayload.Map(json, Host, AgentIds.Codex)!;

    [Fact]
    public async Task EventsUpdateTheSnapshot_AndAPermissionRequestWaitsForResolve()
    {
        // A unique pipe name keeps parallel test runs from colliding.
        var pipe = "MeldeRio.Island.test-" + Guid.NewGuid().ToString("N");
        var tracker = new AgentSessionTracker(TimeProvider.System);
        await using var server = new IslandPipeServer(pipe, tracker, NullCompanionLog.Instance);
        server.Start();

        // The last segment of cwd becomes the project name.
        IslandHookClient.Send(Message("""{"hook_event_name":"UserPromptSubmit","session_id":"s1","cwd":"/src/shop"}"""), pipe, "", TimeSpan.FromSeconds(5));
        await Eventually.True(() => tracker.Snapshot.Sessions is [{ State: AgentSessionState.Working, ProjectName: "shop" }]);

        var request = Message("""{"hook_event_name":"PermissionRequest","session_id":"s1","tool_name":"Bash","tool_input":{"command":"rm x"}}""");
        // Send blocks until the request is resolved, so it runs on the thread pool, and the reply
        // must still be pending here.
        var reply = Task.Run(() => IslandHookClient.Send(request, pipe, "", TimeSpan.FromSeconds(30)));
        await Eventually.True(() => tracker.Snapshot.Pending.Count == 1);
        Assert.False(reply.IsCompleted);
        Assert.Equal(AgentSessionState.NeedsApproval, tracker.Snapshot.Sessions[0].State);

        Assert.True(tracker.Resolve(tracker.Snapshot.Pending[0].RequestId, PermissionDecision.Deny));

        Assert.Equal(PermissionDecision.Deny, (await reply)?.Decision);
        Assert.Empty(tracker.Snapshot.Pending);
    }

    [Theory]
    [InlineData("SessionStart", AgentSessionState.Idle)]
    [InlineData("Stop", AgentSessionState.Done)]
    public void LifecycleEventsBothAgentsSend_SetTheSessionState(string eventName, AgentSessionState state)
    {
        var tracker = new AgentSessionTracker(TimeProvider.System);

        tracker.OnEvent(Message($$"""{"hook_event_name":"{{eventName}}","session_id":"s1"}"""));

        Assert.Equal(state, Assert.Single(tracker.Snapshot.Sessions).State);
    }

    [Fact]
    public async Task SessionEnd_HandsAPendingRequestBackToTheAgent()
    {
        var tracker = new AgentSessionTracker(TimeProvider.System);
        var reply = tracker.OnPermissionRequest(Message("""{"hook_event_name":"PermissionRequest","session_id":"s1","tool_name":"Bash"}"""), default);

        // SessionEnd answers the open request with AskInAgent and removes the session.
        tracker.OnEvent(Message("""{"hook_event_name":"SessionEnd","session_id":"s1"}"""));

        Assert.Equal(PermissionDecision.AskInAgent, (await reply)?.Decision);
        Assert.Empty(tracker.Snapshot.Sessions);
    }

    [Fact]
    public void UnknownEventOrMissingSession_ForwardsNothing()
    {
        // An unmapped event and an event with no session_id both map to null.
        Assert.Null(AgentHookPayload.Map("""{"hook_event_name":"SubagentStop","session_id":"s1"}""", Host));
        Assert.Null(AgentHookPayload.Map("""{"hook_event_name":"Stop"}""", Host));
    }
}
