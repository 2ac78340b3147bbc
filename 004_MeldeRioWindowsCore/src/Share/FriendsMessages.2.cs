using System.Text.Json.Serialization;

namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// Messages carried over the hub's side socket.
/// </summary>
[JsonPolymorphic(TypeDiscriminatorPropertyName = "t")]
[JsonDerivedType(typeof(FriendsHello), "hello")]
public abstract record FriendsMessage
{
    /// <summary>
    /// Stamped when the record is built, so a sender sets it at creation. When incoming JSON has no
    /// value for it, the initializer keeps the time of deserialization instead of the time the
    /// message was sent.
    /// </summary>
    public DateTimeOffset At { get; init; } = DateTimeOffset.UtcNow;
}

/// <summary>Welcome: the friends and their pending pictures / files.</summary>
public sealed record FriendsHello(
    IReadOnlyList<FriendInfo> Friends,
    IReadOnlyDictionary<string, IReadOnlyList<FriendSticker>> Pending,
    IReadOnlyList<FriendFileOffer> Files,
    bool ShowActive,
    string Status,
    DateTimeOffset? StatusAt,
    bool Photo = false,
    bool Video = false,
    IReadOnlyList<NudgeReceived>? Nudges = null,
    IReadOnlyList<StoryOpened>? Openers = null,
    IReadOnlyList<StoryComment>? Comments = null,
    bool Phone = false,
    string? PhoneName = null) : FriendsMessage;

/// <summary>One comment under one of your stories.</summary>
public sealed record StoryComment(
    long Id,
    string Uid,
    string Name,
    string Avatar,
    string Text,
    DateTimeOffset At);

/// <summary>Someone opened your picture.</summary>
public sealed record StoryOpened(string Uid, string Name, string Avatar);

/// <summary>Your phone answered — carries the phone's name.</summary>
public sealed record PhoneSeen(string Name) : FriendsMessage;

/// <summary>
/// No string converter is applied, so System.Text.Json writes these as numbers: Want is 0 and Miss
/// is 1. Reordering or inserting members changes what both ends read.
/// </summary>
public enum NudgeKind
{
    Want,
    Miss,
}

/// <summary>A nudge from someone on your friend list.</summary>
public sealed record NudgeReceived(string Uid, string Name, string Avatar, NudgeKind Kind);

/// <summary>A story's comments, when the board asks for them.</summary>
public sealed record CommentsLoaded(string Uid, bool Gone, IReadOnlyList<StoryComment> Comments) : FriendsMessage;

/// <summary>A comment just arrived on a story.</summary>
public sealed record CommentAdded(string Uid, StoryComment Comment, string? Nonce = null, bool Mine = false) : FriendsMessage;
