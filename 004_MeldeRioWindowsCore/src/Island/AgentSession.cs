namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// 一条 agent 会话。id 是 agent 自己发的那个。
/// </summary>
/// <param name="HostWindow">宿主终端的窗口句柄。</param>
/// <param name="HostProcess">宿主进程。</param>
public sealed record AgentSession(
    string Id,
    string Agent,
    string? ProjectName,
    string? Entrypoint,
    long HostWindow,
    string? HostProcess,
    AgentSessionState State,
    DateTimeOffset UpdatedAt);

/// <summary>
/// 一次待处理的权限请求。
/// </summary>
/// <param name="ToolInput">工具调用输入的 JSON 文本,可能被截断。</param>
/// <param name="HostWindow">宿主终端的窗口句柄。</param>
public sealed record PendingPermission(
    string RequestId,
    string SessionId,
    string? ProjectName,
    string? ToolName,
    string? ToolInput,
    bool ToolInputTruncated,
    long HostWindow,
    DateTimeOffset ReceivedAt);
