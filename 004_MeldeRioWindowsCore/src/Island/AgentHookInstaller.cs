/*
 * Adds, checks and removes the island's hook handlers in an agent's settings.json while leaving
 * every other handler alone. Load parses the file leniently and returns null when it is absent,
 * and GetState, Install and Uninstall all start from it. A handler counts as the island's when the
 * island flag is either its own args entry or a substring of its command string. Install first
 * strips those handlers, then appends one fresh group per configured event. Save backs up the
 * existing file, writes a temporary file and moves it over the original.
 */
using System.Runtime.InteropServices;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// 把灵动岛的 hook 写进/移出 agent 的 <c>settings.json</c>。
///
/// 红线:只动自己的条目,绝不碰用户原有的配置。自己的条目靠 <c>--island</c> 认出来。
/// 写文件用 tmp + 原子替换,并留一份带时间戳的备份。
/// </summary>
public sealed class AgentHookInstaller
{
    /// <summary>
    /// Supplies the settings path, the event list (name, timeout, async), the choice between exec
    /// and shell form, and the agent name.
    /// </summary>
    private readonly HookTarget _target;
    /// <summary>hook 要调起的可执行文件路径。</summary>
    private readonly string _hookExecutable;
    /// <summary>
    /// Used only to timestamp backups in Save.
    /// </summary>
    private readonly TimeProvider _time;

    /// <summary>
    /// Win32 call that returns the length written, the buffer size needed when the buffer is too
    /// small, or 0 on failure.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern int GetShortPathName(string longPath, StringBuilder shortPath, int bufferLength);

    public AgentHookInstaller(HookTarget target, string hookExecutable, TimeProvider time)
    {
        _target = target;
        _hookExecutable = hookExecutable;
        _time = time;
    }

    /// <summary>它管的目标(哪个 agent、哪个 settings.json)。</summary>
    public HookTarget Target => _target;

    /// <summary>
    /// Malformed or non-object JSON surfaces from Load as HookInstallException and maps to
    /// SettingsUnreadable. A missing file gives a null root, so it reports NotInstalled.
    /// </summary>
    public HookInstallState GetState()
    {
        JsonObject? root;
        try
        {
            root = Load();
        }
        catch (HookInstallException)
        {
            return HookInstallState.SettingsUnreadable;
        }

        var ours = OurHandlers(root).ToList();
        if (ours.Count == 0) return HookInstallState.NotInstalled;

        // "装上了"不等于"装对了":每个事件都得挂上,命令也得和现在的一致。
        var expected = BuildHandler(0);
        // Every configured event needs at least one island handler. Island handlers under events
        // outside the list do not make the state Outdated.
        var eventsCovered = _target.Events.All(e => ours.Any(h => h.Event == e.Name));
        var commandsMatch = ours.All(h =>
            string.Equals(h.Handler["command"]?.GetValue<string>(),
                          expected["command"]?.GetValue<string>(),
                          StringComparison.OrdinalIgnoreCase));
        return eventsCovered && commandsMatch ? HookInstallState.Installed : HookInstallState.Outdated;
    }

    public void Install()
    {
        // A missing file starts from an empty object. An unreadable file throws before anything is
        // written.
        var root = Load() ?? new JsonObject();
        // Stripping first means repeated installs replace the island handlers instead of adding
        // duplicates.
        RemoveOurs(root);

        if (root["hooks"] is not JsonObject hooks)
        {
            hooks = new JsonObject();
            root["hooks"] = hooks;
        }

        foreach (var (eventName, timeout, async) in _target.Events)
        {
            if (hooks[eventName] is not JsonArray groups)
            {
                groups = new JsonArray();
                hooks[eventName] = groups;
            }
            // The new group is appended after the user's existing groups, so their order is kept.
            groups.Add(new JsonObject
            {
                ["hooks"] = new JsonArray(BuildHandler(timeout, async)),
            });
        }

        Save(root);
    }

    public void Uninstall()
    {
        var root = Load();
        // With no file or no island handlers, nothing is backed up or rewritten.
        if (root is null || !OurHandlers(root).Any()) return;
        RemoveOurs(root);
        Save(root);
    }

    // ---- 拼出来的条目 ----

    private JsonObject BuildHandler(int timeout, bool isAsync = false)
    {
        JsonObject handler;
        // Only exec form emits the async flag; shell form ignores isAsync and passes the agent
        // flag and agent name in the string instead.
        if (_target.ExecForm)
        {
            // 不绕一层 shell,可执行文件路径原样交给 agent。
            handler = new JsonObject
            {
                ["type"] = "command",
                ["command"] = _hookExecutable,
                ["args"] = new JsonArray(HookProtocol.IslandFlag),
                ["timeout"] = timeout,
            };
            if (isAsync) handler["async"] = true;
        }
        else
        {
            // Shell 形式:整条命令是一个字符串。
            handler = new JsonObject
            {
                ["type"] = "command",
                ["command"] = ShellCommand(_hookExecutable, HookProtocol.IslandFlag, HookProtocol.AgentFlag, _target.Agent),
                ["timeout"] = timeout,
            };
        }
        return handler;
    }

