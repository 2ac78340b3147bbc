namespace MeldeRio.Windows.App.Share;

/// <summary>The app's name where it marks things it leaves on the machine, such as its temp folders.</summary>
internal static class AppBranding
{
    public const string Id = "MeldeRio";
}
