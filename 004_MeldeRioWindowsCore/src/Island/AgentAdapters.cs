using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Locally reported agent identifiers. Island uses its agent label only for filtering,
/// so the adapter value is informational diagnostics.
/// </summary>
public static class AgentIds
{
    public const string Claude = "claude";
    public const string Codex = "codex";

    /// <summary>
    /// Ordinal, case-sensitive match against the two constants only.
    /// </summary>
    public static bool IsKnown(string agent) =>
        agent is Claude or Codex;
}

/// <summary>
/// Maps a Claude Code hook's stdin payload into a <see cref="HookMessage"/>.
/// On Windows the payload arrives as JSON on stdin; the host identity is
/// passed in as a <see cref="HostContext"/>.
/// Pure mapping and output rendering only.
/// </summary>
public static class AgentHookPayload
{
    /// <summary>
    /// Returns <see langword="null"/> for an event Island has no interest in,
    /// or a payload without a usable session id — the caller forwards nothing.
    /// </summary>
    public static HookMessage? Map(string stdinJson, HostContext host, string agent = AgentIds.Claude)
    {
        // Input that is valid JSON but not an object maps as an empty object, so it is dropped
        // below for lacking an event name and session id.
        JsonObject obj;
        try
        {
            // A leading UTF-8 BOM (Windows PowerShell can emit one) would fail
            // strict JSON parsing and silently drop the event.
            obj = System.Text.Json.Nodes.JsonNode.Parse(stdinJson.TrimStart('\uFEFF')) as JsonObject ?? new JsonObject();
        }
        catch (JsonException)
        {
            // Unparseable stdin forwards nothing rather than throwing into the hook process.
            return null;
        }

        var kindName = Str(obj, "hook_event_name");
        // Both agents send TitleCase event names ("SessionStart", "Stop", "PermissionRequest", …),
        // which are the enum member names. Parsing is case-sensitive, so only those are accepted.
        if (!System.Enum.TryParse<HookEventKind>(kindName, out var kind))
            return null;                                                      // fail-open, never allow-by-accident

        var sessionId = Str(obj, "session_id");
        if (string.IsNullOrEmpty(sessionId))
            return null;

        string? toolInput = null;
        var truncated = false;
        // Tool input is carried only for permission requests; other events leave it null even when
        // present.
        if (kind == HookEventKind.PermissionRequest && obj["tool_input"] is { } input)
        {
            toolInput = Describe(input);
            // Cuts at 65536 UTF-16 chars and flags it. For example, a 70000-char description keeps
            // 65536 and sets truncated. The cut can split a surrogate pair.
            if (toolInput.Length > IslandProtocol.MaxToolInputChars)
            {
                toolInput = toolInput[..IslandProtocol.MaxToolInputChars];
                truncated = true;
            }
        }

        // Tool name and notification fields are cleared for events they do not belong to, so only
        // the matching kind ever carries them.
        return new HookMessage(
            kind,
            sessionId,
            agent,
            Str(obj, "cwd"),
            host.Entrypoint,
            host.Window,
            host.ProcessName,
            Str(obj, "permission_mode"),
            kind == HookEventKind.PermissionRequest ? Str(obj, "tool_name") : null,
            toolInput,
            truncated,
            kind == HookEventKind.Notification ? Str(obj, "notification_type") : null,
            kind == HookEventKind.Notification ? Truncate(Str(obj, "message"), 300) : null);
    }

    /// <summary>
    /// The four JSON shapes a tool's hook payload arrives in. Uses raw text,
    /// not <see cref="JsonValue.ToString"/>, so a string keeps its real
    /// newlines/quotes instead of C#-source escaping.
    /// </summary>
    private static string Describe(System.Text.Json.Nodes.JsonNode input)
    {
        if (input is JsonValue v && v.TryGetValue<string>(out var s))
            return s;
        // Codex's single MCP field is public, so its generic fallback keeps it
        // inline (`key: value`) instead of printing the whole payload as JSON.
        if (input is JsonObject o && o.Count <= 2 && o["question"] is JsonValue q && q.TryGetValue<string>(out var question))
        {
            if (o["path"] is not JsonValue pv || !pv.TryGetValue<string>(out var p))
                return question;
            return question + ": " + p;
        }
        // A legitimately large tool input is truncated downstream; never
        // silently drop the whole event over an oversized payload.
        return input.ToJsonString(new JsonSerializerOptions
        {
            WriteIndented = true,
            // Keep <>&' and non-ASCII literal — the default escaping would
            // garble mapped-drive and IME-typed text.
            Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping,
        });
    }

    private static string? Truncate(string? value, int max) =>
        value is not null && value.Length > max ? value[..max] : value;

    private static string? Str(JsonObject obj, string name) =>
        obj[name] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

    /// <summary>
    /// Claude Code's <c>PermissionRequest</c> stdout: deny is explicit,
    /// allow approves this one call only (no <c>updatedPermissions</c>), and
    /// "ask in agent" emits nothing — the agent then decides exactly as if
    /// Island weren't installed.
    /// </summary>
    public static string? DecisionOutput(PermissionDecision decision)
    {
        // Returning null means the hook prints nothing at all.
        if (decision == PermissionDecision.AskInAgent) return null;
        var body = new JsonObject
        {
            ["behavior"] = decision == PermissionDecision.Allow ? "allow" : "deny",
        };
        // Everything other than Allow that gets here is a deny and carries the fixed message.
        if (decision != PermissionDecision.Allow)
            body["message"] = "Denied in Claude Island";
        return new JsonObject
        {
            ["hookSpecificOutput"] = new JsonObject
            {
                ["hookEventName"] = "PermissionRequest",
                ["decision"] = body,
            },
        }.ToJsonString();
    }

    /// <summary>
    /// The allow output with the user's in-card answers attached as the
    /// AskUserQuestion tool's <c>updatedInput.answers</c> — the documented
    /// way to have a tool act as if its own answer dialog was filled.
    /// </summary>
    public static string? AnswerOutput(string stdinJson, string answersJson)
    {
        try
        {
            // The BOM is stripped here as in Map so the same stdin parses in both places.
            if (System.Text.Json.Nodes.JsonNode.Parse(stdinJson.TrimStart('\uFEFF')) is not JsonObject obj) return null;
            // The tool input is cloned because a node cannot have two parents. Attaching the
            // original would throw. A non-object tool_input gives null.
            if (obj["tool_input"]?.DeepClone() is not JsonObject updated) return null;
            if (System.Text.Json.Nodes.JsonNode.Parse(answersJson) is not JsonObject answers) return null;
            // Replaces any answers key already present in the tool input.
            updated["answers"] = answers;
            return new JsonObject
            {
                ["hookSpecificOutput"] = new JsonObject
                {
                    ["hookEventName"] = "PermissionRequest",
                    ["decision"] = new JsonObject { ["behavior"] = "allow", ["updatedInput"] = updated },
                },
            }.ToJsonString();
        }
        catch (JsonException)
        {
            // Malformed stdin or answers return null instead of throwing, the same result as a
            // wrong shape.
            return null;
        }
    }
}