    /// <summary>
    /// agent 的 hook 会被 shell 跑,含空格的路径在那里会被掰成两段。
    ///
    /// 路径含空格时优先用 <c>GetShortPathName</c> 拿 8.3 短路径,短路径没有空格,
    /// 不需要任何引号。拿不到短路径时才退回到加引号的长路径。
    /// </summary>
    internal static string ShellCommand(string executable, params string[] arguments)
    {
        // The short-path lookup only runs for paths with a space, and only on Windows. A short path
        // that still contains a space falls through to the quoting below.
        var program = executable.Contains(' ') && OperatingSystem.IsWindows() ? ShortPath(executable) ?? executable : executable;
        // For example, C:\My Tools\hook.exe with no short name available is wrapped in double
        // quotes and followed by the arguments, joined by single spaces. The arguments themselves
        // are never quoted.
        if (program.Contains(' '))
            program = '"' + program + '"';
        return program + ' ' + string.Join(' ', arguments);
    }

    private static string? ShortPath(string path)
    {
        var sb = new StringBuilder(1024);
        var n = GetShortPathName(path, sb, sb.Capacity);
        // A return of 1024 or more means the buffer was too small, and 0 means failure; both fall
        // back to the long path.
        return n is > 0 and < 1024 ? sb.ToString() : null; // 非 NTFS 卷、关了 8.3 的都会失败
    }

    /// <summary>
    /// 身份有两档,两档都认:
    /// 执行形式里 <c>--island</c> 是 <c>args</c> 里单独的一项;
    /// shell 形式里它只是 <c>command</c> 字符串的一段,用子串比较。
    /// </summary>
    private static bool IsOurs(JsonNode? handler)
    {
        // The substring test means any command containing the flag text is treated as the
        // island's.
        if (handler is not JsonObject obj) return false;
        if (obj["args"] is JsonArray explicitArgs &&
            explicitArgs.Any(a => a is JsonValue v && v.TryGetValue(out string? s) && s == HookProtocol.IslandFlag))
            return true;
        return obj["command"] is JsonValue v2 && v2.TryGetValue(out string? command)
               && command.Contains(HookProtocol.IslandFlag, StringComparison.Ordinal);
    }

    /// <summary>遍历所有属于自己的条目。</summary>
    private static IEnumerable<(string Event, JsonObject Handler)> OurHandlers(JsonObject? root)
    {
        // The handlers are yielded lazily. Event values that are not arrays, and groups that are
        // not objects, are skipped.
        if (root?["hooks"] is not JsonObject hooks) yield break;
        foreach (var (eventName, groups) in hooks)
        {
            if (groups is not JsonArray groupList) continue;
            foreach (var group in groupList.OfType<JsonObject>())
            {
                if (group["hooks"] is not JsonArray handlers) continue;
                foreach (var handler in handlers.Where(IsOurs))
                    yield return (eventName, handler!.AsObject());
            }
        }
    }

    /// <summary>只动自己挂着的条目 —— 用户原有的 hook 一概不碰。</summary>
    private static void RemoveOurs(JsonObject root)
    {
        if (root["hooks"] is not JsonObject hooks) return;
        // Keys, groups and handlers are copied to lists before the loops because the collections
        // are modified while they are walked.
        foreach (var eventName in hooks.Select(p => p.Key).ToList())
        {
            if (hooks[eventName] is not JsonArray groups) continue;
            foreach (var group in groups.OfType<JsonObject>().ToList())
            {
                if (group["hooks"] is not JsonArray handlers) continue;
                var removed = false;
                foreach (var ours in handlers.Where(IsOurs).ToList()) { handlers.Remove(ours); removed = true; }
                // 删了自己的 handler 后空了才整组移除;原本就空的组是用户的,不碰。
                if (removed && handlers.Count == 0) groups.Remove(group);
            }
            // Once its group array is empty the event key is dropped, and the hooks key goes once
            // no event remains.
            if (groups.Count == 0) hooks.Remove(eventName);
        }
        if (hooks.Count == 0) root.Remove("hooks");
    }

    // ---- 读写 ----

    private JsonObject? Load()
    {
        if (!File.Exists(_target.SettingsPath)) return null;
        var text = File.ReadAllText(_target.SettingsPath);
        // A whitespace-only file is read as an empty object rather than a parse error.
        if (string.IsNullOrWhiteSpace(text)) return new JsonObject();
        try
        {
            // Comments are skipped here, so Save writes the file back without them. Valid JSON
            // that is an array or a scalar raises SettingsNotObject.
            return JsonNode.Parse(text,
                       documentOptions: new JsonDocumentOptions
                       {
                           CommentHandling = JsonCommentHandling.Skip,
                           AllowTrailingCommas = true,
                       })
                   as JsonObject
                   ?? throw new HookInstallException(HookInstallMessages.SettingsNotObject);
        }
        catch (JsonException ex)
        {
            throw new HookInstallException(HookInstallMessages.SettingsUnreadable, ex);
        }
    }

    private void Save(JsonObject root)
    {
        var path = _target.SettingsPath;
        // Lets Install work before the agent has created its settings folder.
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);

        if (File.Exists(path))
        {
            // 时间戳里带上毫秒,免得同一秒里的两份备份互相覆盖。
            var stamp = _time.GetUtcNow().ToString("yyyyMMddTHHmmssfff", System.Globalization.CultureInfo.InvariantCulture);
            // The stamp is 8 date digits, T, and 9 time digits including milliseconds. An existing
            // backup with the same name is overwritten.
            File.Copy(path, $"{path}.island-bak-{stamp}", true);
        }

        // 先写完临时文件再替换。
        var tmp = path + ".island-new";
        File.WriteAllText(tmp, root.ToJsonString(WriteOptions) + Environment.NewLine);
        // If writing the temporary file fails, the original file is left as it was.
        File.Move(tmp, path, true);
    }

    private static readonly JsonSerializerOptions WriteOptions = new()
    {
        WriteIndented = true,
    };
}
