namespace MeldeRio.Windows.App.Island;

/// <summary>Theme resource keys of the share result card (<see cref="FileShareWindow"/>).</summary>
internal static class MochiTokens
{
    /// <summary>Failure text.</summary>
    public const string Red = "RedInk";

    /// <summary>The code digits and the copy button at rest.</summary>
    public const string Graphite = "TextPrimary";

    /// <summary>The digit cells.</summary>
    public const string Wash = "MeldeRio.SubtleFill";

    /// <summary>The copy button once copied.</summary>
    public const string Mint = "TextSuccess";
}
