namespace MeldeRio.Windows.App.Share;

/// <summary>Why a picture did not get a link; None when it did.</summary>
internal enum UploadFailure
{
    None,
    TooLarge,
    Unreadable,
    TooMany,
    RateLimited,
    StillLimited,
    DailyLimit,
    PremiumOnly,
    Failed,
}
