using System.Collections.Concurrent;
using System.Windows;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Handoff;

namespace MeldeRio.Windows.App.Clipboard;

/// <summary>
/// Puts text handed over from other devices on the clipboard. OLE clipboard calls need an STA
/// thread and the callers run on the thread pool, so the writes queue up for one dedicated STA
/// thread that lives as long as the app.
/// </summary>
internal sealed class StaClipboardWriter : IClipboardWriter, IDisposable
{
    private static readonly TimeSpan StopWait = TimeSpan.FromSeconds(2);

    private readonly ICompanionLog _log;
    private readonly BlockingCollection<(string Text, TaskCompletionSource Done)> _queue = new();
    private readonly Thread _thread;

    public StaClipboardWriter(ICompanionLog log)
    {
        _log = log;
        _thread = new Thread(Run) { IsBackground = true, Name = "clipboard-writer" };
        _thread.SetApartmentState(ApartmentState.STA);
        _thread.Start();
    }

    /// <summary>Completes once the text is on the clipboard; fails with
    /// <see cref="ClipboardWriteException"/> when the clipboard stayed busy.</summary>
    public Task WriteTextAsync(string text, CancellationToken cancellationToken)
    {
        cancellationToken.ThrowIfCancellationRequested();
        var done = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        try
        {
            _queue.Add((text, done), cancellationToken);
        }
        catch (InvalidOperationException e)
        {
            // Disposed: the app is closing.
            throw new ClipboardWriteException("The clipboard writer has stopped.", e);
        }
        return done.Task.WaitAsync(cancellationToken);
    }

    /// <summary>Stops taking writes and lets the queued ones finish for a short while.</summary>
    public void Dispose()
    {
        _queue.CompleteAdding();
        _thread.Join(StopWait);
    }

    private void Run()
    {
        foreach (var (text, done) in _queue.GetConsumingEnumerable())
        {
            if (ClipboardRetry.TrySet(new DataObject(DataFormats.UnicodeText, text)))
            {
                done.TrySetResult();
            }
            else
            {
                _log.Warn("clipboard-writer.write-failed");
                done.TrySetException(new ClipboardWriteException("The clipboard stayed busy."));
            }
        }
    }
}
