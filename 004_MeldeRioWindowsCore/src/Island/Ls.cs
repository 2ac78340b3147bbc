namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Messages of <see cref="HookInstallException"/>; the App shows its own text and only logs these.
/// </summary>
internal static class Ls
{
    public const string HTNotObject = "The agent's settings file is not a JSON object.";
    public const string HTUnreadable = "The agent's settings file could not be read as JSON.";
}
