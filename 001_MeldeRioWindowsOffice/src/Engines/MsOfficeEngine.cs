/*
 * Runs Office automation on a single background STA thread. Public calls make paths absolute,
 * build a Work item and add it to a blocking queue, and Run takes items one at a time to convert
 * or merge, with a timeout timer and a dialog-polling timer for each item. Applications are cached
 * per family in _apps and reused across jobs; those found exited, abandoned after a kill, or idle
 * for 60 seconds are closed. Work is touched by the STA thread, timer callbacks and cancellation
 * callbacks, so its state changes happen under its own lock. Tasks returned to callers finish only
 * after both the job's outcome and Run's cleanup.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Word;

namespace MeldeRio.Windows.Office.Engines;

/// <summary>
/// Converts documents through Microsoft Office automation and its PDF exporters.
/// One STA thread owns every automation object.
/// </summary>
public sealed partial class MsOfficeEngine : IConversionEngine, IDisposable
{
    /// <summary>
    /// Supplied for every open and write password parameter, and as the write password when a
    /// delimited workbook's access is changed.
    /// </summary>
    const string DummyPassword = "Galmelin-9D28";

    /// <summary>
    /// Guards _disposed, _current, and adding to or disposing _queue between caller threads and the
    /// STA thread.
    /// </summary>
    readonly object _gate = new();
    readonly BlockingCollection<Work> _queue = [];
    readonly Thread _thread;
    /// <summary>
    /// Read and written only on the STA thread; holds at most one application per family.
    /// </summary>
    readonly Dictionary<OfficeFamily, Application> _apps = [];
    Work? _current;
    bool _disposed;
    /// <summary>
    /// _activate creates an automation object for a family and _processIds lists that family's
    /// running process IDs; the internal constructor lets both be replaced.
    /// </summary>
    readonly Func<OfficeFamily, string, object> _activate;
    readonly Func<OfficeFamily, HashSet<int>> _processIds;

    [DllImport("user32.dll")]
    static extern uint GetWindowThreadProcessId(nint hwnd, out uint processId);

    /// <summary>
    /// Checks the input and output pair, reserves the output, then converts. With Ooxml set, only
    /// the listed legacy formats or PDF are accepted, and PDF input is refused otherwise. Example:
    /// report.doc with Ooxml maps to Word and needs an output ending in .docx, while report.docx
    /// with Ooxml is rejected.
    /// </summary>
    void Convert(Work work)
    {
        string extension = Path.GetExtension(work.Input).ToLowerInvariant();
        OfficeFamily family = FamilyOf(work.Input) ?? throw new OfficeException(OfficeErrorKind.Unsupported, work.Input);
        bool legacy = extension is ".doc" or ".dot" or ".odt" or ".ppt" or ".rtf" or ".xls" or ".ods" or ".pps" or ".odp" or ".xlsb";
        bool import = extension == ".pdf";
        if (work.Ooxml && !legacy && !import || !work.Ooxml && import) throw new OfficeException(OfficeErrorKind.Unsupported, work.Input);

        string output = work.Ooxml
            ? family == OfficeFamily.Word ? ".docx" : family == OfficeFamily.Excel ? ".xlsx" : ".pptx"
            : ".pdf";
        if (!Path.GetExtension(work.Output).Equals(output, StringComparison.OrdinalIgnoreCase))
            throw new OfficeException(OfficeErrorKind.Unsupported, work.Output);

        // The output is reserved before the input is opened so a stopped job can delete it; the
        // input stream stays open with read-only sharing, so other writers can't change the file
        // during conversion.
        work.ReserveOutput();
        using FileStream input = new(work.Input, FileMode.Open, FileAccess.Read, FileShare.Read);
        OfficeInput.Validate(work.Input, family);
        work.ThrowIfStopped();

        Application app = GetApplication(family, work);
        bool csv = family == OfficeFamily.Excel && extension is ".csv" or ".tsv";
        string? folder = null;
        try
        {
            string converted = work.Input;
            char? separator = null;
            // CSV and TSV input is rewritten through OfficeInput.CopyAsUtf8 as a .txt copy, which
            // also yields the separator, and PowerPoint input is copied unchanged; Office opens
            // the copy, and the folder is deleted in the outer finally.
            if (csv || family == OfficeFamily.PowerPoint)
            {
                folder = Directory.CreateTempSubdirectory("Galmelin-office-input-").FullName;
                converted = Path.Combine(folder,
                    csv ? Path.GetFileNameWithoutExtension(converted) + ".txt" : Path.GetFileName(converted));
                if (csv) separator = OfficeInput.CopyAsUtf8(work.Input, converted);
                else File.Copy(work.Input, converted);
            }
            // For PDF import, the PdfReflow processes already running are recorded, so that if the
            // job is stopped or its application abandoned, only those started since are killed.
            HashSet<int>? reflowExporters = import ? PdfReflow.Running() : null;
            try
            {
                ConvertDocument(app, work, converted, separator);
            }
            finally
            {
                if (reflowExporters != null && (work.Stopped || app.Abandoned))
                    PdfReflow.KillStartedSince(reflowExporters);
            }
        }
        finally
        {
            if (folder != null) Directory.Delete(folder, true);
        }
    }

    /// <summary>
    /// PDF is routed to Word; every other extension goes through OfficeFormats, which may return
    /// null for unsupported types.
    /// </summary>
    static OfficeFamily? FamilyOf(string input) =>
        Path.GetExtension(input).Equals(".pdf", StringComparison.OrdinalIgnoreCase)
            ? OfficeFamily.Word : OfficeFormats.FamilyOf(Path.GetExtension(input));

    /// <summary>
    /// Sets macro security and alert suppression, then opens, exports and closes the document; on
    /// an application the engine doesn't own, the original settings are put back afterward. Excel's
    /// DisplayAlerts is read as a boolean and stored as 1 or 0.
    /// </summary>
    static void ConvertDocument(Application app, Work work, string input, char? delimiter)
    {
        dynamic instance = app.Instance;
        int originalSecurity = instance.AutomationSecurity;
        int originalAlerts = app.Family == OfficeFamily.Excel
            ? instance.DisplayAlerts ? 1 : 0 : instance.DisplayAlerts;
        try
        {
            instance.AutomationSecurity = 3;
            if (app.Family == OfficeFamily.Excel) instance.DisplayAlerts = false;
            else instance.DisplayAlerts = app.Family == OfficeFamily.PowerPoint ? 1 : 0;
            work.ThrowIfStopped();

            dynamic? document = null;
            try
            {
                document = OpenDocument(app, input, delimiter);
                work.ThrowIfStopped();
                // Only delimited text workbooks have a delimiter; their access is changed with the
                // fixed write password before export.
                if (delimiter != null) document.ChangeFileAccess(Mode: 3, WritePassword: DummyPassword, Notify: false);
                ExportDocument(app.Family, document, work);
            }
            finally
            {
                if (document != null)
                {
                    try
                    {
                        // PowerPoint's Close takes no save argument, so the two kinds of document
                        // are closed differently.
                        if (app.Family == OfficeFamily.PowerPoint) document.Close();
                        else document.Close(SaveChanges: false);
                    }
                    finally { Release(document); }
                }
            }
        }
        finally
        {
            if (!app.Owned)
            {
                try { instance.AutomationSecurity = originalSecurity; }
                finally { instance.DisplayAlerts = originalAlerts; }
            }
        }
    }

    /// <summary>
    /// Returns the opened document and releases the collection in every branch. Word opens
    /// read-only without repair or encoding dialogs, PowerPoint opens without a window, and Excel
    /// opens normally unless a delimiter is given.
    /// </summary>
    static dynamic OpenDocument(Application app, string input, char? delimiter = null)
    {
        dynamic instance = app.Instance;
        dynamic collection = app.Family switch
        {
            OfficeFamily.Word => instance.Documents,
            OfficeFamily.Excel => instance.Workbooks,
            _ => instance.Presentations,
        };
        try
        {
            if (app.Family == OfficeFamily.Word)
                return collection.OpenNoRepairDialog(
                    FileName: input,
                    ConfirmConversions: false,
                    ReadOnly: true,
                    AddToRecentFiles: false,
                    PasswordDocument: DummyPassword,
                    PasswordTemplate: DummyPassword,
                    Revert: false,
                    WritePasswordDocument: DummyPassword,
                    WritePasswordTemplate: DummyPassword,
                    Visible: false,
                    OpenAndRepair: false,
                    NoEncodingDialog: true);
            if (app.Family == OfficeFamily.PowerPoint)
                return collection.Open(FileName: input, ReadOnly: -1, Untitled: 0, WithWindow: 0);
            if (delimiter is not { } separator)
                return collection.Open(Filename: input, UpdateLinks: 0, ReadOnly: true, Password: DummyPassword,
                    WriteResPassword: DummyPassword, IgnoreReadOnlyRecommended: true, Notify: false, AddToMru: false);
            // Only the flag that matches the separator is set, and a '|' separator uses the Other
            // slot. Column types come from OfficeInput.TextFieldInfo. The workbook this leaves
            // active is returned.
            collection.OpenText(Filename: input, Origin: 65001, DataType: 1, TextQualifier: 1,
                ConsecutiveDelimiter: false, Tab: separator == '\t', Semicolon: separator == ';', Comma: separator == ',',
                Space: false, Other: separator == '|', OtherChar: "|", FieldInfo: OfficeInput.TextFieldInfo(input, separator));
            return instance.ActiveWorkbook;
        }
        finally { Release(collection); }
    }

    /// <summary>
    /// Chooses save-as for OOXML output and fixed-format export for PDF; Excel and PowerPoint PDF
    /// exports have their own helpers.
    /// </summary>
    static void ExportDocument(OfficeFamily family, dynamic document, Work work)
    {
        switch (family)
        {
            case OfficeFamily.Word when work.Ooxml:
                document.SaveAs2(FileName: work.Output, FileFormat: 16, AddToRecentFiles: false); break;
            case OfficeFamily.Word:
                document.ExportAsFixedFormat(OutputFileName: work.Output, ExportFormat: 17, OpenAfterExport: false,
                    OptimizeFor: 0, CreateBookmarks: 1, DocStructureTags: true, BitmapMissingFonts: true); break;
            case OfficeFamily.Excel when work.Ooxml:
                document.SaveAs(Filename: work.Output, FileFormat: 51, AddToMru: false); break;
            case OfficeFamily.Excel: ExportExcel(document, work); break;
            case OfficeFamily.PowerPoint when work.Ooxml: document.SaveAs(work.Output, 24); break;
            case OfficeFamily.PowerPoint: ExportPowerPoint(document, work); break;
        }
    }

    /// <summary>
    /// Prints a range from slide 1 to the last slide, with a layout picked from PowerPointLayout;
    /// any other value takes the default. The three COM objects are released in reverse order of
    /// acquisition.
    /// </summary>
    static void ExportPowerPoint(dynamic presentation, Work work)
    {
        dynamic? options = null, ranges = null, selected = null;
        try
        {
            options = presentation.PrintOptions;
            ranges = options.Ranges;
            selected = ranges.Add(1, (int)presentation.Slides.Count);
            int layout = work.Options.PowerPointLayout switch
            {
                PowerPointLayout.NotesPages => 5,
                PowerPointLayout.Handouts => 4,
                _ => 1,
            };
            presentation.ExportAsFixedFormat(work.Output, 2, 2, 0, 1, layout, 0, selected, 1, "", false, true,
                true, true, false);
        }
        finally
        {
            Release(selected);
            Release(ranges);
            Release(options);
        }
    }

    /// <summary>
    /// With FitAllColumnsOnOnePage set, every worksheet is made one page wide with unlimited
    /// height, and a sheet whose page setup throws COMException is skipped. Then either the active
    /// sheet alone or the whole workbook is exported, according to ExcelScope.
    /// </summary>
    static void ExportExcel(dynamic workbook, Work work)
    {
        dynamic? sheets = null, sheet = null;
        try
        {
            if (work.Options.FitAllColumnsOnOnePage)
            {
                sheets = workbook.Worksheets;
                int count = (int)sheets.Count;
                // The Worksheets collection is 1-based, so the loop runs from 1 to Count
                // inclusive.
                for (int index = 1; index <= count; index++)
                {
                    dynamic? worksheet = null, setup = null;
                    try
                    {
                        worksheet = sheets[index];
                        setup = worksheet.PageSetup;
                        setup.Zoom = false;
                        setup.FitToPagesWide = 1;
                        setup.FitToPagesTall = false;
                    }
                    catch (COMException)
                    {
                    }
                    finally
                    {
                        Release(setup);
                        Release(worksheet);
                    }
                    // Checked after each sheet, so a cancel or timeout stops a large workbook
                    // between sheets.
                    work.ThrowIfStopped();
                }
            }
            if (work.Options.ExcelScope == ExcelScope.ActiveSheet)
            {
                sheet = workbook.ActiveSheet;
                sheet.ExportAsFixedFormat(Type: 0, Filename: work.Output, Quality: 0, OpenAfterPublish: false);
                return;
            }
            workbook.ExportAsFixedFormat(Type: 0, Filename: work.Output, Quality: 0, OpenAfterPublish: false);
        }
        finally
        {
            Release(sheet);
            Release(sheets);
        }
    }

    /// <summary>
    /// Resolves and activates the family's ProgID; a missing registration or a null instance
    /// becomes EngineMissing.
    /// </summary>
    public MsOfficeEngine() : this((family, input) => Activator.CreateInstance(
        Type.GetTypeFromProgID(ProgId(family)) ?? throw new OfficeException(OfficeErrorKind.EngineMissing, input))
        ?? throw new OfficeException(OfficeErrorKind.EngineMissing, input), ProcessIds)
    {
    }

    internal MsOfficeEngine(Func<OfficeFamily, string, object> activate, Func<OfficeFamily, HashSet<int>> processIds)
    {
        _activate = activate;
        _processIds = processIds;
        _thread = new Thread(Run) { IsBackground = true, Name = "Galmelin Office STA" };
        // Apartment state must be set before Start, because it can't be changed once the thread is
        // running.
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
    }

    public string Name => "Microsoft Office";

    public bool CanConvert(string extension) =>
        OfficeFormats.FamilyOf(extension) is { } family && IsInstalled(family);

    public static bool IsInstalled(OfficeFamily family) =>
        Type.GetTypeFromProgID(ProgId(family)) != null;

    /// <summary>
    /// The enum name is used as is, so Word becomes Word.Application.
    /// </summary>
    static string ProgId(OfficeFamily family) => family + ".Application";

    static string ProcessName(OfficeFamily family) => family switch
    {
        OfficeFamily.Word => "WINWORD",
        OfficeFamily.Excel => "EXCEL",
        _ => "POWERPNT",
    };

    public Task ToPdfAsync(string input, string output, PdfConvertOptions options, CancellationToken token)
    {
        ArgumentNullException.ThrowIfNull(options);
        // The upper bound keeps the timeout within the largest due time System.Threading.Timer
        // accepts in milliseconds.
        if (options.Timeout <= TimeSpan.Zero || options.Timeout.TotalMilliseconds > uint.MaxValue - 1)
            throw new ArgumentOutOfRangeException(nameof(options));
        return Enqueue(input, output, options, false, token);
    }

    /// <summary>
    /// OOXML jobs use default PdfConvertOptions, whose Timeout is not checked here.
    /// </summary>
    public Task ToOoxmlAsync(string input, string output, CancellationToken token) =>
        Enqueue(input, output, new(), true, token);

    Task Enqueue(string input, string output, PdfConvertOptions options, bool ooxml, CancellationToken token)
    {
        // Paths are made absolute at enqueue time, before the current directory can change.
        input = Path.GetFullPath(input);
        output = Path.GetFullPath(output);
        Work work = new(input, output, options, ooxml, token);
        return EnqueueReleased(work);
    }

    /// <summary>
    /// Awaits the job's outcome, then Run's cleanup through Released; a failure or cancellation
    /// from Completion still propagates once Released is done.
    /// </summary>
    async Task EnqueueReleased(Work work)
    {
        Task completion = Enqueue(work);
        try { await completion.ConfigureAwait(false); }
        finally { await work.Released.Task.ConfigureAwait(false); }
    }

    Task Enqueue(Work work)
    {
        // Held so Dispose cannot complete the queue between the disposed check and Add.
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            work.FindProcesses = _processIds;
            // If the token is already cancelled, Register runs Abort at once, so the item is
            // queued already stopped and Run only cleans it up.
            work.Cancellation = work.Token.Register(() => work.Abort(false));
            _queue.Add(work);
        }
        return work.Completion.Task;
    }

    void Run()
    {
        try
        {
            // The loop ends once the queue is marked complete and empty; a 60-second wait with no
            // work closes every cached application.
            while (!_queue.IsCompleted)
            {
                if (!_queue.TryTake(out Work? work, TimeSpan.FromSeconds(60))) { CloseApplications(); continue; }
                lock (_gate) _current = work;
                // Attaching a cached application first lets the dialog monitor watch its process
                // for the whole job.
                if (!work.Stopped && FamilyOf(work.Input) is { } next && _apps.TryGetValue(next, out Application? app))
                    work.Attach(app);
                using Timer timeout = new(_ => work.Abort(true), null, work.Options.Timeout, Timeout.InfiniteTimeSpan);
                work.Timeout = timeout;
                using Timer dialogs = new(_ => work.CheckDialogs(), null, TimeSpan.Zero, TimeSpan.FromMilliseconds(250));
                try
                {
                    // A job is retried only when the dialog monitor asked for Retry and nothing
                    // stopped it; the abandoned application is dropped, the reserved output
                    // deleted, and the whole job runs again with a fresh application.
                    while (true)
                    {
                        try
                        {
                            work.ThrowIfStopped();
                            if (work.Merge != null) MergeWord(work);
                            else Convert(work);
                            work.Succeed();
                            break;
                        }
                        catch when (work.RetryRequested && !work.Stopped)
                        {
                            DropAbandonedApplication(work);
                            work.PrepareRetry();
                        }
                    }
                }
                catch (Exception error) { work.Fail(MapError(error, work.Input)); }
                finally
                {
                    work.Cancellation.Dispose();
                    if (work.Stopped && work.OutputReserved) DeletePartial(work.Output);
                    DropAbandonedApplication(work);
                    work.ReleaseStartingProcess();
                    lock (_gate) _current = null;
                    // Set last, so EnqueueReleased returns only after this cleanup.
                    work.Released.TrySetResult();
                }
            }
        }
        finally
        {
            CloseApplications();
            // Disposed under _gate, which Enqueue also holds while adding.
            lock (_gate) _queue.Dispose();
        }
    }

    void DropAbandonedApplication(Work work)
    {
        Application? app = work.App;
        if (app == null || !app.Abandoned)
            return;
        // An abandoned Office automation object cannot be recovered.
        // It is closed and the next use starts a fresh one.
        _apps.Remove(app.Family);
        app.Close();
    }

    /// <summary>
    /// Reuses a live cached application; otherwise it starts one and decides ownership by comparing
    /// process IDs before and after activation. Example for Word: before {100}, after {100, 204};
    /// after has two entries, so pid comes from the difference, 204, which isn't in before, so the
    /// engine owns it.
    /// </summary>
    Application GetApplication(OfficeFamily family, Work work)
    {
        if (_apps.TryGetValue(family, out Application? app))
        {
            if (!app.Exited) { work.Attach(app); return app; }
            // An owned process that has exited cannot serve further jobs, so it is dropped and a
            // fresh instance is started below.
            _apps.Remove(family);
            app.Abandoned = true;
            app.Close();
        }
        HashSet<int> before = _processIds(family);
        work.BeginCreation(family, before);
        object? document = null;
        Process? owned = null;
        Application? created = null;
        try
        {
            document = _activate(family, work.Input);
            HashSet<int> after = _processIds(family);
            int pid = 0;
            // Excel exposes its main window handle, so the PID is read from that window's owning
            // process.
            if (family == OfficeFamily.Excel)
            {
                try
                {
                    GetWindowThreadProcessId(new nint((long)((dynamic)document).Hwnd), out uint value);
                    pid = unchecked((int)value);
                }
                catch (Exception error) when (error is COMException or Microsoft.CSharp.RuntimeBinder.RuntimeBinderException) { }
            }
            else if (after.Count == 1) pid = after.Single();
            if (pid == 0 && after.Except(before).ToArray() is { Length: 1 } started) pid = started[0];
            // PowerPoint is owned only when no PowerPoint process was running before activation.
            bool owns = pid != 0 && !before.Contains(pid) && (family != OfficeFamily.PowerPoint || before.Count == 0);
            owned = owns ? Process.GetProcessById(pid) : null;
            // Capture process identity and ownership before the first automation operation.
            _ = owned?.Handle;
            if (owned != null) OfficeRecovery.Track(owned);
            created = new(family, document, owned, pid);
            // Added before any further call, so the catch below can remove it and let Close clean
            // up both the process and the COM object.
            _apps.Add(family, created);
            work.Attach(created);
            // Word or Excel not started as a new process is refused with EngineMissing; PowerPoint
            // may go on unowned, and then Close releases it without quitting.
            if (!owns && family != OfficeFamily.PowerPoint)
                throw new OfficeException(OfficeErrorKind.EngineMissing, work.Input);
            work.ThrowIfStopped();
            // Only owned instances are hidden, and PowerPoint never is.
            if (owns && family != OfficeFamily.PowerPoint) ((dynamic)document).Visible = false;
            if (family == OfficeFamily.Excel) ((dynamic)document).EnableEvents = false;
            return created;
        }
        catch
        {
            // Once created exists, it holds the process and COM object, so closing it cleans both;
            // before that, they are killed and released one by one.
            if (created != null) { _apps.Remove(family); created.Close(); }
            else { KillOwned(owned); owned?.Dispose(); Release(document); }
            throw;
        }
    }

    static HashSet<int> ProcessIds(OfficeFamily family)
    {
        HashSet<int> ids = [];
        string name = ProcessName(family);
        foreach (Process process in Process.GetProcessesByName(name))
            using (process) ids.Add(process.Id);
        return ids;
    }

    void CloseApplications()
    {
        foreach (Application app in _apps.Values) app.Close();
        _apps.Clear();
    }

    /// <summary>
    /// Wraps one automation object and, when owned, its process. Close runs once, and a 3-second
    /// watchdog kills the process if quitting hangs. An abandoned or unowned instance is only
    /// released, not quit, and an owned process gets 3 more seconds to exit before it is killed.
    /// </summary>
    sealed class Application(OfficeFamily family, object instance, Process? process, int pid)
    {
        bool _closed;

        public OfficeFamily Family { get; } = family;
        public object Instance { get; } = instance;
        public bool Owned => process != null;
        public int ProcessId { get; } = pid;
        public bool Abandoned { get; set; }
        /// <summary>
        /// Always false for an unowned instance, since there is no process to check.
        /// </summary>
        public bool Exited => process?.HasExited == true;

        public void Kill() => KillOwned(process);

        public void Close()
        {
            if (_closed) return;
            _closed = true;
            using Timer watchdog = new(_ => Kill(), null, TimeSpan.FromSeconds(3), Timeout.InfiniteTimeSpan);
            try
            {
                if (Owned && !Abandoned)
                {
                    try
                    {
                        if (Family == OfficeFamily.Word) ((dynamic)Instance).Quit(0);
                        else ((dynamic)Instance).Quit();
                    }
                    catch (COMException) { Kill(); }
                }
            }
            finally
            {
                try { Release(Instance); }
                catch (COMException) { }
                if (process != null)
                {
                    try { if (!process.WaitForExit(3000)) Kill(); }
                    catch (InvalidOperationException) { }
                    if (process.HasExited) OfficeRecovery.Processes?.Forget(process);
                    process.Dispose();
                }
            }
        }
    }

    /// <summary>
    /// State for one queued job. _stop records the first reason the job stopped, and _dialog
    /// records what the dialog monitor decided; either makes ThrowIfStopped throw. Completion
    /// carries the outcome, and Released signals that Run has finished cleanup.
    /// </summary>
    sealed class Work
    {
        readonly object _gate = new();
        Exception? _stop;
        readonly OfficeDialogMonitor _dialogs;
        OfficeDialogAction _dialog;
        OfficeFamily? _creating;
        HashSet<int>? _beforeCreation;
        Process? _startingProcess;

        public Work(string input, string output, PdfConvertOptions options, bool ooxml, CancellationToken token)
        {
            Input = input;
            Output = output;
            Options = options;
            Ooxml = ooxml;
            Token = token;
            // Continuations run asynchronously, so completing these under _gate never runs caller
            // code on the STA or timer thread while the lock is held.
            Completion = new(TaskCreationOptions.RunContinuationsAsynchronously);
            Released = new(TaskCreationOptions.RunContinuationsAsynchronously);
            _dialogs = new(OfficeDialogMonitor.VisibleWindows);
        }

        public string Input { get; private set; }
        public string Output { get; }
        public PdfConvertOptions Options { get; }
        public bool Ooxml { get; }
        public WordMergeRequest? Merge { get; init; }
        public Timer? Timeout { get; set; }
        public CancellationToken Token { get; }
        public CancellationTokenRegistration Cancellation { get; set; }
        public Application? App { get; private set; }
        public bool OutputReserved { get; set; }
        public bool Stopped { get { lock (_gate) return _stop != null; } }
        public bool RetryRequested { get { lock (_gate) return _dialog == OfficeDialogAction.Retry; } }
        public TaskCompletionSource Completion { get; }
        public TaskCompletionSource Released { get; }
        public Func<OfficeFamily, HashSet<int>>? FindProcesses { get; set; }

        /// <summary>
        /// Used for each merged file: Input becomes that file for errors and telemetry, the monitor
        /// watches its copy's name, and the timeout restarts in full. It needs Timeout, which Run
        /// sets before the job starts.
        /// </summary>
        public void BeginFile(string path, string copy)
        {
            lock (_gate)
            {
                ThrowIfStopped();
                Input = path;
                _dialogs.FileName = Path.GetFileName(copy);
                Timeout!.Change(Options.Timeout, System.Threading.Timeout.InfiniteTimeSpan);
            }
        }

        public void ReserveOutput()
        {
            lock (_gate)
            {
                ThrowIfStopped();
                using FileStream _ = new(Output, FileMode.CreateNew, FileAccess.Write, FileShare.None);
                OutputReserved = true;
            }
        }

        public void Attach(Application app)
        {
            lock (_gate)
            {
                App = app;
                _dialogs.Watch(app.ProcessId, app.Owned);
                ReleaseStartingProcess();
                // If the job already stopped or a dialog was seen, the application is marked
                // abandoned and killed, so it is dropped instead of reused.
                if (_stop != null || _dialog != OfficeDialogAction.None)
                {
                    app.Abandoned = true;
                    app.Kill();
                }
            }
        }

        public void ThrowIfStopped()
        {
            lock (_gate)
            {
                if (_stop != null) throw _stop;
                // A dialog decision, Fail or Retry, surfaces here as Damaged; Run's retry filter
                // then decides whether the job runs again.
                if (_dialog != OfficeDialogAction.None)
                    throw new OfficeException(OfficeErrorKind.Damaged, Input);
            }
            Token.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Records the process IDs seen before activation, so CheckDialogs can spot the new process
        /// while activation blocks the STA thread; with exactly one PowerPoint already running,
        /// that process is watched as unowned.
        /// </summary>
        public void BeginCreation(OfficeFamily family, HashSet<int> before)
        {
            lock (_gate)
            {
                _creating = family;
                _beforeCreation = before;
                if (family == OfficeFamily.PowerPoint && before.Count == 1)
                    _dialogs.Watch(before.Single(), false);
            }
        }

        public void CheckDialogs()
        {
            lock (_gate)
            {
                if (_stop == null && Path.GetExtension(Input).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                    PdfReflow.AcceptNotice();
                // Only during creation: when exactly one new process of the family has appeared,
                // it is opened and watched as owned, so a dialog or stop during startup can kill
                // it. Skipped for PowerPoint when any was running before.
                if (App == null && _startingProcess == null && _creating is { } family && _beforeCreation is { } before
                    && !(family == OfficeFamily.PowerPoint && before.Count > 0)
                    && FindProcesses!(family).Except(before).ToArray() is [int pid])
                {
                    try
                    {
                        _startingProcess = Process.GetProcessById(pid);
                        _ = _startingProcess.Handle;
                        OfficeRecovery.Track(_startingProcess);
                        _dialogs.Watch(pid, true);
                    }
                    catch (Exception error) when (error is ArgumentException or InvalidOperationException or Win32Exception)
                    {
                        // Clearing the starting process also clears the creation state, so
                        // detection stops for this creation.
                        ReleaseStartingProcess();
                    }
                    catch (Exception error) when (error is IOException or UnauthorizedAccessException)
                    {
                        // IO or access errors stop the job with a classified error after the
                        // process is killed.
                        KillOwned(_startingProcess);
                        ReleaseStartingProcess();
                        _stop = new OfficeException(OfficeErrors.Classify(error), null);
                        Completion.TrySetException(_stop);
                    }
                }
                if (_stop != null)
                {
                    KillOwned(_startingProcess);
                    return;
                }
                // No further checks once the job has finished or a decision exists; the decision
                // stays until PrepareRetry clears it.
                if (Completion.Task.IsCompleted || _dialog != OfficeDialogAction.None) return;
                _dialog = _dialogs.Check();
                if (_dialog == OfficeDialogAction.None) return;
                if (App != null)
                {
                    App.Abandoned = true;
                    App.Kill();
                }
                KillOwned(_startingProcess);
                // Retry leaves _stop unset so Run can retry; Fail stops the job and completes it
                // with Damaged at once, without waiting for the STA thread.
                if (_dialog == OfficeDialogAction.Fail)
                {
                    _stop = new OfficeException(OfficeErrorKind.Damaged, Input);
                    if (OutputReserved) DeletePartial(Output);
                    Completion.TrySetException(_stop);
                }
            }
        }

        /// <summary>
        /// Resets the job for another attempt: partial output deleted, reservation and App cleared,
        /// watch reset. It throws if the job was stopped or cancelled in the meantime, and Run then
        /// reports that as a failure.
        /// </summary>
        public void PrepareRetry()
        {
            lock (_gate)
            {
                if (_stop != null) throw _stop;
                Token.ThrowIfCancellationRequested();
                if (OutputReserved) DeletePartial(Output);
                OutputReserved = false;
                App = null;
                ReleaseStartingProcess();
                _dialogs.ResetWatch();
                _dialog = OfficeDialogAction.None;
            }
        }

        public void ReleaseStartingProcess()
        {
            lock (_gate)
            {
                _startingProcess?.Dispose();
                _startingProcess = null;
                _creating = null;
                _beforeCreation = null;
            }
        }

        /// <summary>
        /// Called from the timeout timer, the cancellation token or Dispose; only the first stop
        /// counts. It kills the current and starting processes, deletes partial output and
        /// completes the task right away, while the STA thread still unwinds and sets Released
        /// later.
        /// </summary>
        public void Abort(bool timeout)
        {
            lock (_gate)
            {
                if (Completion.Task.IsCompleted || _stop != null) return;
                _stop = timeout
                    ? new OfficeException(OfficeErrorKind.Timeout, Input)
                    : new OperationCanceledException(Token);
                if (timeout)
                    OfficeTelemetry.Failure(Merge != null ? "merge-word"
                        : Path.GetExtension(Input).Equals(".pdf", StringComparison.OrdinalIgnoreCase) ? "pdf-to-word" : "to-pdf",
                        OfficeErrorKind.Timeout);
                if (App != null) { App.Abandoned = true; App.Kill(); }
                KillOwned(_startingProcess);
                if (OutputReserved) DeletePartial(Output);
                Completion.TrySetException(_stop);
            }
        }

        public void Succeed()
        {
            lock (_gate)
            {
                // Checked under the lock, so a stop that arrives at the last moment wins over
                // success.
                ThrowIfStopped();
                Completion.TrySetResult();
            }
        }

        public void Fail(Exception error)
        {
            lock (_gate)
            {
                if (OutputReserved) DeletePartial(Output);
                // _stop wins over the given error, so a timeout or cancel is reported as such even
                // when a later error is what ended the work.
                Completion.TrySetException(_stop ?? error);
            }
        }
    }

    /// <summary>
    /// Own exceptions and cancellations pass through. Others get a kind from OfficeErrors.Classify,
    /// overridden by the listed COM HRESULTs (any other COM code counts as Damaged) and by stream
    /// or XML parsing errors.
    /// </summary>
    static Exception MapError(Exception error, string path)
    {
        if (error is OfficeException or OperationCanceledException) return error;
        OfficeErrorKind kind = OfficeErrors.Classify(error);
        if (error is COMException com) kind = com.HResult switch
        {
            -2147287008 or -2147024864 or -2147024863 => OfficeErrorKind.FileLocked,
            -2147221164 or -2146959355 => OfficeErrorKind.EngineMissing,
            -2146823016 or -2146822880 => OfficeErrorKind.PasswordRequired,
            _ => OfficeErrorKind.Damaged,
        };
        if (error is EndOfStreamException or System.Xml.XmlException) kind = OfficeErrorKind.Damaged;
        return new OfficeException(kind, path, error);
    }

    static void Release(object? value)
    {
        // Drops every runtime reference to the COM object at once; null and non-COM values are
        // ignored.
        if (value != null && Marshal.IsComObject(value)) Marshal.FinalReleaseComObject(value);
    }

    /// <summary>
    /// Accepts null; exceptions from an exited or inaccessible process are swallowed, and once the
    /// process has exited it is removed from OfficeRecovery's tracking.
    /// </summary>
    static void KillOwned(Process? process)
    {
        if (process == null) return;
        try
        {
            if (!process.HasExited)
            {
                process.Kill();
                OfficeTelemetry.Kill("msoffice");
                process.WaitForExit(3000);
            }
            if (process.HasExited) OfficeRecovery.Processes?.Forget(process);
        }
        catch (InvalidOperationException) { }
        catch (Win32Exception) { }
    }

    static void DeletePartial(string path)
    {
        // Deletion is best effort: IO and access errors are ignored.
        try { File.Delete(path); }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
    }

    /// <summary>
    /// Stops new work, aborts the running and queued jobs, then waits up to 30 seconds for the STA
    /// thread to close its applications.
    /// </summary>
    public void Dispose()
    {
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            _queue.CompleteAdding();
            _current?.Abort(false);
            foreach (Work work in _queue) work.Abort(false);
        }
        _thread.Join(TimeSpan.FromSeconds(30));
    }
}
