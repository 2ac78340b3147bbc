namespace MeldeRio.Windows.App.Garden;

/// <summary>Where the garden's sprite sheets are packed into the program.</summary>
internal static class DesktopAssets
{
    public const string ArtBase = "pack://application:,,,/Assets/Garden/";
}
