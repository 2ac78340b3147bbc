namespace MeldeRio.Windows.Office.Engines;

/// <summary>What an inspected document is.</summary>
public enum OfficeFamily { Word, Excel, PowerPoint }

/// <summary>The extension alone decides which engine owns a file.</summary>
public static class OfficeFormats
{
    /// <summary>
    /// The comparison is case-insensitive; an unknown extension, or one given without its dot,
    /// yields null.
    /// </summary>
    public static OfficeFamily? FamilyOf(string extension) => extension.ToLowerInvariant() switch
    {
        ".docx" or ".dotx" or ".docm" or ".doc" or ".dot" or ".rtf" or ".odt" => OfficeFamily.Word,
        ".xlsx" or ".xlsm" or ".xlsb" or ".ods" or ".xls" or ".csv" or ".tsv" => OfficeFamily.Excel,
        ".pptx" or ".ppsx" or ".odp" or ".ppt" or ".pps" => OfficeFamily.PowerPoint,
        _ => null,
    };
}
