/*
 * Shows one offer from a phone in a notification-style overlay card and drives its accept or
 * decline; the offer is text only, files only, or text plus files. Present fills the card and
 * opens it through a DropCard, and Withdraw either marks text as expired or closes the card when
 * no transfer is in flight. Text is copied to the clipboard and acknowledged, and a 100 ms timer
 * closes the card once the pointer has stayed away from it for a while. Files download with a live
 * percentage and then open in their folder. Offer, _file, _receiving, _expired and the timer's
 * running state are shared by every handler, and Finish resets them and raises Done.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Lan;

namespace MeldeRio.Windows.App.Island
{
    // The phone's text/link/code, or the files it offers: a card of its own, notification-style,
    // showing who sent it and the content.
    internal sealed partial class LanOfferWindow : Window
    {
        /// <summary>
        /// Owns the card's open, close and placement animation; every close of the card goes
        /// through it.
        /// </summary>
        private readonly DropCard _drop;
        private readonly IReceivedHost _received;
        /// <summary>
        /// Preview and download helper for offers that carry files, null for text-only offers;
        /// disposed whenever the offer is dropped.
        /// </summary>
        private ReceivedFile _file;
        /// <summary>
        /// _exiting lets OnClosing allow a real close, and _receiving is true while a download is
        /// awaited, which blocks decline, withdraw and a second click.
        /// </summary>
        private bool _exiting, _receiving;
        /// <summary>
        /// Running means text has been copied and acknowledged; Withdraw and OnDownloadClick read
        /// IsEnabled as that flag.
        /// </summary>
        private readonly System.Windows.Threading.DispatcherTimer _closeAfterCopy;
        /// <summary>
        /// Last moment the pointer was seen over the card, reset on each tick while it hovers.
        /// </summary>
        private DateTimeOffset _pointerLeftAt;
        /// <summary>
        /// Last whole percent written, or -1 so that the first ShowPercent(0) of a download always
        /// writes its text.
        /// </summary>
        private int _percent = -1;
        private bool _expired; // showing "already in your clipboard"; the card stays, nothing left to do

        public LanOfferWindow(IDropHost host, IReceivedHost received)
        {
            InitializeComponent();
            _received = received;
            _drop = new DropCard(this, Stage, Blob, BlobShadow, Card, host, 62);
            // Copy-all from the text view goes through the same handler as the matching copy
            // button, so the same guards apply.
            TextView.CopyAllRequested += () =>
            {
                // When there is no offer, or the offer is text only, this goes to OnDownloadClick,
                // which copies and acknowledges text.
                if (Offer != null && !IsText(Offer)) OnCopyTextClick(this, new RoutedEventArgs());
                else OnDownloadClick(this, new RoutedEventArgs());
            };
            _closeAfterCopy = new System.Windows.Threading.DispatcherTimer(
                TimeSpan.FromMilliseconds(100), System.Windows.Threading.DispatcherPriority.Normal,
                (_, _) => CloseWhenLeft(), Dispatcher);
            // This DispatcherTimer constructor starts the timer, so it is stopped at once and only
            // CopyText starts it.
            _closeAfterCopy.Stop();
        }

        /// <summary>
        /// Raised with the offer after decline, after copy-then-close, or after a successful
        /// download; Withdraw does not raise it.
        /// </summary>
        public event Action<LanFileOffer> Done;
        public LanFileOffer Offer { get; private set; }
        public bool IsOpen => _drop.IsOpen;
        public bool IsClosing => _drop.IsClosing;
        /// <summary>
        /// Text sent with files is not text only: it gets the file layout plus a separate copy
        /// button.
        /// </summary>
        private static bool IsText(LanFileOffer offer) => offer.Text != null && offer.Files.Count == 0;

        // A new offer replaces any that is up.
        public void Present(LanFileOffer offer)
        {
            // The same offer again only reopens the card and keeps progress and copied state; a
            // different offer resets the flags and the timer and builds a new _file.
            if (!ReferenceEquals(offer, Offer))
            {
                Offer = offer;
                _receiving = false;
                _expired = false;
                _closeAfterCopy.Stop();
                _file = IsText(offer) ? null : ReceivedFile.For(offer);
                Fill(offer);
            }
            if (!_drop.IsOpen)
                _drop.Open(false);
        }

        public void Withdraw(LanFileOffer offer)
        {
            // Text keeps its card: the phone walking out of range does not empty the clipboard,
            // so losing sight of it should not take this away unread either.
            if (ReferenceEquals(offer, Offer) && IsText(offer) && !_closeAfterCopy.IsEnabled && _drop.IsOpen) { ShowExpired(offer); return; }
            // Files close only when nothing is in flight: not receiving, and _file absent or
            // neither fetching nor holding a saved path. Text whose copy timer is already running
            // falls through to here and closes, because _file is null for text.
            if (ReferenceEquals(offer, Offer) && !_receiving && _file is null or { Fetching: false, Path: null })
            {
                Offer = null;
                _file?.Dispose();
                _file = null;
                _drop.BeginClose();
            }
        }

        public void Cancel() => _drop.Cancel();
        public void Reposition() => _drop.Reposition();

        public void CloseForExit()
        {
            // Set before Close so that OnClosing lets the close through instead of turning it into
            // an animated hide.
            _exiting = true;
            _file?.Dispose();
            _drop.Dispose();
            Close();
        }

        private void OnPreviewSizeChanged(object sender, SizeChangedEventArgs e) => _drop.QueueRelayout();

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            OverlayNative.MakeOverlay(new WindowInteropHelper(this).Handle);
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            if (!_exiting)
            {
                // Ordinary close requests become the animated close and the window stays alive for
                // the next Present.
                e.Cancel = true;
                _drop.BeginClose();
            }
            base.OnClosing(e);
        }

        private void Fill(LanFileOffer offer)
        {
            // Text's own window can take focus to put its copy where the user is typing.
            OverlayNative.SetActivatable(new WindowInteropHelper(this).EnsureHandle(), IsText(offer));
            // The window is reused across offers, so parts that only some offers show are reset
            // first.
            CodeAvatar.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            CopyTextButton.Visibility = Visibility.Collapsed;
            SenderAvatar.Size = SenderIcon.Width = SenderIcon.Height = IsText(offer) ? 40 : 36;
            if (offer.Text is { } text)
            {
                TextView.MaxTextHeight = 170;
                // Offers that come with a code show a generic from-code label instead of the
                // sender's name.
                TextView.Show(text, offer.Code == null ? offer.SenderName : Strings.Text_FromCode);
                AutomationProperties.SetName(Card, Strings.Format(Strings.Text_OfferLabel, offer.Code == null ? offer.SenderName : Strings.Text_FromCode));
            }
            else
                TextView.Visibility = Visibility.Collapsed;
            // Text-only offers take their own layout; mixed offers continue below with the text
            // view left visible.
            if (IsText(offer))
            {
                FillText(offer, offer.Text);
                return;
            }
            if (offer.Text != null)
            {
                CopyTextButton.Content = CopyLabel(Strings.Text_Copy);
                CopyTextButton.Visibility = Visibility.Visible;
            }
            SenderAvatar.Visibility = offer.ViaQr ? Visibility.Collapsed : Visibility.Visible;
            SenderIcon.Visibility = offer.ViaQr ? Visibility.Visible : Visibility.Collapsed;
            SenderAvatar.Avatar = offer.SenderAvatar;
            SenderAvatar.NameText = offer.SenderName;
            SenderAvatar.Seed = offer.SenderId ?? offer.SenderName;
            // Mixed offers show the sender and file count, friend offers the first file's name,
            // and the rest one-file or many-files wording.
            TitleText.Text = offer.Text != null
                ? Strings.Format(Strings.Text_PhoneOfferMixed, offer.SenderName, offer.Files.Count)
                : offer.FromFriend
                    ? Strings.Format(Strings.Friends_FileOffer, offer.SenderName, offer.Files[0].Name)
                    : offer.Files.Count == 1
                        ? Strings.Format(Strings.Lan_OfferOne, offer.SenderName)
                        : Strings.Format(Strings.Lan_OfferMany, offer.SenderName, offer.Files.Count);
            // Minutes left are rounded up with a floor of 1: 90 s left gives ceil(1.5) = 2, 10 s
            // gives 1, and a time already past also gives 1.
            MetaText.Text = offer.ExpiresAt is { } exp
                ? Strings.Format(Strings.Friends_FileMeta, FileShareWindow.Megabytes(offer.TotalBytes), Math.Max(1, (int)Math.Ceiling((exp - DateTimeOffset.UtcNow).TotalMinutes)))
                : Strings.Format(offer.ViaQr ? Strings.Inbox_OfferMeta : Strings.Lan_OfferMeta, FileShareWindow.Megabytes(offer.TotalBytes));
            MetaText.ToolTip = string.Join(Environment.NewLine, offer.Files.Select(f => f.Name));
            CloseButton.Content = Strings.Lan_Decline;
            CloseButton.IsEnabled = true;
            DownloadButton.Content = Strings.Lan_Download;
            DownloadButton.IsEnabled = true;
            DownloadButton.Visibility = Visibility.Visible;
            // False when _file is null, so the video mark and badge stay hidden.
            var video = _file?.Kind is ReceivedKind.Video;
            VideoMark.Visibility = video ? Visibility.Visible : Visibility.Collapsed;
            VideoLinkBadge.Visibility = video && !Plan.IsPremium ? Visibility.Visible : Visibility.Collapsed;
            Preview.Show(_file, _received, VideoLinkButton);
        }

        private void FillText(LanFileOffer offer, string text)
        {
            bool coded = offer.Code != null;
            SenderAvatar.Visibility = offer.ViaQr || coded ? Visibility.Collapsed : Visibility.Visible;
            SenderIcon.Visibility = offer.ViaQr && !coded ? Visibility.Visible : Visibility.Collapsed;
            CodeAvatar.Visibility = coded ? Visibility.Visible : Visibility.Collapsed;
            SenderAvatar.Avatar = offer.SenderAvatar;
            SenderAvatar.NameText = offer.SenderName;
            SenderAvatar.Seed = offer.SenderId ?? offer.SenderName;
            var shape = TextView.Shape;
            TitleText.Text = coded
                ? Strings.Text_FromCode
                : Strings.Format(
                    shape == TextShape.Link ? Strings.Text_OfferLink
                    : shape == TextShape.Code ? Strings.Text_OfferCode : Strings.Text_OfferText,
                    offer.SenderName);
            // Without an expiry ten minutes are assumed: slightly under 10 minutes remain by now,
            // and rounding up gives 10.
            var minutes = Math.Max(1, (int)Math.Ceiling(((offer.ExpiresAt ?? DateTimeOffset.UtcNow.AddMinutes(10)) - DateTimeOffset.UtcNow).TotalMinutes));
            var lines = ReceivedText.LineCount(text);
            var size = IslandWindow.Count(text.Length);
            // Wording is chosen in order: coded, link, code, single line, then line count with
            // size.
            MetaText.Text = coded
                ? Strings.Format(Strings.Text_MetaFromCode, HubPanel.Spaced(offer.Code), size, minutes)
                : shape == TextShape.Link ? Strings.Format(Strings.Text_MetaLink, minutes)
                : shape == TextShape.Code ? Strings.Format(Strings.Text_MetaCode, minutes)
                : lines == 1 ? Strings.Format(Strings.Text_MetaOneLine, size, minutes)
                : Strings.Format(Strings.Text_MetaLines, lines, size, minutes);
            MetaText.ToolTip = null;
            // Clears the video marks and preview left over from an earlier file offer.
            VideoMark.Visibility = VideoLinkBadge.Visibility = VideoLinkButton.Visibility = Visibility.Collapsed;
            Preview.Show(null, _received, VideoLinkButton);
            CloseButton.Content = Strings.Lan_Decline;
            CloseButton.IsEnabled = true;
            // For text the download button acts as the copy button, which OnDownloadClick handles.
            DownloadButton.Content = CopyLabel(Strings.Text_Copy);
            DownloadButton.ToolTip = Strings.Text_CopyTip;
            DownloadButton.IsEnabled = true;
            DownloadButton.Visibility = Visibility.Visible;
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            var offer = Offer;
            // Ignored during a download; otherwise the offer is declined and Finish raises Done.
            if (offer == null || _receiving) return;
            offer.Decline();
            Finish(offer);
        }

        private static System.Windows.Controls.StackPanel CopyLabel(string label) =>
            IconLabel(Icons.Copy, 2.1, label);

        // A larger pencilled check drawing itself; only on the one confirmation showing itself.
        private static System.Windows.Controls.StackPanel CopiedLabel() =>
            IconLabel(Icons.Check, 3, Strings.Text_Copied, draw: true);

        private static System.Windows.Controls.StackPanel IconLabel(string icon, double thickness, string label, bool draw = false)
        {
            var path = new System.Windows.Shapes.Path { Data = Icons.Get(icon), StrokeThickness = thickness, StrokeStartLineCap = System.Windows.Media.PenLineCap.Round, StrokeEndLineCap = System.Windows.Media.PenLineCap.Round, StrokeLineJoin = System.Windows.Media.PenLineJoin.Round };
            // The stroke binds to the enclosing Button's Foreground, so the icon follows the
            // button's colours and states.
            path.SetBinding(System.Windows.Shapes.Path.StrokeProperty, new System.Windows.Data.Binding("Foreground") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(System.Windows.Controls.Button), 1) });
            if (draw)
            {
                // Animating the dash offset from one dash length to 0 over 350 ms draws the check
                // in; with motion off it starts at 0 and appears already drawn.
                path.StrokeDashArray = [7.5, 7.5];
                path.BeginAnimation(System.Windows.Shapes.Path.StrokeDashOffsetProperty, Motion.FromTo(Motion.Enabled ? 7.5 : 0, 0, 350, Motion.EaseOut));
            }
            // Icon data lives in a 24-unit space, and the Viewbox scales it to 15 px.
            var mark = new System.Windows.Controls.Viewbox { Width = 15, Height = 15, Margin = new System.Windows.Thickness(0, 0, 6, 0),
                Child = new System.Windows.Controls.Canvas { Width = 24, Height = 24, Children = { path } } };
            var panel = new System.Windows.Controls.StackPanel { Orientation = System.Windows.Controls.Orientation.Horizontal };
            panel.Children.Add(mark);
            panel.Children.Add(new System.Windows.Controls.TextBlock { Text = label, VerticalAlignment = VerticalAlignment.Center });
            return panel;
        }

        private void CopyText(LanFileOffer offer)
        {
            if (!ClipboardRetry.TrySet(TextView.CopyText))
            {
                MetaText.Text = Strings.Clip_CopyFailed;
                return;
            }
            // This card was the only place the text was readable, and once the acknowledgement
            // goes out the phone forgets it - so a failure here shows and stays, because the text
            // is not in the clipboard yet and clicking away must not lose it.
            offer.AcceptAsync();
            // Decline is disabled, since the text is already acknowledged; the pointer clock
            // starts now, so even with the pointer away the card stays about 1.2 s.
            CloseButton.IsEnabled = false;
            DownloadButton.Content = CopiedLabel();
            AutomationProperties.SetName(DownloadButton, Strings.Text_Copied);
            _pointerLeftAt = DateTimeOffset.UtcNow;
            _closeAfterCopy.Start();
        }

        private void CloseWhenLeft()
        {
            // Hovering keeps pushing the clock forward, so the card cannot close under the
            // pointer.
            if (IsMouseOver)
            {
                _pointerLeftAt = DateTimeOffset.UtcNow;
                return;
            }
            // Example: copy at 0 s with the pointer away closes on the first tick after 1.2 s;
            // hovering until 5 s closes near 6.2 s.
            if (DateTimeOffset.UtcNow - _pointerLeftAt < TimeSpan.FromSeconds(1.2)) return;
            if (Offer is { } offer)
            {
                _closeAfterCopy.Stop();
                Finish(offer);
            }
        }

        private void OnCopyTextClick(object sender, RoutedEventArgs e)
        {
            // The mixed-offer copy button only copies and shows a tick, with no acknowledgement or
            // close, because the files are still pending.
            if (Offer != null && ClipboardRetry.TrySet(TextView.CopyText))
                CopyTick.Show(CopyTextButton);
        }

        private void ShowExpired(LanFileOffer offer)
        {
            // With this set, Copy is ignored, the copy button is hidden and decline reads as
            // close.
            _expired = true;
            TextView.ShowExpired(offer.Code == null ? offer.SenderName : null);
            MetaText.Text = Strings.Text_MetaExpired;
            DownloadButton.Visibility = Visibility.Collapsed;
            CloseButton.Content = Strings.Text_Close;
            CloseButton.IsEnabled = true;
        }

        private async void OnDownloadClick(object sender, RoutedEventArgs e)
        {
            var offer = Offer;
            if (offer == null || _receiving) return;
            // "Copy" on text waiting in the card; everything else downloads.
            if (IsText(offer)) { if (!_expired && !_closeAfterCopy.IsEnabled) CopyText(offer); return; }
            _receiving = true;
            // Resetting the percent makes ShowPercent(0) write the receiving text even if an
            // earlier download reached 0 % last.
            _percent = -1;
            CloseButton.IsEnabled = false;
            DownloadButton.IsEnabled = false;
            ShowPercent(0);
            // Both paths report progress from 0 to 1; Progress<T> made on the UI thread posts its
            // callbacks back to it.
            var saved = _file != null
                ? await _file.DownloadAsync(new Progress<double>(ShowPercent))
                : await offer.AcceptAsync(new Progress<double>(ShowPercent));
            _receiving = false;
            // If Present swapped in another offer during the await, this result no longer belongs
            // to the card and is dropped.
            if (!ReferenceEquals(offer, Offer)) return;
            // Success means at least one saved path, and the first one is shown in its folder.
            if (saved is { Count: > 0 } names)
            {
                FileTransfer.ShowInFolder(names[0]);
                Finish(offer);
                return;
            }
            // On failure the download button is hidden and decline is enabled again, so the user
            // can dismiss the card.
            MetaText.Text = Strings.Lan_ReceiveFailed;
            DownloadButton.Visibility = Visibility.Collapsed;
            CloseButton.IsEnabled = true;
        }

        private void ShowPercent(double progress)
        {
            // Truncates, so 0.999 gives 99; reports within the same whole percent skip the text
            // update.
            var p = (int)(progress * 100);
            if (p == _percent) return;
            _percent = p;
            MetaText.Text = Strings.Format(Strings.Lan_Receiving, p);
        }

        private void Finish(LanFileOffer offer)
        {
            // The timer stops and the state is cleared before Done fires, so handlers see the
            // window already free for a new offer.
            _closeAfterCopy.Stop();
            Offer = null;
            _file?.Dispose();
            _file = null;
            _drop.BeginClose();
            Done?.Invoke(offer);
        }
    }
}
