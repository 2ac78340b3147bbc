using System;
using Microsoft.Win32;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>Reads and writes MeldeRio's per-user autostart registration under HKCU.</summary>
internal sealed class AutostartManager
{
    public const string BackgroundArgument = "--background";
    private const string RunKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
    private const string StartupApprovedKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Explorer\StartupApproved\Run";
    private const string DefaultValueName = "MeldeRio Windows Companion";
    private const byte StartupApprovedDisabledFlag = 0x01;

    private readonly RegistryKey _root;
    private readonly string _runKeyPath;
    private readonly string _startupApprovedKeyPath;
    private readonly string _valueName;
    private readonly string _executablePath;

    public AutostartManager(RegistryKey root, string runKeyPath, string startupApprovedKeyPath, string valueName, string executablePath)
    {
        _root = root;
        _runKeyPath = runKeyPath;
        _startupApprovedKeyPath = startupApprovedKeyPath;
        _valueName = valueName;
        _executablePath = executablePath;
    }

    public static AutostartManager ForCurrentUser() => new(
        Registry.CurrentUser,
        RunKeyPath,
        StartupApprovedKeyPath,
        DefaultValueName,
        Environment.ProcessPath ?? throw new InvalidOperationException("Environment.ProcessPath is unavailable for autostart registration."));

    /// <summary>
    /// The path is quoted so a path with spaces stays one argument; the background flag follows it.
    /// </summary>
    private string Command => $"\"{_executablePath}\" {BackgroundArgument}";

    public bool IsEnabled()
    {
        using var runKey = _root.OpenSubKey(_runKeyPath);
        // No Run value, or a value that is not a string, means autostart is off, whatever the
        // approval entry says.
        if (runKey?.GetValue(_valueName) is not string)
        {
            return false;
        }

        using var approvedKey = _root.OpenSubKey(_startupApprovedKeyPath);
        if (approvedKey?.GetValue(_valueName) is byte[] approvedBytes && approvedBytes.Length > 0)
        {
            // Only the low bit of the first byte is read: set means the startup entry is turned
            // off.
            return (approvedBytes[0] & StartupApprovedDisabledFlag) == 0;
        }

        // With no approval value, a Run entry counts as enabled.
        return true; // No explicit approval value; the Run entry drives the startup behavior.
    }

    public void SetEnabled(bool enabled)
    {
        using (var runKey = _root.CreateSubKey(_runKeyPath))
        {
            if (enabled)
            {
                runKey.SetValue(_valueName, Command);
            }
            else
            {
                runKey.DeleteValue(_valueName, throwOnMissingValue: false);
            }
        }

        // The approval value is deleted on enable and disable alike, so a disable made elsewhere
        // does not keep blocking a fresh enable.
        using var approvedKey = _root.OpenSubKey(_startupApprovedKeyPath, writable: true);
        approvedKey?.DeleteValue(_valueName, throwOnMissingValue: false);
    }

    /// <summary>
    /// On the first run after install, registers autostart (defaults on) and returns true. On later runs
    /// it leaves the on/off choice to the registry, but an existing Run value that differs from this
    /// build's command is rewritten to it, so a stale path or a lost argument does not linger.
    /// </summary>
    public bool ApplyDefaultOnFirstRun(bool firstRun)
    {
        if (firstRun)
        {
            SetEnabled(true);
            return true;
        }

        using var runKey = _root.OpenSubKey(_runKeyPath, writable: true);
        // Only an existing value that differs is rewritten; an absent one is not recreated, so the
        // user's off choice stands.
        if (runKey?.GetValue(_valueName) is string command && command != Command)
        {
            runKey.SetValue(_valueName, Command); // re-endorse the recognisable command without toggling
        }
        return false;
    }
}
