namespace MeldeRio.Windows.App.Island;

/// <summary>Marks where a folder rail's premium line splits into its gold lead and the rest.</summary>
internal static class PendingChange
{
    /// <summary>The lead keeps the seam's first character; the second is dropped between the two runs.</summary>
    public const string Seam = ". ";
}
