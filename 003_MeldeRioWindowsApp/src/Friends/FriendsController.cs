using System.Net;
using System.Runtime.InteropServices;
using System.Windows.Threading;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Friends;

/// <summary>
/// The App's side of the friends link: keeps <see cref="FriendsState"/> from the socket's messages
/// and the account, makes the HTTP calls behind codes, invites, avatars and stories, turns friends'
/// file offers into pullable offers, and carries the garden's sync and snapshot. Everything it
/// raises is raised on the thread that made it.
/// </summary>
internal sealed class FriendsController : IPhotoStatuses, IAsyncDisposable
{
    private readonly ShareClient _share;
    private readonly FriendsClient _client;
    private readonly ICompanionLog _log;
    private readonly Func<string, string> _reserve;
    private readonly Dispatcher _ui = Dispatcher.CurrentDispatcher;
    private readonly WaterGarden? _garden;
    private readonly GardenSyncer? _syncer;
    private readonly HashSet<string> _watching = [];
    private readonly HashSet<string> _muted = [];

    public FriendsController(ShareClient share, FriendsClient client, ICompanionLog log, Func<string, string> reserve, WaterGarden? garden = null)
    {
        _share = share;
        _client = client;
        _log = log;
        _reserve = reserve;
        _garden = garden;
        if (garden is not null)
        {
            _syncer = new GardenSyncer(garden, () => _client.Connected,
                (day, device, claim, ops) => _client.SendGardenSyncAsync(day, device, claim!, ops), log);
            garden.Changed += () => _ = SendGardenAsync();
        }
        client.Received += message => _ui.BeginInvoke(() => OnMessage(message));
        client.ConnectionChanged += connected => _ui.BeginInvoke(() => OnConnection(connected));
    }

    public FriendsState State { get; private set; } = new();

    public event Action<FriendsState>? Changed;

    /// <summary>Every socket message, after the state has taken it in, for the island to show.</summary>
    public event Action<FriendsMessage>? Received;

    /// <summary>A friend sent a file or a text; the offer downloads once accepted.</summary>
    public event Action<LanFileOffer>? FileOffered;

    /// <summary>Kept in the state, so it is restored and saved as the muted friends are.</summary>
    public bool CommentedOnce
    {
        get => State.CommentedOnce;
        set => Publish(State with { CommentedOnce = value });
    }

    /// <summary>
    /// The account as signed in, or null once signed out: the link runs only while signed in.
    /// </summary>
    public void SetAccount(AccountStatus? account)
    {
        if (account is not { SignedIn: true })
        {
            _ = _client.StopAsync();
            _syncer?.SetSignedIn(false);
            Publish(new FriendsState(Muted: _muted.ToHashSet(), CommentedOnce: CommentedOnce));
            return;
        }
        Publish(State with
        {
            SignedIn = true, Code = account.FriendCode, ShowInvite = account.ShowInvite, Premium = account.Premium,
            MyUid = account.Uid, MyName = account.Name, MyAvatar = account.Avatar,
        });
        _syncer?.SetSignedIn(true);
        _client.Start();
    }

    // -- the friends page ---------------------------------------------

    public async Task RemoveAsync(string uid)
    {
        await _share.RemoveFriendAsync(uid, CancellationToken.None);
        Publish(State with { Friends = State.List.Where(f => f.Uid != uid).ToList() });
    }

    /// <summary>
    /// While any tab shows the friends, presence is asked for afresh and new statuses count as
    /// seen once the tab says so.
    /// </summary>
    public void SetWatching(string tab, bool on)
    {
        var was = _watching.Count > 0;
        if (on) _watching.Add(tab); else _watching.Remove(tab);
        if (!was && on && _client.Connected) _ = _client.AskActiveAsync();
    }

    public void MarkStatusesSeen()
    {
        if (State.Unseen is { Count: > 0 }) Publish(State with { Unseen = [] });
    }

    public async Task RetryAsync()
    {
        await _client.StopAsync();
        _client.Start();
    }

    public async Task RotateCodeAsync()
    {
        var code = await _share.RotateFriendCodeAsync(CancellationToken.None);
        Publish(State with { Code = code });
    }

    /// <summary>Adds the person whose code this is; the code is sent without its display dash.</summary>
    public async Task<FriendInfo> RedeemAsync(string code)
    {
        var friend = await _share.RedeemFriendCodeAsync(code.Replace("-", string.Empty, StringComparison.Ordinal).Trim(), CancellationToken.None);
        Publish(State with { Friends = [.. State.List.Where(f => f.Uid != friend.Uid), friend] });
        return friend;
    }

    /// <summary>An invite link carrying the picked sticker face, or a plain one without a face.</summary>
    public Task<FriendInvite> InviteAsync(string? face) =>
        _share.CreateInviteAsync(InvitePet, face, CancellationToken.None);

    /// <summary>The user's pet, which an invite card shows with the face; without one the invite has no card.</summary>
    public string? InvitePet { get; set; }

    public async Task SetShowInviteAsync(bool show)
    {
        await _share.SetShowInviteAsync(show, CancellationToken.None);
        Publish(State with { ShowInvite = show });
    }

