using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ExcelDataReader;
using MeldeRio.Windows.Office.Excel;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Signatures;
using MeldeRio.Windows.Office.Word;
using PdfSharp.Pdf.Signatures;

namespace MeldeRio.Windows.Tests.Office;

/// <summary>The Excel and Word merges, CSV sniffing and signature inspection.</summary>
public sealed class OfficeJobTests : OfficeTestBase
{
    private static List<object?[]> Rows(string xlsx, out int sheets)
    {
        // ExcelDataReader needs the code-page encodings that .NET does not register by default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        using var stream = File.OpenRead(xlsx);
        using var reader = ExcelReaderFactory.CreateReader(stream);
        // ResultsCount counts sheets, while Read walks only the first sheet.
        sheets = reader.ResultsCount;
        var rows = new List<object?[]>();
        while (reader.Read()) rows.Add(Enumerable.Range(0, reader.FieldCount).Select(reader.GetValue).ToArray());
        return rows;
    }

    [Fact]
    public async Task MergeExcel_StacksXlsxAndCsvRowsUnderOneHeader()
    {
        var xlsx = OfficeFiles.Xlsx(InFolder("north.xlsx"), ["Name", "City"], ["Ana", "Lyon"]);
        var csv = InFolder("south.csv");
        // The CSV is semicolon-delimited, so the merge has to sniff the delimiter.
        File.WriteAllText(csv, "Name;City\nBo;Nice\nCy;Pau\n");

        // Stacking writes one header with a "Source file" column first. Each source adds rows
        // without its own header: 1 plus 2 rows under the header makes 4.
        var job = await RunAsync("merge-excel", [xlsx, csv], new MergeExcelOptions { Mode = ExcelMergeMode.StackRows });

        Assert.Equal(JobStatus.Done, job.Status);
        Assert.Equal(InFolder("north (merged).xlsx"), Assert.Single(job.Outputs));
        var rows = Rows(job.Outputs[0], out var sheets);
        Assert.Equal(1, sheets);
        Assert.Equal(["Source file", "Name", "City"], rows[0]);
        Assert.Equal(["north.xlsx", "Ana", "Lyon"], rows[1]);
        // Row 3 is the last CSV row, which shows the CSV header was not repeated.
        Assert.Equal(["south.csv", "Cy", "Pau"], rows[3]);
        Assert.Equal(4, rows.Count);
    }

    [Fact]
    public async Task MergeExcel_KeepSheets_GivesEachSourceItsSheet()
    {
        var first = OfficeFiles.Xlsx(InFolder("one.xlsx"), ["A"], ["1"]);
        var second = OfficeFiles.Xlsx(InFolder("two.xlsx"), ["B"], ["2"]);

        // Each of the 2 sources keeps its own sheet, so the output has 2 sheets.
        var job = await RunAsync("merge-excel", [first, second], new MergeExcelOptions { Mode = ExcelMergeMode.KeepSheets });

        Assert.Equal(JobStatus.Done, job.Status);
        Rows(job.Outputs[0], out var sheets);
        Assert.Equal(2, sheets);
    }

    [Fact]
    public async Task MergeWord_JoinsDocxFilesIntoOne()
    {
        var first = OfficeFiles.Docx(InFolder("intro.docx"), "First part");
        var second = OfficeFiles.Docx(InFolder("body.docx"), "Second part");

        // The output is named after the first input.
        var job = await RunAsync("merge-word", [first, second], new MergeWordOptions { Mode = WordMergeMode.PageBreak });

        Assert.Equal(JobStatus.Done, job.Status);
        Assert.Equal(InFolder("intro (merged).docx"), Assert.Single(job.Outputs));
        using var merged = WordprocessingDocument.Open(job.Outputs[0], false);
        var main = merged.MainDocumentPart!;
        // The later documents travel as altChunk parts that Word expands on open.
        var text = main.Document.Body!.InnerText + string.Concat(main.AlternativeFormatImportParts.Select(part =>
        {
            using var stream = part.GetStream();
            using var chunk = WordprocessingDocument.Open(stream, false);
            return chunk.MainDocumentPart!.Document.Body!.InnerText;
        }));
        Assert.Contains("First part", text);
        Assert.Contains("Second part", text);
    }

