namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>Log categories that crash reporting lets through as breadcrumbs.</summary>
internal static class LogCategories
{
    public const string Speech = "speech";
}