    public async Task SetShowActiveAsync(bool show)
    {
        Publish(State with { ShowActive = show });
        await _client.SetShowActiveAsync(show);
    }

    public void SetMuted(string uid, bool muted)
    {
        if (muted) _muted.Add(uid); else _muted.Remove(uid);
        Publish(State with { Muted = _muted.ToHashSet() });
    }

    /// <summary>Sets the account's picture; how it went, for the crop dialog.</summary>
    public async Task<AvatarUpload> UploadAvatarAsync(byte[] picture)
    {
        try
        {
            var name = await _share.UploadAvatarAsync(picture, CancellationToken.None);
            await _share.SetAvatarAsync(name, CancellationToken.None);
            Publish(State with { MyAvatar = name });
            return AvatarUpload.Saved;
        }
        catch (FriendsException ex) when (ex.Error == ShareClient.DailyLimit || ex.StatusCode == HttpStatusCode.TooManyRequests)
        {
            return AvatarUpload.DailyLimit;
        }
        catch (FriendsException ex) when (ex.StatusCode == HttpStatusCode.Forbidden)
        {
            return AvatarUpload.NeedsPremium;
        }
        catch (FriendsException ex) when (ex.StatusCode is not null)
        {
            return AvatarUpload.Refused;
        }
        catch (ShareException)
        {
            // The server's answer did not name a picture it kept.
            return AvatarUpload.Refused;
        }
        catch (Exception ex) when (ex is FriendsException or HttpRequestException or TaskCanceledException)
        {
            return AvatarUpload.Offline;
        }
    }

    // -- stickers, nudges, status, visits, files ----------------------

    /// <summary>A sticker to one friend, or to every friend when <paramref name="to"/> is empty.</summary>
    public async Task SendStickerAsync(string to, string pet, string face)
    {
        foreach (var uid in to.Length > 0 ? [to] : State.List.Select(f => f.Uid).ToList())
            await _client.SendStickerAsync(uid, pet, face);
    }

    public Task NudgeAsync(string to, string pet) => _client.NudgeAsync(to, pet);

    public Task VisitAsync(string uid) => _client.VisitAsync(uid);

    public async Task SetStatusAsync(string? text)
    {
        await _client.SetStatusAsync(text);
        Publish(State with { MyStatus = text, MyStatusAt = DateTimeOffset.UtcNow });
    }

    /// <summary>Uploads the file and hands its code to the friend.</summary>
    public async Task SendFileAsync(string to, string path, IProgress<double>? progress)
    {
        var sent = await _share.SendFileAsync(path, progress, CancellationToken.None);
        await _client.SendFileAsync(to, sent.Code);
    }

    // -- stories (IPhotoStatuses) -------------------------------------

    public Task AskCommentsAsync(string uid) => _client.AskCommentsAsync(uid);

    public async Task CommentAsync(string owner, string text, string nonce)
    {
        await _client.CommentAsync(owner, text, nonce);
        CommentedOnce = true;
    }

    public Task UncommentAsync(string owner, long commentId) => _client.UncommentAsync(owner, commentId);

    public Task<PhotoCode> NewCodeAsync() => _share.CreatePhotoCodeAsync(CancellationToken.None);

    public Task<byte[]?> OpenAsync(string uid) => _share.OpenPhotoAsync(uid, CancellationToken.None);

    public Task<MediaThumb?> ThumbAsync(string uid) => _share.OpenThumbAsync(uid, CancellationToken.None);

    public async Task<bool> SaveVideoAsync(string uid, string file)
    {
        bool saved;
        await using (var stream = File.Create(file))
            saved = await _share.SaveVideoAsync(uid, stream, CancellationToken.None);
        if (!saved) File.Delete(file);
        return saved;
    }

    public async Task PostAsync(byte[] photo, byte[]? thumb, IProgress<double> progress, bool replace)
    {
        await _share.PostPhotoAsync(photo, progress, CancellationToken.None, thumb, replace);
        Publish(State with { MyPhoto = true, MyVideo = false, MyOpeners = [], MyComments = [], MyStatusAt = DateTimeOffset.UtcNow });
    }

    public async Task PostVideoAsync(string path, byte[]? thumb, IProgress<double> progress, bool replace)
    {
        await using (var stream = File.OpenRead(path))
            await _share.PostVideoAsync(stream, stream.Length, progress, CancellationToken.None, thumb, replace);
        Publish(State with { MyPhoto = false, MyVideo = true, MyOpeners = [], MyComments = [], MyStatusAt = DateTimeOffset.UtcNow });
    }

    public Task<bool> UndoHeldAsync() => _share.UndoHeldStoryAsync(CancellationToken.None);

    // -- the socket ---------------------------------------------------

    private void OnConnection(bool connected)
    {
        // Presence is only known while connected.
        Publish(State with { Connected = connected, Active = connected ? State.Active : null });
    }

