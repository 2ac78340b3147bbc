using System.Linq;

namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// The single owner of the island's world: which agent sessions are running and
/// which permission prompts are waiting, and what the user decides about the latter.
///
/// A request that leaves this table without a decision from the user — because its
/// session went away or the owner let go — is answered with "ask in agent", so the
/// agent shows its own prompt instead of acting on something the user never saw.
/// </summary>
public sealed class AgentSessionTracker : IIslandEventSink
{
    /// <summary>
    /// A session that has said nothing for this long is dropped.
    ///
    /// The CLIs do not send <c>SessionEnd</c> on every exit path — quitting from
    /// WezTerm or closing the window just kills the process — so an ended session
    /// is normally noticed by silence rather than by its own announcement.
    /// </summary>
    public static readonly TimeSpan StaleAfter = TimeSpan.FromHours(6);

    /// <summary>
    /// How long a <c>done</c> session stays in the list after its last event.
    /// </summary>
    public static readonly TimeSpan DoneRetention = TimeSpan.FromMinutes(30);

    private readonly TimeProvider _time;
    private readonly object _sync = new();
    private readonly Dictionary<string, AgentSession> _sessions = new(StringComparer.Ordinal);
    /// <summary>
    /// Each entry pairs a prompt with the task its hook is waiting on; a prompt leaves this list
    /// only together with a completed or cancelled task.
    /// </summary>
    private readonly List<(PendingPermission Request, TaskCompletionSource<PermissionReply?> Outcome)> _pending = [];
    /// <summary>
    /// Request ids come from this counter, so they are never reused while the tracker lives:
    /// "perm-1", "perm-2", and so on.
    /// </summary>
    private long _nextRequestId;

    public AgentSessionTracker(TimeProvider time) => _time = time;

    /// <summary>Raised whenever the snapshot changes. May fire on any thread.</summary>
    public event Action<IslandSnapshot>? Changed;

    public IslandSnapshot Snapshot
    {
        get
        {
            // The snapshot is built under the lock, so it never shows a session and a pending list
            // from two different moments.
            lock (_sync)
                return BuildSnapshot();
        }
    }

    /// <summary>Removes sessions that have gone quiet. Safe to call at any time.</summary>
    public void PruneNow()
    {
        bool changed;
        lock (_sync)
        {
            var before = _sessions.Count;
            // Pruning only removes sessions, so comparing counts is enough to tell whether
            // anything changed.
            Prune(_time.GetUtcNow());
            changed = _sessions.Count != before;
        }

        if (changed)
            RaiseChanged();
    }

    /// <summary>
    /// Forgets one session.
    ///
    /// Any permission still waiting on that session is told to ask in the agent:
    /// nobody is left to read the answer.
    /// </summary>
    public void RemoveSession(string sessionId)
    {
        List<(PendingPermission Request, TaskCompletionSource<PermissionReply?> Outcome)> released;
        lock (_sync)
        {
            if (!_sessions.Remove(sessionId))
                return;

            // The released entries are copied out here and completed after the lock is dropped, so
            // no continuation of the hook's task runs while the lock is held.
            released = _pending.Where(p => p.Request.SessionId == sessionId).ToList();
            _pending.RemoveAll(p => p.Request.SessionId == sessionId);
        }

        foreach (var entry in released)
            entry.Outcome.TrySetResult(PermissionDecision.AskInAgent);

        RaiseChanged();
    }

