namespace MeldeRio.Windows.App;

/// <summary>Resource keys of fixed colours that look the same in both themes.</summary>
internal static class TrueColor
{
    public const string PaleGreen = "TrueColor.PaleGreen";
}
