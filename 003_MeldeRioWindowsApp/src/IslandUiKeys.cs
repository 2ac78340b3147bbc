namespace MeldeRio.Windows.App;

/// <summary>Resource keys of the island's send receipt, usage rings and garden visit pot.</summary>
internal static class IslandUiKeys
{
    /// <summary>
    /// Every key starts with "IslandUi.". A resource is found only if it is defined under exactly
    /// this string, so renaming one side breaks the lookup.
    /// </summary>
    public const string BrushOnReceiptError = "IslandUi.BrushOnReceiptError";
    public const string BrushReceiptError = "IslandUi.BrushReceiptError";
    public const string BrushReceiptRescue = "IslandUi.BrushReceiptRescue";
    public const string BrushSuccess = "IslandUi.BrushSuccess";
    public const string BrushUsageAmber = "IslandUi.BrushUsageAmber";
    public const string BrushUsageAmberLight = "IslandUi.BrushUsageAmberLight";
    public const string BrushUsageWhite = "IslandUi.BrushUsageWhite";
    public const string VisitPot = "IslandUi.VisitPot";
}
