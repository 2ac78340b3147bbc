using System.IO;
using MeldeRio.Windows.Office.Pdf;

namespace MeldeRio.Windows.Office.Jobs;

/// <summary>
/// Runs tool jobs one at a time, in the order they were queued. Each run works in a fresh
/// <see cref="OfficeTemp"/> folder; its outputs are then moved beside the source input, or into
/// the job's output folder, under names that take no existing file. Events are raised through the
/// synchronization context given, e.g. the UI thread's.
/// </summary>
public sealed class JobRunner : IDisposable
{
    /// <summary>
    /// Tools are looked up by their Id with ordinal comparison, so a job's ToolId must match
    /// exactly, including case.
    /// </summary>
    private readonly Dictionary<string, IOfficeTool> _tools;
    private readonly SynchronizationContext? _context;
    private readonly object _gate = new();
    private readonly List<OfficeJob> _jobs = [];
    /// <summary>
    /// Batches stopped by a full disk. Their waiting jobs are skipped until ResumeBatch or
    /// CancelBatch takes the id out.
    /// </summary>
    private readonly HashSet<Guid> _blocked = [];
    private readonly CancellationTokenSource _shutdown = new();
    /// <summary>
    /// The job in progress and the source that cancels it. It is set and cleared only under _gate,
    /// so Cancel and Remove see either the current run or none.
    /// </summary>
    private (OfficeJob Job, CancellationTokenSource Cancel)? _running;
    /// <summary>
    /// At most one worker runs at a time. It is null when none runs, and only under _gate does it
    /// change.
    /// </summary>
    private Task? _worker;
    private bool _disposed;

    public JobRunner(IEnumerable<IOfficeTool> tools, SynchronizationContext? context = null)
    {
        // Two tools with the same Id make ToDictionary throw here, so tool ids must be unique.
        _tools = tools.ToDictionary(tool => tool.Id, StringComparer.Ordinal);
        _context = context;
    }

    public event EventHandler<OfficeJob>? JobChanged;
    public event EventHandler<Guid>? JobRemoved;

    /// <summary>A batch stopped because the disk filled; ResumeBatch with another folder or CancelBatch.</summary>
    public event EventHandler<Guid>? BatchBlocked;

    /// <summary>
    /// A copy taken under the lock, so callers can enumerate it while the worker changes the list.
    /// </summary>
    public IReadOnlyList<OfficeJob> Jobs { get { lock (_gate) return [.. _jobs]; } }

    /// <summary>Queues one job per inner list of inputs, all in one batch, and returns the batch id.</summary>
    public Guid Enqueue(string toolId, IReadOnlyList<IReadOnlyList<string>> inputsPerJob, string? outputFolder, object? options)
    {
        var batch = Guid.NewGuid();
        // The inner lists are copied, so a later change by the caller does not reach a queued job.
        var added = inputsPerJob.Select(inputs => new OfficeJob(batch, toolId, [.. inputs], outputFolder, options)).ToArray();
        lock (_gate)
        {
            ObjectDisposedException.ThrowIf(_disposed, this);
            _jobs.AddRange(added);
        }
        // Events are raised after the lock is released, so no handler runs while _gate is held.
        foreach (var job in added) Raise(JobChanged, job);
        Pump();
        return batch;
    }

    /// <summary>Queues a failed or cancelled job again.</summary>
    public void Retry(Guid jobId)
    {
        OfficeJob? job;
        lock (_gate)
        {
            job = _jobs.Find(j => j.Id == jobId);
            // Only Failed or Cancelled jobs go back in the queue. An unknown id, or a job that is
            // Waiting, Running or Done, is left as it is.
            if (job is not { Status: JobStatus.Failed or JobStatus.Cancelled }) return;
            Reset(job);
        }
        Raise(JobChanged, job);
        Pump();
    }

    public void Cancel(Guid jobId)
    {
        OfficeJob? waiting = null;
        lock (_gate)
        {
            // A running job is only signalled; RunAsync sets it to Cancelled once it sees the
            // token. A waiting job is cancelled at once. Done and Failed jobs are not touched.
            if (_running is { } running && running.Job.Id == jobId) running.Cancel.Cancel();
            else if (_jobs.Find(j => j.Id == jobId) is { Status: JobStatus.Waiting } job) { job.Status = JobStatus.Cancelled; waiting = job; }
        }
        if (waiting is not null) Raise(JobChanged, waiting);
    }

