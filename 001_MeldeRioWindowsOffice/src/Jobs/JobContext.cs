namespace MeldeRio.Windows.Office.Jobs;

/// <summary>A tool's view of one run — its inputs, the work folder, a progress sink, the tool's options, and
/// (optionally) a result value.</summary>
public sealed class JobContext
{
    private readonly Action<double> _report;
    private bool _closed;
    private readonly object _gate = new();
    private readonly List<ProducedFile> _produced = [];

    internal JobContext(IReadOnlyList<string> inputs, string workFolder, Action<double> report, object? options = null)
    {
        Inputs = inputs;
        WorkFolder = workFolder;
        _report = report;
        Options = options;
    }

    /// <summary>The input document paths.</summary>
    public IReadOnlyList<string> Inputs { get; }

    /// <summary>The per-run scratch folder in which produced outputs are placed.</summary>
    public string WorkFolder { get; }

    /// <summary>The tool's options for this run.</summary>
    public object? Options { get; }

    /// <summary>The value the tool set. Null for a tool that sets none.</summary>
    public object? Result { get; private set; }

    /// <summary>Sets the run's result — its <see cref="Result"/> — for a caller awaiting the outcome in memory.</summary>
    public void SetResult(object? result) => Result = result;

    /// <summary>Reports how far the tool has got, in <c>[0, 1]</c>.</summary>
    public void Report(double progress) => _report(progress);

    /// <summary>Registers a produced output from a display-neutral file name and returns the path to write it to,
    /// a unique name in the work folder that keeps the extension.</summary>
    public string Produce(string desiredFileName, string? sourceInput = null)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(desiredFileName);
        // Rejects any name with a folder part, and "." or "..", so the destination cannot leave
        // the work folder.
        if (System.IO.Path.GetFileName(desiredFileName) != desiredFileName || desiredFileName is "." or "..")
            throw new ArgumentException("An output name must be a file name, without a folder.", nameof(desiredFileName));
        var extension = System.IO.Path.GetExtension(desiredFileName);
        if (extension.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            throw new OfficeException(OfficeErrorKind.Unsupported); // an extension can contain invalid characters
        // The gate keeps the closed check and the add together, so a Produce racing Close either
        // registers before the snapshot or throws.
        lock (_gate)
        {
            if (_closed) throw new InvalidOperationException("The tool run has finished.");
            // The file on disk gets a fresh GUID name plus the kept extension, so two outputs with
            // the same desired name never collide; the desired name travels only in the record.
            var destination = System.IO.Path.Combine(WorkFolder, Guid.NewGuid().ToString("N") + extension);
            _produced.Add(new ProducedFile(destination, desiredFileName, sourceInput));
            return destination;
        }
    }

    /// <summary>
    /// Marks the run finished and hands back a copy of the registered outputs; any later Produce
    /// call throws, so no path can be given out after this list is taken.
    /// </summary>
    internal ProducedFile[] Close() { lock (_gate) { _closed = true; return [.. _produced]; } }

    internal sealed record ProducedFile(string Path, string DesiredName, string? SourceInput);
}
