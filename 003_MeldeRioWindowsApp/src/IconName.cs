namespace MeldeRio.Windows.App;

/// <summary>Names of icons for <see cref="Icons.Get"/>.</summary>
internal static class IconName
{
    public const string Clock = "Clock";
    public const string Cursor = "Cursor";
    public const string Wifi = "Wifi";
    public const string Wrench = "Wrench";
}
