namespace MeldeRio.Windows.App.Friends;

using System;
using System.Collections.Generic;
using System.Linq;

using Core.Share;

/// <summary>Friends görünümünün değer durumu; verilmeyen listeler null kalır.</summary>
internal sealed record FriendsState(
    bool SignedIn = false, bool Connected = false, string? Code = null,
    bool ShowInvite = true, bool ShowActive = true, bool Premium = false,
    IReadOnlyList<FriendInfo>? Friends = null,
    IReadOnlySet<string>? Active = null, IReadOnlySet<string>? Muted = null,
    string? MyUid = null, string? MyName = null, string? MyAvatar = null, string? MyStatus = null,
    IReadOnlyList<string>? Unseen = null, bool MyPhoto = false, DateTimeOffset? MyStatusAt = null, bool MyVideo = false,
    IReadOnlyList<StoryOpened>? MyOpeners = null, IReadOnlyList<StoryComment>? MyComments = null, bool Phone = false, string? PhoneName = null,
    bool CommentedOnce = false)
{
    /// <summary>
    /// A null Friends reads as empty. Openers joins against this list, so viewers who are not
    /// friends are dropped, and viewers keep the order of MyOpeners.
    /// </summary>
    public IReadOnlyList<FriendInfo> List => Friends ?? [];

    /// <summary>Hikayeyi görenler, arkadaş listesinde olanlarla ve baktıkları anla.</summary>
    public IReadOnlyList<(FriendInfo Friend, DateTimeOffset At)> Openers =>
        (MyOpeners ?? []).Join(List, o => o.Uid, f => f.Uid, (o, f) => (f, o.At)).ToList();

    /// <summary>
    /// Record equality compares the list properties by reference. An equal-content but new list
    /// therefore counts as a change in OnlyStoryListsChanged.
    /// </summary>
    public IReadOnlyList<StoryComment> Comments => MyComments ?? [];

    /// <summary>Görenler ya da yorumlar listesi değiştiyse ve bunlarla görülmeyenler dışında
    /// hiçbir şey değişmediyse true.</summary>
    public bool OnlyStoryListsChanged(FriendsState next) =>
        (!ReferenceEquals(MyOpeners, next.MyOpeners) || !ReferenceEquals(MyComments, next.MyComments))
        && this with { MyOpeners = next.MyOpeners, MyComments = next.MyComments, Unseen = next.Unseen } == next;

    /// <summary>Durum yenisi başta; sessize alınanlar sona, eşitlikte canlı yayındakiler önce.</summary>
    public IEnumerable<FriendInfo> ByNewestStatus =>
        List.OrderByDescending(f => IsMuted(f.Uid) ? null : f.StatusAt).ThenByDescending(f => IsActive(f.Uid));

    /// <summary>Özellik kapalıyken hiçbiri canlı yayında sayılmaz.</summary>
    public bool IsActive(string uid) => ShowActive && (Active?.Contains(uid) ?? false);

    /// <summary>
    /// In ByNewestStatus a muted friend sorts by null. Null ranks lowest, so muted friends go last,
    /// tied with friends who have no StatusAt, and within that group live friends come first.
    /// </summary>
    public bool IsMuted(string uid) => Muted?.Contains(uid) ?? false;
}
