/*
 * Defines the exception for a failed hook installation and a record describing each agent's hook
 * setup: where its settings file lives, which events are registered, and whether the exec form is
 * used. Each event carries a timeout and an async flag. The two factory methods build fixed
 * targets for Claude and Codex. When no path is passed, the folder comes from an environment
 * variable, or from a dot-folder under the user profile if the variable is unset.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// hook のインストールに失敗したことを表す。
/// </summary>
public sealed class HookInstallException : Exception
{
    public HookInstallException(string message, Exception? inner = null) : base(message, inner)
    {
    }
}

/// <summary>
/// エージェントごとの hook 設定（設定ファイルの配置パス・登録するイベント・実行形式）。
/// </summary>
public sealed record HookTarget(
    string Agent,
    string SettingsPath,
    IReadOnlyList<(string Name, int Timeout, bool Async)> Events,
    bool ExecForm)
{
    /// <summary>Claude Code 用のフック設定を返す（配置パスを省略した場合は固定ディレクトリを使う）。</summary>
    public static HookTarget Claude(string? settingsPath = null) => new(
        "claude",
        settingsPath ?? Path.Combine(ConfigDir("CLAUDE_CONFIG_DIR", ".claude"), "settings.json"),
        [
            ("PreToolUse", 5, false),
            ("PostToolUse", 5, false),
            ("PermissionRequest", 600, false),
            ("Notification", 5, true),
            ("SessionEnd", 5, true),
            ("SubagentStop", 5, false),
            ("Stop", 5, false),
            ("UserPromptSubmit", 2, false),
        ],
        true);

    /// <summary>Codex 用のフック設定を返す（配置パスを省略した場合は固定ディレクトリを使う）。</summary>
    public static HookTarget Codex(string? hooksPath = null) => new(
        "codex",
        hooksPath ?? Path.Combine(ConfigDir("CODEX_HOME", ".codex"), "hooks.json"),
        [
            ("PreToolUse", 5, false),
            ("PostToolUse", 5, false),
            ("PermissionRequest", 600, false),
            ("Stop", 5, false),
            ("SessionStart", 2, false),
            ("UserPromptSubmit", 2, false),
        ],
        false);

    /// <summary>
    /// Returns the variable's value unchanged when it has any non-whitespace text. Otherwise it
    /// falls back to the profile folder. For example, with CODEX_HOME unset, Codex resolves to the
    /// .codex folder under the user profile, and hooks.json goes inside it.
    /// </summary>
    private static string ConfigDir(string variable, string folder)
    {
        string? value = Environment.GetEnvironmentVariable(variable);
        return !string.IsNullOrWhiteSpace(value)
            ? value!
            : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), folder);
    }
}
