/*
 * Wraps a folder entry with its selection flag and row mode for display. Name, color and count
 * pass straight through from the entry, and the mode becomes three visibilities that show the
 * resting, renaming or confirming parts.
 */
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

/// <summary>One row of the folder rail: selected, or in a mode.</summary>
internal sealed record FolderRowView(FolderEntry Entry, bool Selected, FolderRowMode Mode)
{
    public string Name => Entry.Name;
    public System.Windows.Media.Brush Color => Entry.Color;
    public string Count => Entry.Count;

    /// <summary>
    /// Renaming shows only the edit part and Confirming only the confirm part; any value outside
    /// the three modes collapses all three.
    /// </summary>
    public System.Windows.Visibility NormalVisibility => Mode == FolderRowMode.Resting ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    public System.Windows.Visibility EditVisibility => Mode == FolderRowMode.Renaming ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
    public System.Windows.Visibility ConfirmVisibility => Mode == FolderRowMode.Confirming ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

    /// <summary>
    /// Fills the delete question with the entry's name each time it is read.
    /// </summary>
    public string DeleteAsk => Strings.Format(Strings.Bm_DeleteAsk, Entry.Name);
    public string RenameTip => Strings.Bm_Rename;
    public string DeleteTip => Strings.Bm_Delete;
    public string SaveTip => Strings.Bm_SaveName;
    public string CancelTip => Strings.Bm_Cancel;
    public string NameLabel => Strings.Bm_FolderName;

    /// <summary>
    /// Returns the folder name, so plain text displays of the row show that name.
    /// </summary>
    public override string ToString() => Name;
}