    public void OnEvent(HookMessage message)
    {
        lock (_sync)
        {
            var now = _time.GetUtcNow();

            // Whatever the session had pending is no longer what it says it is doing,
            // so the human never meaningfully approved or denied it. Tell the hook to
            // ask the agent instead. An approval arriving late would otherwise
            // authorise a call the user had moved past and never saw the prompt for.
            if (message.Kind == HookEventKind.SessionEnd)
            {
                _sessions.Remove(message.SessionId);
                // ToList takes a copy first, because the loop removes from the list it would
                // otherwise be reading.
                foreach (var entry in _pending.Where(p => p.Request.SessionId == message.SessionId).ToList())
                {
                    _pending.Remove(entry);
                    entry.Outcome.TrySetResult(PermissionDecision.AskInAgent);
                }
            }
            else
            {
                var current = _sessions.GetValueOrDefault(message.SessionId);
                var state = message.Kind switch
                {
                    HookEventKind.SessionStart => AgentSessionState.Idle,
                    HookEventKind.UserPromptSubmit => AgentSessionState.Working,
                    HookEventKind.PostToolUse => _pending.Any(p => p.Request.SessionId == message.SessionId)
                        ? AgentSessionState.NeedsApproval
                        : AgentSessionState.Working,
                    HookEventKind.Notification => message.NotificationType switch
                    {
                        HookEvents.NotificationTypes.PermissionPrompt => AgentSessionState.NeedsApproval,
                        HookEvents.NotificationTypes.ElicitationDialog
                            or HookEvents.NotificationTypes.IdlePrompt => AgentSessionState.NeedsInput,
                        _ => current?.State ?? AgentSessionState.Working,
                    },
                    HookEventKind.Stop => AgentSessionState.Done,
                    // Anything else just refreshes the session and keeps its state.
                    _ => current?.State ?? AgentSessionState.Working,
                };

                // An unknown session is created here too, so the first event seen from a session
                // can set its state mid-turn.
                _sessions[message.SessionId] = Upsert(current, message, state, now);
            }

            // Each event also prunes every other session, so stale sessions go away without a
            // separate timer.
            Prune(now);
        }

        RaiseChanged();
    }

    /// <summary>
    /// Registers a <c>PreToolUse</c> request that asks for a decision, and completes
    /// when the user gives one.
    ///
    /// If the request's session goes away or the owner lets go of all requests, it
    /// completes with "ask in agent"; if the caller's token is cancelled, the task is
    /// cancelled.
    /// </summary>
    public Task<PermissionReply?> OnPermissionRequest(HookMessage message, CancellationToken cancellationToken)
    {
        // Continuations run asynchronously, so completing this source from inside the lock never
        // runs the hook's code on this thread.
        var outcome = new TaskCompletionSource<PermissionReply?>(TaskCreationOptions.RunContinuationsAsynchronously);
        PendingPermission request;

        lock (_sync)
        {
            var now = _time.GetUtcNow();
            // The request also counts as an event from its session.
            var current = _sessions.GetValueOrDefault(message.SessionId);
            var session = Upsert(current, message, WaitingState(message.ToolName), now);
            _sessions[message.SessionId] = session;

            // The id is taken inside the lock, but the increment stays atomic, so two requests can
            // never share an id.
            request = new PendingPermission(
                RequestId: "perm-" + Interlocked.Increment(ref _nextRequestId),
                SessionId: message.SessionId,
                ProjectName: session.ProjectName,
                ToolName: message.ToolName ?? "tool",
                ToolInput: message.ToolInput ?? string.Empty,
                ToolInputTruncated: message.ToolInputTruncated,
                HostWindow: message.HostWindow != 0 ? message.HostWindow : session.HostWindow,
                ReceivedAt: now);
            _pending.Add((request, outcome));
        }

        // Cancelling the token removes the prompt with no reply, which cancels the task instead of
        // answering it. Once the request has already been answered, Remove finds nothing and
        // returns false.
        cancellationToken.Register(() => Remove(request.RequestId, reply: null));

        RaiseChanged();
        return outcome.Task;
    }

    /// <summary>Answers a pending request, by id. False if nothing by that id is waiting.</summary>
    public bool Resolve(string requestId, PermissionReply? reply) => Remove(requestId, reply);

    /// <summary>
    /// Releases every pending request, with the same answer as a lost session — there
    /// is nobody left to read one.
    /// </summary>
    public void ReleaseAll()
    {
        List<string> requestIds;
        lock (_sync)
            requestIds = _pending.Select(p => p.Request.RequestId).ToList();

        foreach (var requestId in requestIds)
            Remove(requestId, PermissionDecision.AskInAgent);
    }

