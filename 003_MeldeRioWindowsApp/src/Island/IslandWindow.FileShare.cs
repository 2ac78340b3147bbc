using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Lan;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    /// <summary>
    /// Redraws every drop zone from the current drag flags, so it can run on each repaint while the
    /// cursor moves; the LAN column takes no width unless LAN is offered.
    /// </summary>
    private void FillLan()
    {
        var showLan = _uploadHover && _dragLan && LanAvailable;
        LanZone.Visibility = Visible(showLan);
        LanColumn.Width = showLan ? new GridLength(1, GridUnitType.Star) : new GridLength(0);
        CloudZone.Visibility = Visible(!_uploadHover || _dragCloud);

        var bmDrag = _dragBookmark && _bmTarget;     // a bookmark is only a drop over the add spot; the other zones fold away
        var locked = CloudLocked;
        CloudPremiumLogo.Visibility = CloudUpgrade.Visibility = Visible(locked);
        CloudIcon.Visibility = Visible(!locked);
        // At most one zone lights: cloud yields to LAN when both are shown and the cursor is on
        // LAN, and both yield to any other target under the cursor.
        ZoneState(CloudZone, CloudFill, CloudFrame, CloudLockedFill, CloudIcon, locked,
            _uploadHover && _dragCloud && (!showLan || !_lanTarget) && !bmDrag && !_friendTarget && !_personalTarget && !_toolsTarget && !_editTarget);
        var lanLocked = _uploadHover && _lanOverLimit;
        // LAN lights when it is the target, or when it is the only upload the drag offers.
        ZoneState(LanZone, LanFill, LanFrame, LanLockedFill, LanIcon, lanLocked,
            showLan && (_lanTarget || !_dragCloud) && !bmDrag && !_friendTarget && !_personalTarget && !_toolsTarget && !_editTarget);
        FillFriendZone();
        FillPersonalZone();
        FillToolsZone();
        FillTextZones();
        FillBookmarkZone();
        FillEditZone();

        SetRadar(showLan);

        // 500_000_000 bytes gives 500 for the skipped-file note, in decimal megabytes.
        const long largest = 500_000_000;
        var largestMegabytes = largest / 1_000_000;
        var count = Peers.Count;
        var tooBig = _uploadHover && _lanOverLimit;
        LanPremiumLogo.Visibility = LanUpgrade.Visibility = Visible(tooBig);
        LanIcon.Visibility = Visible(!tooBig);
        if (tooBig)
        {
            LanTitle.Text = Strings.Premium_TooBig;
            LanHint.Text = Strings.Format(Strings.Premium_LanLimit, Plan.Size(largest));
        }
        else
        {
            LanTitle.Text = Strings.Drop_Lan;
            LanHint.Text = count == 1 ? Strings.Drop_OnePeer : Strings.Format(Strings.Drop_Peers, count);
        }

        PickTitle.Text = Strings.Lan_DropTitle;
        LanNoteRow.Visibility = Visible(LanPicking && (_lanSkipped > 0 || _lanFolderFailed > 0));
        // Empty counts turn into nulls, and OfType drops them, so the note holds only the lines
        // that apply.
        LanNote.Text = string.Join(Environment.NewLine, new[]
        {
            _lanSkipped > 0 ? Strings.Format(Strings.Lan_Skipped, _lanSkipped, largestMegabytes) : null,
            _lanFolderFailed > 0 ? Strings.Format(Strings.Lan_FolderFailed, _lanFolderFailed) : null,
        }.OfType<string>());
        LanEmpty.Text = Strings.Lan_NoPeers;
        LanEmpty.Visibility = Visibility.Collapsed;

        // With no files picked there is no picker to fill, so the rows below keep whatever they
        // showed last.
        if (_lanFiles is not { } files)
            return;
        var size = FileShareWindow.Megabytes(files.Sum(SizeOf));
        PickFiles.Text = _lanText is { } text ? Strings.Format(Strings.Text_PickLine, Count(text.Length))  // nothing to size, text has no file behind it
            : _lanZipping is { } part ? $"{Strings.Format(Strings.Folder_Zipping, part)}\u2026 {_lanZipPercent}%"   // a folder shows it is working between checks
            : files.Count == 1 ? Strings.Format(Strings.Lan_OneFile, Path.GetFileName(files[0]), size)
            : Strings.Format(Strings.Lan_ManyFiles, files.Count, size);

        // Sending has begun: each peer's row shows its status, and cancel becomes close.
        if (_lanSends is { } sends)
        {
            // Rows are built from the sends, not from the live peers, so a peer that leaves
            // mid-send keeps its status row.
            LanPeerList.ItemsSource = sends.Values.Select(s => new LanPeerRow(s.Peer, s.Peer.Name, false, Visibility.Collapsed, s.Status)).ToList();
            LanCancelButton.Content = Strings.Lan_Close;
            LanSendButton.Visibility = PickAllButton.Visibility = Visibility.Collapsed;
            return;
        }
        var peers = Peers;                                      // snapshot, see Nodes
        var first = peers.Select(p => new LanPeerRow(p, p.Name, _lanChosen.Contains(p.Id), Visibility.Visible, string.Empty))
            .ToList();
        // The list is compared by peer id in order; a change only in which boxes are ticked counts
        // as the same list.
        var same = LanPeerList.ItemsSource is IEnumerable<LanPeerRow> old && old.Select(r => r.Peer.Id).SequenceEqual(first.Select(r => r.Peer.Id));
        LanPeerList.ItemsSource = first;
        if (!same)
            StaggerIn(LanPeerList, 45);                         // boxes fly in a beat apart; the cursor's own repaints do not repeat it
        LanEmpty.Visibility = Visible(peers.Count == 0);
        LanCancelButton.Content = Strings.Lan_Cancel;
        LanSendButton.Visibility = Visibility.Visible;

        ShowPickButtons();
    }

    private void Highlight(Grid zone, Border fill, System.Windows.Shapes.Rectangle frame, FrameworkElement icon, bool on)
    {
        // The last state is kept in Tag so repeated repaints with the same state do not restart
        // the bounce.
        if (zone.Tag is bool was && was == on)
            return;
        zone.Tag = on;
        frame.SetResourceReference(System.Windows.Shapes.Shape.StrokeProperty, on ? "MeldeRio.Ink" : "MeldeRio.Edge");
        fill.SetResourceReference(Border.BackgroundProperty, on ? "MeldeRio.Edge" : "MeldeRio.Mist");
        var scale = (System.Windows.Media.ScaleTransform)zone.RenderTransform;
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, Motion.To(on ? 1.03 : 1, 400, Motion.Bounce));
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, Motion.To(on ? 1.03 : 1, 400, Motion.Bounce));
        // The icon hop runs only on turning on, with animations enabled, and only when the icon
        // carries a TranslateTransform.
        if (!on || !Motion.Enabled || icon.RenderTransform is not System.Windows.Media.TranslateTransform ride)
            return;
        var hop = new DoubleAnimationUsingKeyFrames { Duration = TimeSpan.FromMilliseconds(600) };
        hop.KeyFrames.Add(new EasingDoubleKeyFrame(-5, KeyTime.FromPercent(0.4), Motion.Bounce));
        hop.KeyFrames.Add(new EasingDoubleKeyFrame(0, KeyTime.FromPercent(1), Motion.Bounce));
        ride.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, hop);
    }

    /// <summary>Upload is over what the plan sends, or every picked file is a video, which the plan never sends,
    /// with nothing sending. Both are gold and offer "Upgrade".</summary>
    private bool CloudLocked => _uploadHover && (_cloudOverLimit || _videoPremiumOnly) && _uploadProgress is null;

    /// <summary>One of the pair of knockouts. Locked they show through as gold, what the drag offers; else as <c>Highlight</c>.</summary>
    private void ZoneState(Grid zone, Border fill, System.Windows.Shapes.Rectangle frame, Border gold, FrameworkElement icon, bool locked, bool on)
    {
        // Gold and the plain fill never show together.
        fill.Visibility = frame.Visibility = Visible(!locked);
        gold.Visibility = Visible(locked);
        if (!locked) { Highlight(zone, fill, frame, icon, on); return; }

        gold.BorderBrush = on ? GoldInk : GoldEdge;
        // A tuple Tag marks the gold state, so it never equals the bool Highlight stores and the
        // first plain call after gold always animates.
        if (zone.Tag is (true, bool was) && was == on)
            return;
        // Gold grows less than a plain highlight: 1.02 against 1.03.
        zone.Tag = (true, on);                      // the state Highlight leaves behind: gold is not it, but the scale is
        var scale = (System.Windows.Media.ScaleTransform)zone.RenderTransform;
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, Motion.To(on ? 1.02 : 1, 400, Motion.Bounce));
        scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, Motion.To(on ? 1.02 : 1, 400, Motion.Bounce));
    }

    /// <summary>The radar is the one surface that moves while it waits, so it is the one that must be
    /// willing to stop: off outright when animations are off, not merely less of itself.</summary>
    private void SetRadar(bool on)
    {
        var scale = (System.Windows.Media.ScaleTransform)LanRadar.RenderTransform;
        // Passing null removes the animation, so the radar goes back to its base scale and
        // opacity.
        if (!on || !Motion.Enabled)
        {
            scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, null);
            scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, null);
            LanRadar.BeginAnimation(OpacityProperty, null);
        }
        else if (!LanRadar.HasAnimatedProperties)
        {
            var grow = Motion.Ambient(new DoubleAnimation { From = 1, To = 3, Duration = TimeSpan.FromMilliseconds(1600), RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new System.Windows.Media.Animation.QuadraticEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseOut } });
            scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, grow);
            scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, grow);
            LanRadar.BeginAnimation(OpacityProperty, Motion.Ambient(new DoubleAnimation { From = 1, To = 0, Duration = TimeSpan.FromMilliseconds(1600), RepeatBehavior = RepeatBehavior.Forever }));
        }
    }

    /// <summary>Offers are queued until they are shown, and leave the queue when they expire.</summary>
    public void ReceiveLanOffer(LanFileOffer offer)
    {
        // Such an offer goes straight to the phone card and never enters the queue.
        if (offer.ViaQr && PhoneOpen)                          // the card is open: this is that phone offering without a second scan
        {
            _phone.Show(offer);
            return;
        }

        // Expiry may come off the UI thread, so removal is sent back through the dispatcher.
        offer.Expired += () => Dispatcher.BeginInvoke(() => { _offers.Remove(offer); _offerCard?.Withdraw(offer); });
        _offers.Add(offer);
        CheckLanOffers();
    }

    /// <summary>Start asking, when idle and visible. Never interrupts a window already asking.</summary>
    private void CheckLanOffers()
    {
        if (_offerCard is { IsOpen: true } card)
        {
            // A card already closing is left alone so it is not cancelled twice.
            if (!card.IsClosing && (UserCardOpen || _mode == IslandMode.Expanded))
                card.Cancel();                              // withdrawal, not refusal: the offer stays queued for the next look
            return;
        }
        // The first queued offer is shown; a refused or accepted one leaves through Done.
        if (_offers.Count == 0 || UserCardOpen || _mode == IslandMode.Expanded || !IsVisible) return;

        // The offer card takes the place of any reminder.
        _reminderCard?.Cancel();
        OfferCardWindow().Present(_offers[0]);
        Glow(OfferGlow);
    }

    private LanOfferWindow OfferCardWindow()
    {
        if (_offerCard is null)
        {
            _offerCard = new LanOfferWindow(new QuietDropHost(this), this);
            _offerCard.Done += offer => _offers.Remove(offer);
        }
        return _offerCard;
    }
}
