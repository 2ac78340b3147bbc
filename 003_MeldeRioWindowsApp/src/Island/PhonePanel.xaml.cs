/*
 * Runs the panel that receives files and text sent from a phone over the LAN. Open starts the
 * radar ring and shows a QR code for an inbox, fetching a new one through the supplied delegate
 * when there is none or it expires within a minute; Tick keeps the countdown current. Show hands
 * each incoming offer either to Present or to a first-in-first-out queue. The offer then moves
 * through Phase values, and PaintOffer, ShowPanes and PaintLinked redraw from the shared fields
 * _offer, _phase, _rows and _file. Next disposes the current preview and dequeues the next offer,
 * while Close hands back any unanswered and queued offers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Pairing;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island
{
    /// <summary>
    /// The Phone panel: a QR code a phone scans to send files, plus a card for what it offers.
    /// Waiting shows the popped QR and a pulsing ring; an offer turns the column into headline,
    /// file rows and two actions, each animated in.
    /// </summary>
    internal sealed partial class PhonePanel : UserControl
    {
        /// <summary>
        /// PaintOffer picks the headline and buttons from the phase; Show and Close treat Saved and
        /// Failed both as a finished offer that may be replaced.
        /// </summary>
        private enum Phase { Waiting, Offered, Receiving, Saved, Failed }

        /// <summary>
        /// Replaced on each Open call; LoadQrAsync does nothing while it is null.
        /// </summary>
        private Func<Task<Inbox>>? _openInbox;
        /// <summary>
        /// The inbox currently drawn as the QR; null before the first load and after a failed one.
        /// </summary>
        private Inbox? _qr;
        /// <summary>
        /// Blocks a second concurrent load, and makes Tick skip so the spinner state is not
        /// overwritten.
        /// </summary>
        private bool _qrLoading;
        private LanFileOffer? _offer;
        private ReceivedFile? _file;
        private Phase _phase = Phase.Waiting;
        /// <summary>
        /// Paths returned by the download; the Show folder action opens the first one.
        /// </summary>
        private IReadOnlyList<string>? _saved;
        /// <summary>
        /// Null means nothing is uploading; an empty string means an upload from an unnamed device,
        /// which PaintLinked shows as Strings.Inbox_SomeDevice.
        /// </summary>
        private string? _uploading;
        /// <summary>
        /// Offers waiting behind the current one, taken from index 0 by Next, handed back by Close
        /// and removed when they expire.
        /// </summary>
        private readonly List<LanFileOffer> _queue = new();
        /// <summary>
        /// One row per offered file, rebuilt by Present for each new offer.
        /// </summary>
        private List<PhoneFileRow> _rows = new();
        private readonly DispatcherTimer _afterCopy;

        public PhonePanel()
        {
            InitializeComponent();
            TextView.MaxTextHeight = 112;
            // Copying all the text from the text view goes through the primary button, so it uses
            // the same accept-and-advance path.
            TextView.CopyAllRequested += () => OnPrimaryClick(this, new RoutedEventArgs());
            // Fires 1.2 s after a text copy, giving the Copied label that long before Next; it
            // stops itself first so it runs only once.
            _afterCopy = new DispatcherTimer(TimeSpan.FromSeconds(1.2), DispatcherPriority.Normal, (_, _) =>
            {
                _afterCopy.Stop();
                Next();
            }, Dispatcher);
            // That constructor overload starts the timer, so it is stopped here until a copy
            // starts it.
            _afterCopy.Stop();
            Localize();
        }

        /// <summary>True when the current offer carries text and no files.</summary>
        private bool TextAlone => _offer is { Text: not null, Files: { } files } && files.Count == 0;

        public event Action? Closed;
        public event Action<string>? Activity;

        /// <summary>True while the panel owns the pill (between Open and Close); false while an incoming offer has taken it over.</summary>
        public bool IsOpen { get; private set; }

        /// <summary>Set by the island before it opens: where the host puts a transfer into Recents.</summary>
        public IReceivedHost? ReceivedHost { get; set; }

        public void Localize()
        {
            TitleText.Text = Strings.Phone_Title;
            Step1.Text = Strings.Phone_Step1;
            Step2.Text = Strings.Phone_Step2;
            Step3.Text = Strings.Phone_Step3;
            RenewButton.Content = Strings.Inbox_QrNew;
            LinkedText.Text = Strings.Phone_Connected;
            AutomationProperties.SetName(CloseButton, Strings.Detail_Close);
            AutomationProperties.SetName(QrStage, Strings.Phone_QrLabel);
            PaintLinked();
            // PaintOffer reads _offer, so the headline is only repainted when an offer is shown.
            if (_offer != null) { PaintOffer(); }
        }

        /// <summary>Opens the panel: pops the QR in (or takes a fresh one if the old one is gone) and starts the radar.</summary>
        public void Open(Func<Task<Inbox>> openInbox)
        {
            // The delegate is stored even when already open, so a later renewal uses the latest
            // one.
            _openInbox = openInbox;
            if (IsOpen) { return; }
            IsOpen = true;
            StartRadar();
            // A QR expiring in 40 s is under one minute from expiry, so a new one is fetched;
            // LoadQrAsync pops and ticks it itself.
            if (_qr == null || _qr.ExpiresAt - DateTimeOffset.UtcNow < TimeSpan.FromMinutes(1))
            {
                _ = LoadQrAsync();
                return;
            }
            PopQr();
            Tick();
        }

        /// <summary>Gives the pill back. Anything still offered or queued must go on to the shelf, or it is lost.</summary>
        public IReadOnlyList<LanFileOffer> Close()
        {
            IsOpen = false;
            Wave.BeginAnimation(OpacityProperty, null);
            var rescued = new List<LanFileOffer>();
            // Only an offer not yet accepted is handed back; a finished one is dropped, and one in
            // the Receiving phase stays current.
            if (_phase == Phase.Offered && _offer != null)
            {
                rescued.Add(_offer);
                _file = null;
                FillPreview(null);
                _offer = null;
                _phase = Phase.Waiting;
            }
            else if (_phase is Phase.Saved or Phase.Failed)
            {
                DropFile();
                _offer = null;
                _phase = Phase.Waiting;
            }
            // Queued offers come after the current one, so the caller gets them in arrival order.
            rescued.AddRange(_queue);
            _queue.Clear();
            ShowPanes();
            PaintLinked();
            return rescued;
        }

        /// <summary>An offer arrived: the panel takes the pill. Any further one waits in the queue, unless the current offer is already done.</summary>
        public void Show(LanFileOffer offer)
        {
            // The handler runs on the panel's dispatcher; an expired offer leaves the queue, and
            // if it is the shown one still awaiting an answer the panel moves on.
            offer.Expired += () => Dispatcher.BeginInvoke(() =>
            {
                _queue.Remove(offer);
                if (ReferenceEquals(offer, _offer) && _phase == Phase.Offered) { Next(); }
            });
            // A new offer replaces a finished one at once; one arriving during Offered or
            // Receiving waits in the queue.
            if (_offer == null || _phase is Phase.Saved or Phase.Failed)
            {
                DropFile();
                Present(offer);
                return;
            }
            _queue.Add(offer);
        }

        public void SetUploading(string? from)
        {
            _uploading = from;
            PaintLinked();
        }

        public void Tick()
        {
            var qr = _qr;
            if (qr == null || _qrLoading) { return; }
            var left = qr.ExpiresAt - DateTimeOffset.UtcNow;
            // Once ExpiresAt is reached, the image fades to 0.15, the logo hides and the renew
            // button appears.
            var expired = left <= TimeSpan.Zero;
            QrImage.Opacity = expired ? 0.15 : 1;
            QrLogo.Visibility = expired ? Visibility.Collapsed : Visibility.Visible;
            QrLeft.Text = expired ? Strings.File_ExpiredShort : HubPanel.ExpiresIn(left);
            RenewButton.Visibility = expired ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void OnRenewClick(object sender, RoutedEventArgs e) => await LoadQrAsync();

        private async Task LoadQrAsync()
        {
            // Renew clicks during a load, or before any Open, are ignored.
            if (_qrLoading || _openInbox == null) { return; }
            _qrLoading = true;
            QrSpinner.Visibility = Visibility.Visible;
            // Clears the old QR and countdown so nothing stale shows under the spinner.
            QrImage.Source = null;
            QrLogo.Visibility = Visibility.Collapsed;
            RenewButton.Visibility = Visibility.Collapsed;
            QrLeft.Text = string.Empty;
            try
            {
                _qr = await _openInbox();
                QrImage.Source = QrCodeRenderer.Render(_qr.Url.AbsoluteUri, true);
                PopQr();
            }
            catch (ShareException)
            {
                _qr = null;
                QrLeft.Text = Strings.Inbox_QrFailed;
                RenewButton.Visibility = Visibility.Visible;
            }
            finally
            {
                _qrLoading = false;
                QrSpinner.Visibility = Visibility.Collapsed;
            }
            // Called after finally because Tick returns early while _qrLoading is still set.
            Tick();
        }

        /// <summary>The QR pops at its fresh size: an overshooting scale from 0.85, held back 300 ms.</summary>
        private void PopQr()
        {
            // Without a ScaleTransform nothing is animated, not even the fade.
            if (QrStage.RenderTransform is not ScaleTransform scale) { return; }
            QrStage.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 550, Motion.EaseOut, 300));
            // With Motion disabled the scale starts at 1, so only the fade remains.
            scale.BeginAnimation(ScaleTransform.ScaleXProperty,
                Motion.FromTo(Motion.Enabled ? 0.85 : 1, 1, 550, Motion.Pop, 300));
            scale.BeginAnimation(ScaleTransform.ScaleYProperty,
                Motion.FromTo(Motion.Enabled ? 0.85 : 1, 1, 550, Motion.Pop, 300));
        }

        /// <summary>A ring that grows and fades every 1.6 s behind the status column while open.</summary>
        private void StartRadar()
        {
            if (Wave.RenderTransform is not ScaleTransform scale) { return; }
            // One animation drives both axes, so the ring grows evenly from 1x to 3x while its
            // opacity falls from 1 to 0 over the same 1.6 s.
            var grow = Motion.Ambient(new DoubleAnimation(1, 3, TimeSpan.FromMilliseconds(1600))
            {
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new QuadraticEase { EasingMode = EasingMode.EaseOut },
            });
            scale.BeginAnimation(ScaleTransform.ScaleXProperty, grow);
            scale.BeginAnimation(ScaleTransform.ScaleYProperty, grow);
            Wave.BeginAnimation(OpacityProperty, Motion.Ambient(new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(1600))
            {
                RepeatBehavior = RepeatBehavior.Forever,
            }));
        }

        /// <summary>Names the linked device and shows the tick cover while something arrives from it.</summary>
        private void PaintLinked()
        {
            // Busy while an upload is reported or any offer is shown.
            var busy = _uploading != null || _offer != null;
            // The offer's sender wins, then the uploading device name, then the generic name when
            // that name is null or empty.
            var name = _offer?.SenderName ?? (string.IsNullOrEmpty(_uploading) ? Strings.Inbox_SomeDevice : _uploading);
            LinkedName.Text = name;
            WaitText.Text = _uploading != null ? Strings.Format(Strings.Phone_Uploading, name) : Strings.Phone_Waiting;
            // The cover only changes, and animates, when busy flips; repeated calls just refresh
            // the texts.
            if (busy == (LinkedCover.Visibility == Visibility.Visible)) { return; }
            LinkedCover.Visibility = busy ? Visibility.Visible : Visibility.Collapsed;
            if (busy && LinkedTick.RenderTransform is ScaleTransform scale)
            {
                LinkedCover.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 350, Motion.EaseOut));
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 550, Motion.Pop, 100));
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 550, Motion.Pop, 100));
            }
        }

        private void Present(LanFileOffer offer)
        {
            _offer = offer;
            _phase = Phase.Offered;
            _saved = null;
            // Running start offset per file: sizes 100, 50 and 30 give rows starting at 0, 100 and
            // 150.
            var offset = 0L;
            _rows = offer.Files.Select(f =>
            {
                var row = new PhoneFileRow(f, offset);
                offset += f.Size;
                return row;
            }).ToList();
            FileList.ItemsSource = _rows;
            // Cancels a pending post-copy advance from the previous text offer, which would
            // otherwise call Next and skip this offer.
            _afterCopy.Stop();
            // Text-only offers get no file preview; any other offer gets a ReceivedFile.
            _file = TextAlone ? null : ReceivedFile.For(offer);
            FillPreview(_file);
            FillText(offer);
            PaintOffer();
            ShowPanes();
            PaintLinked();
        }

        /// <summary>Rebinds the headline and actions to the current offer; file rows carry their own state and are left alone.</summary>
        private void PaintOffer()
        {
            var offer = _offer;
            if (offer == null) { return; }
            // Text-only offers are painted by PaintText; otherwise the switch picks headline,
            // secondary and primary labels by phase, testing Saved with text before plain Saved.
            // While receiving, the counter names the file in progress: 3 rows with 1 ticked reads
            // 2 of 3, capped so all ticked stays at 3.
            if (TextAlone)
            {
                PaintText(offer);
                return;
            }
            (HeadText.Text, SecondaryButton.Content, PrimaryButton.Content) = _phase switch
            {
                Phase.Saved when offer.Text != null => (
                    Strings.Format(Strings.Text_PhoneReceived, _rows.Count),
                    Strings.Phone_ShowFolder,
                    Strings.Phone_More),
                Phase.Saved => (
                    Strings.Format(Strings.Phone_Saved, _rows.Count),
                    Strings.Phone_ShowFolder,
                    Strings.Phone_More),
                Phase.Failed => (
                    Strings.Lan_ReceiveFailed,
                    string.Empty,
                    Strings.File_Done),
                Phase.Receiving => (
                    Strings.Format(Strings.Phone_Receiving,
                        Math.Min(_rows.Count(r => r.TickVisibility == Visibility.Visible) + 1, _rows.Count),
                        _rows.Count),
                    string.Empty,
                    string.Empty),
                _ when offer.Text != null => (
                    Strings.Format(Strings.Text_PhoneOfferMixed, offer.SenderName, offer.Files.Count),
                    Strings.Lan_Decline,
                    Strings.Lan_Download),
                _ => (
                    (offer.Files.Count == 1
                        ? Strings.Format(Strings.Lan_OfferOne, offer.SenderName)
                        : Strings.Format(Strings.Lan_OfferMany, offer.SenderName, offer.Files.Count))
                    + "," + Plan.Size(offer.TotalBytes),
                    Strings.Lan_Decline,
                    Strings.Lan_Download),
            };
            // Secondary means Decline while offered and Show folder once saved, and is hidden when
            // failed or receiving; the primary hides only while receiving.
            SecondaryButton.Visibility = _phase is Phase.Offered or Phase.Saved ? Visibility.Visible : Visibility.Collapsed;
            PrimaryButton.Visibility = _phase == Phase.Receiving ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>The waiting column and the offer pane cross-fade; the pane that shows lands with an 8 px rise over 350 ms.</summary>
        private void ShowPanes()
        {
            var offered = _offer != null;
            // Nothing happens when the right pane already shows, so repeated calls do not replay
            // the rise.
            if (offered == (OfferPane.Visibility == Visibility.Visible)) { return; }
            WaitingPane.Visibility = offered ? Visibility.Collapsed : Visibility.Visible;
            OfferPane.Visibility = offered ? Visibility.Visible : Visibility.Collapsed;
            var raised = offered ? OfferPane : WaitingPane;
            // A fresh transform each time makes the rise restart from 8 px.
            var translate = new TranslateTransform(0, 8);
            raised.RenderTransform = translate;
            raised.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 350, Motion.EaseOut));
            translate.BeginAnimation(TranslateTransform.YProperty, Motion.FromTo(8, 0, 350, Motion.EaseOut));
        }

        private void Next()
        {
            // Runs before _offer is cleared: disposes the preview, stops the copy timer and hides
            // the text views.
            DropFile();
            _offer = null;
            _phase = Phase.Waiting;
            if (_queue.Count > 0)
            {
                var next = _queue[0];
                _queue.RemoveAt(0);
                Present(next);
                return;
            }
            ShowPanes();
            PaintLinked();
        }

        private void OnSecondaryClick(object sender, RoutedEventArgs e)
        {
            // While offered this is Decline; once saved it opens the folder of the first saved
            // path.
            if (_phase == Phase.Offered && _offer is { } offer)
            {
                offer.Decline();
                Next();
                return;
            }
            if (_phase == Phase.Saved && _saved is { Count: >= 1 } paths)
            {
                FileTransfer.ShowInFolder(paths[0]);
            }
        }

        private async void OnPrimaryClick(object sender, RoutedEventArgs e)
        {
            // In a finished phase the primary button reads More or Done and simply moves on.
            if (_phase is Phase.Saved or Phase.Failed)
            {
                Next();
                return;
            }
            if (TextAlone && _phase == Phase.Offered && _offer is { } shownText)
            {
                // Ignored while the post-copy timer runs, so a second click cannot accept twice;
                // the offer is accepted only when the clipboard write succeeded, and that accept
                // is not awaited.
                if (!_afterCopy.IsEnabled && ClipboardRetry.TrySet(TextView.CopyText))
                {
                    _ = shownText.AcceptAsync();
                    // Marking the text offer Saved lets Show replace it and keeps Close from
                    // handing it back.
                    _phase = Phase.Saved;
                    PrimaryButton.Content = Strings.Text_Copied;
                    SecondaryButton.IsEnabled = false;
                    Activity?.Invoke(Strings.Text_Copied);
                    _afterCopy.Start();
                }
                return;
            }
            if (_phase != Phase.Offered || _offer is not { } offer) { return; }
            _phase = Phase.Receiving;
            // Every row starts from zero bytes before the download begins.
            _rows.ForEach(row => row.Report(0));
            FillPreview(null);
            PaintOffer();
            // Progress created on the UI thread reports back on it; a fraction of 0.5 of 180 bytes
            // gives 90, and every row receives that same overall count.
            var progress = new Progress<double>(fraction =>
            {
                var done = (long)(fraction * offer.TotalBytes);
                _rows.ForEach(row => row.Report(done));
                // Repaints only while this offer is still shown, since Next may have presented
                // another.
                if (ReferenceEquals(offer, _offer)) { PaintOffer(); }
            });
            // A previewed file downloads through `_file`; a plain offer accepts straight off the offer.
            var paths = _file != null ? await _file.DownloadAsync(progress) : await offer.AcceptAsync(progress);
            // Declined, or the next offer arrived while this one was being downloaded: the result is not this panel's to show.
            if (!ReferenceEquals(offer, _offer)) { return; }
            _saved = paths;
            // A null or empty path list counts as a failure.
            _phase = paths is { Count: > 0 } ? Phase.Saved : Phase.Failed;
            if (_phase == Phase.Saved)
            {
                // Reporting the total byte count to every row marks them all complete.
                _rows.ForEach(row => row.Report(offer.TotalBytes));
                Activity?.Invoke(Strings.Lan_Received);
            }
            PaintOffer();
        }

        private void OnCloseClick(object sender, RoutedEventArgs e) => Closed?.Invoke();

        /// <summary>Dresses the preview for one offered file: a picture fills it, a video without Premium shows the upsell badge.</summary>
        private void FillPreview(ReceivedFile? file)
        {
            // A null file counts as Other: file list shown, picture caption hidden, no badge.
            var kind = file?.Kind ?? ReceivedKind.Other;
            var hasPicture = kind == ReceivedKind.Picture;
            FileScroll.Visibility = hasPicture ? Visibility.Collapsed : Visibility.Visible;
            PictureName.Visibility = hasPicture ? Visibility.Visible : Visibility.Collapsed;
            if (hasPicture)
            {
                PictureNameText.Text = file!.File.Name;
                PictureSizeText.Text = Plan.Size(file.File.Size);
            }
            // A picture docks the preview at the top; anything else docks it at the bottom.
            DockPanel.SetDock(Preview, hasPicture ? Dock.Top : Dock.Bottom);
            VideoLinkBadge.Visibility = kind == ReceivedKind.Video && !Plan.IsPremium ? Visibility.Visible : Visibility.Collapsed;
            Preview.FixedHeight = 118;
            // The preview is only filled once the island has set ReceivedHost.
            if (ReceivedHost != null)
            {
                Preview.Show(file, ReceivedHost, VideoLinkButton);
            }
        }

        /// <summary>A text-only offer fills the text view and its meta line; text beside files gets its own row with a copy button.</summary>
        private void FillText(LanFileOffer offer)
        {
            var textAlone = TextAlone;
            TextView.Visibility = textAlone ? Visibility.Visible : Visibility.Collapsed;
            // For offers with files this keeps the visibility FillPreview set, so Present calls
            // FillPreview first.
            FileScroll.Visibility = textAlone ? Visibility.Collapsed : FileScroll.Visibility;
            TextMeta.Visibility = textAlone ? Visibility.Visible : Visibility.Collapsed;
            TextRow.Visibility = offer.Text != null && !textAlone ? Visibility.Visible : Visibility.Collapsed;
            // Re-enables Decline, which a previous text copy disabled.
            SecondaryButton.IsEnabled = true;
            if (offer.Text is not { } text) { return; }
            if (textAlone)
            {
                TextView.Show(text, offer.SenderName);
                var lines = ReceivedText.LineCount(text);
                // A single line uses the shorter meta string; several lines also state the line
                // count.
                TextMeta.Text = lines == 1
                    ? Strings.Format(Strings.Text_PhoneMetaOne, IslandWindow.Count(text.Length))
                    : Strings.Format(Strings.Text_PhoneMeta, lines, IslandWindow.Count(text.Length));
            }
            else
            {
                TextRowName.Text = IslandWindow.Quoted(text, 60);
                TextRowMeta.Text = Strings.Format(Strings.Text_PickLine, IslandWindow.Count(text.Length));
                TextRowCopy.Content = Strings.Text_Copy;
            }
        }

        private void PaintText(LanFileOffer offer)
        {
            // Depends on TextView.Shape, which TextView.Show in FillText sets, so FillText must
            // run before PaintOffer.
            HeadText.Text = Strings.Format((TextView.Shape == TextShape.Link
                ? Strings.Text_OfferLink
                : TextView.Shape == TextShape.Code ? Strings.Text_OfferCode : Strings.Text_OfferText),
                offer.SenderName);
            SecondaryButton.Content = Strings.Lan_Decline;
            SecondaryButton.Visibility = Visibility.Visible;
            PrimaryButton.Visibility = Visibility.Visible;
            // Keeps the Copied label while the post-copy timer runs.
            if (!_afterCopy.IsEnabled) { PrimaryButton.Content = Strings.Text_Copy; }
        }

        private void OnTextRowCopy(object sender, RoutedEventArgs e)
        {
            if (_offer?.Text is not { } text) { return; }
            // The tick only shows when the clipboard write succeeded.
            if (ClipboardRetry.TrySet(text)) { CopyTick.Show(TextRowCopy); }
        }

        private void DropFile()
        {
            // Disposes the current preview file before dropping it, so each new offer starts with
            // no file held.
            _file?.Dispose();
            _file = null;
            _afterCopy.Stop();
            FillPreview(null);
            TextView.Visibility = TextMeta.Visibility = TextRow.Visibility = Visibility.Collapsed;
        }
    }
}
