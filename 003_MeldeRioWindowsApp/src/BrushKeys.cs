namespace MeldeRio.Windows.App;

/// <summary>Resource keys of brushes, under the names the island's pet corner reads them.</summary>
internal static class BrushKeys
{
    public const string SecondaryText = TokenKeys.SecondaryText;
}
