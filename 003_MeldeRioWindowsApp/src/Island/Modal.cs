namespace MeldeRio.Windows.App.Island;

/// <summary>Theme resource keys and tag values of the recording setup panel (<see cref="RecordSetupPanel"/>).</summary>
internal static class Modal
{
    /// <summary>Off switches, hints and the resting meter bars.</summary>
    public const string Inactive = "TextTertiary";

    /// <summary>On switches and the chosen device.</summary>
    public const string Active = "AccentPrimary";

    /// <summary>The track behind off icons and quiet meter bars.</summary>
    public const string Rule = "IslandRule";

    /// <summary>Tag of the device line whose list is open, which the template rings.</summary>
    public const string Attention = "Attention";

    /// <summary>Tag of the chosen device row.</summary>
    public const string Accent = "Accent";
}
