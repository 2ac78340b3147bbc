namespace MeldeRio.Windows.App.Island;

/// <summary>Where the pet companion wants to be.</summary>
internal enum PetGoal
{
    /// <summary>Inside the island.</summary>
    Docked,

    /// <summary>Sitting beside the island (music).</summary>
    Beside,

    /// <summary>Out on the desktop.</summary>
    Roam,
}