    [Fact]
    public void MergeWord_RenamesTheStyleANumberingLevelIsLinkedTo()
    {
        var path = OfficeFiles.Docx(InFolder("headings.docx"), "Title");
        using (var document = WordprocessingDocument.Open(path, true))
        {
            var main = document.MainDocumentPart!;
            // The style and the numbering level's link to it are added by hand, since Docx builds
            // neither part.
            main.AddNewPart<StyleDefinitionsPart>().Styles = new Styles(new Style { Type = StyleValues.Paragraph, StyleId = "Heading1" });
            main.AddNewPart<NumberingDefinitionsPart>().Numbering = new Numbering(new AbstractNum(
                new Level(new ParagraphStyleIdInLevel { Val = "Heading1" }) { LevelIndex = 0 }) { AbstractNumberId = 1 });
        }

        // With index 0, Heading1 becomes CB1_Heading1. The numbering level's link must be renamed
        // with it, or it would point at a style that no longer exists.
        WordMerger.IsolateFormatting(path, 0);

        using var merged = WordprocessingDocument.Open(path, false);
        var level = merged.MainDocumentPart!.NumberingDefinitionsPart!.Numbering!.Descendants<ParagraphStyleIdInLevel>().Single();
        Assert.Equal("CB1_Heading1", level.Val!.Value);
    }

    [Fact]
    public void CsvSniffer_FindsDelimiterAndLegacyEncoding()
    {
        var path = InFolder("legacy.csv");
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        // The file is written in code page 1252 with accented letters and no BOM, so the sniffer
        // must tell it from UTF-8 by its bytes alone.
        File.WriteAllText(path, "Nom;Ville\nRené;Besançon\nZoë;Orléans\n", Encoding.GetEncoding(1252));

        var dialect = CsvSniffer.Detect(path);

        Assert.Equal(';', dialect.Delimiter);
        Assert.Equal(1252, dialect.Encoding.CodePage);
    }

    [Fact]
    public void CsvSniffer_ReadsUtf8WithACharacterAcrossTheReadBoundary()
    {
        var path = InFolder("wide.csv");
        // The four-byte emoji starts 3 bytes before the 8192-byte read boundary, and a full read
        // of text follows it.
        var text = "Name,Note\n" + new string('x', 8189 - 10) + "\U0001F600" + string.Concat(Enumerable.Repeat("a,b\n", 2048));
        // The 10 header bytes plus 8179 x's put the emoji at byte 8189. With no BOM, the split
        // character must not make the sniffer reject UTF-8.
        File.WriteAllText(path, text, new UTF8Encoding(false));

        var dialect = CsvSniffer.Detect(path);

        Assert.Equal(65001, dialect.Encoding.CodePage);
        Assert.Equal(',', dialect.Delimiter);
    }

    [Fact]
    public void SignatureInspector_ReportsUnsignedAndSignedFiles()
    {
        var unsigned = OfficeFiles.Pdf(InFolder("plain.pdf"), 1);
        var signed = OfficeFiles.SignedPdf(InFolder("signed.pdf"));

        var none = new PdfSignatureInspector().Inspect(unsigned);
        var report = new PdfSignatureInspector().Inspect(signed);

        // An unsigned file reports None overall and an empty list.
        Assert.Equal(SignatureStatus.None, none.Overall);
        Assert.Empty(none.Signatures);
        var signature = Assert.Single(report.Signatures);
        // The digest matches, but a self-signed certificate is not trusted here.
        Assert.Equal(SignatureStatus.NotTrusted, signature.Status);
        Assert.Equal(SignatureStatus.NotTrusted, report.Overall);
        Assert.Equal("Test", signature.Reason);
        // The widget's area comes back in view space, the size it was drawn at.
        var area = Assert.IsType<SignatureArea>(signature.Area);
        Assert.Equal((0, 200.0, 50.0), (area.Page, Math.Round(area.Rect.Width), Math.Round(area.Rect.Height)));
    }

