namespace MeldeRio.Windows.Office.Jobs;

/// <summary>
/// One run of a tool on its inputs, as the <see cref="JobRunner"/> keeps it. Only the runner
/// changes it; listeners read it when JobChanged is raised.
/// </summary>
public sealed class OfficeJob
{
    internal OfficeJob(Guid batchId, string toolId, IReadOnlyList<string> inputs, string? outputFolder, object? options)
    {
        BatchId = batchId;
        ToolId = toolId;
        Inputs = inputs;
        OutputFolder = outputFolder;
        Options = options;
    }

    public Guid Id { get; } = Guid.NewGuid();
    public Guid BatchId { get; }
    public string ToolId { get; }
    public IReadOnlyList<string> Inputs { get; }
    public object? Options { get; }

    /// <summary>Where outputs go; null puts each beside its source input.</summary>
    public string? OutputFolder { get; internal set; }

    public JobStatus Status { get; internal set; } = JobStatus.Waiting;

    /// <summary>How far the run has got, in <c>[0, 1]</c>.</summary>
    public double Progress { get; internal set; }

    public IReadOnlyList<string> Outputs { get; internal set; } = [];
    public long OutputBytes { get; internal set; }

    /// <summary>The value the tool set, e.g. a <see cref="Pdf.CompressResult"/>.</summary>
    public object? Result { get; internal set; }

    public OfficeErrorKind? Error { get; internal set; }

    /// <summary>The file the failure belongs to, when the tool named one.</summary>
    public string? ErrorFile { get; internal set; }

    /// <summary>True when the run failed on an encrypted PDF above the in-memory size limit.</summary>
    public bool EncryptedPdfTooLarge { get; internal set; }

    /// <summary>The file name of the first input.</summary>
    public string DisplayName => Inputs.Count == 0 ? ToolId : Path.GetFileName(Inputs[0]);
}