    public void Remove(Guid jobId)
    {
        OfficeJob? job;
        lock (_gate)
        {
            job = _jobs.Find(j => j.Id == jobId);
            if (job is null) return;
            // The running job is cancelled and leaves the list, but its run still finishes on the
            // worker. Release skips it while its status is Running.
            if (_running is { } running && running.Job == job) running.Cancel.Cancel();
            _jobs.Remove(job);
        }
        Release(job);
        Raise(JobRemoved, job.Id);
    }

    public void ClearFinished()
    {
        OfficeJob[] finished;
        lock (_gate)
        {
            // Waiting and Running jobs stay in the list.
            finished = _jobs.Where(j => j.Status is JobStatus.Done or JobStatus.Failed or JobStatus.Cancelled).ToArray();
            _jobs.RemoveAll(finished.Contains);
        }
        foreach (var job in finished) { Release(job); Raise(JobRemoved, job.Id); }
    }

    /// <summary>Runs a batch stopped by a full disk on, writing into folder: the failed job again and the rest.</summary>
    public void ResumeBatch(Guid batchId, string folder)
    {
        OfficeJob[] changed;
        lock (_gate)
        {
            _blocked.Remove(batchId);
            // Only waiting jobs and the ones that failed for a full disk are moved to the new
            // folder. Jobs that failed for any other reason keep their error.
            changed = _jobs.Where(j => j.BatchId == batchId && (j.Status == JobStatus.Waiting || j is { Status: JobStatus.Failed, Error: OfficeErrorKind.DiskFull })).ToArray();
            foreach (var job in changed) { job.OutputFolder = folder; if (job.Status == JobStatus.Failed) Reset(job); }
        }
        foreach (var job in changed) Raise(JobChanged, job);
        Pump();
    }

    public void CancelBatch(Guid batchId)
    {
        OfficeJob[] batch;
        lock (_gate)
        {
            _blocked.Remove(batchId);
            batch = _jobs.Where(j => j.BatchId == batchId).ToArray();
        }
        // Each job goes through Cancel: the running one is signalled, waiting ones become
        // Cancelled, and finished ones stay as they are.
        foreach (var job in batch) Cancel(job.Id);
    }

    public void Dispose()
    {
        OfficeJob[] jobs;
        lock (_gate)
        {
            if (_disposed) return;
            _disposed = true;
            // Every run token is linked to _shutdown, so this also cancels the job in progress.
            _shutdown.Cancel();
            jobs = [.. _jobs];
            // No JobChanged is raised for these jobs.
            foreach (var job in jobs.Where(j => j.Status == JobStatus.Waiting)) job.Status = JobStatus.Cancelled;
        }
        foreach (var job in jobs) Release(job);
    }

    private void Pump()
    {
        lock (_gate)
        {
            // Every change calls Pump. A worker starts only when none runs, which keeps jobs one
            // at a time.
            if (_worker is null && !_disposed) _worker = Task.Run(WorkAsync);
        }
    }

    private async Task WorkAsync()
    {
        while (true)
        {
            OfficeJob job;
            CancellationTokenSource cancel;
            lock (_gate)
            {
                // The first waiting job in queue order whose batch is not blocked. Once disposed,
                // the loop ends.
                var next = _disposed ? null : _jobs.Find(j => j.Status == JobStatus.Waiting && !_blocked.Contains(j.BatchId));
                // _worker is cleared in the same lock as the empty check. A Pump that races with
                // this exit either has its job found here or starts a new worker.
                if (next is null) { _worker = null; return; }
                job = next;
                cancel = CancellationTokenSource.CreateLinkedTokenSource(_shutdown.Token);
                _running = (job, cancel);
                job.Status = JobStatus.Running;
            }
            Raise(JobChanged, job);
            try { await RunAsync(job, cancel.Token).ConfigureAwait(false); }
            finally
            {
                lock (_gate) _running = null;
                cancel.Dispose();
            }
            Raise(JobChanged, job);
            // BatchBlocked comes after the failed job's JobChanged.
            if (job.Error == OfficeErrorKind.DiskFull) Raise(BatchBlocked, job.BatchId);
        }
    }

