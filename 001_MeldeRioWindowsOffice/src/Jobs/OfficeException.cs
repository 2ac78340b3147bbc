namespace MeldeRio.Windows.Office.Jobs;

/// <summary>
/// A failure of a known kind, reported for the file that caused it. A given message comes back
/// unchanged; without one the message is the kind's name.
/// </summary>
public sealed class OfficeException : Exception
{
    public OfficeException(OfficeErrorKind kind, string? filePath = null, Exception? inner = null, string? message = null)
        : base(message ?? kind.ToString(), inner)
    {
        Kind = kind;
        FilePath = filePath;
    }

    public OfficeErrorKind Kind { get; }

    /// <summary>The file the failure belongs to, when one is known.</summary>
    public string? FilePath { get; }
}
