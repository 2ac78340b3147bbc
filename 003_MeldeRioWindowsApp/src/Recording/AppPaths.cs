namespace MeldeRio.Windows.App.Recording;

/// <summary>Programs the recorder starts, by full path so no look-up along PATH can swap them.</summary>
internal static class AppPaths
{
    public static string ExplorerPath { get; } =
        Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Windows), "explorer.exe");
}
