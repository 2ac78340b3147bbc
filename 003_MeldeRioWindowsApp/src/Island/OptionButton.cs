namespace MeldeRio.Windows.App.Island;

/// <summary>The style of a row in a pick list (a recording device).</summary>
internal static class OptionButton
{
    public const string Key = "OptionButton";
}
