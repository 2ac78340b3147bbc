namespace MeldeRio.Windows.App.Garden;

/// <summary>The ground a field shows before any garden says otherwise.</summary>
internal static class Ground
{
    public const string Start = GardenPolicy.Meadow;
}
