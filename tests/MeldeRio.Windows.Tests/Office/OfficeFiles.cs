using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Wordprocessing;
using MeldeRio.Windows.Office.Fonts;
using PdfSharp.Drawing;
using PdfSharp.Pdf;
using PdfSharp.Pdf.Signatures;

namespace MeldeRio.Windows.Tests.Office;

/// <summary>Makes the small PDF, Word and Excel files the Office tests run on.</summary>
internal static class OfficeFiles
{
    /// <summary>A PDF whose page i reads "Page i"; uncompressed streams make it compressible.</summary>
    public static string Pdf(string path, int pages, string? password = null, bool compressible = false)
    {
        // Build returns an unsaved document, so the password set next applies to the file written.
        using var document = Build(pages, compressible);
        if (password is not null) document.SecuritySettings.UserPassword = password;
        document.Save(path);
        return path;
    }

    /// <summary>A one-page PDF signed with a fresh self-signed certificate.</summary>
    public static string SignedPdf(string path, IDigitalSigner? signer = null)
    {
        // Every call makes a fresh key and certificate. Validity starts a day back, so a small
        // clock difference cannot make it not yet valid.
        using var key = RSA.Create(2048);
        var request = new CertificateRequest("CN=Office Test Signer", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        // The PFX round trip with Exportable yields a certificate whose private key the default
        // signer can use.
        using var exportable = X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx, "x"), "x", X509KeyStorageFlags.Exportable);
        using var document = Build(1, false);
        // Without a signer the default one signs with SHA-256. Tests pass their own signer to
        // control the signed attributes.
        DigitalSignatureHandler.ForDocument(document, signer ?? new PdfSharpDefaultSigner(exportable, PdfMessageDigestType.SHA256, null),
            new DigitalSignatureOptions { Reason = "Test", Rectangle = new XRect(50, 50, 200, 50), AppearanceHandler = new BoxAppearance() });
        document.Save(path);
        return path;
    }

    public static string Docx(string path, string text)
    {
        using var document = WordprocessingDocument.Create(path, WordprocessingDocumentType.Document);
        // The document is one paragraph of one run, with no styles or numbering parts.
        document.AddMainDocumentPart().Document = new Document(new Body(new DocumentFormat.OpenXml.Wordprocessing.Paragraph(
            new DocumentFormat.OpenXml.Wordprocessing.Run(new DocumentFormat.OpenXml.Wordprocessing.Text(text)))));
        return path;
    }

    /// <summary>A workbook with one sheet holding the rows as inline strings.</summary>
    public static string Xlsx(string path, params string[][] rows)
    {
        using var document = SpreadsheetDocument.Create(path, SpreadsheetDocumentType.Workbook);
        var workbook = document.AddWorkbookPart();
        workbook.Workbook = new Workbook();
        var sheet = workbook.AddNewPart<WorksheetPart>();
        // Inline strings need no shared-string part, and every value reads back as text.
        sheet.Worksheet = new Worksheet(new SheetData(rows.Select(row => new Row(row.Select(value =>
            new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new DocumentFormat.OpenXml.Spreadsheet.Text(value)) })))));
        // The sheet must be listed in Sheets under its part's relationship id, or readers find no
        // sheet.
        workbook.Workbook.AppendChild(new Sheets(new Sheet { Id = workbook.GetIdOfPart(sheet), SheetId = 1, Name = "Data" }));
        return path;
    }

    /// <summary>The signature widget drawn as a plain box: the default one needs a font not installed here.</summary>
    private sealed class BoxAppearance : PdfSharp.Pdf.Annotations.IAnnotationAppearanceHandler
    {
        public void DrawAppearance(XGraphics graphics, XRect rect) => graphics.DrawRectangle(XPens.Black, rect);
    }

    private static PdfDocument Build(int pages, bool compressible)
    {
        // The font resolver must be in place before the first XFont is created.
        OfficeFontResolver.EnsureInstalled();
        var document = new PdfDocument();
        // Content streams are left uncompressed only when a compressible file is asked for, so a
        // compressor has something to shrink.
        document.Options.CompressContentStreams = !compressible;
        var font = new XFont(OfficeFontResolver.AnnotationFamily, 20);
        for (int i = 1; i <= pages; i++)
        {
            var page = document.AddPage();
            using var graphics = XGraphics.FromPdfPage(page);
            graphics.DrawString($"Page {i}", font, XBrushes.Black, new XPoint(72, 100));
            // 200 grey lines at 3-point steps run from y 120 to 717, giving long repetitive
            // streams.
            for (int line = 0; compressible && line < 200; line++)
                graphics.DrawLine(XPens.Gray, 72, 120 + line * 3, 500, 120 + line * 3);
        }
        return document;
    }
}
