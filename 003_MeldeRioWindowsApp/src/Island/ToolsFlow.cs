namespace MeldeRio.Windows.App.Island;

/// <summary>The tools menu rows that need an Office engine before they can run (ids of <c>Office.ToolsCatalog</c>).</summary>
internal static class ToolsFlow
{
    /// <summary>Office files to PDF: needs any Office engine.</summary>
    public const string NotesID = "to-pdf";

    /// <summary>PDF to Word: needs Word itself.</summary>
    public const string AIEntryID = "pdf-to-word";
}
