using MeldeRio.Windows.Office;
using MeldeRio.Windows.Office.Jobs;

namespace MeldeRio.Windows.Tests.Office;

/// <summary>A scratch folder per test, and a job runner holding the tools the App hands it.</summary>
public abstract class OfficeTestBase : IDisposable
{
    protected OfficeTestBase()
    {
        // xUnit builds a new instance for each test, so every test gets its own folder.
        Folder = Directory.CreateTempSubdirectory("office-test-").FullName;
        Runner = new JobRunner([
            new MergePdfTool(), new SplitPdfTool(), new ExtractPdfTool(), new CompressPdfTool(),
            new PdfToPicturesTool(), new PicturesToPdfTool(), new MergeExcelTool(), new MergeWordTool(),
        ]);
    }

    protected string Folder { get; }
    protected JobRunner Runner { get; }

    protected string InFolder(string name) => Path.Combine(Folder, name);

    /// <summary>Queues one job and waits until it has finished.</summary>
    protected async Task<OfficeJob> RunAsync(string toolId, IReadOnlyList<string> inputs, object? options = null, string? outputFolder = null)
    {
        // Enqueue takes one input list per job, so wrapping the inputs makes a batch of exactly
        // one job.
        var batch = Runner.Enqueue(toolId, [inputs], outputFolder, options);
        var job = Runner.Jobs.Single(j => j.BatchId == batch);
        var watch = System.Diagnostics.Stopwatch.StartNew();
        while (job.Status is JobStatus.Waiting or JobStatus.Running)
        {
            // A stuck job fails the test after a minute instead of hanging the run.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(60), "The job did not finish.");
            await Task.Delay(20);
        }
        return job;
    }

    public void Dispose()
    {
        Runner.Dispose();
        // An IOException, such as from a file still open, is ignored so cleanup never fails a
        // test.
        try { Directory.Delete(Folder, true); } catch (IOException) { }
        GC.SuppressFinalize(this);
    }
}
