/*
 * Reports whether hooks are absent, installed or outdated, or whether the settings could not be
 * read.
 */
namespace MeldeRio.Windows.Core.Island;

public enum HookInstallState
{
    NotInstalled,
    Installed,
    Outdated,
    SettingsUnreadable,
}
