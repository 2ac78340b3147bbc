namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Messages of <see cref="HookInstallException"/>; the App shows its own text and only logs these.
/// </summary>
internal static class HookInstallMessages
{
    public const string SettingsNotObject = "The agent's settings file is not a JSON object.";
    public const string SettingsUnreadable = "The agent's settings file could not be read as JSON.";
}
