/*
 * Builds and drives a welcome window in two modes that share one private constructor: a five-slide
 * tour, where GoTo swaps the text, pips, buttons and looping clip for each slide, and a changelog
 * that lays out release items as rows or, for a lone item with a clip on disk, as a featured
 * video. The factory methods Intro and WhatsNew fill the XAML parts after construction. CenterOn
 * then places the window on a chosen screen. Slide and changelog assets are looked up under the
 * app's Assets folder and skipped when absent, falling back to posters, icons or nothing, and
 * animations shrink to plain fades or vanish when Motion.Enabled is false.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Views;

/// <summary>
/// The welcome window: a slide tour for first-time users and a changelog for upgrades.
/// </summary>
internal sealed partial class OnboardingWindow : Window
{
    /// <summary>
    /// Sets the length of _pips and the valid range of _slide; it must equal the number of entries
    /// in SlideTexts, which Intro and GoTo index by slide.
    /// </summary>
    const int SlideCount = 5;

    /// <summary>
    /// Decided once per window from Strings.Culture, falling back to the current UI culture; any
    /// language other than "vi" is treated as English for slide assets and changelog text.
    /// </summary>
    readonly bool _vietnamese = (Strings.Culture ?? System.Globalization.CultureInfo.CurrentUICulture).TwoLetterISOLanguageName == "vi";
    readonly bool _dark;
    readonly Border[] _pips = new Border[SlideCount];
    /// <summary>
    /// -1 means no slide shown yet, so Intro's GoTo(0) is not rejected as a repeat and counts as
    /// the first, unanimated show.
    /// </summary>
    int _slide = -1;

    OnboardingWindow(bool dark)
    {
        _dark = dark;
        InitializeComponent();
        Logo.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/AppIcons/" + (dark ? "Light" : "Blue") + ".png"));
        VideoBack.Background = new SolidColorBrush(dark ? Color.FromRgb(0x10, 0x14, 0x1B) : Color.FromRgb(0xE9, 0xEE, 0xF6));
        AutomationProperties.SetName(CloseButton, Strings.Intro_Close);
        // PreviewKeyDown lets OnKey see Escape and the arrow keys before the focused control does.
        PreviewKeyDown += OnKey;
        // Releases the tour's player when the window closes.
        Closed += delegate { Video.Close(); };
    }

    /// <summary>Builds the first-run tour: one pip per slide, starting on the first.</summary>
    public static OnboardingWindow Intro(bool dark)
    {
        var window = new OnboardingWindow(dark) { Title = Strings.Intro_WindowName };
        AutomationProperties.SetName(window, Strings.Intro_WindowName);
        window.SkipButton.Content = Strings.Intro_Skip;
        window.BackButton.Content = Strings.Intro_Back;
        AutomationProperties.SetName(window.PlayButton, Strings.Intro_Play);
        for (var i = 0; i < SlideCount; i++)
        {
            // A per-iteration copy, because the for variable i is shared by all iterations and
            // every click handler would otherwise see its final value of 5.
            var index = i;
            window._pips[i] = new Border { Width = 6, Height = 6, CornerRadius = new CornerRadius(3), Background = window.DotBrush(false) };
            var dot = new Button { Style = (Style)window.FindResource("IntroDotStyle"), Content = window._pips[i] };
            // Slide numbers in accessible names are 1-based.
            AutomationProperties.SetName(dot, Strings.Format(Strings.Intro_GoToSlide, i + 1, SlideTexts[i].Title()));
            dot.Click += delegate { window.GoTo(index); };
            window.Dots.Children.Add(dot);
        }
        // Must follow pip creation, since GoTo writes to every _pips entry.
        window.GoTo(0);
        // Keyboard users start on Next once the window is shown.
        window.Loaded += delegate { window.NextButton.Focus(); };
        return window;
    }

    /// <summary>
    /// Hides the tour panel and fills the changelog panel; Releases[0] is treated as the newest
    /// release and Releases[^1] as the oldest.
    /// </summary>
    public static OnboardingWindow WhatsNew(OnboardingStep.WhatsNew news, bool dark)
    {
        var window = new OnboardingWindow(dark);
        window.IntroPanel.Visibility = Visibility.Collapsed;
        window.WhatsNewPanel.Visibility = Visibility.Visible;

        // More than one release switches on the "since" title, the range subtitle and a version
        // badge on each row; a single release gets none of these.
        var range = news.Releases.Count > 1;
        window.WhatsNewTitle.Text = range
            ? Strings.Format(Strings.WhatsNew_TitleSince, Short(news.From!))
            : Strings.Format(Strings.WhatsNew_Title, Short(news.Releases[0].Version));
        // The window title and accessible name follow the visible heading.
        window.Title = window.WhatsNewTitle.Text;
        AutomationProperties.SetName(window, window.WhatsNewTitle.Text);
        window.WhatsNewSubtitle.Text = range ? Strings.Format(Strings.WhatsNew_Range, Short(news.Releases[^1].Version), Short(news.Releases[0].Version)) : "";
        window.WhatsNewSubtitle.Visibility = range ? Visibility.Visible : Visibility.Collapsed;
        window.SeeAllText.Text = Strings.WhatsNew_SeeAll;
        window.GotItButton.Content = Strings.WhatsNew_GotIt;

        // A single item with a shipped clip is shown as a feature.
        var items = news.Releases.SelectMany(r => r.Items.Select(item => (r.Version, item))).ToList();
        // The list pattern matches exactly one item, so a feature appears only for a single
        // release with a single item whose clip file exists.
        var video = !range && items is [var only] ? VideoFile(only.item.Video) : null;
        if (video != null)
        {
            window.WhatsNewItems.Children.Add(window.Feature(items[0].item, video));
        }
        else
        {
            // Rows carry badges only for a range; afterwards the last row's bottom margin is
            // cleared so the list ends flush.
            foreach (var (version, item) in items)
            {
                window.WhatsNewItems.Children.Add(window.Row(item, range ? Short(version) : null));
            }
            ((FrameworkElement)window.WhatsNewItems.Children[^1]).Margin = new Thickness(0);
        }

        // Focus starts on Got it.
        window.Loaded += delegate { window.GotItButton.Focus(); };
        return window;
    }

    /// <summary>Centers on the named screen, and again once loaded when the real height and DPI are known.</summary>
    public void CenterOn(string? screenDevice)
    {
        // Screens are matched by Forms device name, falling back to the primary screen; the
        // centred default is used only if that is null too.
        var screen = System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => s.DeviceName == screenDevice) ?? System.Windows.Forms.Screen.PrimaryScreen;
        if (screen == null)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return;
        }
        void place()
        {
            // Before the window is shown it has no presentation source, so the DPI of the main
            // window, or of this window, stands in.
            var source = PresentationSource.FromVisual(this);
            var scale = source?.CompositionTarget?.TransformToDevice.M11
                        ?? VisualTreeHelper.GetDpi(Application.Current.MainWindow ?? this).DpiScaleX;
            // WorkingArea is in device pixels, so it is divided by scale; at 1.5, a
            // 2880-pixel-wide area at X 0 becomes 1920 units, and a 760-wide window gets Left =
            // 580.
            var wa = screen.WorkingArea;
            // ActualHeight is 0 before layout, so 600 is assumed; Math.Max keeps the top edge on
            // screen when the window is taller than the area.
            var height = ActualHeight > 0 ? ActualHeight : 600;
            Left = wa.X / scale + (wa.Width / scale - Width) / 2;
            Top = wa.Y / scale + Math.Max(0, (wa.Height / scale - height) / 2);
        }
        place();
        // Runs again after load with the real height and source DPI.
        Loaded += (_, _) => place();
    }

    void GoTo(int slide)
    {
        // Repeats and out-of-range indices are ignored, so Back on the first slide and Next or
        // arrow keys at the ends do nothing here.
        if (slide == _slide || slide is < 0 or >= SlideCount) return;
        var forward = slide > _slide;
        var first = _slide < 0;
        _slide = slide;

        var (title, body) = (SlideTexts[slide].Title(), SlideTexts[slide].Body());
        SlideTitle.Text = title;
        SlideBody.Text = body;
        AutomationProperties.SetName(SlideTitle, Strings.Format(Strings.Intro_SlideLabel, slide + 1, title));
        AutomationProperties.SetName(VideoBox, body);
        // Announcing the new title and animating only happen on a change, not on the first show.
        if (!first)
        {
            (UIElementAutomationPeer.FromElement(SlideTitle) ?? UIElementAutomationPeer.CreatePeerForElement(SlideTitle))
                ?.RaiseAutomationEvent(AutomationEvents.LiveRegionChanged);

            // With motion on, a 420 ms fade plus a 24-unit slide from the side of travel, from the
            // right when moving forward; with motion off, only a 200 ms fade.
            SlideText.BeginAnimation(OpacityProperty, Motion.Enabled ? Motion.FromTo(0, 1, 420, Motion.EaseOut) : new DoubleAnimation(0, 1, Motion.Ms(200)));
            if (Motion.Enabled) SlideText.RenderTransform.BeginAnimation(TranslateTransform.XProperty, Motion.FromTo(forward ? 24 : -24, 0, 420, Motion.EaseOut));
        }
        for (var i = 0; i < SlideCount; i++)
        {
            var on = i == slide;
            _pips[i].Background = DotBrush(on);
            // The current pip widens to 20 while the others return to 6.
            _pips[i].BeginAnimation(WidthProperty, Motion.To(on ? 20 : 6, 400, Motion.SpringIsland));
            // The pip's parent is its dot button from Intro, whose item status marks the current
            // slide.
            if (_pips[i].Parent is Button dot) AutomationProperties.SetItemStatus(dot, on ? Strings.Intro_CurrentSlide : "");
        }

        var last = slide == SlideCount - 1;
        SkipButton.Visibility = last ? Visibility.Collapsed : Visibility.Visible;
        BackButton.Visibility = slide == 0 ? Visibility.Collapsed : Visibility.Visible;
        NextButton.Content = last ? Strings.Intro_GetStarted : Strings.Intro_Next;

        // Focus moves off a button that is being hidden.
        if (!NextButton.IsKeyboardFocusWithin && (SkipButton.IsKeyboardFocused || BackButton.IsKeyboardFocused))
            if (last || slide == 0)
                NextButton.Focus();

        // The player is stopped, hidden and cleared before the new poster shows; OnVideoOpened
        // reveals it again.
        var (video, poster) = SlideFiles(slide);
        Poster.Source = Load(poster);
        Video.Stop();
        Video.Opacity = 0;
        Video.Source = null;
        // With motion on, the clip plays at once; otherwise the play button appears only when a
        // clip exists, and OnPlay starts it.
        if (Motion.Enabled)
        {
            PlayButton.Visibility = Visibility.Collapsed;
            Play(video);
        }
        else
        {
            PlayButton.Visibility = video == null ? Visibility.Collapsed : Visibility.Visible;
        }
    }

    void Play(string? video)
    {
        // Null when neither the localized nor the English clip exists.
        if (video == null) return;
        Video.Source = new Uri(video);
        Video.Play();
    }

    void OnVideoOpened(object sender, RoutedEventArgs e)
    {
        // The clip stays invisible until media opens, so the poster shows until then.
        Video.Opacity = 1;

        // Settles in: from 1.015 scale and opacity 0, eased to full size and opacity.
        VideoLayer.BeginAnimation(OpacityProperty, Motion.Enabled ? Motion.FromTo(0, 1, 320, Motion.EaseOut) : new DoubleAnimation(0, 1, Motion.Ms(200)));
        if (Motion.Enabled)
        {
            VideoLayer.RenderTransform.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.FromTo(1.015, 1, 320, Motion.EaseOut));
            VideoLayer.RenderTransform.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.FromTo(1.015, 1, 320, Motion.EaseOut));
        }
    }

    void OnVideoEnded(object sender, RoutedEventArgs e)
    {
        // Rewinding on end makes the clip loop.
        Video.Position = TimeSpan.Zero;
        Video.Play();
    }

    /// <summary>The clip can't play: the poster stays and the play button goes.</summary>
    void OnVideoFailed(object? sender, ExceptionRoutedEventArgs e)
    {
        Video.Opacity = 0;
        Video.Source = null;
        PlayButton.Visibility = Visibility.Collapsed;
    }

    void OnPlay(object sender, RoutedEventArgs e)
    {
        PlayButton.Visibility = Visibility.Collapsed;
        // The clip path is resolved again for the current slide.
        Play(SlideFiles(_slide).Video);
    }

    void OnNext(object sender, RoutedEventArgs e)
    {
        // Next on the last slide, labelled Get started, closes the window.
        if (_slide == SlideCount - 1) Close();
        else GoTo(_slide + 1);
    }

    void OnBack(object sender, RoutedEventArgs e) => GoTo(_slide - 1);

    void OnKey(object? sender, KeyEventArgs e)
    {
        // Escape closes either mode; arrows act only while the tour is visible and not at its
        // ends, and are otherwise left unhandled for other controls.
        switch (e.Key)
        {
            case Key.Escape:
                Close();
                e.Handled = true;
                break;

            case Key.Right when IntroPanel.IsVisible && _slide < SlideCount - 1:
                GoTo(_slide + 1);
                e.Handled = true;
                break;
            case Key.Left when IntroPanel.IsVisible && _slide > 0:
                GoTo(_slide - 1);
                e.Handled = true;
                break;
        }
    }

    void OnClose(object sender, RoutedEventArgs e) => Close();

    /// <summary>
    /// The current pip uses the theme's focus brush; the others get a translucent tint picked by
    /// theme, with a new brush on each call.
    /// </summary>
    Brush DotBrush(bool on) => on ? (Brush)FindResource("PrimaryFocusBrush") : new SolidColorBrush(_dark ? Color.FromArgb(0x38, 0xFF, 0xFF, 0xFF) : Color.FromArgb(0x2E, 0x0B, 0x1C, 0x31));

    (string? Video, string? Poster) SlideFiles(int slide) => (SlideFile(slide, "mp4"), SlideFile(slide, "png"));

    // English when no localized asset ships.
    string? SlideFile(int slide, string extension) =>
        new[] { _vietnamese ? "vi" : "en", "en" }
            .Select(lang => Path.Combine(AppContext.BaseDirectory, "Assets", "Onboarding", $"WhatCanDo{slide + 1}-{lang}.{extension}"))
            .FirstOrDefault(File.Exists);

    /// <summary>The lone item as a feature: its clip over the poster, then title and body.</summary>
    StackPanel Feature(WhatsNewItem item, string video)
    {
        // Manual loaded behavior means playback starts only through an explicit Play; the clip is
        // muted.
        var player = new MediaElement { Stretch = Stretch.UniformToFill, LoadedBehavior = MediaState.Manual, IsMuted = true, Source = new Uri(video) };
        // Loops the featured clip.
        player.MediaEnded += delegate { player.Position = TimeSpan.Zero; player.Play(); };

        // The 712×445 area is clipped to 14-unit corners, matching the border drawn over it; the
        // poster is the .jpg beside the clip.
        var area = new Grid { Width = 712, Height = 445, Clip = new RectangleGeometry(new Rect(0, 0, 712, 445), 14, 14), Background = VideoBack.Background };
        AutomationProperties.SetName(area, item.BodyIn(_vietnamese));
        if (Load(Path.ChangeExtension(video, ".jpg")) is { } poster)
            area.Children.Add(new Image { Source = poster, Stretch = Stretch.UniformToFill });
        // With motion off, no player is added and the poster stands alone.
        if (Motion.Enabled)
        {
            area.Children.Add(player);
            player.Loaded += delegate { player.Play(); };
            // The player is released with the window.
            Closed += delegate { player.Close(); };
        }
        // The hairline frame sits on top and ignores hit testing so it never takes clicks.
        area.Children.Add(new Border { BorderBrush = (Brush)FindResource("HairlineBrush"), BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(14), IsHitTestVisible = false });

        var stack = new StackPanel();
        stack.Children.Add(area);
        stack.Children.Add(Text(item.TitleIn(_vietnamese), 17, FontWeights.Bold, "PrimaryTextBrush", new Thickness(0, 16, 0, 0)));
        stack.Children.Add(Text(item.BodyIn(_vietnamese), 14, FontWeights.Normal, "SecondaryTextBrush", new Thickness(0, 4, 0, 0)));
        return stack;
    }

    DockPanel Row(WhatsNewItem item, string? version)
    {
        // The 18-unit bottom margin spaces the rows; WhatsNew clears it on the last one.
        var row = new DockPanel { Margin = new Thickness(0, 0, 0, 18) };

        // With versions shown, the clip's poster makes the tile; otherwise the item's icon does.
        var (width, height, corner) = version != null ? (160.0, 100.0, 10.0) : (48.0, 48.0, 14.0);
        var tile = new Border { Width = width, Height = height, CornerRadius = new CornerRadius(corner), Background = (Brush)FindResource("ControlBrush"), VerticalAlignment = VerticalAlignment.Top };
        // Path.ChangeExtension returns null for a null path, so an item without a shipped clip
        // reaches the icon branch through Load's null check.
        if (version != null && Load(Path.ChangeExtension(VideoFile(item.Video), ".jpg")) is { } thumb)
        {
            tile.Background = new ImageBrush(thumb) { Stretch = Stretch.UniformToFill };
        }
        else
        {
            // Falls back to the Film_Community geometry when the item has no icon or its key isn't
            // a resource.
            tile.Child = new System.Windows.Shapes.Path { Data = TryFindResource(item.Icon ?? "Film_Community") as Geometry ?? (Geometry)FindResource("Film_Community"), Width = 24, Height = 24, Stretch = Stretch.Uniform, Fill = (Brush)FindResource("SecondaryTextBrush") };
        }
        DockPanel.SetDock(tile, Dock.Left);
        row.Children.Add(tile);

        var body = new StackPanel { Margin = new Thickness(16, 0, 0, 0), VerticalAlignment = VerticalAlignment.Center };
        if (version != null)
        {
            // The version badge is a pill above the title.
            body.Children.Add(new Border
            {
                Height = 20,
                Padding = new Thickness(8, 0, 8, 0),
                CornerRadius = new CornerRadius(10),
                Background = (Brush)FindResource("HighlightBrush"),
                HorizontalAlignment = HorizontalAlignment.Left,
                Margin = new Thickness(0, 0, 0, 4),
                Child = new TextBlock { Text = version, FontSize = 11, FontWeight = FontWeights.Bold, Foreground = (Brush)FindResource("PrimaryFocusBrush"), VerticalAlignment = VerticalAlignment.Center }
            });
        }
        body.Children.Add(Text(item.TitleIn(_vietnamese), 15, FontWeights.Bold, "PrimaryTextBrush", default));
        body.Children.Add(Text(item.BodyIn(_vietnamese), 13.5, FontWeights.Normal, "SecondaryTextBrush", new Thickness(0, 3, 0, 0)));
        row.Children.Add(body);
        return row;
    }

    /// <summary>
    /// All changelog text wraps.
    /// </summary>
    TextBlock Text(string text, double size, FontWeight weight, string brush, Thickness margin) =>
        new() { Text = text, FontSize = size, FontWeight = weight, Foreground = (Brush)FindResource(brush), Margin = margin, TextWrapping = TextWrapping.Wrap };

    void OnSeeAll(object sender, RoutedEventArgs e)
    {
        // Opens the web page through the shell's default handler; launch failures of these three
        // kinds are ignored.
        try { Process.Start(new ProcessStartInfo("https://www.product-site.example/whats-new/") { UseShellExecute = true }); }
        catch (Exception exception) when (exception is System.ComponentModel.Win32Exception or IOException or InvalidOperationException) { }
    }

    /// <summary>The shipped clip path, or null so the row shows its icon.</summary>
    static string? VideoFile(string? relative) =>
        relative is { } && File.Exists(Path.Combine(AppContext.BaseDirectory, "Assets", relative.Replace('/', Path.DirectorySeparatorChar))) ? Path.Combine(AppContext.BaseDirectory, "Assets", relative.Replace('/', Path.DirectorySeparatorChar)) : null;

    /// <summary>Loaded in full and frozen, or null when the file is missing.</summary>
    static BitmapImage? Load(string? file)
    {
        // OnLoad reads the whole file at EndInit so the file is not held open, and Freeze makes
        // the bitmap immutable and usable from any thread.
        if (file == null || !File.Exists(file)) return null;
        var image = new BitmapImage();
        image.BeginInit();
        image.UriSource = new Uri(file);
        image.CacheOption = BitmapCacheOption.OnLoad;
        image.EndInit();
        image.Freeze();
        return image;
    }

    /// <summary>
    /// Strings that don't parse as a version are shown unchanged.
    /// </summary>
    static string Short(string version) => Version.TryParse(version, out var v) ? Short(v) : version;

    /// <summary>
    /// Drops a zero or missing build: "2.4.0" and "2.4" both become "2.4", while "2.4.1" stays
    /// "2.4.1".
    /// </summary>
    static string Short(Version v) => v.Build > 0 ? v.ToString(3) : v.ToString(2);

    /// <summary>
    /// Lambdas read Strings on each call, so text follows the culture at that moment; the order
    /// matches slide indices and the asset number WhatCanDo{slide + 1}.
    /// </summary>
    static readonly (Func<string> Title, Func<string> Body)[] SlideTexts = [
        (() => Strings.Intro_Slide1Title, () => Strings.Intro_Slide1Body),
        (() => Strings.Intro_Slide2Title, () => Strings.Intro_Slide2Body),
        (() => Strings.Intro_Slide3Title, () => Strings.Intro_Slide3Body),
        (() => Strings.Intro_Slide4Title, () => Strings.Intro_Slide4Body),
        (() => Strings.Intro_Slide5Title, () => Strings.Intro_Slide5Body)];
}
