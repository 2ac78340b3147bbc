/*
 * Runs a LibreOffice command line as a hidden child process inside a Windows job object, so the
 * launcher and every process it spawns can be watched and killed as one group. RunAsync builds the
 * command line with Quote and starts the process suspended. It assigns the process to the job,
 * resumes it, and then polls ActiveProcesses until the job is empty. While it polls, ProcessIds
 * lists the job's members so that soffice.bin children can be handed to OfficeRecovery together
 * with the profile directory. On every exit path the job and launcher are terminated and the
 * tracked children are released.
 */
using MeldeRio.Windows.Office.Jobs;
using Microsoft.Win32.SafeHandles;
using System.Text;
namespace MeldeRio.Windows.Office.Engines;
internal static class LibreOfficeProcess
{
    /// <summary>
    /// Mirrors the native JOBOBJECT_BASIC_LIMIT_INFORMATION layout. Field order and widths must
    /// stay as they are, because the struct reaches the kernel inside ExtendedLimits by reference.
    /// </summary>
    private struct BasicLimits
    {
        internal long ProcessTime;
        internal long JobTime;
        internal uint LimitFlags;
        internal nuint MinimumWorkingSet;
        internal nuint MaximumWorkingSet;
        internal uint ActiveProcessLimit;
        internal nuint Affinity;
        internal uint PriorityClass;
        internal uint SchedulingClass;
    }

    /// <summary>
    /// Mirrors JOBOBJECT_EXTENDED_LIMIT_INFORMATION, with the embedded IO_COUNTERS block written
    /// out as the six ulong fields. Only Basic.LimitFlags is set here.
    /// </summary>
    private struct ExtendedLimits
    {
        internal BasicLimits Basic;
        internal ulong ReadOperations;
        internal ulong WriteOperations;
        internal ulong OtherOperations;
        internal ulong ReadBytes;
        internal ulong WriteBytes;
        internal ulong OtherBytes;
        internal nuint ProcessMemoryLimit;
        internal nuint JobMemoryLimit;
        internal nuint PeakProcessMemory;
        internal nuint PeakJobMemory;
    }

    /// <summary>
    /// Mirrors JOBOBJECT_BASIC_ACCOUNTING_INFORMATION, of which only ActiveProcesses is read.
    /// </summary>
    private struct BasicAccountingInfo
    {
        internal long UserTime;
        internal long KernelTime;
        internal long PeriodUserTime;
        internal long PeriodKernelTime;
        internal uint PageFaults;
        internal uint TotalProcesses;
        internal uint ActiveProcesses;
        internal uint TerminatedProcesses;
    }

