using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Tests.Core;

namespace MeldeRio.Windows.Tests.Office;

/// <summary>How the runner orders, cancels, retries, blocks and removes jobs.</summary>
public sealed class JobRunnerTests : OfficeTestBase
{
    /// <summary>A tool that reports half way and then waits until it is cancelled.</summary>
    private sealed class WaitingTool : IOfficeTool
    {
        public string Id => "wait";
        public async Task RunAsync(JobContext context, CancellationToken token)
        {
            // The half-way report tells the test the job is running, so a cancel after it hits a
            // running job.
            context.Report(0.5);
            // Only the token ends this delay, so cancellation is the only way out.
            await Task.Delay(Timeout.Infinite, token);
        }
    }

    /// <summary>A tool whose first run finds the disk full; later runs write one text file.</summary>
    private sealed class DiskFullOnceTool : IOfficeTool
    {
        private int _runs;
        public string Id => "disk";
        public Task RunAsync(JobContext context, CancellationToken token)
        {
            // The first call fails with the HResult the runner classifies as DiskFull. Interlocked
            // keeps the count right if runs overlap.
            if (Interlocked.Increment(ref _runs) == 1) throw new IOException("There is not enough space on the disk.", unchecked((int)0x80070070));
            // Produce gives the path the runner chose for note.txt, which lands in the folder the
            // batch was resumed into.
            File.WriteAllText(context.Produce("note.txt", context.Inputs[0]), "done");
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// This polls every 20 ms and fails after 30 s, so a stuck runner fails the test instead of
    /// hanging it.
    /// </summary>
    private static async Task Until(Func<bool> condition)
    {
        for (var waited = 0; !condition(); waited += 20)
        {
            Assert.True(waited < 30_000, "The runner did not get there.");
            await Task.Delay(20);
        }
    }

    [Fact]
    public async Task Outputs_TakeFreeNamesBesideTheSource_AndProgressEndsAtOne()
    {
        var input = OfficeFiles.Pdf(InFolder("a.pdf"), 1);
        var seen = new List<(JobStatus, double)>();
        Runner.JobChanged += (_, job) => { lock (seen) seen.Add((job.Status, job.Progress)); };

        var first = await RunAsync("merge-pdf", [input]);
        // The same input run twice must not overwrite the first output; the second run takes the
        // next free " (1)" name.
        var second = await RunAsync("merge-pdf", [input]);

        Assert.Equal(InFolder("a (merged).pdf"), Assert.Single(first.Outputs));
        Assert.Equal(InFolder("a (merged) (1).pdf"), Assert.Single(second.Outputs));
        Assert.Equal(1, second.Progress);
        // The runner tells of a finished job once its work folder is gone, a little after the job reads Done.
        await Eventually.True(() => { lock (seen) return seen.Count(e => e.Item1 == JobStatus.Done) >= 2; });
        lock (seen) Assert.Equal((JobStatus.Done, 1.0), seen[^1]);
        // The work folders are gone once the runs are over.
        Assert.Equal(["a (merged) (1).pdf", "a (merged).pdf", "a.pdf"], Directory.GetFiles(Folder).Select(Path.GetFileName).Order());
    }

    [Fact]
    public async Task Cancel_StopsTheRunningJob_AndAWaitingOneNeverRuns()
    {
        // A private runner holding only WaitingTool keeps these jobs away from the shared Runner.
        using var runner = new JobRunner([new WaitingTool()]);
        var batch = runner.Enqueue("wait", [["x"], ["y"]], null, null);
        var jobs = runner.Jobs.Where(j => j.BatchId == batch).ToArray();
        await Until(() => jobs[0].Progress == 0.5);

        // The waiting job is cancelled first. Cancelling the running one first could let the
        // runner start the other.
        runner.Cancel(jobs[1].Id);
        runner.Cancel(jobs[0].Id);
        await Until(() => jobs[0].Status == JobStatus.Cancelled);

        Assert.Equal(JobStatus.Cancelled, jobs[1].Status);
        // A cancelled job carries no error kind.
        Assert.Null(jobs[0].Error);
    }

    [Fact]
    public async Task Retry_RunsAFailedJobAgain()
    {
        var input = InFolder("late.pdf");

        // The input does not exist yet, so the first run fails as Unknown. Creating the file lets
        // Retry finish the same job object.
        var job = await RunAsync("merge-pdf", [input]);
        Assert.Equal((JobStatus.Failed, OfficeErrorKind.Unknown), (job.Status, job.Error));

        OfficeFiles.Pdf(input, 1);
        Runner.Retry(job.Id);
        await Until(() => job.Status == JobStatus.Done);
        Assert.Null(job.Error);
        Assert.Single(job.Outputs);
    }

    [Fact]
    public async Task DiskFull_BlocksTheBatchUntilResumedInAnotherFolder()
    {
        var blocked = new List<Guid>();
        using var runner = new JobRunner([new DiskFullOnceTool()]);
        runner.BatchBlocked += (_, id) => { lock (blocked) blocked.Add(id); };
        // Two jobs share one batch, and only the first run of the tool fails.
        var batch = runner.Enqueue("disk", [[InFolder("one.txt")], [InFolder("two.txt")]], null, null);
        var jobs = runner.Jobs.ToArray();
        await Until(() => jobs[0].Status == JobStatus.Failed);
        await Until(() => { lock (blocked) return blocked.Count == 1; });

        Assert.Equal(OfficeErrorKind.DiskFull, jobs[0].Error);
        // A disk-full failure blocks the batch, so the second job stays Waiting instead of running
        // or failing.
        Assert.Equal(JobStatus.Waiting, jobs[1].Status);

        var elsewhere = Path.Combine(Folder, "elsewhere");
        // Both jobs write note.txt into the new folder, so the second takes "note (1).txt".
        runner.ResumeBatch(batch, elsewhere);
        await Until(() => jobs.All(j => j.Status == JobStatus.Done));
        Assert.Equal([Path.Combine(elsewhere, "note.txt"), Path.Combine(elsewhere, "note (1).txt")], jobs.Select(j => j.Outputs.Single()));
    }

    [Fact]
    public async Task RemoveAndClearFinished_DropJobsAndSayWhich()
    {
        var removed = new List<Guid>();
        Runner.JobRemoved += (_, id) => { lock (removed) removed.Add(id); };
        var input = OfficeFiles.Pdf(InFolder("r.pdf"), 1);
        var first = await RunAsync("merge-pdf", [input]);
        var second = await RunAsync("merge-pdf", [input]);

        Runner.Remove(first.Id);
        // Remove drops the first job and ClearFinished drops the remaining finished one.
        // JobRemoved fires in that order.
        Runner.ClearFinished();

        Assert.Empty(Runner.Jobs);
        lock (removed) Assert.Equal([first.Id, second.Id], removed);
    }
}
