namespace MeldeRio.Windows.App.Island;

/// <summary>The fixed texts of a phone file row (<see cref="PhoneFileRow"/>): extensions, its badge and the names of the properties it announces.</summary>
internal static class PhoneFileRowTexts
{
    public const string Png = ".png";
    public const string Jpg = ".jpg";
    public const string Jpeg = ".jpeg";
    public const string Gif = ".gif";
    public const string Bmp = ".bmp";
    public const string Tif = ".tif";
    public const string Tiff = ".tiff";
    public const string Webp = ".webp";
    public const string Pdf = ".pdf";

    /// <summary>The badge of a file whose extension is too long or missing.</summary>
    public const string File = "FILE";

    public const string Pct = "%";

    /// <summary>A file name stem, so an extension alone reads as a file name.</summary>
    public const string NameStem = "file";

    public const string Progress = nameof(PhoneFileRow.Progress);

    /// <summary>The row's text, which turns into the percentage while receiving.</summary>
    public const string Meta = nameof(PhoneFileRow.Meta);

    public const string BarVisibility = nameof(PhoneFileRow.BarVisibility);
    public const string TickVisibility = nameof(PhoneFileRow.TickVisibility);
    public const string RowOpacity = nameof(PhoneFileRow.RowOpacity);
}
