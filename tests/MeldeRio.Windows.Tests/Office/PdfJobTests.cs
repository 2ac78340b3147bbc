using System.Drawing;
using MeldeRio.Windows.Office;
using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Pdf.Annotations;
using PdfSharp.Pdf.IO;
using PointF = MeldeRio.Windows.Office.Pdf.Annotations.PointF;

namespace MeldeRio.Windows.Tests.Office;

/// <summary>The PDF tools, each run through the job runner as the App runs them.</summary>
public sealed class PdfJobTests : OfficeTestBase
{
    /// <summary>
    /// Each generated page holds only "Page N", so these texts show which source pages were kept
    /// and in what order.
    /// </summary>
    private static string[] PageTexts(string path)
    {
        using var document = PdfiumDocument.Open(path);
        return Enumerable.Range(0, document.PageCount).Select(page => document.GetText(page).Trim()).ToArray();
    }

    [Fact]
    public async Task MergePdf_JoinsEverySourcePageInOrder()
    {
        var first = OfficeFiles.Pdf(InFolder("a.pdf"), 2);
        var second = OfficeFiles.Pdf(InFolder("b.pdf"), 3);

        var job = await RunAsync("merge-pdf", [first, second]);

        Assert.Equal(JobStatus.Done, job.Status);
        Assert.Equal(InFolder("a (merged).pdf"), Assert.Single(job.Outputs));
        // The two pages of a.pdf come first, then the three of b.pdf, in the order the inputs were
        // given.
        Assert.Equal(["Page 1", "Page 2", "Page 1", "Page 2", "Page 3"], PageTexts(job.Outputs[0]));
        Assert.Equal(new FileInfo(job.Outputs[0]).Length, job.OutputBytes);
    }

    /// <summary>
    /// EachPage pads page numbers to three digits, EveryN leaves a short last group, and Ranges
    /// keep the order written rather than document order.
    /// </summary>
    [Theory]
    [InlineData(SplitPdfMode.EachPage, 1, null, new[] { "in (p001).pdf", "in (p002).pdf", "in (p003).pdf" })]
    [InlineData(SplitPdfMode.EveryN, 2, null, new[] { "in (1-2).pdf", "in (3).pdf" })]
    [InlineData(SplitPdfMode.Ranges, 1, "3, 1-2", new[] { "in (3).pdf", "in (1-2).pdf" })]
    public async Task SplitPdf_WritesOneFilePerGroup(SplitPdfMode mode, int n, string? ranges, string[] names)
    {
        var input = OfficeFiles.Pdf(InFolder("in.pdf"), 3);

        var job = await RunAsync("split-pdf", [input], new SplitPdfOptions { Mode = mode, N = n, Ranges = ranges });

        Assert.Equal(JobStatus.Done, job.Status);
        Assert.Equal(names, job.Outputs.Select(Path.GetFileName));
        // Three pages across all outputs means no page was lost or doubled.
        Assert.Equal(3, job.Outputs.Sum(output => PageTexts(output).Length));
    }

    [Fact]
    public async Task CompressPdf_Light_WritesASmallerFile()
    {
        var input = OfficeFiles.Pdf(InFolder("big.pdf"), 2, compressible: true);
        // With an output folder given, the result keeps the input's own file name there.
        var output = Path.Combine(Folder, "out");

        var job = await RunAsync("compress-pdf", [input], new CompressPdfOptions { Level = PdfCompressionLevel.Light }, output);

        Assert.Equal(JobStatus.Done, job.Status);
        var result = Assert.IsType<CompressResult>(job.Result);
        // The compressible source shrinks, so the compressed file replaces the original instead of
        // keeping it.
        Assert.False(result.KeptOriginal);
        Assert.True(result.After < result.Before);
        Assert.Equal(Path.Combine(output, "big.pdf"), Assert.Single(job.Outputs));
        Assert.Equal(["Page 1", "Page 2"], PageTexts(job.Outputs[0]));
    }

    [Fact]
    public async Task ExtractPdf_TakesTheChosenPagesInDocumentOrder()
    {
        var input = OfficeFiles.Pdf(InFolder("doc.pdf"), 4);

        var job = await RunAsync("extract-pdf", [input], new ExtractPdfOptions { Pages = "4, 2" });

        Assert.Equal(JobStatus.Done, job.Status);
        Assert.Equal("doc (extracted).pdf", Path.GetFileName(Assert.Single(job.Outputs)));
        // The pages come out in document order even though "4, 2" lists them in reverse.
        Assert.Equal(["Page 2", "Page 4"], PageTexts(job.Outputs[0]));
    }

    [Fact]
    public async Task PageEditor_SavesRotateDeleteReorderAndMarks()
    {
        var path = OfficeFiles.Pdf(InFolder("edit.pdf"), 3);
        using (var editor = PdfPageEditor.Open(path))
        {
            // Page 1 is rotated, page 2 deleted, then the last page moved to the front, leaving
            // page 3 and then the rotated page 1.
            editor.Rotate([0], 90);
            editor.Delete([1]);
            editor.Move([1], 0);
            // Mark indices count pages after the edits above, so the ink lands on page 3 and the
            // text on page 1.
            editor.AddMark(0, new InkMark([[new PointF(10, 10), new PointF(60, 40)]], Color.Red, 2));
            editor.AddMark(1, new TextMark(new RectF(20, 20, 200, 40), "Checked", 12, Color.Blue));
            Assert.True(editor.IsDirty);
            await editor.SaveAsync();
        }

        Assert.Equal(["Page 3", "Page 1"], PageTexts(path));
        using var saved = PdfReader.Open(path, PdfDocumentOpenMode.Import);
        Assert.Equal([0, 90], saved.Pages.Cast<PdfSharp.Pdf.PdfPage>().Select(page => page.Rotate));
        Assert.IsType<InkMark>(Assert.Single(PdfAnnotationWriter.List(saved.Pages[0])));
        Assert.Equal("Checked", Assert.IsType<TextMark>(Assert.Single(PdfAnnotationWriter.List(saved.Pages[1]))).Text);
    }

