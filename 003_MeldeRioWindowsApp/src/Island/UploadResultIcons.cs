namespace MeldeRio.Windows.App.Island;

/// <summary>Icon names (for <see cref="Icons.Get"/>) of the upload result rows.</summary>
internal static class UploadResultIcons
{
    public static class Lucide
    {
        public static class App
        {
            public const string Close = "Close";
            public const string Video = "Video";
            public const string Copy = Icons.Copy;
        }
    }
}
