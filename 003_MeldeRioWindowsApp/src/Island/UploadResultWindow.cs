/*
 * Shows the outcome of an upload in a panel. Open takes the results, builds one UploadRow per
 * result for the list, and sets the title, subtitle and copy-all button from how many results
 * carry a link. Opening, moving and closing all go through the DropCard built in the constructor.
 * Ordinary window closes become an animated dismiss; only CloseForExit really closes the window.
 * Copies go through ClipboardRetry and show a success or failure note that a timer clears.
 */
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.App.Infrastructure;

namespace MeldeRio.Windows.App.Island;

/// One uploaded file as it appears in the result list: the copy button hides on a failed
/// row, and the failure sits in the row's spare space rather than costing the title a line.
internal sealed record UploadRow(UploadResult Result)
{
    public string Name => Result.Name;

    /// <summary>
    /// A row with a link shows the link. Otherwise it shows a failure message, taken from the video
    /// table or the image table by the Video flag. For example, TooMany on an image reads with the
    /// limit 20. TooLarge divides Plan.ImageBytes by 1048576 with integer division, so the size
    /// shown is whole MiB, rounded down.
    /// </summary>
    public string Detail => Result.Url?.AbsoluteUri ?? (Result.Video ? VideoFailure : Result.Failure switch
    {
        UploadFailure.TooLarge => Strings.Format(Strings.Upload_TooLarge, Plan.ImageBytes / (1024 * 1024)),
        UploadFailure.TooMany => Strings.Format(Strings.Upload_TooMany, 20),
        UploadFailure.Unreadable => Strings.Upload_Unreadable,
        UploadFailure.RateLimited => Strings.Upload_RateLimited,
        UploadFailure.DailyLimit => Strings.Format(Strings.Upload_DailyLimit, Plan.ImagesPerDay),
        _ => Strings.Upload_Failed
    });

    /// <summary>
    /// PremiumOnly has its own text only for videos. In the image table it falls through to the
    /// generic failure message.
    /// </summary>
    private string VideoFailure => Result.Failure switch
    {
        UploadFailure.TooLarge => Strings.Format(Strings.Video_TooLarge, Plan.Size(500_000_000L)),
        UploadFailure.Unreadable => Strings.Video_Unsupported,
        UploadFailure.RateLimited => Strings.Upload_RateLimited,
        UploadFailure.DailyLimit => Strings.Format(Strings.Video_DailyLimit, 10),
        UploadFailure.PremiumOnly => Strings.Premium_VideoOnly,
        _ => Strings.Upload_Failed
    };

    /// <summary>
    /// The icon is the close glyph when there is no link, the video glyph for a video with a link,
    /// and the copy glyph otherwise. Both brushes follow the same link test.
    /// </summary>
    public Geometry Glyph => Icons.Get(Result.Url == null ? UploadResultIcons.Lucide.App.Close : (Result.Video ? UploadResultIcons.Lucide.App.Video : UploadResultIcons.Lucide.App.Copy));
    public Brush GlyphBrush => Theme(Result.Url == null ? AppKeys.Error : AppKeys.Success);
    public Brush DetailBrush => Theme(Result.Url == null ? AppKeys.Error : AppKeys.Success);

    public Visibility CopyVisibility => Result.Url == null ? Visibility.Collapsed : Visibility.Visible;
    public string CopyTip => Strings.Upload_CopyLink;

    /// <summary>
    /// FindResource throws when the key is not in the application's resources, so every AppKeys
    /// entry used here must exist.
    /// </summary>
    private static Brush Theme(string key) => (Brush)Application.Current.FindResource(key);
}

/// The reckoning after an upload: which uploads worked, the link each made, copy them.
internal sealed partial class UploadResultWindow : Window
{
    private readonly DropCard _drop;
    private readonly DispatcherTimer _feedbackTimer;
    /// <summary>
    /// Starts empty so that copy-all before the first Open joins nothing.
    /// </summary>
    private IReadOnlyList<UploadResult> _results = Array.Empty<UploadResult>();
    private bool _exiting;

    public UploadResultWindow(IDropHost host)
    {
        InitializeComponent();
        _drop = new DropCard(this, Stage, Blob, BlobShadow, Card, host, 160d);
        // This DispatcherTimer constructor starts the timer at once, so the Stop below is needed.
        // Without it, the first feedback could be cleared early.
        _feedbackTimer = new DispatcherTimer(TimeSpan.FromMilliseconds(2200), DispatcherPriority.Normal,
            (_, _) => { _feedbackTimer.Stop(); Feedback.Text = string.Empty; }, Dispatcher);
        _feedbackTimer.Stop();
        // Escape is marked handled so no other handler sees it, and it dismisses with the
        // animation.
        PreviewKeyDown += (_, e) => { if (e.Key == System.Windows.Input.Key.Escape) { e.Handled = true; _drop.BeginClose(); } };
    }

    public bool IsOpen => _drop.IsOpen;
    public bool IsOpening => _drop.IsOpening;

