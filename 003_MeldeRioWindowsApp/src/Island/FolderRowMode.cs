namespace MeldeRio.Windows.App.Island;

/// <summary>What a row of the folder rail shows; the names are also the rail template's part names.</summary>
internal enum FolderRowMode
{
    Resting,
    Renaming,
    Confirming,
}
