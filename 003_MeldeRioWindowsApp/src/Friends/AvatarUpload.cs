namespace MeldeRio.Windows.App.Friends;

/// <summary>How a profile picture upload ended; Offline is the default, for a failed connection.</summary>
internal enum AvatarUpload
{
    Offline,
    Saved,
    DailyLimit,
    NeedsPremium,
    Refused,
}
