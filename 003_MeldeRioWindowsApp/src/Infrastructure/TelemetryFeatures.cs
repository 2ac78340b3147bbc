namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>Features usage tracking counts an event towards.</summary>
internal static class TelemetryFeatures
{
    public const string Session = "session";
}
