/*
 * Shows incoming stickers from the _stickers queue, one turn at a time. ShowSticker queues a
 * sticker and marks its sender unread. StickersChanged advances the queue, and PlayTurn fills the
 * pill, plays the pets when the turn's version changes, and arms a timer for the turn's end, whose
 * tick calls StickersChanged again. HoldStickers pauses the queue while away, recording,
 * suppressed by fullscreen, or while snapshots are pending.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

// Incoming stickers: a queue of turns, one shown at a time.
sealed partial class IslandWindow
{
    bool StickerShowing => _stickers.Current != null;
    // Queue the sticker, mark the sender unread, then refresh.
    public void ShowSticker(StickerSender from, string pet, string face, int count = 1)
    {
        _stickers.Arrive(from, pet, face, DateTimeOffset.UtcNow, count);
        _unread.Add(from.Uid);
        StickersChanged();
    }
    public void SetAway(bool away) { _away = away; HoldStickers(); StickersChanged(); }
    /// <summary>
    /// Only removes the uid's entries; no refresh follows.
    /// </summary>
    public void DropStickers(string uid) => _stickers.Drop(uid);
    // Away or any blocker holds the queue.
    void HoldStickers()
    {
        bool hold = _away || _recordingPhase != RecordingPhase.None
            || _suppressedByFullscreen || _snapshot.Pending.Count > 0;
        // The queue is held or released only when the state actually changes, so repeated calls do
        // not restart it.
        if (hold != _stickers.Held)
        {
            _stickers.Hold(hold, DateTimeOffset.UtcNow);
            PlayTurn();
        }
    }
    void StickersChanged()
    {
        _stickers.Advance(DateTimeOffset.UtcNow);
        PlayTurn();
        // Renders only when the island is visible or a sticker is showing.
        if (_mode != IslandMode.Hidden || StickerShowing) Render();
    }
    // One timer ends a turn.
    void PlayTurn()
    {
        _stickerTimer?.Stop();
        // The old timer is stopped first, so with no current turn or no end time nothing stays
        // armed.
        if (_stickers.Current is not { } turn || _stickers.Ends is not { } ends) return;
        FillStickerPill(turn);
        // The pill is refilled on every call, but the pets animation starts only for a new turn
        // version, given the turn's full length. It is played with a false flag in the listed
        // modes.
        if (turn.Version != _stickerVersion)
        {
            _stickerVersion = turn.Version;
            StickerPets.Play(turn, ends - turn.Started,
                _mode is not (IslandMode.Hidden or IslandMode.Note or IslandMode.Hub
                    or IslandMode.Permission or IslandMode.Question or IslandMode.RecordSetup));
        }
        _stickerTimer ??= new DispatcherTimer(DispatcherPriority.Normal, Dispatcher);
        // Removing the handler before adding it keeps exactly one handler on the reused timer.
        _stickerTimer.Tick -= OnStickerTurnEnd;
        _stickerTimer.Tick += OnStickerTurnEnd;
        // Clamped to at least 1 ms, so an end that has already passed fires on the next tick
        // instead of getting a zero or negative interval.
        _stickerTimer.Interval = TimeSpan.FromMilliseconds(
            Math.Max(1, (ends - DateTimeOffset.UtcNow).TotalMilliseconds));
        _stickerTimer.Start();
    }
    void OnStickerTurnEnd(object? sender, EventArgs e) => StickersChanged();
    void FillStickerPill(StickerTurn turn)
    {
        var shown = turn.Pets[0];
        StickerAvatar.Avatar = shown.From.Avatar;
        StickerAvatar.NameText = shown.From.Name;
        StickerAvatar.Seed = shown.From.Uid;
        if (turn.Burst)
        {
            // A burst names the first two senders. extra counts the turn's other pets plus More:
            // with 4 pets and More 1, extra is 3, so the two names are followed by the comma text
            // and 3.
            string named = string.Join(Strings.Sep, turn.Pets.Take(2).Select(p => p.From.Name));
            int extra = turn.Pets.Count - 2 + turn.More;
            StickerName.Text = Strings.Format(Strings.Sticker_Burst, extra <= 0 ? named : $"{named}{Strings.Comma}{extra}");
            StickerLine.Text = string.Empty;
            StickerCount.Visibility = Visibility.Collapsed;
        }
        else
        {
            StickerName.Text = shown.From.Name;
            // With a count above one, the "sent many" text is shown; otherwise the sender's status
            // if it is non-empty, else the single-sticker text.
            StickerLine.Text = shown.Count > 1
                ? Strings.Format(Strings.Sticker_SentMany, shown.Count)
                : shown.From.Status is { Length: > 0 } status ? status : Strings.Sticker_SentOne;
            StickerCount.Visibility = Visible(shown.Count > 1);
            StickerCountText.Text = shown.Count.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }
        StickerWaiting.Children.Clear();
        // Shows up to two waiting avatars, each after the first overlapping by 5 px. With 5
        // waiting, an overflow caption follows with the number 3.
        foreach (var waiting in _stickers.Waiting.Take(2))
            StickerWaiting.Children.Add(new AvatarView
            {
                Avatar = waiting.From.Avatar, NameText = waiting.From.Name, Seed = waiting.From.Uid,
                Size = 18,
                Margin = new Thickness(StickerWaiting.Children.Count == 0 ? 0 : -5, 0, 0, 0),
            });
        if (_stickers.Waiting.Count > 2)
            StickerWaiting.Children.Add(new TextBlock
            {
                Text = Strings.Sticker_Overflow + (_stickers.Waiting.Count - 2),
                Margin = new Thickness(4, 0, 0, 0), Style = (Style)FindResource(Styles.Caption),
            });
    }
    // The stage sits just under the island's silhouette, overlapping its lower edge.
    void PlaceStage(double islandHeight)
    {
        // The 6 px pulls the stage up over the island's lower edge.
        StickerPets.Margin = new Thickness(
            0, Shell.Margin.Top + islandHeight - 6, 0, 0);
    }
}
