namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// One friend on the Friend list.
/// </summary>
public sealed record FriendInfo(
    string Uid, string? Name, string? Avatar, string? Status, DateTimeOffset? StatusAt,
    bool Photo = false, bool Video = false, FriendGarden? Garden = null)
{
    /// <summary>Whether a status was reported, so "not reported" reads differently from empty.</summary>
    public bool HasStatus => StatusAt is not null;
}

/// <summary>
/// A media thumbnail and, when it could be read, its length in seconds.
/// </summary>
public sealed record MediaThumb(byte[] Image, int? Seconds);

/// <summary>A sticker from a friend: a pet and its face.</summary>
/// <param name="At">When it happened.</param>
public sealed record FriendSticker(string Pet, string Face, DateTimeOffset At);

/// <summary>
/// A message from a friend, received on the Windows device.
/// </summary>
public abstract partial record FriendsMessage;
