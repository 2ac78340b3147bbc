using MeldeRio.Windows.App.Infrastructure;

namespace MeldeRio.Windows.Tests.App;

public class SingleInstanceTests
{
    static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

    /// <summary>
    /// A fresh name per test, so runs never meet another instance.
    /// </summary>
    static string NewName() => "MeldeRio.Tests." + Guid.NewGuid().ToString("N");

    [Fact]
    public async Task A_second_launch_hands_its_pdf_to_the_running_copy_and_a_plain_one_brings_it_forward()
    {
        var name = NewName();
        using var first = await SingleInstance.AcquireAsync(name, ["own.pdf", "recovered", "--background"]);
        Assert.NotNull(first);
        var received = new List<string>();
        // Continuations run asynchronously, keeping the test's awaits off the thread that raises
        // the event.
        var second = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);
        var forward = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        first.PdfReceived += path =>
        {
            lock (received) received.Add(path);
            if (path.EndsWith("other.pdf")) second.TrySetResult(path);
        };
        first.ActivationRequested += () => forward.TrySetResult();

        // The launch's own PDF reaches the first handler as it subscribes; the markers do not.
        Assert.Equal([Path.GetFullPath("own.pdf")], received);

        // A later launch gets null and its PDF reaches the first copy as a full path.
        Assert.Null(await SingleInstance.AcquireAsync(name, ["other.pdf"]));
        Assert.Equal(Path.GetFullPath("other.pdf"), await second.Task.WaitAsync(Wait));

        // A launch with no PDF only asks the first copy to come forward.
        Assert.Null(await SingleInstance.AcquireAsync(name, ["recovered"]));
        await forward.Task.WaitAsync(Wait);
        // The plain launch added no path: still the two PDFs.
        lock (received) Assert.Equal(2, received.Count);
    }

    [Fact]
    public async Task A_launch_with_no_running_copy_to_reach_fails()
    {
        var name = NewName();
        // Holding the name without listening stands for a running copy that never answers.
        using var held = new Mutex(false, name);
        // The name is taken but nobody answers, so the attempt ends in cancellation instead of
        // waiting forever.
        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => SingleInstance.AcquireAsync(name, ["a.pdf"]));
    }
}
