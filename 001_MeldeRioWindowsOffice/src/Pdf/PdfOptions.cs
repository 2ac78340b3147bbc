/*
 * Choices for PDF compression strength and for how a PDF is split.
 */
namespace MeldeRio.Windows.Office.Pdf;

public enum PdfCompressionLevel { Light, Medium, Strong }

public enum SplitPdfMode { EveryN, Ranges, EachPage }
