using System;

namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// 好友事件推送。
/// </summary>
public abstract partial record FriendsMessage;

/// <summary>评论被删除。</summary>
public sealed record CommentRemoved(string Uid, long CommentId) : FriendsMessage;

/// <summary>我发表的评论被好友拒绝。</summary>
public sealed record CommentRefused(string Code, string Uid, string? Nonce) : FriendsMessage;

/// <summary>收到好友表情（图片）。</summary>
public sealed record StickerReceived(string From, FriendSticker Sticker) : FriendsMessage;

/// <summary>好友打开了我的状态。</summary>
public sealed record StoryOpened(string Uid, DateTimeOffset At) : FriendsMessage;

/// <summary>好友状态或状态时间变化。</summary>
public sealed record StatusChanged(string Uid, string Status, DateTimeOffset? StatusAt,
    bool Photo = false, bool Video = false) : FriendsMessage;

/// <summary>我推送给好友的验证码图片的进度。</summary>
public sealed record PhotoCodeProgress(string State, int? Progress, bool Video = false) : FriendsMessage;

/// <summary>好友投递了一个文件。</summary>
/// <param name="From">发送方 uid</param>
/// <param name="Code">文件码</param>
/// <param name="Name">文件名</param>
/// <param name="Size">字节数</param>
/// <param name="ExpiresAt">过期时间</param>
/// <param name="IsText">是否为文本</param>
public sealed record FriendFileOffer(string From, string Code, string Name, long Size,
    DateTimeOffset ExpiresAt, bool IsText = false) : FriendsMessage;

/// <summary>好友列表发生变化。</summary>
public sealed record FriendChanged(FriendInfo Friend) : FriendsMessage;

/// <summary>好友被移除。</summary>
public sealed record FriendRemoved(string Uid) : FriendsMessage;
