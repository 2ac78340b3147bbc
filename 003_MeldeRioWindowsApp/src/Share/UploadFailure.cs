namespace MeldeRio.Windows.App.Share;

/// <summary>Why an upload gave no link; None when it did.</summary>
internal enum UploadFailure
{
    None,
    TooLarge,
    Unreadable,
    TooMany,
    RateLimited,
    DailyLimit,
    PremiumOnly,
    Failed,
}
