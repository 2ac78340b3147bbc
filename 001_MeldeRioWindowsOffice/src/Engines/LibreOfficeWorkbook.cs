/*
 * Rewrites a spreadsheet package in place according to PdfConvertOptions. Hidden sheets are
 * removed, and unless the scope is Workbook only the active visible sheet is kept. Old sheet
 * indexes are mapped to their new positions so that workbook views and sheet-scoped defined names
 * stay consistent. The calculation chain is dropped when any sheet goes. The surviving sheets get
 * updated tab selection and, optionally, a fit-to-width page setup.
 */
using MeldeRio.Windows.Office.Jobs;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
namespace MeldeRio.Windows.Office.Engines;

internal static class LibreOfficeWorkbook
{
    internal static void Prepare(string path, PdfConvertOptions options)
    {
        using var document = SpreadsheetDocument.Open(path, true);
        var part = document.WorkbookPart ?? throw new InvalidDataException("Missing workbook.");
        var book = part.Workbook ?? throw new InvalidDataException("Missing workbook XML.");
        var sheets = book.Sheets?.Elements<Sheet>().ToArray() ?? [];
        var visible = sheets.Where(sheet => sheet.State is null || sheet.State.Value == SheetStateValues.Visible).ToArray();
        if (visible.Length == 0) throw new InvalidDataException("The workbook has no visible sheets.");
        // An ActiveTab beyond the sheet count, or one pointing at a hidden sheet, falls back to
        // the first visible sheet. For example, with two sheets and ActiveTab 3, active becomes
        // visible[0].
        var tab = book.BookViews?.Elements<WorkbookView>().FirstOrDefault()?.ActiveTab?.Value ?? 0;
        var active = tab < sheets.Length ? sheets[(int)tab] : null;
        if (active is null || !visible.Contains(active)) active = visible[0];
        // Maps each kept sheet's old index to its new index. For sheets [A, hidden B, C] in
        // Workbook scope, it ends as {0→0, 2→1}.
        var retained = new Dictionary<uint, uint>();
        for (uint index = 0; index < sheets.Length; index++)
        {
            var sheet = sheets[index];
            if (visible.Contains(sheet) && (options.ExcelScope == ExcelScope.Workbook || sheet == active))
            {
                retained[index] = (uint)retained.Count;
                continue;
            }
            // The worksheet part is deleted along with its Sheet element so no orphaned part stays
            // in the package. A sheet without a relationship id is treated as corrupt.
            part.DeletePart(sheet.Id?.Value ?? throw new InvalidDataException("Missing worksheet relationship."));
            sheet.Remove();
        }
        if (book.BookViews is not null)
            foreach (var view in book.BookViews.Elements<WorkbookView>())
            {
                // Indexes of removed sheets are not in the map, so GetValueOrDefault sends them to
                // 0, the first kept sheet. In the example, ActiveTab 2 becomes 1 and ActiveTab 1
                // becomes 0.
                view.ActiveTab = retained.GetValueOrDefault(view.ActiveTab?.Value ?? 0);
                view.FirstSheet = retained.GetValueOrDefault(view.FirstSheet?.Value ?? 0);
            }
        if (book.DefinedNames is not null)
        {
            // ToArray snapshots the names so that removing one does not disturb the enumeration. A
            // name scoped to a removed sheet is deleted; any other scoped name gets its new index.
            foreach (var name in book.DefinedNames.Elements<DefinedName>().ToArray())
                if (name.LocalSheetId is { } value)
                    if (retained.TryGetValue(value.Value, out var sheet)) name.LocalSheetId = sheet;
                    else name.Remove();
            if (!book.DefinedNames.HasChildren) book.DefinedNames.Remove();
        }
        // The calculation chain records cells by sheet index, and those indexes no longer match
        // once a sheet is gone, so the chain is dropped.
        if (retained.Count != sheets.Length)
            if (part.CalculationChainPart is { } chain) part.DeletePart(chain);
        foreach (var sheet in book.Sheets!.Elements<Sheet>())
            if (part.GetPartById(sheet.Id!) is WorksheetPart sheetPart)
            {
                var worksheet = sheetPart.Worksheet ?? throw new InvalidDataException("Missing worksheet XML.");
                if (worksheet.SheetViews is not null)
                    foreach (var view in worksheet.SheetViews.Elements<SheetView>()) view.TabSelected = ReferenceEquals(sheet, active);
                if (options.FitAllColumnsOnOnePage)
                {
                    worksheet.SheetProperties ??= new SheetProperties();
                    worksheet.SheetProperties.PageSetupProperties ??= new PageSetupProperties();
                    worksheet.SheetProperties.PageSetupProperties.FitToPage = true;
                    var setup = worksheet.GetFirstChild<PageSetup>();
                    // AddChild with true inserts the new PageSetup at its schema-required position
                    // among the worksheet's children.
                    if (setup is null) worksheet.AddChild(setup = new PageSetup(), true);
                    setup.FitToWidth = 1;
                    // FitToHeight 0 leaves the number of pages down unconstrained, so only the
                    // width is fitted onto one page.
                    setup.FitToHeight = 0;
                }
            }
    }
}
