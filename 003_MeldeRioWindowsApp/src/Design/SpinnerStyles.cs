namespace MeldeRio.Windows.App.Design;

/// <summary>Style keys of busy indicators.</summary>
internal static class SpinnerStyles
{
    public const string Spinner = "CBSpinner";
}
