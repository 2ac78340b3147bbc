namespace MeldeRio.Windows.App.Media;
internal sealed record NowPlaying(string Title, string Artist, string Source, System.Windows.Media.Imaging.BitmapSource? Artwork, bool IsPlaying, bool CanTogglePlayPause, bool CanNext, bool CanPrevious, System.TimeSpan Position, System.TimeSpan Duration, System.DateTimeOffset PositionUpdatedAt, System.DateTimeOffset? PausedAt)
{
    /// <summary>
    /// Estimated current playback position, accounting for time elapsed since the snapshot
    /// was taken (when playing) or frozen at the snapshot value (when paused).
    /// </summary>
    public System.TimeSpan CurrentPosition(System.DateTimeOffset now)
    {
        // Playing adds wall-clock time since the snapshot; a clock earlier than PositionUpdatedAt
        // can yield a negative value, clamped below.
        var pos = IsPlaying ? Position + (now - PositionUpdatedAt) : Position;
        if (pos < System.TimeSpan.Zero)
        {
            return System.TimeSpan.Zero;
        }

        // A Duration of zero or less is treated as unknown, so no upper clamp applies; e.g. 90s
        // played with Duration 0 stays 90s.
        if (Duration > System.TimeSpan.Zero && pos > Duration)
        {
            return Duration;
        }

        return pos;
    }
}
