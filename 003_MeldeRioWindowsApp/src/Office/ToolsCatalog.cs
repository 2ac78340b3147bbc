/*
 * Decides which tools and labels apply to files a user drops in, judging each file by its
 * extension alone. CanUse checks a whole group of files against one tool id from All.
 * RejectedRoute picks a fallback tool for a single path, and Badge gives the type label and status
 * text for it; both consult the OfficeFormats family lookup alongside the PDF and picture checks.
 * ErrorText turns an OfficeErrorKind into localized text. All members are static and keep no
 * state, so they can be called in any order.
 */
using System.IO;
using System.Linq;
using MeldeRio.Windows.Office.Engines;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Office;

/// <summary>拖放引导中的一个目标工具。</summary>
internal sealed record ToolsTarget(string Id, string Name, string Sub, bool Start, bool Locked);

/// <summary>
/// 拖放引导：提示文本与目标工具列表。
/// </summary>
internal sealed record ToolsDrag(string Hint, IReadOnlyList<ToolsTarget> Targets);

/// <summary>
/// The tool ids in All, CanUse and RejectedRoute are compared as plain string literals, so an id
/// must be spelled identically in each place.
/// </summary>
internal static class ToolsCatalog
{
    /// <summary>The extension of PDF files, as the library writes them.</summary>
    internal const string PdfExtension = ".pdf";

    /// <summary>Between page numbers in a pages text that PageRanges.Parse reads.</summary>
    internal const string PageListSeparator = ",";

    /// <summary>The operation name a failed save is reported under.</summary>
    internal const string SaveOperation = "save";

    /// <summary>The screenshots list; no tool screen has this id, so only screens of other ids insert plainly.</summary>
    internal const string Screenshots = "screenshots";

    /// <summary>
    /// Read from the resources on each access rather than stored once.
    /// </summary>
    internal static string PdfFilter => Strings.Tools_PdfFilter;

    /// <summary>The picture formats by name: PNG, JPG, TIFF, BMP (in this order).</summary>
    internal static readonly (string Name, string Extension)[] PictureFormats =
        [("PNG", ".png"), ("JPG", ".jpg"), ("TIFF", ".tif"), ("BMP", ".bmp")];

    /// <summary>受支持文件的扩展名。</summary>
    internal static readonly string[] Extensions = new[]
    {
        ".doc", ".docx", ".xls", ".xlsx", ".xlt", ".ppt", ".pptx", ".wps", ".et", ".dps", ".wpt", ".ett", ".dpt",
        ".pdf", ".jpg", ".jpeg", ".png", ".bmp", ".tif", ".tiff", ".webp", ".gif",
    };

    /// <summary>
    /// Builds a fresh array on each access, so every caller gets its own copy and the resource
    /// strings are read again. The first argument is the id that CanUse and RejectedRoute match
    /// against.
    /// </summary>
    internal static ToolEntry[] All => new[]
    {
        new ToolEntry("to-pdf", Strings.Tools_ToPdf, Strings.Tools_ToPdf_Desc, Strings.Tools_Convert, "ToolToPdf"),
        new ToolEntry("pictures-to-pdf", Strings.Tools_PicturesToPdf, Strings.Tools_PicturesToPdf_Desc, Strings.Tools_Convert, "ToolPicturesToPdf"),
        new ToolEntry("pdf-to-pictures", Strings.Tools_PdfToPictures, Strings.Tools_PdfToPictures_Desc, Strings.Tools_Convert, "ToolPdfToPictures"),
        new ToolEntry("pdf-to-word", Strings.Tools_PdfToWord, Strings.Tools_PdfToWord_Desc, Strings.Tools_Convert, "ToolPdfToWord"),
        new ToolEntry("convert-picture", Strings.Tools_ConvertPicture, Strings.Tools_ConvertPicture_Desc, Strings.Tools_Convert, "ToolConvertPicture"),
        new ToolEntry("compress-picture", Strings.Tools_CompressPicture, Strings.Tools_CompressPicture_Desc, Strings.Tools_Convert, "ToolCompressPicture"),
        new ToolEntry("view-pdf", Strings.Tools_View, Strings.Tools_View_Desc, "PDF", "ToolViewPdf"),
        new ToolEntry("organize-pdf", Strings.Tools_Organize, Strings.Tools_Organize_Desc, "PDF", "ToolOrganizePdf"),
        new ToolEntry("draw-pdf", Strings.Tools_Draw, Strings.Tools_Draw_Desc, "PDF", "ToolDrawPdf"),
        new ToolEntry("merge-pdf", Strings.Tools_MergePdf, Strings.Tools_MergePdf_Desc, "PDF", "ToolMergePdf"),
        new ToolEntry("split-pdf", Strings.Tools_SplitPdf, Strings.Tools_SplitPdf_Desc, "PDF", "ToolSplitPdf"),
        new ToolEntry("compress-pdf", Strings.Tools_CompressPdf, Strings.Tools_CompressPdf_Desc, "PDF", "ToolCompressPdf"),
        new ToolEntry("merge-excel", Strings.Tools_MergeExcel, Strings.Tools_ExcelDescription, Strings.Tools_Document, "ToolMergeExcel"),
        new ToolEntry("merge-word", Strings.Tools_MergeWord, Strings.Tools_WordDescription, Strings.Tools_Word, "ToolMergeWord"),
    };

