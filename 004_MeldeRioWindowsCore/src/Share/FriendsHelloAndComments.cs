namespace MeldeRio.Windows.Core.Share;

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
    string? Name,
    string? Avatar,
    string Text,
    DateTimeOffset At,
    long PhotoAtMs = 0);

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

/// <summary>A story's comments, when the board asks for them.</summary>
public sealed record CommentsLoaded(string Uid, bool Gone, IReadOnlyList<StoryComment> Comments) : FriendsMessage;

/// <summary>A comment just arrived on a story.</summary>
public sealed record CommentAdded(string Uid, StoryComment Comment, string? Nonce = null, bool Mine = false) : FriendsMessage;
