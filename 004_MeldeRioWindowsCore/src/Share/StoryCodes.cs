namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// Codes of the <see cref="FriendsError"/> frames about stories and gardens.
/// </summary>
public static class StoryCodes
{
    public const string FriendsAccessRequired = "friends_access_required";
}