    [Fact]
    public void SignatureInspector_ChecksAnUntimestampedSignatureAtTheCurrentTime()
    {
        using var key = RSA.Create(2048);
        // The certificate was valid from 30 to 10 days ago, so it has expired now.
        using var certificate = new CertificateRequest("CN=Expired Signer", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1)
            .CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-30), DateTimeOffset.UtcNow.AddDays(-10));
        // The signer claims a time inside the certificate's validity, but no timestamp proves it.
        var signed = OfficeFiles.SignedPdf(InFolder("expired.pdf"), new ClaimedTimeSigner(certificate, DateTime.UtcNow.AddDays(-20)));

        // Trusting the certificate as a custom root removes trust as a cause, so the result
        // depends on time alone.
        var report = new PdfSignatureInspector(policy =>
        {
            policy.TrustMode = X509ChainTrustMode.CustomRootTrust;
            policy.CustomTrustStore.Add(certificate);
        }).Inspect(signed);

        // The claimed time 20 days back is inside the validity, but nothing proves it. The check
        // runs at the current time and the expired certificate gives Invalid, not NotTrusted.
        Assert.Equal(SignatureStatus.Invalid, Assert.Single(report.Signatures).Status);
    }

    private sealed class ClaimedTimeSigner(X509Certificate2 certificate, DateTime claimed) : IDigitalSigner
    {
        public string CertificateName => certificate.GetNameInfo(X509NameType.SimpleName, false);

        /// <summary>
        /// This reserves 8192 bytes in the PDF for the encoded signature, which must fit in that
        /// space.
        /// </summary>
        public Task<int> GetSignatureSizeAsync() => Task.FromResult(8192);

        public Task<byte[]> GetSignatureAsync(Stream stream)
        {
            // The signed ranges cannot seek, so they are read whole at their length.
            var content = new byte[stream.Length];
            stream.ReadExactly(content);
            // A detached signature leaves the content out, so it covers only the signed byte
            // ranges.
            var cms = new SignedCms(new ContentInfo(content), true);
            var signer = new CmsSigner(certificate) { DigestAlgorithm = new Oid("2.16.840.1.101.3.4.2.1") };
            // The claimed time goes in as a signed attribute only; no timestamp token backs it.
            signer.SignedAttributes.Add(new Pkcs9SigningTime(claimed));
            cms.ComputeSignature(signer);
            return Task.FromResult(cms.Encode());
        }
    }

    [Fact]
    public void SpreadsheetDisplay_FormatsWithTheCellsNumberFormat()
    {
        var culture = CultureInfo.InvariantCulture;
        // The invariant culture fixes the separators the expected strings use.
        string Show(object? value, string? format) => SpreadsheetDisplay.Format(new SpreadsheetCell(value, format), culture);

        Assert.Equal("1234.5", Show(1234.5, null));
        Assert.Equal("1,234.50", Show(1234.5, "#,##0.00"));
        // The second section formats negatives, and the minus sign comes from the format rather
        // than being added.
        Assert.Equal("(12.00)", Show(-12.0, "0.00;(0.00)"));
        // The third section applies to zero and prints its quoted text.
        Assert.Equal("zero", Show(0.0, "0;-0;\"zero\""));
        Assert.Equal("45%", Show(0.45, "0%"));
        // "mm" reads as the month after yyyy and as minutes after hh.
        Assert.Equal("2024-03-07 14:05", Show(new DateTime(2024, 3, 7, 14, 5, 0), "yyyy-mm-dd hh:mm"));
        // A number under a date format is read as a day serial: 45358 is 7 March 2024.
        Assert.Equal("07 Mar 24", Show(45358.0, "dd mmm yy"));
        Assert.Equal("2:05 PM", Show(new DateTime(2024, 3, 7, 14, 5, 0), "h:mm AM/PM"));
        Assert.Equal("TRUE", Show(true, "General"));
        // The fourth section applies to text, and @ stands for the value.
        Assert.Equal("Total: x", Show("x", "0;0;0;\"Total: \"@"));
    }
}