    private async Task RunAsync(OfficeJob job, CancellationToken token)
    {
        string? folder = null;
        var moved = new List<string>();
        try
        {
            if (!_tools.TryGetValue(job.ToolId, out var tool)) throw new OfficeException(OfficeErrorKind.Unsupported);
            folder = OfficeTemp.Create();
            var context = new JobContext(job.Inputs, folder, progress =>
            {
                // Progress is clamped to 0..1. It is reported from the tool's thread and posted
                // through the context, when there is one.
                job.Progress = Math.Clamp(progress, 0, 1);
                Raise(JobChanged, job);
            }, job.Options);
            JobContext.ProducedFile[] outputs;
            try { await tool.RunAsync(context, token).ConfigureAwait(false); }
            finally { outputs = context.Close(); }
            // A run cancelled after the tool returned normally still ends as Cancelled, and none
            // of its outputs are moved.
            token.ThrowIfCancellationRequested();
            long bytes = 0;
            foreach (var produced in outputs)
            {
                if (!File.Exists(produced.Path)) continue;
                // The target folder is the job's output folder if set, else the folder of the
                // input that produced the file, else the folder of the first input.
                var destination = job.OutputFolder ?? Path.GetDirectoryName(Path.GetFullPath(produced.SourceInput ?? job.Inputs[0]))!;
                Directory.CreateDirectory(destination);
                var target = OutputPath.Next(destination, Path.GetFileNameWithoutExtension(produced.DesiredName), Path.GetExtension(produced.DesiredName));
                File.Move(produced.Path, target);
                moved.Add(target);
                bytes += new FileInfo(target).Length;
            }
            job.Outputs = moved;
            job.OutputBytes = bytes;
            job.Result = context.Result;
            job.Progress = 1;
            job.Status = JobStatus.Done;
        }
        catch (Exception error)
        {
            // A run that fails while its outputs are moved leaves none of them behind.
            foreach (var path in moved) { try { File.Delete(path); } catch (IOException) { } catch (UnauthorizedAccessException) { } }
            // Cancellation is judged by the token, not by the exception type. Any error thrown
            // after a cancel counts as Cancelled.
            var kind = token.IsCancellationRequested ? OfficeErrorKind.Cancelled : OfficeErrors.Classify(error);
            if (kind == OfficeErrorKind.Cancelled)
            {
                job.Status = JobStatus.Cancelled;
                // A cancelled job gets no Error and sends no telemetry.
                return;
            }
            job.Error = kind;
            job.ErrorFile = (error as OfficeException)?.FilePath;
            // The size refusal from UnencryptedCopy is told apart only by its message text.
            job.EncryptedPdfTooLarge = error.Message == PdfFile.SizeMessage;
            // The status comes last, as whoever sees it Failed reads the error next.
            job.Status = JobStatus.Failed;
            // The batch is marked blocked after the status is set. WorkAsync then raises
            // BatchBlocked once the run returns.
            lock (_gate) { if (kind == OfficeErrorKind.DiskFull) _blocked.Add(job.BatchId); }
            OfficeTelemetry.Failure(job.ToolId, kind);
        }
        finally
        {
            // The temp folder goes in every case, with whatever the tool left in it.
            if (folder is not null) OfficeTemp.Delete(folder);
        }
    }

    /// <summary>
    /// Every result of the previous run is cleared, so a retried or resumed job shows nothing
    /// stale.
    /// </summary>
    private static void Reset(OfficeJob job)
    {
        job.Status = JobStatus.Waiting;
        job.Progress = 0;
        job.Outputs = [];
        job.OutputBytes = 0;
        job.Result = null;
        job.Error = null;
        job.ErrorFile = null;
        job.EncryptedPdfTooLarge = false;
    }

    /// <summary>A staged editor handed over with extract options is the job's own; it goes with the job.</summary>
    private static void Release(OfficeJob job)
    {
        // A running job's editor is left alone, since the tool may still be using it.
        if (job.Options is ExtractPdfOptions { StagedEditor: { } editor } && job.Status != JobStatus.Running) editor.Dispose();
    }

    private void Raise<T>(EventHandler<T>? handler, T value)
    {
        if (handler is null) return;
        // With no context, handlers run on the calling thread, which may be the worker thread.
        if (_context is null) handler(this, value);
        else _context.Post(_ => handler(this, value), null);
    }
}