    /// <summary>
    /// Mirrors STARTUPINFOW. Unicode marshalling passes the string fields as wide-character
    /// pointers, and Size must hold the marshalled size before CreateProcess is called.
    /// </summary>
    [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private struct StartupInfo
    {
        internal int Size;
        internal string? Reserved;
        internal string? Desktop;
        internal string? Title;
        internal uint X;
        internal uint Y;
        internal uint XSize;
        internal uint YSize;
        internal uint XChars;
        internal uint YChars;
        internal uint FillAttribute;
        internal uint Flags;
        internal ushort ShowWindow;
        internal ushort ReservedSize;
        internal nint ReservedBytes;
        internal nint Input;
        internal nint Output;
        internal nint Error;
    }

    /// <summary>
    /// Receives raw process and thread handles, which RunAsync wraps in SafeFileHandle so they are
    /// closed when the method exits.
    /// </summary>
    private struct ProcessInformation
    {
        internal nint Process;
        internal nint Thread;
        internal uint ProcessId;
        internal uint ThreadId;
    }

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern SafeFileHandle CreateJobObject(nint attributes, string? name);

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool SetInformationJobObject(SafeFileHandle job, int kind, ref ExtendedLimits information, int size);

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool QueryInformationJobObject(SafeFileHandle job, int kind, out BasicAccountingInfo information, int size, nint returned);

    /// <summary>
    /// This untyped overload serves ProcessIds, whose result is a variable-length list read from an
    /// unmanaged buffer.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool QueryInformationJobObject(SafeFileHandle job, int kind, nint information, int size, nint returned);

    /// <summary>
    /// The command is a StringBuilder because CreateProcessW may modify the command-line buffer in
    /// place.
    /// </summary>
    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true, CharSet = System.Runtime.InteropServices.CharSet.Unicode)]
    private static extern bool CreateProcess(string? application, StringBuilder command, nint processAttributes, nint threadAttributes, bool inheritHandles, uint flags, nint environment, string? directory, ref StartupInfo startup, out ProcessInformation information);

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool AssignProcessToJobObject(SafeFileHandle job, SafeFileHandle process);

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern uint ResumeThread(SafeFileHandle thread);

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool TerminateJobObject(SafeFileHandle job, uint exitCode);

    [System.Runtime.InteropServices.DllImport("kernel32.dll", SetLastError = true)]
    private static extern bool TerminateProcess(SafeFileHandle process, uint exitCode);

    [System.Runtime.InteropServices.DllImport("kernel32.dll")]
    private static extern uint WaitForSingleObject(SafeFileHandle handle, uint milliseconds);

    internal static async Task RunAsync(System.Diagnostics.ProcessStartInfo start, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        // The profile argument supplies the directory handed to OfficeRecovery. Without it, no
        // child tracking takes place.
        var profileArgument = start.ArgumentList.FirstOrDefault(arg => arg.StartsWith("-env:UserInstallation=", StringComparison.Ordinal));
        var profile = profileArgument is null ? null : new Uri(profileArgument["-env:UserInstallation=".Length..]).LocalPath;
        using var job = CreateJobObject(nint.Zero, null);
        if (job.IsInvalid) throw new System.ComponentModel.Win32Exception();
        // 0x2000 is JOB_OBJECT_LIMIT_KILL_ON_JOB_CLOSE, so disposing job at the end of the method
        // kills any member still alive. Info class 9 is JobObjectExtendedLimitInformation.
        var extended = new ExtendedLimits { Basic = new() { LimitFlags = 0x2000 } };
        if (!SetInformationJobObject(job, 9, ref extended, System.Runtime.InteropServices.Marshal.SizeOf<ExtendedLimits>())) throw new System.ComponentModel.Win32Exception();
        // Flag 0x1 is STARTF_USESHOWWINDOW, which makes ShowWindow 0 (SW_HIDE) take effect.
        var startup = new StartupInfo { Size = System.Runtime.InteropServices.Marshal.SizeOf<StartupInfo>(), Flags = 0x1, ShowWindow = 0 };
        // The program path is also quoted as the first token, since the child parses argv[0] from
        // this command line.
        var command = new StringBuilder(Quote(start.FileName));
        foreach (var arg in start.ArgumentList) command.Append(' ').Append(Quote(arg));
        // 0x4 is CREATE_SUSPENDED and 0x08000000 is CREATE_NO_WINDOW. Starting suspended puts the
        // process in the job before it can run and spawn children, so no descendant starts outside
        // the group.
        if (!CreateProcess(start.FileName, command, nint.Zero, nint.Zero, false, 0x4 | 0x08000000, nint.Zero, null, ref startup, out var info))
            throw new System.ComponentModel.Win32Exception();
        // Wrapping the handles straight after creation means they are closed even when a later
        // step throws.
        using var process = new SafeFileHandle(info.Process, true);
        using var thread = new SafeFileHandle(info.Thread, true);
        // Holds the soffice.bin processes already passed to OfficeRecovery, keyed by id. Each is
        // tracked only once and disposed in the finally block.
        var tracked = new Dictionary<int, System.Diagnostics.Process>();
        try
        {
            if (!AssignProcessToJobObject(job, process)) throw new System.ComponentModel.Win32Exception();
            // ResumeThread returns uint.MaxValue on failure; any other value is the previous
            // suspend count.
            if (ResumeThread(thread) == uint.MaxValue) throw new System.ComponentModel.Win32Exception();
            // The run ends only when the job has no live member, which also waits for children
            // that outlive the launcher.
            while (ActiveProcesses(job) != 0)
            {
                if (OfficeRecovery.Processes is not null && profile is not null)
                foreach (var id in ProcessIds(job))
                {
                    if (tracked.ContainsKey(id)) continue;
                    System.Diagnostics.Process? child = null;
                    // Processes that vanish between listing and inspection throw ArgumentException
                    // or InvalidOperationException and are skipped silently. Win32, I/O and access
                    // errors are reported to telemetry. None of these ends the loop.
                    try
                    {
                        child = System.Diagnostics.Process.GetProcessById(id);
                        // Reading Handle forces the process handle open before the module check,
                        // so any failure lands in the catch clauses.
                        _ = child.Handle;
                        // Processes that are not soffice.bin are disposed and left out of tracked,
                        // so they are inspected again on every poll.
                        if (string.Equals(Path.GetFileName(child.MainModule?.FileName), "soffice.bin", StringComparison.OrdinalIgnoreCase))
                        {
                            OfficeRecovery.Track(child, profile);
                            tracked.Add(id, child);
                            // Setting child to null keeps the finally block from disposing an
                            // object that tracked now owns.
                            child = null;
                        }
                    }
                    catch (ArgumentException) { }
                    catch (InvalidOperationException) { }
                    catch (Exception error) when (error is System.ComponentModel.Win32Exception or IOException or UnauthorizedAccessException)
                    {
                        OfficeTelemetry.Failure("libreoffice", OfficeErrors.Classify(error));
                    }
                    finally { child?.Dispose(); }
                }
                // The job is polled every 25 ms. Cancelling the token ends the wait with an
                // exception that goes straight to cleanup.
                await Task.Delay(25, token).ConfigureAwait(false);
            }
            // Raises cancellation even if the job emptied in the same interval in which the token
            // was cancelled.
            token.ThrowIfCancellationRequested();
        }
        finally
        {
            // Members still active, or a launcher still running (0x102 is WAIT_TIMEOUT for a zero
            // wait), mean the run was cut short, and this is recorded as a kill. A failing query
            // is counted the same way.
            try { if (ActiveProcesses(job) != 0 || WaitForSingleObject(process, 0) == 0x102) OfficeTelemetry.Kill("libreoffice"); }
            catch (System.ComponentModel.Win32Exception) { OfficeTelemetry.Kill("libreoffice"); }
            // The job and the launcher are both terminated with exit code 1, and a finished run
            // leaves these calls nothing to stop. The process wait and the job poll that follow
            // are each bounded by 5 s.
            TerminateJobObject(job, 1);
            TerminateProcess(process, 1);
            WaitForSingleObject(process, 5000);
            var watch = System.Diagnostics.Stopwatch.StartNew();
            while (ActiveProcesses(job) != 0 && watch.Elapsed < TimeSpan.FromSeconds(5)) await Task.Delay(10).ConfigureAwait(false);
            // Only children that have exited are forgotten by OfficeRecovery; one still running
            // after the waits stays registered there. Every Process object is disposed either way.
            foreach (var child in tracked.Values) { if (child.HasExited) OfficeRecovery.Processes?.Forget(child); child.Dispose(); }
        }
    }

    /// <summary>
    /// Info class 1 is JobObjectBasicAccountingInformation. ActiveProcesses counts members that
    /// have not yet exited.
    /// </summary>
    private static uint ActiveProcesses(SafeFileHandle job)
    {
        if (!QueryInformationJobObject(job, 1, out var accounting, System.Runtime.InteropServices.Marshal.SizeOf<BasicAccountingInfo>(), nint.Zero)) throw new System.ComponentModel.Win32Exception();
        return accounting.ActiveProcesses;
    }

    /// <summary>
    /// Info class 3 is JobObjectBasicProcessIdList: two 32-bit counts followed by pointer-sized
    /// ids, read from a fixed 4096-byte buffer.
    /// </summary>
    private static int[] ProcessIds(SafeFileHandle job)
    {
        var buffer = System.Runtime.InteropServices.Marshal.AllocHGlobal(4096);
        try
        {
            if (!QueryInformationJobObject(job, 3, buffer, 4096, nint.Zero)) throw new System.ComponentModel.Win32Exception();
            // Offset 4 holds the number of ids actually written into the list. Ids start at offset
            // 8, so on 64-bit the second id is read at 8 + 1 × 8 = 16.
            var count = System.Runtime.InteropServices.Marshal.ReadInt32(buffer, 4);
            return Enumerable.Range(0, count).Select(i => checked((int)System.Runtime.InteropServices.Marshal.ReadIntPtr(buffer, 8 + i * nint.Size))).ToArray();
        }
        finally { System.Runtime.InteropServices.Marshal.FreeHGlobal(buffer); }
    }

    /// <summary>
    /// Quotes one argument by the Windows command-line rules: backslashes are literal, except
    /// directly before a quote or the closing quote, where they must be doubled. An empty value
    /// becomes "".
    /// </summary>
    internal static string Quote(string value)
    {
        var builder = new StringBuilder("\"");
        var slashes = 0;
        foreach (var current in value)
        {
            // Backslashes are counted rather than copied, because how many to emit depends on the
            // character that follows them.
            if (current == '\\') { slashes++; continue; }
            // Before a quote the run is doubled and one more backslash escapes the quote itself,
            // so a\"b becomes a\\\"b. Before any other character the run is copied unchanged.
            builder.Append('\\', current == '"' ? slashes * 2 + 1 : slashes).Append(current);
            slashes = 0;
        }
        // Trailing backslashes are doubled so they do not escape the closing quote: C:\dir\
        // becomes "C:\dir\\".
        return builder.Append('\\', slashes * 2).Append('"').ToString();
    }
}
