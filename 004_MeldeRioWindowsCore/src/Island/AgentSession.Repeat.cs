namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// What the island knows about one running agent session. Keyed by the CLI's own
/// session id, which hooks and transcripts both carry.
/// </summary>
public sealed record AgentSession(
    string SessionId,
    string Agent,
    string? ProjectName,
    string? Entrypoint,
    long HostWindow,
    string? HostProcess,
    AgentSessionState State,
    DateTimeOffset UpdatedAt);
