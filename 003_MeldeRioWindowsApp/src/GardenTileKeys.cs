namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the garden's shop and ground tiles; the key is the member's name.</summary>
internal static class GardenTileKeys
{
    public const string AccentDot = nameof(AccentDot);
    public const string Body = nameof(Body);
    public const string CutoutButton = nameof(CutoutButton);
    public const string Deep = nameof(Deep);
    public const string Field = nameof(Field);
    public const string KeyFill = nameof(KeyFill);
    public const string Seagreen = nameof(Seagreen);
    public const string SelectedFill = nameof(SelectedFill);
    public const string WarmWhite = nameof(WarmWhite);
}
