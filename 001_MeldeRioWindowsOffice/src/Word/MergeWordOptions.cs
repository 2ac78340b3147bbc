namespace MeldeRio.Windows.Office.Word;

/// <summary>Word output of a merge.</summary>
public sealed record MergeWordOptions
{
    public WordMergeMode Mode { get; init; }

    /// <summary>
    /// Never defaulted here, so it is null unless the creator sets it.
    /// </summary>
    public string? FileName { get; init; }
}
