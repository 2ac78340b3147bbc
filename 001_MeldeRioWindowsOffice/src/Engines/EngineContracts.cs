/*
 * Conversion engine contract: an engine has a name, says which extensions it accepts, and converts
 * files to PDF or OOXML asynchronously.
 */
namespace MeldeRio.Windows.Office.Engines;

public enum ExcelScope { Workbook, ActiveSheet }

public enum PowerPointLayout { Slides, NotesPages, Handouts }

public interface IConversionEngine : IDisposable
{
    string Name { get; }
    bool CanConvert(string extension);
    Task ToPdfAsync(string input, string output, PdfConvertOptions options, CancellationToken token);
    Task ToOoxmlAsync(string input, string output, CancellationToken token);
}
