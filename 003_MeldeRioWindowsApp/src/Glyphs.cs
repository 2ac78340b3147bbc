namespace MeldeRio.Windows.App;

/// <summary>Names of icons for <see cref="Icons.Get"/>, and the stop mark drawn as text.</summary>
internal static class Glyphs
{
    public const string Cancel = "Cancel";
    public const string ChevronLeft = "ChevronLeft";
    public const string ChevronRight = "ChevronRight";
    public const string Correct = "Correct";
    public const string Error = "Error";
    public const string Incense = "Incense";
    public const string LanDevice = "LanDevice";
    public const string Success = "Success";
    public const string Warning = "Warning";

    /// <summary>The stop square of the Segoe MDL2 Assets font.</summary>
    public const string StopSquare = "\uE71A";
}
