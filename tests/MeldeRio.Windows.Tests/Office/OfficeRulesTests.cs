using MeldeRio.Windows.Office.Jobs;
using MeldeRio.Windows.Office.Pdf;
using MeldeRio.Windows.Office.Word;

namespace MeldeRio.Windows.Tests.Office;

/// <summary>The rules the jobs rest on: page ranges, and how failures become error kinds.</summary>
public sealed class OfficeRulesTests : OfficeTestBase
{
    /// <summary>
    /// Order is kept and repeats are dropped. In "3, 1-4" page 3 gives 2, then 1-4 adds 0, 1 and 3.
    /// An open start or end runs to the first or last page.
    /// </summary>
    [Theory]
    [InlineData("3, 1-4", 5, new[] { 2, 0, 1, 3 })]
    [InlineData("-2", 5, new[] { 0, 1 })]
    [InlineData("4-", 5, new[] { 3, 4 })]
    [InlineData(" 2 , 2 ", 5, new[] { 1 })]
    public void PageRanges_ParseForwardRangesZeroBased(string text, int count, int[] pages) =>
        Assert.Equal(pages, PageRanges.Parse(text, count));

    /// <summary>
    /// Reversed ranges, pages outside 1 to 5, signs, inner spaces, a third bound and empty text are
    /// all refused. The message names the valid range.
    /// </summary>
    [Theory]
    [InlineData("5-3")]
    [InlineData("0")]
    [InlineData("6")]
    [InlineData("+2")]
    [InlineData("1 000")]
    [InlineData("1-2-3")]
    [InlineData("")]
    public void PageRanges_RefuseWhatIsNotAForwardRangeOfThePages(string text)
    {
        var error = Assert.Throws<OfficeException>(() => PageRanges.Parse(text, 5));
        Assert.Equal(OfficeErrorKind.Unsupported, error.Kind);
        Assert.Contains("from 1 to 5", error.Message);
    }

    [Fact]
    public void Guard_TurnsStructureFailuresIntoDamaged_AndLetsOthersPass()
    {
        // Guard turns a structure failure into Damaged with the file path and keeps the cause as
        // the inner exception.
        var damaged = Assert.Throws<OfficeException>(() => PdfFile.Guard<int>("x.pdf", () => throw new InvalidCastException()));
        Assert.Equal((OfficeErrorKind.Damaged, "x.pdf"), (damaged.Kind, damaged.FilePath));
        Assert.IsType<InvalidCastException>(damaged.InnerException);

        // Cancellation, IO errors and OfficeException pass through unchanged, so they keep their
        // own kind.
        Assert.Throws<OperationCanceledException>(() => PdfFile.Guard<int>("x.pdf", () => throw new OperationCanceledException()));
        Assert.Throws<IOException>(() => PdfFile.Guard<int>("x.pdf", () => throw new IOException()));
        var office = Assert.Throws<OfficeException>(() => PdfFile.Guard<int>("x.pdf", () => throw new OfficeException(OfficeErrorKind.WrongPassword)));
        Assert.Equal(OfficeErrorKind.WrongPassword, office.Kind);
    }

    [Fact]
    public void Classify_MapsFailuresToKinds()
    {
        var recorded = new IOException();
        // Corrupt marks this one instance. Classify reports it as Damaged, while an unmarked
        // IOException stays Unknown.
        OfficeErrors.Corrupt(recorded);

        // The HResult decides: these two codes map to FileLocked and DiskFull.
        Assert.Equal(OfficeErrorKind.FileLocked, OfficeErrors.Classify(new IOException("locked", unchecked((int)0x80070020))));
        Assert.Equal(OfficeErrorKind.DiskFull, OfficeErrors.Classify(new IOException("full", unchecked((int)0x80070070))));
        Assert.Equal(OfficeErrorKind.Damaged, OfficeErrors.Classify(recorded));
        Assert.Equal(OfficeErrorKind.Damaged, OfficeErrors.Classify(new InvalidDataException()));
        // TaskCanceledException counts as a cancellation.
        Assert.Equal(OfficeErrorKind.Cancelled, OfficeErrors.Classify(new TaskCanceledException()));
        Assert.Equal(OfficeErrorKind.Timeout, OfficeErrors.Classify(new TimeoutException()));
        // Plain IO and access errors, and a missing native library, stay Unknown.
        Assert.Equal(OfficeErrorKind.Unknown, OfficeErrors.Classify(new UnauthorizedAccessException()));
        Assert.Equal(OfficeErrorKind.Unknown, OfficeErrors.Classify(new DllNotFoundException()));
    }

    [Fact]
    public async Task MergeWord_FailsAsDamagedOnABrokenDocx()
    {
        var good = OfficeFiles.Docx(InFolder("good.docx"), "Fine");
        var broken = InFolder("broken.docx");
        // These few bytes are a file that no docx reader can open.
        File.WriteAllBytes(broken, [(byte)'P', (byte)'K', 3, 4, 1, 2, 3, 4, 5, 6, 7, 8]);

        var job = await RunAsync("merge-word", [good, broken], new MergeWordOptions());

        Assert.Equal((JobStatus.Failed, OfficeErrorKind.Damaged), (job.Status, job.Error));
        // A failed merge leaves no partial output behind.
        Assert.Empty(Directory.GetFiles(Folder, "*merged*"));
    }
}