    [Fact]
    public void Flatten_PaintsTheMarkWhereItSits_WhenThePageLeavesAScaleActive()
    {
        var path = InFolder("flat.pdf");
        using (var document = new PdfSharp.Pdf.PdfDocument())
        {
            var page = document.AddPage();
            page.Width = PdfSharp.Drawing.XUnit.FromPoint(200);
            page.Height = PdfSharp.Drawing.XUnit.FromPoint(200);
            // The page's content ends with a doubling scale that no Q undoes.
            ((PdfSharp.Pdf.PdfDictionary)page.Contents.AppendContent()).CreateStream("2 0 0 2 0 0 cm\n"u8.ToArray());
            // The mark is flattened into the content after the open scale, so this checks it is
            // drawn at its own size and place, not doubled.
            PdfAnnotationWriter.Add(page, new RectMark(new RectF(20, 20, 40, 40), Color.Red, 4));
            PdfAnnotationWriter.Flatten(page);
            document.Save(path);
        }

        using var flat = PdfiumDocument.Open(path);
        var image = flat.Render(0, 72);
        // The rectangle's left edge at x 20, halfway up at y 40, is row 160 counted from the top.
        var pixel = 160 * image.Stride + 20 * 4;
        // Blue byte 0x00 and red byte 0xFF means the pixel is the red stroke.
        Assert.Equal((0x00, 0xFF), (image.Bgra[pixel], image.Bgra[pixel + 2]));
    }

    [Fact]
    public void Pdfium_RendersAPageAndReadsItsText()
    {
        var path = OfficeFiles.Pdf(InFolder("render.pdf"), 1);
        using var document = PdfiumDocument.Open(path);

        var page = document.Render(0, 72);
        var size = document.PageSize(0);

        Assert.Equal((int)Math.Round(size.Width), page.Width);
        // A stride of width × 4 means the rows carry no padding.
        Assert.Equal(page.Width * 4, page.Stride);
        Assert.Equal(0xFF, page.Bgra[0]); // white background
        Assert.Contains(page.Bgra, value => value < 0x80); // the dark text
        Assert.Equal("Page 1", document.GetText(0).Trim());
        var hit = Assert.Single(document.Search(0, "page"));
        // The lowercase query matches "Page" at offset 0 for its 4 characters.
        Assert.Equal((0, 4), (hit.Start, hit.Count));
        // The word sits at (72, 100) in view space: origin top-left, y down, baseline at 100.
        var rect = Assert.Single(hit.Rects);
        Assert.InRange(rect.X, 70, 76);
        Assert.InRange(rect.Y, 80, 100);
        Assert.Equal("Page", document.SelectWord(0, rect.X + 2, rect.Y + rect.Height / 2).Text);
    }

    [Fact]
    public async Task EncryptedPdf_NeedsItsPassword_AndMergesWithIt()
    {
        var input = OfficeFiles.Pdf(InFolder("locked.pdf"), 2, password: "secret");

        // Without a password the job fails as PasswordRequired and names the file, while a wrong
        // one fails as WrongPassword.
        var missing = await RunAsync("split-pdf", [input]);
        var wrong = await RunAsync("split-pdf", [input], new SplitPdfOptions { Password = "nope" });
        // Merge passwords are keyed by input path.
        var merged = await RunAsync("merge-pdf", [input], new MergePdfOptions { Passwords = new Dictionary<string, string> { [input] = "secret" } });

        Assert.Equal((JobStatus.Failed, OfficeErrorKind.PasswordRequired, input), (missing.Status, missing.Error, missing.ErrorFile));
        Assert.Equal((JobStatus.Failed, OfficeErrorKind.WrongPassword), (wrong.Status, wrong.Error));
        Assert.Equal(JobStatus.Done, merged.Status);
        // The first source's encryption is put back on the merged file.
        Assert.Throws<MeldeRio.Windows.Office.Jobs.OfficeException>(() => PdfiumDocument.Open(merged.Outputs[0]).Dispose());
        using var reopened = PdfiumDocument.Open(merged.Outputs[0], "secret");
        Assert.Equal(2, reopened.PageCount);
    }

    [Fact]
    public async Task DamagedPdf_FailsAsDamaged()
    {
        var input = InFolder("broken.pdf");
        // The header is valid but the body is not, so the file is reported as damaged and no
        // output is left.
        File.WriteAllText(input, "%PDF-1.7\nthis is not a PDF body\n");

        var job = await RunAsync("merge-pdf", [input]);

        Assert.Equal((JobStatus.Failed, OfficeErrorKind.Damaged, input), (job.Status, job.Error, job.ErrorFile));
        Assert.Empty(job.Outputs);
    }
}
