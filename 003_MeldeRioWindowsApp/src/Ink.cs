namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the inks and fills the tools and incense screens draw with, and the separator between their texts.</summary>
internal static class Ink
{
    public const string Blue = "Ink.Blue";
    public const string Container = "Ink.Container";
    public const string OnContainer = "Ink.OnContainer";
    public const string Ink1 = "Ink.Ink1";
    public const string Ink2 = "Ink.Ink2";
    public const string Ink3 = "Ink.Ink3";
    public const string TextPrimary = "Ink.TextPrimary";
    public const string TextSecondary = "Ink.TextSecondary";
    public const string TextTertiary = "Ink.TextTertiary";
    public const string Tray = "Ink.Tray";

    /// <summary>The separator between a name and its details.</summary>
    public const string Sep = " · ";
}
