/*
 * Two ways to combine Excel input: keep separate sheets or stack rows.
 */
namespace MeldeRio.Windows.Office.Excel;

public enum ExcelMergeMode { KeepSheets, StackRows }
