namespace MeldeRio.Windows.App.Design;

/// <summary>Theme brush keys of the glass action buttons (<see cref="Island.GlassAction"/>).</summary>
internal static class GlassActionBrushKeys
{
    /// <summary>The progress arc.</summary>
    public const string ProgressArc = "AccentBrush";

    /// <summary>The done tick.</summary>
    public const string DoneTick = "TextPrimary";

    /// <summary>The button's background off a picture.</summary>
    public const string OffPictureBackground = "CBHoverBrush";

    /// <summary>The button's text off a picture.</summary>
    public const string OffPictureText = "TextSecondary";

    /// <summary>A failure.</summary>
    public const string Failure = "TextDanger";
}
