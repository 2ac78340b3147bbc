using System.Diagnostics;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Island;
using Strings;

namespace MeldeRio.Windows.Tests.Hook;

/// <summary>
/// Runs the built hook program. Its island pipe is a socket under TMPDIR off Windows, so each test
/// gives the program its own TMPDIR and the server listens on that same socket path.
/// </summary>
public class HookProgramTests
{
    const string PermissionJson = """
        {"hook_event_name":"PermissionRequest","session_id":"s1","cwd":"/work/app","tool_name":"Bash","tool_input":{"command":"ls"}}
        """;

    [Fact]
    public async Task PermissionRequest_PrintsTheIslandsDecision()
    {
        var tmp = Directory.CreateTempSubdirectory("hk").FullName;
        var tracker = new AgentSessionTracker(TimeProvider.System);
        // Allows the request as soon as it is the only one pending.
        tracker.Changed += snapshot =>
        {
            if (snapshot.Pending is [var request]) tracker.Resolve(request.RequestId, PermissionDecision.Allow);
        };
        // Off Windows, .NET maps a pipe name to a CoreFxPipe_ socket under TMPDIR, so the server
        // listens on the path the program will derive from that TMPDIR.
        await using var server = new IslandPipeServer(Path.Combine(tmp, "CoreFxPipe_" + IslandProtocol.PipeName()), tracker, NullCompanionLog.Instance);
        server.Start();

        var (code, output) = await RunHookAsync(tmp, PermissionJson, StringTable.AgentFlag(), AgentIds.Claude);

        Assert.Equal(0, code);
        Assert.Equal(AgentHookPayload.DecisionOutput(PermissionDecision.Allow), output);
    }

    [Theory]
    [InlineData(PermissionJson)]
    [InlineData("")]
    [InlineData("not json")]
    public async Task NoServerOrBadInput_PrintsNothingAndExitsZero(string stdin)
    {
        // Nothing listens under this fresh TMPDIR, so the program finds no server.
        var tmp = Directory.CreateTempSubdirectory("hk").FullName;

        var (code, output) = await RunHookAsync(tmp, stdin, StringTable.AgentFlag(), AgentIds.Codex);

        Assert.Equal(0, code);
        Assert.Equal("", output);
    }

    static async Task<(int Code, string Output)> RunHookAsync(string tmp, string stdin, params string[] args)
    {
        // DOTNET_HOST_PATH points at the host running the tests; otherwise "dotnet" is looked up
        // on PATH.
        var start = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        start.ArgumentList.Add(typeof(StringTable).Assembly.Location);
        foreach (var arg in args) start.ArgumentList.Add(arg);
        start.Environment["TMPDIR"] = tmp;
        using var process = Process.Start(start)!;
        await process.StandardInput.WriteAsync(stdin);
        // Closing stdin lets the program see the end of its input.
        process.StandardInput.Close();
        // Reading stdout starts before stderr is drained and before the wait, so neither pipe can
        // fill up and stall the child.
        var output = process.StandardOutput.ReadToEndAsync();
        await process.StandardError.ReadToEndAsync();
        await process.WaitForExitAsync().WaitAsync(TimeSpan.FromSeconds(60));
        return (process.ExitCode, await output);
    }
}
