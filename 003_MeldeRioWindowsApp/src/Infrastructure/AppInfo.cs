using System.Reflection;
using System.Runtime.InteropServices;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>
/// Facts about this build: its version, its web addresses and the settings given to it at build
/// time (assembly metadata) or by the environment.
/// </summary>
internal static class AppInfo
{
    private const string Website = "https://www.product-site.example/";

    /// <summary>The version shown to the user, without build metadata.</summary>
    public static string VersionText { get; } =
        (typeof(AppInfo).Assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
            ?? typeof(AppInfo).Assembly.GetName().Version?.ToString(3) ?? "0.0.0").Split('+')[0];

    public static string WebsiteUrl => ReadSetting("WebsiteUrl", "WEBSITE_URL") ?? Website;

    public static string ReleasesUrl => ReadSetting("ReleasesUrl", "RELEASES_URL") ?? Website + "releases/";

    public static string PremiumUrl => ReadSetting("PremiumUrl", "PREMIUM_URL") ?? Website + "premium/";

    /// <summary>Whether the phone companion is offered in this build.</summary>
    public static bool PhoneEnabled => ReadSetting("PhoneEnabled", "PHONE_ENABLED") is { } value
        && bool.TryParse(value, out var enabled) && enabled;

    /// <summary>The crash-report environment: a debug build reports as development.</summary>
    public static string EnvironmentName =>
        ReadSetting("Environment", "SENTRY_ENVIRONMENT")
#if DEBUG
        ?? "development";
#else
        ?? "production";
#endif

    public static string OperatingSystemName => RuntimeInformation.OSDescription;

    /// <summary>The event code logged when a restart after a crash has cleaned up.</summary>
    public const string CrashRecoveryCleanupEvent = "crash.recovery.cleanup";

    /// <summary>
    /// A build-time setting: the assembly metadata under name, else the environment variable
    /// fallbackName; null when neither is set.
    /// </summary>
    public static string? ReadSetting(string name, string fallbackName)
    {
        string? value = typeof(AppInfo).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == name)?.Value;
        if (string.IsNullOrWhiteSpace(value)) value = Environment.GetEnvironmentVariable(fallbackName);
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }
}
