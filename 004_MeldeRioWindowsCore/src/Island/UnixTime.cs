namespace MeldeRio.Windows.Core.Island;

/// <summary>
/// Builds instants from seconds that arrived as untrusted JSON.
///
/// <see cref="DateTimeOffset.FromUnixTimeSeconds"/> throws for anything <see cref="DateTime"/>
/// cannot hold; these return null instead.
/// </summary>
internal static class UnixTime
{
    /// <summary>
    /// The bounds come from DateTimeOffset itself, so the checks below match exactly what
    /// FromUnixTimeSeconds accepts.
    /// </summary>
    private static readonly long MinSeconds = DateTimeOffset.MinValue.ToUnixTimeSeconds();
    private static readonly long MaxSeconds = DateTimeOffset.MaxValue.ToUnixTimeSeconds();

    public static DateTimeOffset? FromSeconds(long seconds) =>
        seconds < MinSeconds || seconds > MaxSeconds ? null : DateTimeOffset.FromUnixTimeSeconds(seconds);

    public static DateTimeOffset? FromMilliseconds(long ms) =>
        ms / 1000 < MinSeconds || ms / 1000 > MaxSeconds ? null : DateTimeOffset.FromUnixTimeMilliseconds(ms);
}
