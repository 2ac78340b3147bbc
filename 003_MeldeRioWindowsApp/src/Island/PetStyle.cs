namespace MeldeRio.Windows.App.Island;

/// <summary>How the pet companion behaves once it is out of the island.</summary>
internal enum PetStyle
{
    /// <summary>Free on the desktop, chasing the cursor.</summary>
    Roaming,

    /// <summary>Held beside the island.</summary>
    Attached,
}
