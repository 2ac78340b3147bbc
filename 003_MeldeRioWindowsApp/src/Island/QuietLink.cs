namespace MeldeRio.Windows.App.Island;

/// <summary>The style of a quiet in-text link.</summary>
internal static class QuietLink
{
    public const string Key = "QuietLink";
}
