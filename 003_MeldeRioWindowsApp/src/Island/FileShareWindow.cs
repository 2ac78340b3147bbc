/*
 * Shows one result card at a time: a sent file's code with a live count-down, link and scannable
 * code; an uploaded file's link; or a send failure's reason. ShowSent, ShowUploaded and
 * ShowSendFailed fill the card's fields, and the first two go through ShowLink, which stores the
 * link for the copy button. All three end in Present, which either relayouts a card already on
 * screen or has the DropCard open it afresh. _sent drives the once-a-second count-down and _link
 * drives the copy button; both are cleared when a face without them is shown. Close requests are
 * turned into a dismissal unless CloseForExit has set _exiting first.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Pairing;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The island's result card, dropped from the notch. A sent file shows its six-digit code with a
/// count-down and the same link as a scannable code; an upload shows only its link; a failed send
/// shows the reason.
/// </summary>
internal sealed partial class FileShareWindow : Window
{
    // ---------------------------------------------------------------- windows
    private static readonly TimeSpan CopiedFor = TimeSpan.FromMilliseconds(1600);

    private readonly DropCard _drop;
    /// <summary>
    /// Ticks once a second only while a sent code is shown; ShowUploaded, ShowSendFailed, expiry
    /// and CloseForExit stop it.
    /// </summary>
    private readonly DispatcherTimer _clock;
    private readonly DispatcherTimer _copied;
    private readonly List<TextBlock> _digits = [];

    private SentFile _sent;
    private Uri _link;
    private bool _exiting;

    public FileShareWindow(IDropHost host)
    {
        InitializeComponent();

        _drop = new DropCard(this, Stage, Blob, BlobShadow, Card, host, 160);

        _clock = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Normal, (_, _) => ShowCountdown(), Dispatcher);
        // This DispatcherTimer constructor starts the timer at once, so it is stopped until a code
        // is shown.
        _clock.Stop();
        // Stops itself on its first tick, so each Start reverts the "Copied" label exactly once,
        // 1.6 seconds later.
        _copied = new DispatcherTimer(CopiedFor, DispatcherPriority.Normal, (_, _) => { _copied.Stop(); ShowCopyLabel(false); }, Dispatcher);
        _copied.Stop();

        BuildCells();
        // Escape dismisses through the drop animation instead of closing the window; Handled keeps
        // the key from going further.
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key == Key.Escape) { e.Handled = true; _drop.BeginClose(); }
        };
    }

    public bool IsOpen => _drop.IsOpen;

    public bool IsOpening => _drop.IsOpening;

    /// <summary>
    /// Decimal megabytes, with one optional decimal under 10 MB: 2,400,000 bytes gives "2.4",
    /// 3,000,000 gives "3", 12,600,000 gives "13", using the current culture's separator.
    /// </summary>
    internal static string Megabytes(long bytes)
    {
        var mb = bytes / 1_000_000.0;
        return mb.ToString(bytes < 10_000_000 ? "0.#" : "0", System.Globalization.CultureInfo.CurrentCulture);
    }

    // ---------------------------------------------------------------- contents

    public void ShowSent(SentFile sent, bool copied)
    {
        // _sent is set before ShowCountdown so the count-down text is right at once rather than
        // after the first one-second tick.
        _sent = sent;
        TitleText.Text = Strings.File_ShareCode;
        ScanHint.Text = sent.Text is null ? Strings.Share_ScanFile : Strings.Text_ShareCardHint;
        ShowExcerpt(sent.Text);
        DigitCells.Visibility = Visibility.Visible;
        // A code shorter than six characters leaves the trailing cells blank; characters past the
        // sixth are not shown.
        for (var i = 0; i < _digits.Count; i++)
            _digits[i].Text = i < sent.Code.Length ? sent.Code[i].ToString() : string.Empty;

        ShowLink(sent.Url, copied);
        ShowCountdown();
        _clock.Start();
        PopDigits();
    }

    public void ShowUploaded(Uri url, bool video, bool copied)
    {
        // Clearing _sent and stopping the clock keeps a leftover tick from overwriting the fixed
        // lifetime text below.
        _sent = null;
        _clock.Stop();
        ShowExcerpt(null);
        // The digit cells are the send code; uploading has none, so its face is plainer.
        TitleText.Text = video ? Strings.Video_ResultTitle : Strings.Upload_OneTitle;
        ExpiresText.Text = Strings.Share_Lasts30;
        ScanHint.Text = Strings.Share_ScanMedia;
        DigitCells.Visibility = Visibility.Collapsed;
        ShowLink(url, copied);
    }

    private void ShowLink(Uri url, bool copied)
    {
        _link = url;
        ScanTitle.Text = Strings.Share_ScanTitle;
        SendPanel.Visibility = Visibility.Visible;
        // Restores the opacity and enabled state an expired code may have dimmed, and hides any
        // earlier failure text.
        SendPanel.Opacity = 1;
        CopyLinkButton.IsEnabled = true;
        StatusText.Visibility = Visibility.Collapsed;

        LinkText.Text = url.AbsoluteUri;
        QrImage.Source = QrCodeRenderer.Render(url.AbsoluteUri, true);
        DoneButton.Content = Strings.File_Done;
        ShowCopyLabel(copied);
        // When the caller already copied the link, the label starts as "Copied" and the timer is
        // restarted so it reverts 1.6 seconds later.
        if (copied)
        {
            _copied.Stop();
            _copied.Start();
        }

        Present();
        PopQr();
    }

    public void ShowSendFailed(string name, string reason)
    {
        // Clearing both fields makes leftover count-down ticks and copy clicks do nothing.
        _sent = null;
        _link = null;
        _clock.Stop();
        ShowExcerpt(null);
        TitleText.Text = Strings.Format(Strings.File_SendFailedTitle, name);
        ExpiresText.Text = string.Empty;
        SendPanel.Visibility = Visibility.Collapsed;
        StatusText.Visibility = Visibility.Visible;
        StatusText.Text = reason;
        StatusText.SetResourceReference(TextBlock.ForegroundProperty, FileShareCardKeys.FailureText);
        DoneButton.Content = Strings.File_Done;
        Present();
    }

    /// <summary>Shows a shared text's first lines under a link or page icon. Null clears it.</summary>
    private void ShowExcerpt(string text)
    {
        TextExcerpt.Visibility = text is null ? Visibility.Collapsed : Visibility.Visible;
        if (text is null) return;

        // The icon depends on whether IslandWindow.SoleLink finds a link in the text.
        var link = IslandWindow.SoleLink(text) is not null;
        TextExcerptIcon.Data = Geometry.Parse(link
            // globe: a link
            ? "M12 2a10 10 0 1 0 0 20 10 10 0 0 0 0-20zm0 2a8 8 0 0 1 6.3 3.1h-2.5A14 14 0 0 0 12 4z"
            : "M14 3H7a2 2 0 0 0-2 2v14a2 2 0 0 0 2 2h10a2 2 0 0 0 2-2V7zm-2 0v4h4");
        // Two lines at most, then an ellipsis.
        var lines = text.Trim().Replace("\t", " ").Split('\n');
        // Splits on line feeds only: "one\ntwo" gives "one two", "one\ntwo\nthree" gives "one two
        // …".
        TextExcerptText.Text = lines.Length <= 2
            ? string.Join(" ", lines)
            : lines[0] + " " + lines[1].TrimEnd() + " …";
    }

    public void Cancel() => _drop.Cancel();

    public void Reposition() => _drop.Reposition();

    /// <summary>Closes for real on shutdown instead of dismissing the card.</summary>
    public void CloseForExit()
    {
        // Set before Close so OnClosing lets this close through.
        _exiting = true;
        _clock.Stop();
        _drop.Dispose();
        Close();
    }

    // ---------------------------------------------------------------- window bits

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        // The window handle exists from this point on, so the overlay styling is applied here.
        OverlayNative.MakeOverlay(new WindowInteropHelper(this).Handle, false, true);
    }

    protected override void OnClosing(CancelEventArgs e)
    {
        // Other close requests are cancelled and become the dismiss animation, so the same window
        // can be shown again.
        if (!_exiting)
        {
            e.Cancel = true;
            _drop.BeginClose();
        }
        base.OnClosing(e);
    }

    /// <summary>One face, one result: show replaces rather than stacking two into the same strip.</summary>
    private void Present()
    {
        // An open card that is not closing keeps its place and only relayouts, so the new content
        // replaces the old in place.
        if (_drop.IsOpen && !_drop.IsClosing)
        {
            _drop.QueueRelayout();
            return;
        }

        // Otherwise, including mid-close, any running drop is cancelled and the card opens afresh.
        _drop.Cancel();
        _drop.Open(true);
        _drop.QueueRelayout();
    }

    private void BuildCells()
    {
        for (var i = 0; i < 6; i++)
        {
            var digit = new TextBlock
            {
                FontSize = 16,
                FontWeight = FontWeights.ExtraBold,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
            };
            // Tabular numerals give every digit the same width, so the cells do not shift between
            // codes.
            System.Windows.Documents.Typography.SetNumeralAlignment(digit, FontNumeralAlignment.Tabular);
            digit.SetResourceReference(TextBlock.ForegroundProperty, FileShareCardKeys.CodeInk);

            var cell = new Border
            {
                Width = 26, Height = 34,
                CornerRadius = new CornerRadius(9),
                Margin = new Thickness(i == 0 ? 0 : i == 3 ? 10 : 4, 0, 0, 0),
                Child = digit,
                RenderTransformOrigin = new Point(.5, .5),
                RenderTransform = new ScaleTransform(),
            };
            cell.SetResourceReference(Border.BackgroundProperty, FileShareCardKeys.DigitCellFill);
            _digits.Add(digit);
            DigitCells.Children.Add(cell);
        }
    }

    private void PopDigits()
    {
        // A staggered pop on each cell, so the code seems to fall into place rather than being printed there.
        for (var i = 0; i < DigitCells.Children.Count; i++)
        {
            if (DigitCells.Children[i] is not FrameworkElement cell || cell.RenderTransform is not ScaleTransform t) continue;
            // Delays run 450 + 40·i ms, so cell 0 starts at 450 ms and cell 5 at 650 ms; with
            // motion off the scale goes from 1 to 1 and nothing visibly moves.
            t.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 450, Motion.Pop, 450 + 40 * i));
            t.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(Motion.Enabled ? 0 : 1, 1, 450, Motion.Pop, 450 + 40 * i));
        }
    }

    private void PopQr()
    {
        // Without a ScaleTransform on QrStage the fade is skipped as well.
        if (QrStage.RenderTransform is not ScaleTransform t) return;
        QrStage.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, 550, Motion.EaseOut, 300));
        t.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(Motion.Enabled ? .85 : 1, 1, 550, Motion.Pop, 300));
        t.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(Motion.Enabled ? .85 : 1, 1, 550, Motion.Pop, 300));
    }

    private void ShowCountdown()
    {
        var sent = _sent;
        if (sent is null) return;
        // Time left is measured against UTC now on each tick.
        var left = sent.ExpiresAt - DateTimeOffset.UtcNow;
        // At or past expiry the clock stops for good and the panel is dimmed with copying
        // disabled, while the link stays readable.
        if (left <= TimeSpan.Zero)
        {
            _clock.Stop();
            ExpiresText.Text = Strings.File_ExpiredShort;
            SendPanel.Opacity = .45;
            CopyLinkButton.IsEnabled = false;
            return;
        }

        SendPanel.Opacity = 1;
        CopyLinkButton.IsEnabled = true;
        ExpiresText.Text = HubPanel.ExpiresIn(left);
    }

    private void ShowCopyLabel(bool copied)
    {
        CopyLinkButton.Content = copied ? Strings.File_Copied : Strings.File_CopyShort;
        if (copied)
            CopyLinkButton.SetResourceReference(Control.ForegroundProperty, FileShareCardKeys.CopiedInk);
        else
            CopyLinkButton.SetResourceReference(Control.ForegroundProperty, FileShareCardKeys.CodeInk);
    }

    private void OnCopyLinkClick(object sender, RoutedEventArgs e)
    {
        var link = _link;
        // The label changes only when there is a link and the clipboard write succeeds; otherwise
        // the click does nothing visible.
        if (link is not null && ClipboardRetry.TrySet(link.AbsoluteUri))
        {
            ShowCopyLabel(true);
            _copied.Stop();
            _copied.Start();
        }
    }

    private void OnLinkFocused(object sender, KeyboardFocusChangedEventArgs e) => LinkText.SelectAll();

    private void OnLinkPressed(object sender, MouseButtonEventArgs e)
    {
        // The first click only focuses the box, which selects the whole link; marking it handled
        // keeps the click from placing a caret and dropping that selection.
        if (!LinkText.IsKeyboardFocusWithin)
        {
            e.Handled = true;
            LinkText.Focus();
        }
    }

    /// <summary>
    /// Done dismisses through the same drop animation as Escape.
    /// </summary>
    private void OnDoneClick(object sender, RoutedEventArgs e) => _drop.BeginClose();
}
