using System.Text.Json;
using System.Text.Json.Nodes;

namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// One question an agent asks via Claude Code's built-in <c>AskUserQuestion</c> tool -
/// a short prompt, one or more options, and whether several may be picked at once.
/// <para>
/// <see cref="Parse"/> reads the choices straight out of the payload's
/// <c>questions</c> array.
/// </para>
/// </summary>
public sealed record AgentQuestion(
    string Question,
    string Header,
    IReadOnlyList<AgentQuestionOption> Options,
    bool MultiSelect)
{
    /// <summary>Claude Code's built-in tool name this record describes.</summary>
    public const string ToolName = "AskUserQuestion";

    /// <summary>
    /// Parses <paramref name="toolInput"/> (the raw tool-input JSON object text) for
    /// <paramref name="toolName"/>, returning every question in order. Returns
    /// <c>null</c> when the tool isn't <see cref="ToolName"/>, the payload isn't valid
    /// JSON, or no usable question shape is found - callers fall back to a plain
    /// allow/deny prompt.
    /// </summary>
    public static IReadOnlyList<AgentQuestion>? Parse(string toolName, string toolInput)
    {
        if (toolName != ToolName)
        {
            return null;
        }

        try
        {
            // A non-object root, such as an array or a bare JSON null, becomes null here and falls
            // through to the missing-questions return.
            var root = JsonNode.Parse(toolInput) as JsonObject;
            if (root?[@"questions"] is not JsonArray questions)
            {
                return null;
            }

            var parsed = new List<AgentQuestion>();
            // Non-object entries in the array are skipped silently, but an object without question
            // text rejects the whole payload.
            foreach (var item in questions.OfType<JsonObject>())
            {
                var text = Str(item, @"question");
                if (string.IsNullOrEmpty(text))
                {
                    return null;
                }

                // A missing options array yields an empty list rather than failing, and options
                // with an empty or missing label are dropped.
                var options = (item[@"options"] as JsonArray
                               ?? []).OfType<JsonObject>()
                    .Select(o => new AgentQuestionOption(Str(o, @"label") ?? string.Empty, Str(o, @"description")))
                    .Where(o => o.Label.Length > 0)
                    .ToList();
                // MultiSelect is true only for a real JSON boolean true; a string such as "true"
                // or a missing field reads as false.
                parsed.Add(new AgentQuestion(
                    text,
                    Str(item, @"header") ?? string.Empty,
                    options,
                    item[@"multiSelect"] is JsonValue { } flag && flag.TryGetValue<bool>(out var multi) && multi));
            }

            // An array holding no object entries gives no questions, which is treated the same as
            // invalid input.
            return parsed.Count > 0 ? parsed : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Returns null for a missing key, a JSON null, or a non-string value such as a number, so
    /// callers never see a coerced string.
    /// </summary>
    private static string? Str(JsonObject obj, string name) => obj[name] is JsonValue value && value.TryGetValue<string>(out var text)
        ? text
        : null;
}

/// <summary>One selectable option within a question.</summary>
public sealed record AgentQuestionOption(string Label, string? Description);
