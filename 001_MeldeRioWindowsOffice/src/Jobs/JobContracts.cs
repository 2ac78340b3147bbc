/*
 * A tool has an id and runs asynchronously with a job context and cancellation; job states and
 * failure kinds are enumerated here.
 */
namespace MeldeRio.Windows.Office.Jobs;

public interface IOfficeTool
{
    string Id { get; }
    Task RunAsync(JobContext context, CancellationToken token);
}

public enum JobStatus { Waiting, Running, Done, Failed, Cancelled }

public enum OfficeErrorKind
{
    FileLocked,
    PasswordRequired,
    WrongPassword,
    Damaged,
    EngineMissing,
    Unsupported,
    Timeout,
    Cancelled,
    DiskFull,
    Unknown,
    NoText,
}
