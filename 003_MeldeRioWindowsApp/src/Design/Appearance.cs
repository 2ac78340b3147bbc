namespace MeldeRio.Windows.App.Design;

/// <summary>Binding paths that follow the owner's look.</summary>
internal static class Appearance
{
    /// <summary>The owner's foreground, which the theme sets for dark and light alike.</summary>
    public const string OwnerForeground = "Foreground";
}
