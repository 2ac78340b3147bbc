namespace MeldeRio.Windows.Office.Pictures;

/// <summary>Options for combining image files into one PDF.</summary>
public sealed record PicturesToPdfOptions
{
    /// <summary>The page size used for each image page.</summary>
    public PicturePageSize PageSize { get; init; } = PicturePageSize.A4;

    /// <summary>The page orientation.</summary>
    public PictureOrientation Orientation { get; init; } = PictureOrientation.Auto;

    /// <summary>The margins around the image.</summary>
    public PictureMargin Margin { get; init; } = PictureMargin.Small;

    /// <summary>The optional clockwise rotations, in page order.</summary>
    public IReadOnlyList<int>? Rotations { get; init; }
}
