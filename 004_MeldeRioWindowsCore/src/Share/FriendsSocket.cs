/*
 * Declares immutable message records for the friends socket, each deriving from FriendsMessage so
 * a receiver can branch on the concrete type; records compare by value, and nullable members may
 * be null.
 */
using System;
using System.Collections.Generic;

namespace MeldeRio.Windows.Core.Share;

/// <summary>Wire shapes for the CBFriends WebSocket.</summary>
public sealed record Delivered(string To, bool? Seen) : FriendsMessage;
public sealed record ActiveFriends(IReadOnlyList<string> Uids) : FriendsMessage;
public sealed record NudgeReceived(string From, string Pet, DateTimeOffset At) : FriendsMessage;
public sealed record FriendGardenChanged(string Uid, FriendGarden Garden) : FriendsMessage;
/// <summary>
/// Garden, At and NudgedAt are nullable, so a visit can arrive without a snapshot or timestamps,
/// while Off is always set.
/// </summary>
public sealed record GardenVisit(string Uid, GardenSnapshot? Garden, DateTimeOffset? At, bool Off, DateTimeOffset? NudgedAt) : FriendsMessage;
public sealed record NudgeResult(string To, bool Sent, bool? Seen, DateTimeOffset At, DateTimeOffset Next) : FriendsMessage;
public sealed record GardenStateReceived(string Uid, long Rev, string? Garden, IReadOnlyList<string> Acked) : FriendsMessage;
/// <summary>
/// Code is plain text, so callers match it against the constants below by string equality.
/// </summary>
public sealed record FriendsError(string Code, string To) : FriendsMessage
{
    // Error codes the server answers a friend code, invite or redeem with.
    public const string Ratelimited = "ratelimited";
    public const string Already = "already";
    public const string Limit = "limit";
    public const string Mismatch = "mismatch";
}
