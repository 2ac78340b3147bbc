/*
 * Decides which Word files the merge tool takes, reads a .docx page size in millimetres, and turns
 * that size and the merge settings into list and dialog text. Accepts and NeedsEngine split the
 * formats: only plain .docx is opened here. The other accepted formats give no page size, and when
 * the engine is missing they produce a Banner message and block CanMerge. Read feeds Meta, which
 * names a standard paper size or prints the measured size.
 */
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Word;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using Body = DocumentFormat.OpenXml.Wordprocessing.Body;
using System.IO;

namespace MeldeRio.Windows.App.Office;

/// <summary>单个 .docx 的页面规格(物理绘图面,用来摆预览盘)。</summary>
internal sealed record WordPage(double Width, double Height, bool Landscape);

/// <summary>文档合并的页面呈现规则。</summary>
internal static class WordPresentation
{
    /// <summary>只收 Word 的 OPC 格式。</summary>
    internal static bool Accepts(string path)
    {
        // Path.GetExtension returns an empty string for a path without an extension, so such files
        // are rejected.
        var extension = Path.GetExtension(path).ToLowerInvariant();
        return extension is ".docx" or ".docm" or ".dotx" or ".dotm";
    }

    /// <summary>除 .docx 以外的可接受格式都要交给引擎处理。</summary>
    internal static bool NeedsEngine(string path)
        => Accepts(path) && !Path.GetExtension(path).Equals(".docx", StringComparison.OrdinalIgnoreCase);

    /// <summary>读取 .docx 的物理绘图面:取正文里的第一个分节属性的页面尺寸(twips,1440=英寸,换算成毫米),
    /// 缺省/非法返回 null;需要引擎的格式直接返回 null。</summary>
    internal static WordPage? Read(string path)
    {
        // Formats that need the engine are never opened here, so they report no page size.
        if (NeedsEngine(path)) return null;
        using (var stream = File.OpenRead(path))
        {
            // A file whose first eight bytes match the listed signature is rejected as Unsupported
            // before the package is opened; a file shorter than eight bytes skips this check.
            Span<byte> magic = stackalloc byte[8];
            if (stream.Read(magic) == 8
                && magic.SequenceEqual(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }))
                throw new OfficeException(OfficeErrorKind.Unsupported, path);
        }
        try
        {
            // The package is opened read-only. Package and format errors become Damaged, but a
            // missing body throws InvalidDataException, which the catch filter lets through
            // unchanged.
            using var document = WordprocessingDocument.Open(path, false);
            var body = document.MainDocumentPart?.Document?.Body
                ?? throw new InvalidDataException();
            var size = body.Descendants<SectionProperties>().FirstOrDefault()?.GetFirstChild<PageSize>();
            // Only the first section's page size counts; a missing, zero or negative width or
            // height gives null.
            if (size?.Width?.Value is not > 0 || size.Height?.Value is not > 0) return null;
            // Converts twips to millimetres, for example 11906 × 25.4 / 1440 = 210.0 mm.
            var (width, height) = (size.Width.Value * 25.4 / 1440, size.Height.Value * 25.4 / 1440);
            // A page counts as landscape when it is marked so, or when it is wider than tall even
            // without the orientation attribute.
            return new WordPage(width, height, size.Orient?.Value == PageOrientationValues.Landscape || size.Width.Value > size.Height.Value);
        }
        catch (Exception exception) when (exception is DocumentFormat.OpenXml.Packaging.OpenXmlPackageException or FileFormatException)
            { throw new OfficeException(OfficeErrorKind.Damaged, path, exception); }
    }

    /// <summary>列表副标题里的页面描述(尺寸匹配标准纸型才报名字)。</summary>
    internal static string Meta(WordPage? page)
    {
        // A null page, such as a format that needs the engine, shows a dash instead of a size.
        if (page is null) return "—";
        var (shortSide, longSide) = (Math.Min(page.Width, page.Height), Math.Max(page.Width, page.Height));
        // 标准纸型(单位 毫米,先短边后长边; 0.5 mm 以内算同一纸型)
        (string, double, double)[] pageSizes =
        [
            (Strings.Tools_A4, 210, 297), (Strings.Tools_Letter, 215.9, 279.4),
            (Strings.Tools_A3, 297, 420), (Strings.Tools_A5, 148, 210),
            (Strings.Tools_Legal, 215.9, 355.6),
        ];
        // Sides are compared short to long, so 279.4 × 215.9 still matches Letter. With no match,
        // FirstOrDefault returns a default tuple whose null Item1 triggers the numeric
        // width×height fallback.
        var size = pageSizes.FirstOrDefault(p => Math.Abs(shortSide - p.Item2) < 0.5 && Math.Abs(longSide - p.Item3) < 0.5).Item1
            ?? page.Width.ToString("R0", Strings.Culture ?? System.Globalization.CultureInfo.CurrentCulture) + "×"
            + page.Height.ToString("R0", Strings.Culture ?? System.Globalization.CultureInfo.CurrentCulture) + " mm";
        // The orientation word is lowercased with the same culture used for the numbers.
        return size + " · " + (page.Landscape ? Strings.Tools_Landscape : Strings.Tools_Portrait).ToLower(Strings.Culture ?? System.Globalization.CultureInfo.CurrentCulture);
    }

    /// <summary>合并模式的功能文案。</summary>
    internal static string Description(WordMergeMode mode) => mode == WordMergeMode.PageBreak
        ? Strings.Tools_WordPageHint : Strings.Tools_WordSectionHint;

    /// <summary>默认合并名(第一个文件名 + " 合并版.docx")。</summary>
    internal static string DefaultName(string? first) => Path.GetFileNameWithoutExtension(first ?? Strings.Tools_Word) + " 合并版.docx";

    /// <summary>合并名: 干净、能生成出可读文件名,扩展名必须正好是 .docx。</summary>
    internal static bool ValidName(string? name)
        => !string.IsNullOrWhiteSpace(name)
        && name.IndexOfAny(Path.GetInvalidFileNameChars()) < 0
        && name.EndsWith(".docx", StringComparison.OrdinalIgnoreCase)
        && !string.IsNullOrWhiteSpace(Path.GetFileNameWithoutExtension(name));

    /// <summary>需要引擎但引擎不可用时的横幅文案。</summary>
    internal static string? Banner(IEnumerable<string> paths, bool engineAvailable)
        => !engineAvailable && paths.FirstOrDefault(NeedsEngine) is { } legacy
        ? Strings.Format(Strings.Tools_WordOldFormat, Path.GetFileName(legacy)) : null;

    /// <summary>可以拼版吗? (需要引擎的格式仅在引擎在手时可用)</summary>
    internal static bool CanMerge(IReadOnlyList<string> paths, bool engineAvailable)
        => paths.Count >= 2 && paths.All(Accepts) && Banner(paths, engineAvailable) is null;
}
