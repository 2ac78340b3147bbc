using System.Windows.Media;

namespace MeldeRio.Windows.App.Clipboard;

/// <summary>A normalised clipboard snapshot. Deliberately holds no live <c>Clipboard*Data</c> interfaces:
/// COM interface pointers are apartment-bound, so retaining one past the capture window risks destabilising
/// the companion. Everything a retained image needs is copied out of the clipboard up front instead.</summary>
internal sealed record ClipboardEntry
{
    /// <summary>Session-local identifier.</summary>
    public required long Id { get; init; }

    public required ClipboardKind Kind { get; init; }

    /// <summary>Hash of the normalised payload, used for duplicate collapsing.</summary>
    public required string Hash { get; init; }

    public required DateTimeOffset CopiedAt { get; init; }

    public string? SourceApp { get; init; }

    /// <summary>Text body for Text and Url entries; the caption of a Bundle.</summary>
    public string? Text { get; init; }

    /// <summary>Path list for File entries.</summary>
    public IReadOnlyList<string>? Files { get; init; }

    /// <summary>PNG bytes for Image entries.</summary>
    public byte[]? PngBytes { get; init; }

    /// <summary>Bounded in-memory thumbnail. Null leaves a neutral placeholder.</summary>
    public ImageSource? Thumbnail { get; init; }

    /// <summary>Decoded pixel width of the retained PNG. 0 when unknown.</summary>
    public int PixelWidth { get; init; }

    /// <summary>Decoded pixel height of the retained PNG. 0 when unknown.</summary>
    public int PixelHeight { get; init; }

    /// <summary>Whether the user pinned this entry.</summary>
    public bool Pinned { get; init; }

    /// <summary>Explicit folder assignment. Null means the entry sits at the root.</summary>
    public string? FolderId { get; init; }

    /// <summary>Every retained image of a multi-image Bundle.</summary>
    public IReadOnlyList<ClipImage>? Images { get; init; }

    /// <summary>Non-null once the user has Saved this entry. The id names its encrypted file on disk.</summary>
    public string? BundleId { get; init; }

    /// <summary>True once the user has saved this entry.</summary>
    public bool Saved => BundleId is not null;

    /// <summary>Cloud URL for this entry. Null when there is none.</summary>
    public CloudLink? Link { get; init; }
}

/// <summary>One signed download URL for a saved copy.</summary>
internal sealed record CloudLink(System.Uri Url, DateTimeOffset ExpiresAt);
