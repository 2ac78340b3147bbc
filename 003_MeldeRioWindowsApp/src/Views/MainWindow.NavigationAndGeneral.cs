/*
 * Runs the main window's page navigation, update panel, settings toggles and branding. Checking a
 * navigation radio button leads to ShowPage, which shows one panel, creates the Tools host on
 * first use, slides the selection marker and staggers entrance animations. ShowUpdateResult builds
 * every update label and button from the _update tuple, with _updateLater hiding any offer. The
 * toggle handlers pass the new checkbox value to _commands unless _rendering is set. Segmented
 * controls keep their state in _segmentThumbs and _segmentTargets, so WireSegment must register a
 * grid before MoveSegmentThumb can look it up.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Office;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.App.Views;

internal sealed partial class MainWindow : Window {
    /// <summary>
    /// Order decides which case wins: a download in progress gives 3 even while busy, busy gives 1,
    /// and a finished result gives 4 plus the outcome's numeric value (an outcome worth 2 gives 6).
    /// The default, with no progress, not busy and no result, gives 0.
    /// </summary>
    private static int UpdateStep(UpdateState state) => state switch {
        { Progress: not null } => 3,
        { Busy: true } => 1,
        { Result: { } r } => 4 + (int)r.Outcome,
        _ => 0,
    };

    private void ShowUpdateResult() {
        var (busy, result, progress) = _update;
        // When the user has chosen to update later, both the "available" offer and the last
        // outcome are hidden, so the panel falls back to its neutral texts.
        var available = result is { Outcome: UpdateOutcome.Available } && !_updateLater;
        var outcome = _updateLater ? null : result?.Outcome;
        // The status line uses the first case that holds: download percent, then the available
        // version, then up to date (only when no new check is running), else the generic title.
        UpdateStatus.Text = progress is { } percent
            ? Strings.Format(Strings.About_Downloading, percent)
            : available ? Strings.Format(Strings.About_UpdateAvailable, result!.LatestVersion ?? "")
            : outcome is UpdateOutcome.UpToDate && !busy ? Strings.About_UpToDateTitle
            : Strings.About_UpdatesTitle;
        UpdateNote.Text = progress is not null ? Strings.About_KeepUsing
            : busy ? Strings.About_Looking
            : available ? Strings.Format(Strings.About_YouHave, AppInfo.VersionText)
            : outcome switch {
                UpdateOutcome.UpToDate => Strings.Format(Strings.About_CheckedNow, AppInfo.VersionText),
                UpdateOutcome.NotInstalled => Strings.About_NotInstalled,
                UpdateOutcome.Failed => Strings.About_CheckFailed,
                UpdateOutcome.InstallFailed => Strings.About_UpdateFailed,
                _ => Strings.About_UpdateNote,
            };
        CheckUpdateButton.IsEnabled = !busy;
        UpdateSpinner.Visibility = Visible(busy);
        // The button reads "Install" only when an update is offered. In every other idle state it
        // starts a new check.
        UpdateButtonText.Text = progress is not null ? Strings.About_DownloadingButton
            : busy ? Strings.About_Checking
            : available ? Strings.About_Install
            : Strings.About_CheckUpdate;
        UpdateLaterButton.Visibility = Visible(available && !busy);
        UpdateBar.Visibility = Visible(progress is not null);
        // Before layout ActualWidth can be 0. In that case the fill animates to 0 and catches up
        // on the next call.
        var barWidth = UpdateBar.ActualWidth > 0 ? UpdateBar.ActualWidth : 0;
        // The fill width is a share of the bar. With a 200-wide bar, 45 percent gives 90, and any
        // value above 100 is clamped to the full 200. When there is no progress the fill shrinks
        // back to 0.
        UpdateBarFill.BeginAnimation(WidthProperty, Motion.To(barWidth * Math.Clamp((progress ?? 0) / 100d, 0, 1), 350));
    }

    private void OnOpenWebsite(object sender, RoutedEventArgs e) => OpenLink(AppInfo.WebsiteUrl, Strings.About_OpenFailed);
    private void OnOpenReleases(object sender, RoutedEventArgs e) => OpenLink(AppInfo.ReleasesUrl, Strings.About_OpenFailed);
    private void OnReplayIntro(object sender, RoutedEventArgs e) => _commands.ReplayIntro();

    private void OnOpenDataFolder(object sender, RoutedEventArgs e) {
        var path = LocalFiles.ForCurrentUser().RootDirectory;
        // The folder is created first so that opening it in the shell does not fail on a fresh
        // install where it does not exist yet.
        Directory.CreateDirectory(path);
        OpenLink(path, Strings.Privacy_OpenFailed);
    }

    private void OpenLink(string target, string failureMessage) {
        // UseShellExecute lets the shell pick the handler, so the same call opens a URL in the
        // browser and a folder path in Explorer.
        try { Process.Start(new ProcessStartInfo(target) { UseShellExecute = true }); }
        catch (Exception ex) when (ex is Win32Exception or IOException or InvalidOperationException) {
            // Only these three exception types become a message box. Any other exception still
            // propagates to the caller.
            ConfirmDialog.Tell(this, Strings.AppTitle, failureMessage);
        }
    }

    private static void LabelRow(System.Windows.Controls.CheckBox toggle, System.Windows.Controls.TextBlock title, string text) {
        title.Text = text;
        // The checkbox gets the same text as its visible title, so screen readers announce the row
        // label instead of an unnamed toggle.
        System.Windows.Automation.AutomationProperties.SetName(toggle, text);
    }

    private void OnNavChecked(object sender, RoutedEventArgs e) {
        // Unchecked events are ignored. The PageAgents check skips events that arrive before that
        // element is assigned.
        if (sender is RadioButton { IsChecked: true } nav && PageAgents is not null) ShowPage(nav);
    }

    private void ShowPage(RadioButton nav) {
        var tools = nav == NavTools;
        ContentScroll.Visibility = Visible(!tools);
        ToolsContent.Visibility = Visible(tools);
        // The Tools host is built once, on the first visit, and reused afterwards. The other pages
        // live in ContentScroll and are swapped by visibility.
        if (tools && ToolsContent.Content is null)
            ToolsContent.Content = ToolsHostFactory.Create(_commands.NotifyTools, _commands.ReportOfficeEvent,
                _commands.OfficeDataFolder, _commands.PdfSharing, ShowPremium);
        SetPdfWorkspace(tools && ToolsContent.Content is IToolsHost host && host.IsPdfWorkspace);
        LocalizeToolsNavigation();
        // NavTools has no entry in this table, so on the Tools page every panel here is collapsed
        // and selected stays null.
        var pages = new (RadioButton Nav, Panel Page)[] {
            (NavPairing, PagePairing), (NavGeneral, PageGeneral), (NavIsland, PageIsland), (NavPets, PagePets),
            (NavWater, PageWater), (NavFriends, PageFriends), (NavScreenshot, PageScreenshot), (NavRecording, PageRecording),
            (NavFolders, PageFolders), (NavAgents, PageAgents), (NavAccount, PageAccount),
            (NavPrivacy, PagePrivacy), (NavAbout, PageAbout),
        };
        Panel? selected = null;
        foreach (var (button, page) in pages) {
            page.Visibility = Visible(button == nav);
            if (button == nav) selected = page;
        }
        // The marker moves without animation until the window has loaded, so the first layout does
        // not show it sliding in from the top.
        MoveNavSelection(nav, IsLoaded);
        ContentScroll.ScrollToTop();
        WatchFriends();
        if (selected is not null) {
            double delay = 0;
            foreach (UIElement child in selected.Children) {
                SlideIn(child, 12, 500, Motion.EaseOut, delay);
                // Children start 40 ms apart, capped at 200 ms: 0, 40, 80, 120, 160, 200, and
                // every later child also starts at 200.
                delay = Math.Min(delay + 40, 200);
            }
        }
    }

    private void MoveNavSelection(RadioButton nav, bool animate) {
        // Forcing layout first makes TranslatePoint measure the button's current position rather
        // than a stale one.
        NavItems.UpdateLayout();
        var y = nav.TranslatePoint(new Point(), NavItems).Y;
        // Passing null removes any running animation, and setting Y afterwards makes the marker
        // rest at y once any animation ends or is removed.
        NavSelectionShift.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty,
            animate ? Motion.To(y, 500, Motion.SpringIsland) : null);
        NavSelectionShift.Y = y;
    }

    public void OpenTools(string? toolId = null, IReadOnlyList<string>? files = null, bool start = false) {
        Show();
        if (WindowState == WindowState.Minimized) WindowState = WindowState.Normal;
        Activate();
        NavTools.IsChecked = true;
        // ShowPage is called directly because setting IsChecked raises no Checked event when Tools
        // is already selected. That call guarantees the host exists before the cast below.
        ShowPage(NavTools);
        ((IToolsHost)ToolsContent.Content!).Open(toolId, files, start);
    }

    /// <summary>
    /// The accessible name marks Tools as the current page only while it is checked, so it has to
    /// be refreshed on every page change.
    /// </summary>
    private void LocalizeToolsNavigation() =>
        System.Windows.Automation.AutomationProperties.SetName(NavTools, NavTools.IsChecked == true
            ? Strings.Format(Strings.Tools_CurrentPage, Strings.Tools_Title)
            : Strings.Tools_Title);

    private static void SlideIn(UIElement element, double fromY, double milliseconds,
        System.Windows.Media.Animation.IEasingFunction ease, double delay = 0, double scaleFrom = 1) {
        var slide = new System.Windows.Media.TranslateTransform(0, fromY);
        var scale = new System.Windows.Media.ScaleTransform(scaleFrom, scaleFrom);
        // A centred origin makes the scale grow from the middle of the element. The element starts
        // fully transparent and fades in over the same duration.
        element.RenderTransformOrigin = new Point(.5, .5);
        element.RenderTransform = new System.Windows.Media.TransformGroup { Children = { scale, slide } };
        element.Opacity = 0;
        element.BeginAnimation(UIElement.OpacityProperty, Motion.FromTo(0, 1, milliseconds, Motion.EaseOut, delay));
        slide.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, Motion.FromTo(fromY, 0, milliseconds, ease, delay));
        // Scale is animated only when a starting scale other than 1 is given, so plain slide-ins
        // leave the scale transform idle.
        if (scaleFrom != 1) {
            scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, Motion.FromTo(scaleFrom, 1, milliseconds, ease, delay));
            scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, Motion.FromTo(scaleFrom, 1, milliseconds, ease, delay));
        }
    }

    private void WireSegment(System.Windows.Controls.Border thumb, System.Windows.Controls.Primitives.UniformGrid options) {
        _segmentThumbs[options] = thumb;
        thumb.RenderTransform = new System.Windows.Media.TranslateTransform();
        // The thumb animates on resize only when the grid already had a width, so the first
        // measure snaps it into place.
        options.SizeChanged += (_, e) => MoveSegmentThumb(options, e.PreviousSize.Width > 0);
        foreach (var radio in options.Children.OfType<RadioButton>())
            radio.Checked += (_, _) => MoveSegmentThumb(options);
    }

    private void MoveSegmentThumb(System.Windows.Controls.Primitives.UniformGrid options, bool animate = true) {
        var radios = options.Children.OfType<RadioButton>().ToList();
        var selectedIndex = radios.FindIndex(r => r.IsChecked == true);
        var thumb = _segmentThumbs[options];
        thumb.Visibility = Visible(selectedIndex >= 0);
        // With nothing checked the thumb is hidden. Before layout (width 0) there is nothing to
        // measure, so the method stops here.
        if (selectedIndex < 0 || options.ActualWidth <= 0) return;
        var slot = options.ActualWidth / radios.Count;
        thumb.Width = slot;
        var slide = (System.Windows.Media.TranslateTransform)thumb.RenderTransform;
        // Each option has an equal slot. With a 300-wide grid, three options and the third one
        // checked, the slot is 100 and the target is 200.
        var to = selectedIndex * slot;
        // A target within half a pixel of the last one is skipped, so repeated size or check
        // events do not restart a running animation.
        if (_segmentTargets.TryGetValue(options, out var previous) && Math.Abs(previous - to) < .5) return;
        _segmentTargets[options] = to;
        // The thumb animates only while the window is visible. Otherwise the animation is cleared
        // so that X takes the target at once.
        if (animate && IsVisible)
            slide.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, Motion.To(to, 450, Motion.SpringIsland));
        else {
            slide.BeginAnimation(System.Windows.Media.TranslateTransform.XProperty, null);
            slide.X = to;
        }
    }

    private void ShowCodexTrust(bool on) {
        var was = CodexTrustStrip.Visibility == Visibility.Visible;
        CodexTrustStrip.Visibility = Visible(on);
        // The strip slides in only when it changes from hidden to shown while the window is
        // visible. Repeat calls with true do nothing.
        if (on && !was && IsVisible) SlideIn(CodexTrustStrip, 12, 350, Motion.EaseOut);
    }

    private void BuildPreviewEqualizer() {
        // The four different start delays keep the bars out of step with each other, like a level
        // meter.
        foreach (var delay in new[] { 0, 250, 500, 120 }) {
            var scale = new System.Windows.Media.ScaleTransform(1, .3);
            var bar = new System.Windows.Shapes.Rectangle {
                Width = 3, Height = 14, RadiusX = 1.5, RadiusY = 1.5, Margin = new(1, 0, 1, 0),
                RenderTransformOrigin = new(.5, .5), RenderTransform = scale,
            };
            // A resource reference, unlike a fixed brush, keeps the bars' colour in step with
            // theme changes.
            bar.SetResourceReference(System.Windows.Shapes.Shape.FillProperty, ThemeKeys.Accent);
            PreviewEq.Children.Add(bar);
            // With motion turned off, each bar stays at its starting 30% height.
            if (Motion.Enabled)
                scale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, new System.Windows.Media.Animation.DoubleAnimation(.3, 1, TimeSpan.FromMilliseconds(450)) {
                    AutoReverse = true, RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever,
                    BeginTime = TimeSpan.FromMilliseconds(delay), EasingFunction = new System.Windows.Media.Animation.SineEase { EasingMode = System.Windows.Media.Animation.EasingMode.EaseInOut },
                });
        }
    }

    /// <summary>
    /// Collapsed, not Hidden, so a hidden element gives up its layout space as well.
    /// </summary>
    private static Visibility Visible(bool visible) => visible ? Visibility.Visible : Visibility.Collapsed;

    private async void OnShowQr(object sender, RoutedEventArgs e) => await _commands.StartPairingAsync();
    private async void OnRepair(object sender, RoutedEventArgs e) => await _commands.StartPairingAsync();
    private async void OnCancelPairing(object sender, RoutedEventArgs e) => await _commands.CancelPairingAsync();

    private async void OnUnpair(object sender, RoutedEventArgs e) {
        // If no device name is known, or it is blank, the confirmation falls back to a generic
        // device name.
        var phone = _state?.Snapshot.PairedDeviceName;
        var phrase = Strings.Format(Strings.Paired_UnpairConfirm,
            string.IsNullOrWhiteSpace(phone) ? Strings.Paired_DefaultDevice : phone);
        if (ConfirmDialog.Ask(this, Strings.Paired_Unpair, phrase, Strings.Paired_Unpair, destructive: true))
            await _commands.UnpairAsync();
    }

    private void OnAutostartChanged(object sender, RoutedEventArgs e)
    {
        // While _rendering is true, check changes send no command. The same guard is used by every
        // toggle handler below.
        if (!_rendering) _commands.SetAutostart(AutostartCheck.IsChecked == true);
    }

    private void OnNotificationsChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetNotifications(NotificationsCheck.IsChecked == true);
    }

    private void OnCrashReportingChanged(object sender, RoutedEventArgs e) {
        if (!_rendering) _commands.SetCrashReporting(CrashReportingCheck.IsChecked == true);
    }
    private void OnUsageTrackingChanged(object sender, RoutedEventArgs e) {
        if (!_rendering) _commands.SetUsageTracking(UsageTrackingCheck.IsChecked == true);
    }

    private async void OnMusicChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) await _commands.SetMusicIslandAsync(MusicCheck.IsChecked == true);
    }

    private async void OnIslandChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) await _commands.SetClaudeIslandAsync(IslandCheck.IsChecked == true);
    }

    private async void OnCodexChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) await _commands.SetCodexIslandAsync(CodexCheck.IsChecked == true);
    }

    private void OnIncenseChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetIncenseEnabled(IncenseCheck.IsChecked == true);
    }

    private void OnPetChanged(object sender, RoutedEventArgs e)
    {
        if (!_rendering) _commands.SetPetEnabled(PetCheck.IsChecked == true);
    }

    /// <summary>Wraps a logo so it reads as a Windows app icon rather than a banner stretched across one.</summary>
    private static System.Windows.Media.ImageSource SquareIcon(System.Windows.Media.ImageSource logo) {
        // The logo is scaled to 512 wide while keeping its aspect ratio. A 1024×256 logo gives a
        // height of 128 and is placed at y 192. A zero-width logo falls back to a height of 512.
        var height = logo.Width > 0 ? 512.0 * logo.Height / logo.Width : 512;
        var group = new System.Windows.Media.DrawingGroup();
        // The transparent 512 square sets the drawing's bounds, so the result stays square
        // whatever the logo's shape.
        group.Children.Add(new System.Windows.Media.GeometryDrawing(System.Windows.Media.Brushes.Transparent, null,
            new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(0, 0, 512, 512))));
        group.Children.Add(new System.Windows.Media.ImageDrawing(logo, new System.Windows.Rect(0, (512 - height) / 2, 512, height)));
        var icon = new System.Windows.Media.DrawingImage(group);
        // Freezing makes the image unmodifiable and lets it be used from other threads.
        icon.Freeze();
        return icon;
    }

    /// <summary>Swaps the window/taskbar icon and the in-app logos for the premium and dark looks.</summary>
    public void SetAppIcon(bool premium, bool dark) {
        // The white variant is used only for the non-premium dark look. Premium always takes the
        // gold icon.
        var white = !premium && dark;
        Icon = premium ? PremiumIcon : white ? LightIcon : AppIcon;
        SignInLogo.Source = TitleLogo.Source = SidebarLogo.Source = AboutLogo.Source = white ? LightIcon : AppLogo;
        var handle = new System.Windows.Interop.WindowInteropHelper(this).Handle;
        TaskbarIdentity.Look? look = premium ? TaskbarIdentity.Gold : white ? TaskbarIdentity.Light : null;
        // Before the window has a native handle the taskbar step is skipped. _taskbarSet lets the
        // first call apply even a null look, and after that the taskbar is updated only when the
        // look changes.
        if (handle != IntPtr.Zero && (!_taskbarSet || _taskbarLook != look)) {
            _taskbarSet = true;
            _taskbarLook = look;
            TaskbarIdentity.Apply(handle, look);
        }
    }
}
