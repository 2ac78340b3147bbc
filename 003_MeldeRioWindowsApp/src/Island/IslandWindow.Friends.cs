using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Media;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// <para>
/// Sending to friends: a drop zone and a pick below the drop view. The chosen
/// targets are kept while the pick is open.
/// </para>
/// </summary>
internal sealed partial class IslandWindow
{
    /// <summary>"Send this to a friend".</summary>
    public event Action<string, string?>? FriendFileSendRequested;

    /// <summary>A friend on the other end, so remembering their targets means something.</summary>
    private bool FriendsReady => _friends is { SignedIn: true, Connected: true, List.Count: > 0 };

    /// <summary>True while a friend pick is collecting (photo or text).</summary>
    private bool FriendPicking => _friendFile is not null || _friendText is not null;

    /// <summary>The friends who can be sent to right now: not muted, the active ones first.</summary>
    private IReadOnlyList<FriendInfo> Pickable
    {
        get
        {
            var state = _friends;
            // The ordering is stable, so active friends come first and keep the list's order among
            // themselves.
            return state is null ? new List<FriendInfo>()
                : [.. state.List.Where(f => !state.IsMuted(f.Uid)).OrderByDescending(f => state.IsActive(f.Uid))];
        }
    }

    /// <summary>
    /// Begins the pick. A given target starts checked; uploads and file sends in
    /// flight are cancelled.
    /// </summary>
    private void StartFriendPick(string path, string? to = null)
    {
        _friendFile = path;
        _friendChosen.Clear();
        // The preset target is added even if that friend is muted; such a target is left out of
        // the send count below.
        if (to is not null) _friendChosen.Add(to);
        // Any upload or file send still running is cancelled before the pick starts.
        _uploads?.Cancel();
        _files?.Cancel();
        // The collapse timer is stopped so the popup stays open while the pick runs.
        _collapseTimer.Stop();
        Render();
    }

    /// <summary>
    /// The zone's face: title, hint (with the friends count), its state, and
    /// the pick below once a file is in.
    /// </summary>
    private void FillFriendZone()
    {
        var shown = _uploadHover && _dragFriend;
        FriendZone.Visibility = Visible(shown);
        FriendColumn.Width = shown ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        FriendTitle.Text = Strings.Drop_Friend;
        FriendHint.Text = Strings.Format(_draggingText ? Strings.Text_FriendHint : Strings.Drop_FriendHint, Pickable.Count);
        // The friend zone lights up only when no other zone claims the target.
        ZoneState(FriendZone, FriendFill, FriendFrame, FriendLockedFill, FriendIcon, false, shown && _friendTarget && !_personalTarget && !_toolsTarget && !_bmTarget && !_editTarget);
        FillFriendPick();
    }

    /// <summary>The pick below the zone: title, what is sent, cancel, send and a row per friend.</summary>
    private void FillFriendPick()
    {
        // With no pick there is nothing to fill.
        if (_friendFile is null && _friendText is null) return;
        FriendPickTitle.Text = Strings.FriendPick_Title;
        // A text pick shows its length, a folder its zip name, and a file its name and size.
        FriendPickFile.Text = _friendText is { } said ? Strings.Format(Strings.Text_FriendPickLine, Count(said.Length))
            : Directory.Exists(_friendFile!) ? FolderZip.Name(_friendFile!)
            : Path.GetFileName(_friendFile!) + " · " + Plan.Size(SizeOf(_friendFile!));
        FriendPickCancel.Content = Strings.Lan_Cancel;
        // Only chosen friends who can still be picked are counted, so a friend muted or removed
        // during the pick is not sent to.
        var count = Pickable.Count(f => _friendChosen.Contains(f.Uid));
        FriendPickSend.Content = count >= 2 ? Strings.Format(Strings.FriendPick_SendTo, count) : Strings.FriendPick_Send;
        FriendPickSend.IsEnabled = count > 0;
        // Rebuilt on each fill, like Lan's: friend changes can arrive while the pick is open.
        FriendPickRows.Children.Clear();
        foreach (var friend in Pickable)
            FriendPickRows.Children.Add(PickRow(friend));
    }
}
