namespace MeldeRio.Windows.App.Screenshot;

/// <summary>A recipient in plain terms, whichever of the app's lists it came from.</summary>
internal sealed record CaptureRecipient(
    string Id, string Name, bool Pc, string? Avatar, bool Active,
    bool Phone = false, bool Off = false, string? Side = null)
{
    /// <summary>The id of the user's own phone row.</summary>
    public const string OwnId = "own-phone";
}

/// <summary>
/// The last colour and thickness chosen, kept in memory for the app's run.
/// </summary>
internal sealed class ScreenshotPreferences
{
    /// <summary>
    /// Thickness is in DIP, as the annotations are drawn in the selection's DIP frame.
    /// </summary>
    public double Thickness { get; set; } = 4;

    /// <summary>
    /// The default colour applies until the user picks another; nothing here keeps it past the run.
    /// </summary>
    public System.Windows.Media.Color Color { get; set; }
        = System.Windows.Media.Color.FromRgb(0xE5, 0x39, 0x35);
}
