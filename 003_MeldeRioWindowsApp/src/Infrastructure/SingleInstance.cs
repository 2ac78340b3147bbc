using System.IO.Pipes;
using System.Text;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>
/// Keeps one running copy per user. The first copy owns a named mutex and listens on a named
/// pipe; a later launch sends its PDF paths there (or, with none, a request to come forward) and
/// ends. The first copy's own PDF arguments arrive through <see cref="PdfReceived"/> too.
/// </summary>
internal sealed class SingleInstance : IDisposable
{
    private static readonly TimeSpan ConnectTimeout = TimeSpan.FromSeconds(5);

    private readonly Mutex _mutex;
    private readonly string _pipeName;
    private readonly SynchronizationContext? _context;
    private readonly CancellationTokenSource _stop = new();
    private readonly object _gate = new();
    private readonly List<string> _early = [];
    private Action<string>? _pdfReceived;

    private SingleInstance(Mutex mutex, string pipeName)
    {
        _mutex = mutex;
        _pipeName = pipeName;
        _context = SynchronizationContext.Current;
    }

    /// <summary>
    /// A PDF to open, from this launch's arguments or a later one's. Paths that came before the
    /// first handler are handed to it as it subscribes, so none is lost.
    /// </summary>
    public event Action<string>? PdfReceived
    {
        add
        {
            string[] early;
            lock (_gate)
            {
                _pdfReceived += value;
                early = [.. _early];
                _early.Clear();
            }
            foreach (var path in early) value?.Invoke(path);
        }
        remove { lock (_gate) _pdfReceived -= value; }
    }

    /// <summary>A later launch without a PDF asks this copy to come forward.</summary>
    public event Action? ActivationRequested;

    /// <summary>
    /// Becomes the running copy, or hands this launch's arguments to the running copy and ends the
    /// process. Throws only when the running copy could not be reached.
    /// </summary>
    public static async Task<SingleInstance> AcquireAsync()
    {
        var args = Environment.GetCommandLineArgs().Skip(1).ToArray();
        var instance = await AcquireAsync("MeldeRio.Windows.App." + Environment.UserName, args).ConfigureAwait(true);
        if (instance is not null) return instance;
        Environment.Exit(0);
        throw new InvalidOperationException("unreachable");
    }

    /// <summary>The running copy, or null once the arguments went to the copy already running.</summary>
    internal static async Task<SingleInstance?> AcquireAsync(string name, IReadOnlyList<string> args)
    {
        var pdfs = PdfPaths(args);
        var mutex = new Mutex(false, name, out var createdNew);
        if (!createdNew)
        {
            mutex.Dispose();
            await SendAsync(name, pdfs).ConfigureAwait(false);
            return null;
        }
        var instance = new SingleInstance(mutex, name);
        instance._early.AddRange(pdfs);
        instance.Listen();
        return instance;
    }

    /// <summary>The arguments that name PDF files, as full paths; markers such as "recovered" or
    /// "--background" are not files.</summary>
    internal static IReadOnlyList<string> PdfPaths(IEnumerable<string> args) => args
        .Where(arg => !string.IsNullOrWhiteSpace(arg) && !arg.StartsWith('-')
            && string.Equals(Path.GetExtension(arg), ".pdf", StringComparison.OrdinalIgnoreCase))
        .Select(Path.GetFullPath)
        .ToList();

    private static async Task SendAsync(string name, IReadOnlyList<string> pdfs)
    {
        using var pipe = new NamedPipeClientStream(".", name, PipeDirection.Out, PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);
        using var timeout = new CancellationTokenSource(ConnectTimeout);
        await pipe.ConnectAsync(timeout.Token).ConfigureAwait(false);
        // One path a line; an empty message asks the running copy to come forward.
        var message = Encoding.UTF8.GetBytes(string.Concat(pdfs.Select(path => path + "\n")));
        await pipe.WriteAsync(message, timeout.Token).ConfigureAwait(false);
        await pipe.FlushAsync(timeout.Token).ConfigureAwait(false);
    }

    private async void Listen()
    {
        var stop = _stop.Token;
        NamedPipeServerStream? next = null;
        while (!stop.IsCancellationRequested)
        {
            try
            {
                using var pipe = next ?? NewServer();
                next = null;
                await pipe.WaitForConnectionAsync(stop).ConfigureAwait(false);
                // The next instance listens before this one closes: where the last instance to
                // close drops the launches still waiting to connect (Unix), none is lost.
                next = NewServer();
                using var reader = new StreamReader(pipe, Encoding.UTF8);
                var lines = (await reader.ReadToEndAsync(stop).ConfigureAwait(false))
                    .Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
                Raise(lines);
            }
            catch (OperationCanceledException)
            {
                break;
            }
            catch (IOException)
            {
                // A launch that gave up half way: wait for the next one.
            }
        }
        next?.Dispose();
    }

    private NamedPipeServerStream NewServer() => new(_pipeName, PipeDirection.In,
        NamedPipeServerStream.MaxAllowedServerInstances, PipeTransmissionMode.Byte,
        PipeOptions.Asynchronous | PipeOptions.CurrentUserOnly);

    private void Raise(string[] pdfs)
    {
        void Deliver()
        {
            if (pdfs.Length == 0)
            {
                ActivationRequested?.Invoke();
                return;
            }
            Action<string>? handler;
            lock (_gate)
            {
                handler = _pdfReceived;
                if (handler is null) _early.AddRange(pdfs);
            }
            if (handler is not null) foreach (var path in pdfs) handler(path);
        }
        if (_context is null) Deliver();
        else _context.Post(_ => Deliver(), null);
    }

    public void Dispose()
    {
        _stop.Cancel();
        _mutex.Dispose();
    }
}
