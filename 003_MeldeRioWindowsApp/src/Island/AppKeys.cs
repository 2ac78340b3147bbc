namespace MeldeRio.Windows.App.Island;

/// <summary>Theme resource keys for what worked and what failed.</summary>
internal static class AppKeys
{
    public const string Success = "TextSuccess";
    public const string Error = "TextDanger";
}
