namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>Event codes usage tracking records on its own.</summary>
internal static class EventCodes
{
    public const string AppStart = "app-start";
}