    private void OnMessage(FriendsMessage message)
    {
        var state = State;
        var me = state.MyUid;
        switch (message)
        {
            case FriendsHello hello:
                state = state with
                {
                    Connected = true, Friends = hello.Friends, ShowActive = hello.ShowActive,
                    MyStatus = hello.Status, MyStatusAt = hello.StatusAt, MyPhoto = hello.Photo, MyVideo = hello.Video,
                    MyOpeners = hello.Openers ?? [], MyComments = hello.Comments ?? [], Phone = hello.Phone, PhoneName = hello.PhoneName,
                };
                _ = SendGardenAsync();
                if (_watching.Count > 0) _ = _client.AskActiveAsync();
                break;
            case FriendChanged changed:
                state = state with { Friends = [.. state.List.Where(f => f.Uid != changed.Friend.Uid), changed.Friend] };
                break;
            case FriendRemoved removed:
                state = state with { Friends = state.List.Where(f => f.Uid != removed.Uid).ToList() };
                break;
            case StatusChanged status when status.Uid == me:
                state = state with { MyStatus = status.Status, MyStatusAt = status.StatusAt, MyPhoto = status.Photo, MyVideo = status.Video };
                break;
            case StatusChanged status:
                state = state with
                {
                    Friends = state.List.Select(f => f.Uid == status.Uid
                        ? f with { Status = status.Status, StatusAt = status.StatusAt, Photo = status.Photo, Video = status.Video } : f).ToList(),
                    // A status nobody is looking at waits as unseen, unless the friend is muted.
                    Unseen = _watching.Count > 0 || state.IsMuted(status.Uid) ? state.Unseen
                        : [.. (state.Unseen ?? []).Where(u => u != status.Uid), status.Uid],
                };
                break;
            case StoryOpened opened:
                state = state with { MyOpeners = [.. (state.MyOpeners ?? []).Where(o => o.Uid != opened.Uid), opened] };
                break;
            case CommentAdded added when added.Uid == me:
                if (!state.Comments.Any(c => c.Id == added.Comment.Id))
                    state = state with { MyComments = [.. state.Comments, added.Comment] };
                break;
            case CommentRemoved removed when removed.Uid == me:
                state = state with { MyComments = state.Comments.Where(c => c.Id != removed.CommentId).ToList() };
                break;
            case ActiveFriends active:
                state = state with { Active = active.Uids.ToHashSet() };
                break;
            case PhoneSeen phone:
                state = state with { Phone = true, PhoneName = phone.Name };
                break;
            case FriendGardenChanged garden:
                state = state with { Friends = state.List.Select(f => f.Uid == garden.Uid ? f with { Garden = garden.Garden } : f).ToList() };
                break;
        }
        if (message is FriendsHello or GardenStateReceived) _syncer?.OnMessage(message);
        Publish(state);
        // Offers are made once the senders are in the list, so they carry their names.
        if (message is FriendsHello { Files: var files }) foreach (var file in files) Offer(file);
        if (message is FriendFileOffer offered) Offer(offered);
        Received?.Invoke(message);
    }

    /// <summary>A friend's file becomes an offer the island shows; text is read at once.</summary>
    private async void Offer(FriendFileOffer file)
    {
        var friend = State.List.FirstOrDefault(f => f.Uid == file.From);
        var name = friend?.Name ?? file.From;
        try
        {
            var offer = file.IsText
                ? await FriendFileReceiver.OfferTextAsync(_share, file, name, friend?.Avatar, _log)
                : FriendFileReceiver.Offer(_share, file, name, friend?.Avatar, _reserve, _log);
            if (offer is not null) FileOffered?.Invoke(offer);
        }
        catch (Exception ex) when (ex is HttpRequestException or FriendsException or TaskCanceledException)
        {
            _log.Warn("FriendFileOfferFailed", ex);
        }
    }

    /// <summary>What friends see of the garden, sent whenever it changes and on each hello.</summary>
    private async Task SendGardenAsync()
    {
        if (_garden is null || !_client.Connected) return;
        var snapshot = GardenPolicy.Snapshot(_garden.Data, DateTime.Now, State.Premium, out var off);
        if (snapshot is null && !off) return;
        await _client.SendGardenAsync(snapshot!, off);
    }

    private void Publish(FriendsState state)
    {
        if (state == State) return;
        State = state;
        Changed?.Invoke(state);
    }

    public async ValueTask DisposeAsync() => await _client.StopAsync();

    // -- input idle time ----------------------------------------------

    /// <summary>How long since the user last touched the mouse or keyboard.</summary>
    public static TimeSpan IdleTime()
    {
        var info = new LastInputInfo { Size = (uint)Marshal.SizeOf<LastInputInfo>() };
        // Both clocks are milliseconds since boot in 32 bits, so the unchecked difference is right
        // across the 49-day wrap.
        return GetLastInputInfo(ref info) ? TimeSpan.FromMilliseconds(unchecked((uint)Environment.TickCount - info.Time)) : TimeSpan.Zero;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct LastInputInfo
    {
        public uint Size;
        public uint Time;
    }

    [DllImport("user32.dll")]
    [return: MarshalAs(UnmanagedType.Bool)]
    private static extern bool GetLastInputInfo(ref LastInputInfo info);
}
