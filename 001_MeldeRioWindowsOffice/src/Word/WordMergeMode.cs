/*
 * Whether merged Word documents are joined by new sections or by page breaks.
 */
namespace MeldeRio.Windows.Office.Word;

public enum WordMergeMode { NewSection, PageBreak }