    /// Open with what the upload found. A second upload finishing while this is open simply
    /// re-reads the result.
    public void Open(IReadOnlyList<UploadResult> results, bool copied)
    {
        _results = results;
        int made = results.Count(r => r.Url != null);
        CloseButton.ToolTip = Strings.Detail_Close;
        AutomationPropertiesName(CloseButton, Strings.Detail_Close);
        CopyAllButton.Content = Strings.Upload_CopyAll;
        // Copy-all appears only when two or more results have links.
        CopyAllButton.Visibility = made > 1 ? Visibility.Visible : Visibility.Collapsed;

        // If any result is a video, the video title wins, even in a mixed batch. Otherwise the
        // title reads as links made out of the total, for example 2 of 3.
        TitleText.Text = made == 0 ? Strings.Upload_ResultNone
            : (results.Any(r => r.Video) ? Strings.Video_ResultTitle
                : Strings.Format(Strings.Upload_ResultTitle, made, results.Count));
        SubtitleText.Text = made == 0 ? string.Empty : (copied ? Strings.Upload_ResultCopied : Strings.Upload_ResultNotCopied);
        SubtitleText.Visibility = made == 0 ? Visibility.Collapsed : Visibility.Visible;
        ResultList.ItemsSource = results.Select(result => new UploadRow(result)).ToList();
        Feedback.Text = string.Empty;

        // A panel that is open and not closing is reused: its contents are relaid out for the new
        // rows and it comes to the front. Otherwise any running animation is cancelled and the
        // panel opens fresh.
        if (_drop.IsOpen && !_drop.IsClosing)
        {
            _drop.QueueRelayout();
            Activate();
            return;
        }
        _drop.Cancel();
        _drop.Open(activate: true);
        _drop.QueueRelayout();
    }

    public void Cancel() => _drop.Cancel();
    public void Reposition() => _drop.Reposition();

    protected override void OnSourceInitialized(EventArgs e)
    {
        base.OnSourceInitialized(e);
        OverlayNative.MakeOverlay(new WindowInteropHelper(this).Handle, false, true);
    }

    // Dismiss rather than close, so the panel animates and the drop card gets disposed
    // once. Only the exit path, which tears the whole process down, closes it directly.
    protected override void OnClosing(CancelEventArgs e)
    {
        // Setting Cancel keeps the window alive, and BeginClose dismisses it with the animation.
        if (!_exiting) { e.Cancel = true; _drop.BeginClose(); }
        base.OnClosing(e);
    }

    public void CloseForExit()
    {
        // The flag must be set before Close so that OnClosing lets this close through.
        _exiting = true;
        _drop.Dispose();
        Close();
    }

    private void OnCopyClick(object sender, RoutedEventArgs e)
    {
        // Only a row whose result has a link copies anything. The tick shows whether the clipboard
        // write worked.
        if (sender is FrameworkElement element && element.Tag is UploadRow { Result.Url: { } url })
            CopyTick.ShowIf(Copy(url.AbsoluteUri), sender);
    }

    private void OnCopyAllClick(object sender, RoutedEventArgs e) =>
        Copy(string.Join(Environment.NewLine, _results.Where(r => r.Url != null).Select(r => r.Url!.AbsoluteUri)));

    private bool Copy(string text)
    {
        bool copied = ClipboardRetry.TrySet(text);
        Feedback.Text = copied ? Strings.Upload_Copied : Strings.Shot_CopyFailed;
        Feedback.SetResourceReference(TextBlock.ForegroundProperty, copied ? AppKeys.Success : AppKeys.Error);
        // Stopping before starting restarts the countdown, so each copy keeps its note for the
        // full 2.2 seconds.
        _feedbackTimer.Stop();
        _feedbackTimer.Start();
        return copied;
    }

    private void OnCloseClick(object sender, RoutedEventArgs e) => _drop.BeginClose();

    private void OnHeaderDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
        // Moves start only after the card has formed, only with the left button, and never from a
        // press inside a button.
        if (!_drop.IsFormed || e.ChangedButton != System.Windows.Input.MouseButton.Left || IsInButton(e.OriginalSource as DependencyObject, (DependencyObject)sender))
            return;
        _drop.Detach();
        try { DragMove(); }
        catch (InvalidOperationException) { } // no left button by the next message loop
    }

    // The DockPanel carrying this handler is the draggable header. Clicking the
    // Close button inside it has to reach the button instead of starting a window move.
    private static bool IsInButton(DependencyObject? node, DependencyObject stop)
    {
        // Visual elements climb the visual tree, while content elements such as text runs, which
        // are not Visuals, climb the logical tree. The walk stops at the header.
        for (; node != null && node != stop; node = node is Visual ? VisualTreeHelper.GetParent(node) : LogicalTreeHelper.GetParent(node))
            if (node is ButtonBase) return true;
        return false;
    }

    private static void AutomationPropertiesName(DependencyObject element, string name) => System.Windows.Automation.AutomationProperties.SetName(element, name);
}
