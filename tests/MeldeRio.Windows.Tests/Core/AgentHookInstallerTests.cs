using System.Text.Json.Nodes;
using MeldeRio.Windows.Core.Island;
using Strings;

namespace MeldeRio.Windows.Tests.Core;

/// <summary>Points CLAUDE_CONFIG_DIR and CODEX_HOME at a temporary home; only these tests read them.</summary>
public class AgentHookInstallerTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own temp home.
    /// </summary>
    readonly string _home = Directory.CreateTempSubdirectory("agents").FullName;

    public AgentHookInstallerTests()
    {
        Environment.SetEnvironmentVariable("CLAUDE_CONFIG_DIR", Path.Combine(_home, ".claude"));
        Environment.SetEnvironmentVariable("CODEX_HOME", Path.Combine(_home, ".codex"));
    }

    /// <summary>
    /// Cleared so later tests see no leftover paths.
    /// </summary>
    public void Dispose()
    {
        Environment.SetEnvironmentVariable("CLAUDE_CONFIG_DIR", null);
        Environment.SetEnvironmentVariable("CODEX_HOME", null);
    }

    [Fact]
    public void Claude_InstallRepairRemove_KeepsTheUsersOwnSettings()
    {
        var settings = Path.Combine(_home, ".claude", "settings.json");
        Directory.CreateDirectory(Path.GetDirectoryName(settings)!);
        // The user's model and own Stop hook must survive install and uninstall.
        File.WriteAllText(settings, """{"model":"opus","hooks":{"Stop":[{"hooks":[{"type":"command","command":"notify"}]}]}}""");
        var installer = new AgentHookInstaller(HookTarget.Claude(), "/opt/island/hook", TimeProvider.System);

        installer.Install();
        Assert.Equal(HookInstallState.Installed, installer.GetState());
        // Installing first backs up the existing settings, exactly one backup.
        Assert.Single(Directory.GetFiles(Path.GetDirectoryName(settings)!, "settings.json.island-bak-*"));

        // A different hook path makes the installed hook read as Outdated; installing again
        // replaces it.
        var moved = new AgentHookInstaller(HookTarget.Claude(), "/opt/island2/hook", TimeProvider.System);
        Assert.Equal(HookInstallState.Outdated, moved.GetState());
        moved.Install();
        Assert.Equal(HookInstallState.Installed, moved.GetState());

        moved.Uninstall();
        Assert.Equal(HookInstallState.NotInstalled, moved.GetState());
        var root = JsonNode.Parse(File.ReadAllText(settings))!;
        Assert.Equal("opus", (string?)root["model"]);
        Assert.Equal("notify", (string?)root["hooks"]!["Stop"]![0]!["hooks"]![0]!["command"]);
        // Only the user's Stop entry remains under hooks.
        Assert.Single(root["hooks"]!.AsObject());
    }

    [Fact]
    public void Codex_ShellCommandNamesTheAgentTheWayTheHookProgramReadsIt()
    {
        // A path with a space, so the command must quote it.
        var installer = new AgentHookInstaller(HookTarget.Codex(), "/opt/my island/hook", TimeProvider.System);

        installer.Install();

        var hooks = JsonNode.Parse(File.ReadAllText(Path.Combine(_home, ".codex", "hooks.json")))!["hooks"]!;
        var command = (string)hooks["PermissionRequest"]![0]!["hooks"]![0]!["command"]!;
        // The quoted path, then the marker argument, then the agent flag followed by codex.
        Assert.Equal($"\"/opt/my island/hook\" {IslandProtocol.HookMarkerArgument} {StringTable.AgentFlag()} codex", command);
        Assert.Equal(HookInstallState.Installed, installer.GetState());
        installer.Uninstall();
        Assert.Equal(HookInstallState.NotInstalled, installer.GetState());
    }

    [Fact]
    public void UnreadableSettings_AreReportedAndLeftAlone()
    {
        var settings = Path.Combine(_home, "broken.json");
        File.WriteAllText(settings, "{ not json");
        var installer = new AgentHookInstaller(HookTarget.Claude(settings), "/opt/island/hook", TimeProvider.System);

        // Settings that do not parse are reported; installing throws and leaves the file as it
        // was.
        Assert.Equal(HookInstallState.SettingsUnreadable, installer.GetState());
        Assert.Throws<HookInstallException>(installer.Install);
        Assert.Equal("{ not json", File.ReadAllText(settings));
    }
}
