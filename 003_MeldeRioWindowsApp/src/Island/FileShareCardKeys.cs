namespace MeldeRio.Windows.App.Island;

/// <summary>Theme resource keys of the share result card (<see cref="FileShareWindow"/>).</summary>
internal static class FileShareCardKeys
{
    /// <summary>Failure text.</summary>
    public const string FailureText = "RedInk";

    /// <summary>The code digits and the copy button at rest.</summary>
    public const string CodeInk = "TextPrimary";

    /// <summary>The digit cells.</summary>
    public const string DigitCellFill = "MeldeRio.SubtleFill";

    /// <summary>The copy button once copied.</summary>
    public const string CopiedInk = "TextSuccess";
}
