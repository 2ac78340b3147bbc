namespace MeldeRio.Windows.App.Garden;

/// <summary>What the last settled day did to the tree; written lower-case on the wire.</summary>
internal enum GardenReport
{
    None,
    Thirsty,
    Died,
    Grew,
    Bloomed,
}
