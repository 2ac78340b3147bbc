namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the island's card fills; the key is the member's name.</summary>
internal static class IslandColors
{
    public const string CardFill = nameof(CardFill);
    public const string CardFlat = nameof(CardFlat);
}
