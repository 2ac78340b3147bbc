namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>Event codes of dialogs that crash reporting lets through as breadcrumbs.</summary>
internal static class DialogCodes
{
    public const string GridFileLoadSucceeded = "dialog.grid.file.load.succeeded";
    public const string GridFileLoadFailed = "dialog.grid.file.load.failed";
    public const string UnsupportedSchemeCancelled = "dialog.unsupported.scheme.cancelled";
    public const string UnsupportedSchemeOpenRequested = "dialog.unsupported.scheme.open.requested";
}
