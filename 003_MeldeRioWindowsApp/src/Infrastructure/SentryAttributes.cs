namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>Names of the attributes a Sentry log carries that usage tracking overwrites.</summary>
internal static class SentryAttributes
{
    public const string DeviceId = "sentry.device.id";
    public const string OtelDeviceId = "device.id";
    public const string OsName = "os.name";
    public const string OsVersion = "os.version";
    public const string OrganizationId = "sentry.org.id";
}