    /// <summary>
    /// 工具能否直接处理放入的文件组。
    /// </summary>
    internal static bool CanUse(string tool, IReadOnlyList<string> files)
    {
        // An empty group passes for any id, even one not in All.
        if (files.Count == 0) return true;
        // Merge tools need at least two files, and the view, organize, draw, split and
        // PDF-to-pictures tools take exactly one PDF. For example, two PDFs give true for
        // merge-pdf but false for split-pdf. Ids not listed here yield false.
        return tool switch
        {
            "to-pdf" => files.All(f => WordPresentation.Accepts(Path.GetExtension(f))
                                       || OfficeFormats.FamilyOf(Path.GetExtension(f)) == OfficeFamily.Word),
            "pictures-to-pdf" or "convert-picture" or "compress-picture" => files.All(IsPicture),
            "merge-excel" => files.Count >= 2
                             && files.All(f => OfficeFormats.FamilyOf(Path.GetExtension(f)) == OfficeFamily.Excel),
            "merge-word" => files.Count >= 2 && files.All(WordPresentation.Accepts),
            "merge-pdf" => files.Count >= 2 && files.All(IsPdf),
            "pdf-to-word" or "compress-pdf" => files.All(IsPdf),
            "pdf-to-pictures" or "split-pdf"
                or "view-pdf" or "organize-pdf" or "draw-pdf"
                => files.Count == 1 && IsPdf(files[0]),
            _ => false,
        };
    }

    internal static bool IsPicture(string file)
    {
        // The extension is lowercased first, so photo.JPG counts. This list includes gif and webp,
        // which are not among PictureFormats.
        return Path.GetExtension(file).ToLowerInvariant() is ".png" or ".jpg" or ".jpeg" or ".bmp" or ".gif" or ".tif" or ".tiff" or ".webp";
    }

    private static bool IsPdf(string file)
    {
        return Path.GetExtension(file).Equals(".pdf", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>路径指向受支持文件时返回建议的工具 id，否则为 null。</summary>
    internal static string RejectedRoute(string file)
    {
        // A folder gets no route, even if its name ends in a known extension.
        if (Directory.Exists(file)) return null;
        // Pictures and PDFs are checked before the Office family lookup. So a.png goes to
        // pictures-to-pdf and b.pdf goes to view-pdf, whatever FamilyOf says about them.
        if (IsPicture(file)) return "pictures-to-pdf";
        if (IsPdf(file)) return "view-pdf";
        if (OfficeFormats.FamilyOf(Path.GetExtension(file)) != null) return "to-pdf";
        return null;
    }

    /// <summary>
    /// The label and status come from the first test that matches: Office family first, then PDF,
    /// then picture, then the bare extension.
    /// </summary>
    internal static (string Label, string Status) Badge(string file)
    {
        // 类型标签按格式家族走。
        var family = OfficeFormats.FamilyOf(Path.GetExtension(file));
        if (family != null)
        {
            // A family other than these three leaves the switch and falls through to the PDF and
            // picture checks below.
            switch (family)
            {
                case OfficeFamily.Word:
                    return ("DOC", Strings.Tools_StatusAccepted);
                case OfficeFamily.Excel:
                    // Only .xlsx and .xlt are labelled XLS. Any other extension that FamilyOf
                    // places in the Excel family gets OLD.
                    var w = Path.GetExtension(file).ToLowerInvariant() is ".xlsx" or ".xlt";
                    return (w ? "XLS" : "OLD", Strings.Tools_StatusAccepted);
                case OfficeFamily.PowerPoint:
                    return ("PPT", Strings.Tools_StatusAccepted);
            }
        }
        if (IsPdf(file)) return ("PDF", Strings.Tools_StatusAccepted);
        if (IsPicture(file)) return ("IMG", Strings.Tools_StatusImage);
        // Other files show their extension without the dot, in capitals; for example, notes.txt
        // gives TXT. A file with no extension gets an empty label.
        return (Path.GetExtension(file).TrimStart('.').ToUpperInvariant(), Strings.Tools_StatusUnsupported);
    }

    /// <summary>
    /// This overload never selects the PDF size-limit text, because it passes the flag as false.
    /// </summary>
    internal static string ErrorText(OfficeErrorKind kind)
        => ErrorText(kind, false);

    /// <summary>
    /// <paramref name="encryptedPdfTooLarge"/> 为真且错误为加密超限时，使用 PDF 大小上限文案。
    /// </summary>
    internal static string ErrorText(OfficeErrorKind kind, bool encryptedPdfTooLarge)
    {
        // Checked before the switch because Unsupported otherwise maps to the generic
        // unsupported text; only the caller's flag selects the PDF size-limit message.
        if (kind == OfficeErrorKind.Unsupported && encryptedPdfTooLarge)
            return Strings.Tools_PdfSizeLimit;
        // Any kind not listed here falls back to the unknown-error text.
        return kind switch
        {
            OfficeErrorKind.FileLocked => Strings.Tools_ErrorFileLocked,
            OfficeErrorKind.PasswordRequired => Strings.Tools_ErrorPasswordRequired,
            OfficeErrorKind.WrongPassword => Strings.Tools_ErrorWrongPassword,
            OfficeErrorKind.Damaged => Strings.Tools_ErrorDamaged,
            OfficeErrorKind.EngineMissing => Strings.Tools_NoEngine,
            OfficeErrorKind.Unsupported => Strings.Tools_ErrorUnsupported,
            OfficeErrorKind.Timeout => Strings.Tools_ErrorTimeout,
            OfficeErrorKind.Cancelled => Strings.Tools_Cancelled,
            OfficeErrorKind.DiskFull => Strings.Tools_ErrorDiskFull,
            OfficeErrorKind.NoText => Strings.Tools_ErrorNoText,
            _ => Strings.Tools_ErrorUnknown,
        };
    }
}
