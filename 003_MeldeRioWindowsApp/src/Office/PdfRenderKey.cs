/*
 * Names a rendered page image by page index and DPI; record-struct value equality makes equal
 * pairs compare equal.
 */
namespace MeldeRio.Windows.App.Office;

internal readonly record struct PdfRenderKey(int Page, double Dpi);
