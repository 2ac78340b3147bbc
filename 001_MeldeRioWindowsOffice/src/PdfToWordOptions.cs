namespace MeldeRio.Windows.Office;

/// <summary>
/// Optional passwords for the PDF-to-Word conversion, keyed by input file.
/// </summary>
public sealed record PdfToWordOptions
{
    /// <summary>
    /// May be null, so that no per-file password is supplied.
    /// </summary>
    public IReadOnlyDictionary<string, string>? Passwords { get; init; }
}
