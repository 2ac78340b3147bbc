using System.Globalization;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>
/// The account's plan and the caps of the free plan. The account decides IsPremium; until it has
/// answered, the free caps apply. A null cap means no limit.
/// </summary>
internal static class Plan
{
    private const string FreePet = "dove";
    private static bool premium;

    /// <summary>Raised when IsPremium changes.</summary>
    public static event Action? Changed;

    /// <summary>Set from the signed-in account; false until the account says otherwise.</summary>
    public static bool IsPremium
    {
        get => premium;
        set
        {
            if (premium == value) return;
            premium = value;
            Changed?.Invoke();
        }
    }

    public static int? MaxNotes => IsPremium ? null : 20;

    public static int? MaxBookmarks => IsPremium ? null : 20;

    public static int? MaxBookmarkFolders => IsPremium ? null : 3;

    /// <summary>The largest picture sent to the cloud.</summary>
    public static int ImageBytes => IsPremium ? 20 << 20 : 10 << 20;

    /// <summary>Pictures that may be sent to the cloud each day.</summary>
    public static int ImagesPerDay => IsPremium ? 200 : 20;

    /// <summary>The largest file sent to another PC on the local network.</summary>
    public static long LanFileBytes => IsPremium ? 2_000_000_000L : 500_000_000L;

    /// <summary>The largest file shared through the cloud.</summary>
    public static long CloudFileBytes => IsPremium ? 2_000_000_000L : 500_000_000L;

    /// <summary>The free plan has the first pet only.</summary>
    public static bool HasPet(string id) => IsPremium || id == FreePet;

    /// <summary>A byte count as text in decimal units: "500 MB", "1.5 GB".</summary>
    public static string Size(long bytes)
    {
        string[] units = ["B", "KB", "MB", "GB", "TB"];
        double value = bytes;
        int unit = 0;
        while (value >= 1000 && unit < units.Length - 1)
        {
            value /= 1000;
            unit++;
        }
        return value.ToString(unit == 0 ? "0" : "0.#", CultureInfo.CurrentCulture) + " " + units[unit];
    }
}