    private bool Remove(string requestId, PermissionReply? reply)
    {
        TaskCompletionSource<PermissionReply?> outcome;
        lock (_sync)
        {
            var index = _pending.FindIndex(p => p.Request.RequestId == requestId);
            // An id that was already answered, cancelled or released returns false, so every
            // outcome is completed at most once.
            if (index < 0)
                return false;

            var entry = _pending[index];
            _pending.RemoveAt(index);
            outcome = entry.Outcome;

            // Once nothing is left waiting on the session it goes back to working,
            // unless the prompt was handed back to a non-default agent, which then
            // still waits on the user.
            var sessionId = entry.Request.SessionId;
            // The state resets only when the last pending prompt of a session goes. If the session
            // was already removed, nothing is recreated.
            if (_sessions.TryGetValue(sessionId, out var session)
                && _pending.All(p => p.Request.SessionId != sessionId))
            {
                var state = reply?.Decision == PermissionDecision.AskInAgent && session.Agent != Agents.Default
                    ? WaitingState(entry.Request.ToolName)
                    : AgentSessionState.Working;
                _sessions[sessionId] = session with { State = state, UpdatedAt = _time.GetUtcNow() };
            }
        }

        // A null reply only comes from cancellation, so it cancels the task rather than answering
        // it.
        if (reply is not null)
            outcome.TrySetResult(reply);
        else
            outcome.TrySetCanceled();

        RaiseChanged();
        return true;
    }

    // Asking the user a question reads as "your turn"; asking for a tool to use as a
    // plain approval, because that is what the user is about to be shown.
    private static AgentSessionState WaitingState(string? toolName) =>
        toolName == ToolNames.AskUserQuestion
            ? AgentSessionState.NeedsInput
            : AgentSessionState.NeedsApproval;

    // An event for a session that never sent SessionStart — the app starts after the
    // agent had already begun, so the first thing the hook says may be mid-turn.
    private static AgentSession Upsert(AgentSession? current, HookMessage message, AgentSessionState state, DateTimeOffset now) =>
        new(
            message.SessionId,
            message.Agent,
            ProjectNameOf(message.Cwd) ?? current?.ProjectName
                ?? (message.Agent == Agents.Default ? "Default Agent" : message.Agent),
            message.Entrypoint ?? current?.Entrypoint,
            message.HostWindow != 0 ? message.HostWindow : current?.HostWindow ?? 0,
            message.HostProcess ?? current?.HostProcess,
            state,
            now);

    // The last path component names the project; a bare root keeps the whole path.
    private static string? ProjectNameOf(string? cwd)
    {
        if (string.IsNullOrWhiteSpace(cwd))
            return null;

        // Trailing separators are stripped first, because GetFileName of "C:\\work\\app\\" is
        // empty. After that it gives "app".
        var trimmed = cwd.TrimEnd('\\', '/');
        var name = Path.GetFileName(trimmed);
        // A root such as "C:\\" trims to "C:", which has no file name, so the whole original path
        // is returned.
        return string.IsNullOrEmpty(name) ? cwd : name;
    }

    // A session with a pending permission is never pruned: removing it would strand
    // the hook until its own timeout for a reason the user can no longer see.
    private void Prune(DateTimeOffset now)
    {
        foreach (var (id, session) in _sessions.ToList())
        {
            // A finished turn is forgotten sooner than a session that merely went quiet.
            var horizon = session.State is AgentSessionState.Done ? DoneRetention : StaleAfter;
            // For example, a Done session last updated 31 minutes ago goes, while a Working one
            // stays until 6 hours have passed.
            if (now - session.UpdatedAt > horizon
                && _pending.All(p => p.Request.SessionId != id))
            {
                _sessions.Remove(id);
            }
        }
    }

    private IslandSnapshot BuildSnapshot() => new(
        _sessions.Values
            .OrderBy(s => s.State switch
            {
                AgentSessionState.NeedsApproval => 0,
                AgentSessionState.NeedsInput => 1,
                AgentSessionState.Working => 2,
                AgentSessionState.Done => 3,
                _ => 4, // idle and ended sessions sort last
            })
            // Within a state, the most recently updated session comes first.
            .ThenByDescending(s => s.UpdatedAt)
            .ToList(),
        _pending.Select(p => p.Request).ToList());

    private void RaiseChanged()
    {
        IslandSnapshot snapshot;
        lock (_sync)
            snapshot = BuildSnapshot();

        // The event fires outside the lock with a snapshot taken just before, so handlers may call
        // back into the tracker without deadlocking.
        Changed?.Invoke(snapshot);
    }
}
