using System.Text.Json;

namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// A permission-request reply. <see cref="Answers"/>, when set, carries the
/// per-question answers the user submitted inside the notch card — the shim
/// shapes them into the hook's <c>updatedInput</c> (answered allows only).
/// </summary>
public sealed record PermissionReply(PermissionDecision Decision, string? Answers = null)
{
    /// <summary>
    /// Lets a bare decision be returned wherever a reply is expected; the reply then carries no
    /// answers.
    /// </summary>
    public static implicit operator PermissionReply(PermissionDecision decision) => new(decision);

    /// <summary>Hands the request back to the terminal: the agent asks there.</summary>
    public static PermissionReply Pass { get; } = new(PermissionDecision.AskInAgent);
}

/// <summary>
/// One locally produced hook event, sent to Island as a single
/// line of JSON.
/// </summary>
public sealed record HookMessage(
    HookEventKind Kind,
    string SessionId,
    string Agent,
    string? Cwd,
    string? Entrypoint,
    long HostWindow,
    string? HostProcess,
    string? PermissionMode,
    string? ToolName,
    string? ToolInput,
    bool ToolInputTruncated,
    string? NotificationType,
    string? NotificationMessage)
{
    /// <summary>Serialise as one JSON line, terminated by a newline.</summary>
    public string ToJsonLine() => new System.Text.Json.Nodes.JsonObject
    {
        ["v"] = 1,
        ["kind"] = Kind.ToString(),
        ["sessionId"] = SessionId,
        ["agent"] = Agent,
        ["cwd"] = Cwd,
        ["entrypoint"] = Entrypoint,
        ["hostWindow"] = HostWindow,
        ["hostProcess"] = HostProcess,
        ["permissionMode"] = PermissionMode,
        ["toolName"] = ToolName,
        ["toolInput"] = ToolInput,
        ["toolInputTruncated"] = ToolInputTruncated,
        ["notificationType"] = NotificationType,
        ["notificationMessage"] = NotificationMessage,
    }.ToJsonString() + "\n";

    /// <summary>Parse one JSON line. Throws on a malformed message.</summary>
    public static HookMessage Parse(string line)
    {
        System.Text.Json.Nodes.JsonObject obj;
        try
        {
            // A valid JSON array, string or number parses fine but is not an object, so it is
            // rejected here rather than failing later on indexing.
            obj = System.Text.Json.Nodes.JsonNode.Parse(line) as System.Text.Json.Nodes.JsonObject
                ?? throw new IslandProtocolException("message is not a JSON object");
        }
        catch (JsonException ex)
        {
            // Only JsonException is rewrapped; callers need to catch just IslandProtocolException
            // for bad input.
            throw new IslandProtocolException("invalid JSON: " + ex.Message);
        }

        // A missing v gives null, which is not 1, so absent and wrong versions fail alike.
        if (obj["v"]?.GetValue<int>() != 1)
            throw new IslandProtocolException("missing or unsupported v");
        if (!System.Enum.TryParse(Str(obj, "kind"), out HookEventKind kind))
            throw new IslandProtocolException("unknown kind");
        var sessionId = Str(obj, "sessionId");
        // Caps the session id at 200 characters; an empty id is rejected as well as a missing one.
        if (string.IsNullOrEmpty(sessionId) || sessionId.Length > 200)
            throw new IslandProtocolException("missing or oversized sessionId");

        // Absent optional fields fall back: agent to claude, hostWindow to 0, toolInputTruncated
        // to false.
        return new HookMessage(
            kind,
            sessionId,
            Str(obj, "agent") ?? AgentIds.Claude,
            Str(obj, "cwd"),
            Str(obj, "entrypoint"),
            (long?)obj["hostWindow"] ?? 0,
            Str(obj, "hostProcess"),
            Str(obj, "permissionMode"),
            Str(obj, "toolName"),
            Str(obj, "toolInput"),
            (bool?)obj["toolInputTruncated"] ?? false,
            Str(obj, "notificationType"),
            Str(obj, "notificationMessage"));
    }

    /// <summary>
    /// Returns null for a non-string value too, so a number in a text field reads as absent instead
    /// of throwing.
    /// </summary>
    private static string? Str(System.Text.Json.Nodes.JsonObject obj, string name) =>
        obj[name] is System.Text.Json.Nodes.JsonValue v && v.TryGetValue<string>(out var s) ? s : null;
}

/// <summary>
/// The agent's decision on a <c>PermissionRequest</c>, echoed back from
/// Island as a single line, or <c>answer {...}</c> when the user
/// answered AskUserQuestion inside the notch card (the shim shapes
/// the answers into the hook's <c>updatedInput</c>).
/// </summary>
public static class DecisionLine
{
    /// <summary>
    /// Answers win over Decision, so an answered reply is sent as an answer line even if its
    /// decision is Deny. A null reply becomes ask.
    /// </summary>
    public static string ToLine(PermissionReply? reply) => reply switch
    {
        { Answers: { } answers } => AnswerPrefix + answers + "\n",
        { Decision: PermissionDecision.Allow } => "{\"v\":1,\"decision\":\"allow\"}\n",
        { Decision: PermissionDecision.Deny } => "{\"v\":1,\"decision\":\"deny\"}\n",
        _ => "{\"v\":1,\"decision\":\"ask\"}\n",
    };

    private const string AnswerPrefix = "answer ";

    /// <summary>
    /// Any answer line parses as Allow. Anything not an exact match, including null, extra
    /// whitespace inside or a reordered key, falls back to AskInAgent.
    /// </summary>
    public static PermissionReply? Parse(string? line)
    {
        var t = line?.Trim();
        // Trimming first means a trailing newline from ToLine does not defeat the exact
        // comparisons below.
        if (t is not null && t.StartsWith(AnswerPrefix, System.StringComparison.Ordinal))
            return new PermissionReply(PermissionDecision.Allow, t[AnswerPrefix.Length..]);
        return t switch
        {
            """{"v":1,"decision":"allow"}""" => PermissionDecision.Allow,
            """{"v":1,"decision":"deny"}""" => PermissionDecision.Deny,
            _ => PermissionDecision.AskInAgent,
        };
    }
}
