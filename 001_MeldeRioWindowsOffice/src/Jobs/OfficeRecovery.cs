using System.Diagnostics;
using System.IO;

namespace MeldeRio.Windows.Office.Jobs;

/// <summary>
/// Cleans up after a run that ended without tidying: engine processes it left running, and work
/// folders and staged save files it left on disk.
/// </summary>
public static class OfficeRecovery
{
    private const string FileName = "office-processes.json";

    /// <summary>Null until <see cref="CleanupAsync"/> has set recovery up.</summary>
    public static ProcessRegistry? Processes { get; private set; }

    public static void Track(Process process) => Processes?.Track(process, null);

    /// <summary>A LibreOffice process together with the profile folder it works in.</summary>
    public static void Track(Process process, string profile) => Processes?.Track(process, profile);

    /// <summary>True while the process with this pid is the one that started at that time.</summary>
    public static bool OwnerAlive(int pid, long startedUtcTicks)
    {
        try
        {
            using var process = Process.GetProcessById(pid);
            // The start time is read back to the same value only within the clock's resolution.
            return !process.HasExited && Math.Abs(process.StartTime.ToUniversalTime().Ticks - startedUtcTicks) < TimeSpan.TicksPerSecond;
        }
        catch (ArgumentException) { return false; }
        catch (InvalidOperationException) { return false; }
        catch (System.ComponentModel.Win32Exception) { return false; }
    }

    /// <summary>
    /// Ends the engine processes the previous run recorded and still running, removes abandoned
    /// work folders, then records this run's processes under <paramref name="dataFolder"/>.
    /// </summary>
    public static Task CleanupAsync(string dataFolder) => Task.Run(() =>
    {
        Directory.CreateDirectory(dataFolder);
        var file = Path.Combine(dataFolder, FileName);
        foreach (var entry in ProcessRegistry.Read(file))
        {
            if (!OwnerAlive(entry.Pid, entry.Started)) continue;
            try
            {
                using var process = Process.GetProcessById(entry.Pid);
                process.Kill(entireProcessTree: true);
                process.WaitForExit(5000);
                OfficeTelemetry.Kill(entry.Profile is null ? "msoffice" : "libreoffice");
            }
            catch (Exception error) when (error is ArgumentException or InvalidOperationException or System.ComponentModel.Win32Exception) { }
        }
        OfficeTemp.CleanupBefore(DateTime.UtcNow);
        // The old list is done with; this run's registry starts empty.
        File.Delete(file);
        Processes = new ProcessRegistry(file);
    });
}
