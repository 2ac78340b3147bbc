using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using Brush = System.Windows.Media.Brush;
using Button = System.Windows.Controls.Button;
using Color = System.Windows.Media.Color;
using Cursors = System.Windows.Input.Cursors;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using Image = System.Windows.Controls.Image;
using KeyEventArgs = System.Windows.Input.KeyEventArgs;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using Point = System.Windows.Point;

namespace MeldeRio.Windows.App.Views;

/// <summary>Crops the chosen photo before it becomes the account's portrait:
/// the picture is moved, zoomed and turned inside a fixed frame, shown at the
/// sizes it will appear in, and saved through the upload the host passes in.
/// A file that will not open says why and offers another; a save that fails
/// keeps the dialog open with the reason. Escape and the close button leave
/// without saving; Enter saves.</summary>
internal sealed partial class AvatarCropDialog : System.Windows.Controls.UserControl
{
    private Func<byte[], System.Threading.Tasks.Task<AvatarUpload>>? _upload;
    private Phase _phase = Phase.Loading;
    private BitmapSource? _picture;
    private AvatarCrop _crop = AvatarCrop.Start;
    private bool _clear;
    private string _name = string.Empty;
    private string _size = string.Empty;
    private PhotoFile.AvatarTrouble _trouble;
    private readonly List<(System.Windows.Controls.Border Plate, Image Drawing, RotateTransform Turn, double Size)> _previews = new();

    /// <summary>Counts the dialog's own openings: a decode still running at
    /// one changes nothing of the next.</summary>
    private int _opening;

    /// <summary>A decode still running a moment after its opening puts up
    /// the opening spinner where the content goes — a touch later, so a
    /// photo that opens at once never shows it at all.</summary>
    private bool _spinnerDue;

    public AvatarCropDialog()
    {
        InitializeComponent();
        // The dialog starts hidden. IsOpen is read from Visibility, so Open's ShowIn call depends
        // on this.
        Visibility = Visibility.Collapsed;
        AutomationProperties.SetAutomationId(Stage, "crop");
        PreviewKeyDown += OnKey;
        GoldButton.SetResourceReference(System.Windows.Controls.Control.StyleProperty, "SolidPrimaryButton");
        ZoomSlider.SetResourceReference(System.Windows.Controls.Control.StyleProperty, "AccountSlider");
        OpeningSpinner.SetResourceReference(System.Windows.Controls.Control.StyleProperty, "TintedSpinner");
        SaveSpinner.SetResourceReference(System.Windows.Controls.Control.StyleProperty, "TintedSpinner");
        // A window shorter than 600 px gets the compact sizes.
        SizeChanged += (_, e) => Compact = e.NewSize.Height < 600;
    }

    /// <summary>Raised when the control leaves; the argument tells whether
    /// the portrait was saved.</summary>
    public event Action<bool>? Closed;

    /// <summary>Raised when saving needs premium: the host shows where it
    /// can be had.</summary>
    public event Action? PremiumWanted;

    /// <summary>Raised when the user would rather pick a different file: the
    /// host reopens the file picker.</summary>
    public event Action? ChooseWanted;

    // ----- state -----

    public bool IsOpen => Visibility == Visibility.Visible;

    /// <summary>The two sizes: 560 px wide, or 492 px when compact. Changing
    /// it resizes everything while the dialog is open.</summary>
    public bool Compact
    {
        get => _compact;
        set
        {
            if (_compact == value) return;
            _compact = value;
            Dialog.Width = value ? 492 : 560;
            Dialog.Padding = new Thickness(value ? 20 : 24);
            Stage.Width = Stage.Height = StageSide;
            BodyGap.Width = new GridLength(value ? 20 : 24);
            foreach (var rows in new FrameworkElement[] { Body, Message, Footer })
                rows.Margin = new Thickness(0, value ? 12 : 16, 0, 0);
            Paint();
        }
    }
    private bool _compact;

    /// <summary>The stage, the frame and the frame's offset, per size.</summary>
    private double StageSide => _compact ? 264 : 320;
    private double FrameSide => _compact ? 216 : 256;
    private double FrameOffset => _compact ? 24 : 32;

    /// <summary>
    /// Editing needs a picture and either Ready or Offline. Loading, a bad file, saving, the limit
    /// and the premium notice all freeze the crop.
    /// </summary>
    private bool Editable => _picture is not null && (_phase == Phase.Ready || _phase == Phase.Offline);

    // ----- opening -----

    /// <summary>Opens with the chosen file; the decode runs off the UI thread,
    /// and a file that cannot be read counts as unreadable.</summary>
    public async void Open(string path, Func<byte[], System.Threading.Tasks.Task<AvatarUpload>> upload)
    {
        _upload = upload;
        // Each opening takes a fresh number. The decode and the delayed spinner check compare
        // against it, so work left over from an earlier file, or from a dialog that has since
        // left, is dropped.
        var opening = ++_opening;
        _name = Path.GetFileName(path);
        // The size is shown in whole KB and never below 1. A 300-byte file reads "1 KB" and a
        // 2,048,000-byte file reads "2000 KB". A missing file gets no size, and the overlay then
        // shows the name alone.
        _size = File.Exists(path) ? $"{Math.Max(1L, new FileInfo(path).Length / 1024)} KB" : "";
        _picture = null;
        _crop = AvatarCrop.Start;
        _phase = Phase.Loading;
        if (!IsOpen) ShowIn();
        // Keyboard focus onto the crop area, so the move keys reach it.
        Stage.Focus();
        _spinnerDue = false;
        Fill();
        // The spinner stands in for the decode only when that takes a
        // moment: a file that opens at once never puts it up at all.
        _ = System.Threading.Tasks.Task.Delay(150).ContinueWith(_ => Dispatcher.Invoke(() =>
        {
            if (opening == _opening && _phase == Phase.Loading) { _spinnerDue = true; Fill(); }
        }), System.Threading.Tasks.TaskScheduler.Default);
        // This is written inside the worker so the raw bytes can feed the clear-pixel check later.
        // It stays null when the read itself fails.
        byte[]? file = null;
        var (picture, trouble) = await System.Threading.Tasks.Task.Run(() =>
        {
            try { file = File.ReadAllBytes(path); return PhotoFile.OpenAvatar(file); }
            catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
            { return (null, PhotoFile.AvatarTrouble.Unreadable); }
        });
        // A newer opening, or a leave, happened during the decode, so this result belongs to
        // nobody.
        if (opening != _opening) return;
        _picture = picture;
        _trouble = trouble;
        // Only a picture with clear pixels gets the note that the portrait
        // loses them.
        _clear = file is not null && PhotoFile.MayBeClear(file) && picture is not null && PhotoFile.HasAlpha(picture);
        _phase = picture is null ? Phase.Bad : Phase.Ready;
        StageImage.Source = picture;
        Fill();
        Stage.Focus();
    }

    // ----- the content -----

    private void Fill()
    {
        TitleText.Text = Strings.Crop_Title;
        AutomationProperties.SetName(this, Strings.Crop_Title);
        HintText.Text = Strings.Crop_Hint;
        AutomationProperties.SetName(Stage, Strings.Crop_Area);
        AutomationProperties.SetItemType(Stage, Strings.Crop_AreaRole);
        CloseButton.ToolTip = Strings.Crop_Close;
        AutomationProperties.SetName(CloseButton, Strings.Crop_Close);
        Label(ZoomOutButton, Strings.Crop_ZoomOut);
        Label(ZoomInButton, Strings.Crop_ZoomIn);
        Label(RotateButton, Strings.Crop_Rotate);
        AutomationProperties.SetName(ZoomSlider, Strings.Crop_Zoom);
        PreviewLabel.Text = Strings.Crop_Preview;
        PrivacyText.Text = Strings.Crop_Privacy;
        ClearText.Text = Strings.Crop_Clear;
        SmallText.Text = Strings.Crop_Small;
        OverlayChoose.Content = ChooseText.Text = Strings.Crop_ChooseAnother;
        CancelButton.Content = Strings.Account_Cancel;
        GoldButton.Content = Strings.Account_GetPremium;
        HeifText.Text = Strings.Crop_GetHeif;

        var ready = _picture is not null;
        var opening = _phase == Phase.Loading;
        // The opening overlay shows only after the grace period, so a photo
        // that opens quickly shows nothing at all; the line under the spinner
        // names the file being opened.
        var loading = opening && _spinnerDue;
        // The overlay covers the stage in two cases: while decoding after the grace period, and
        // for a file that will not open. In every other phase it is hidden.
        Overlay.Visibility = loading || _phase == Phase.Bad ? Visibility.Visible : Visibility.Collapsed;
        OpeningSpinner.Visibility = opening ? Visibility.Visible : Visibility.Collapsed;
        BadIcon.Visibility = OverlayChoose.Visibility = HeifButton.Visibility = Visibility.Collapsed;
        if (opening)
        {
            OverlayText.Text = Strings.Crop_Opening;
            OverlayName.Text = _size.Length > 0 ? _name + " · " + _size : _name;
            AutomationProperties.SetLiveSetting(OverlayText, AutomationLiveSetting.Polite);
        }
        else if (_phase == Phase.Bad)
        {
            // A file named by its problem — HEIC offers the Store's
            // extension; the generic line stays for a file that will not
            // open at all.
            BadIcon.Visibility = OverlayChoose.Visibility = Visibility.Visible;
            HeifButton.Visibility = _trouble == PhotoFile.AvatarTrouble.NeedsHeif ? Visibility.Visible : Visibility.Collapsed;
            OverlayText.Text = _trouble switch
            {
                PhotoFile.AvatarTrouble.Moving => Strings.Crop_Moving,
                PhotoFile.AvatarTrouble.NeedsHeif => Strings.Crop_NeedsHeif,
                _ => Strings.Account_AvatarBadPhoto,
            };
            OverlayName.Text = _name;
            AutomationProperties.SetLiveSetting(OverlayText, AutomationLiveSetting.Assertive);
        }

        StageCanvas.Visibility = ready ? Visibility.Visible : Visibility.Hidden;
        Stage.Cursor = Editable ? Cursors.SizeAll : Cursors.Arrow;
        Stage.Opacity = _phase == Phase.Saving ? 0.55 : 1;
        // Zoom controls are disabled when the picture allows no zoom beyond 1, because there would
        // be nowhere to go.
        var interactive = Editable && _picture is { } picture && _crop.MostZoom(picture.PixelWidth, picture.PixelHeight) > 1;
        ZoomOutButton.IsEnabled = ZoomInButton.IsEnabled = ZoomSlider.IsEnabled = interactive;
        RotateButton.IsEnabled = Editable;
        ClearPreview.Visibility = ready && _clear ? Visibility.Visible : Visibility.Collapsed;

        // The footer: a file that will not open, the daily limit and the
        // premium notice leave nothing to choose or save here.
        var saving = _phase == Phase.Saving;
        CancelButton.IsEnabled = ChooseButton.IsEnabled = !saving;
        CloseButton.IsEnabled = !saving;
        // Choose is hidden for a bad file, because the overlay carries its own choose button. It
        // is also hidden at the limit and for the premium notice.
        ChooseButton.Visibility = _phase is Phase.Bad or Phase.Limit or Phase.Expired ? Visibility.Collapsed : Visibility.Visible;
        SaveButton.Visibility = _phase is Phase.Limit or Phase.Expired ? Visibility.Collapsed : Visibility.Visible;
        // Save works from Ready and from Offline. From Offline it is labelled as a retry.
        SaveButton.IsEnabled = _phase == Phase.Ready || _phase == Phase.Offline;
        SaveSpinner.Visibility = saving ? Visibility.Visible : Visibility.Collapsed;
        SaveText.Text = saving ? Strings.Crop_Saving
            : _phase == Phase.Offline ? Strings.Crop_TryAgain
            : Strings.Crop_Save;
        AutomationProperties.SetItemStatus(SaveButton, saving ? Strings.Crop_SavingStatus : string.Empty);
        GoldButton.Visibility = _phase == Phase.Expired ? Visibility.Visible : Visibility.Collapsed;

        ShowMessage();
        BuildPreviews(ready);
        Paint();
    }

    private static void Label(Button button, string name)
    {
        button.ToolTip = name;
        AutomationProperties.SetName(button, name);
    }

    /// <summary>The standing line under the preview, when there is one to show.</summary>
    private void ShowMessage()
    {
        // Gold with the premium badge for the premium notice; the failure
        // and the daily limit take the theme's tints with an outlined icon.
        var (text, icon) = _phase switch
        {
            Phase.Offline => (Strings.Account_AvatarFailed,
                "M12 16v-4 M12 8h.01 M3 12a9 9 0 1 0 18 0a9 9 0 1 0 -18 0"),
            Phase.Limit => (Strings.Crop_Limit,
                "M12 6v6l4 2 M3 12a9 9 0 1 0 18 0a9 9 0 1 0 -18 0"),
            Phase.Expired => (Strings.Crop_PremiumOnly, null),
            _ => default((string? text, string? icon)),
        };
        Message.Visibility = text is null ? Visibility.Collapsed : Visibility.Visible;
        if (text is null) return;
        var dark = IsDark;
        Brush brush;
        if (_phase == Phase.Expired)
        {
            Message.Background = dark
                ? new LinearGradientBrush(Color.FromRgb(58, 46, 18), Color.FromRgb(44, 36, 16), 45)
                : new LinearGradientBrush(Color.FromRgb(255, 248, 230), Color.FromRgb(251, 234, 192), 45);
            brush = new SolidColorBrush(dark ? Color.FromRgb(252, 231, 174) : Color.FromRgb(61, 42, 8));
            MessageIcon.Content = new PremiumBadge { Width = 22, Height = 21 };
        }
        else
        {
            // This is a resource reference rather than a fixed brush, so a theme change recolours
            // the message without rebuilding it.
            Message.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty,
                _phase == Phase.Offline ? "RoseSoftColor" : "AmberSoftColor");
            brush = (Brush)FindResource(_phase == Phase.Offline ? "Tint.Error" : "Tint.Amber");
            MessageIcon.Content = new Viewbox
            {
                Width = 16, Height = 16,
                Child = new Canvas
                {
                    Width = 24, Height = 24,
                    Children =
                    {
                        new System.Windows.Shapes.Path
                        {
                            // Only Offline and Limit reach this branch, and both supply an icon,
                            // so the null-forgiving operator holds.
                            Data = Geometry.Parse(icon!), Stroke = brush, StrokeThickness = 2,
                            StrokeStartLineCap = PenLineCap.Round, StrokeEndLineCap = PenLineCap.Round,
                            StrokeLineJoin = PenLineJoin.Round,
                        },
                    },
                },
            };
        }
        MessageText.Text = text;
        MessageText.Foreground = brush;
        AutomationProperties.SetLiveSetting(MessageText, AutomationLiveSetting.Assertive);
    }

    /// <summary>Dark when the theme's soft tint is a dark colour.</summary>
    private bool IsDark => FindResource("TintSoftColor") is SolidColorBrush brush && brush.Color.R < 128;

    /// <summary>The preview: the picture at 52, 30 and 20 px, the sizes a
    /// card, the stories strip and the friends list show it at — plus the
    /// clear picture over a light and a dark surface when the portrait will
    /// lose its clear pixels.</summary>
    private void BuildPreviews(bool ready)
    {
        // The previews are rebuilt on every Fill. The list is cleared together with the rows so it
        // holds only live avatars, which is what Paint lays out.
        _previews.Clear();
        PreviewRows.Children.Clear();
        foreach (var (size, label) in Previews)
        {
            var (plate, drawing, turn) = Avatar(size, ready);
            var text = new TextBlock
            {
                Text = label(), FontSize = 12, FontWeight = FontWeights.SemiBold,
                VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(12, 0, 0, 0),
                TextWrapping = TextWrapping.Wrap,
            };
            text.SetResourceReference(TextBlock.ForegroundProperty, "FormNameColor");
            PreviewRows.Children.Add(new DockPanel
            {
                Margin = new Thickness(0, PreviewRows.Children.Count == 0 ? 0 : 12, 0, 0),
                Children =
                {
                    new System.Windows.Controls.Border { Width = 52, Child = plate },
                    text,
                },
            });
            _previews.Add((plate, drawing, turn, size));
        }

        ClearRow.Children.Clear();
        // One light and one dark surface behind the clear picture.
        if (ready && _clear)
            foreach (var (colour, theme) in new[] { (Color.FromRgb(255, 255, 255), 0), (Color.FromRgb(24, 29, 38), 1) })
            {
                var (plate, drawing, turn) = Avatar(30, true, clear: true);
                ClearRow.Children.Add(new System.Windows.Controls.Border
                {
                    Height = 40, CornerRadius = new CornerRadius(10),
                    Margin = new Thickness(theme == 0 ? 0 : 4, 0, theme == 0 ? 4 : 0, 0),
                    Background = new SolidColorBrush(colour),
                    BorderBrush = new SolidColorBrush(Color.FromArgb(20, 11, 28, 49)), BorderThickness = new Thickness(1),
                    Child = plate,
                });
                _previews.Add((plate, drawing, turn, 30));
            }
    }

    /// <summary>One preview avatar: a rounded plate of the given size holding
    /// the picture, with a rim. Without a picture the plate stands alone,
    /// breathing while motion is on.</summary>
    private (System.Windows.Controls.Border, Image, RotateTransform) Avatar(double size, bool ready, bool clear = false)
    {
        var turn = new RotateTransform();
        var drawing = new Image { Source = _picture, RenderTransformOrigin = new Point(0.5, 0.5), RenderTransform = turn, IsHitTestVisible = false };
        RenderOptions.SetBitmapScalingMode(drawing, BitmapScalingMode.HighQuality);
        var clip = new Canvas { Width = size, Height = size, ClipToBounds = true, Children = { drawing } };
        var plate = new System.Windows.Controls.Border
        {
            Width = size, Height = size,
            CornerRadius = new CornerRadius(size * 0.28),
            HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center,
            Clip = new RectangleGeometry(new Rect(0, 0, size, size), size * 0.28, size * 0.28),
            Child = new Grid
            {
                Children =
                {
                    clip,
                    new System.Windows.Controls.Border
                    {
                        BorderThickness = new Thickness(1), CornerRadius = new CornerRadius(size * 0.28),
                        BorderBrush = new SolidColorBrush(IsDark ? Color.FromArgb(36, 255, 255, 255) : Color.FromArgb(26, 11, 28, 49)),
                    },
                },
            },
        };
        // Clear-pixel plates get no background, so the light or dark surface behind them shows
        // through the clear pixels.
        if (!clear) plate.SetResourceReference(System.Windows.Controls.Border.BackgroundProperty, ready ? "TintSoftColor" : "TintRingColor");
        if (!ready)
        {
            // The plain cover, breathing while the picture is still being read.
            clip.Visibility = Visibility.Hidden;
            if (Motion.Enabled)
                plate.BeginAnimation(OpacityProperty, new DoubleAnimation(1, 0.5,
                    Motion.Ms(600)) { AutoReverse = true, RepeatBehavior = RepeatBehavior.Forever, EasingFunction = new SineEase() });
        }
        return (plate, drawing, turn);
    }

    /// <summary>Computes and applies every rectangle the dialog holds: the
    /// frame, the dimming around it, the picture and the previews.
    /// <paramref name="rubber"/> lets the picture reach past the limit while
    /// dragging. Positions are set straight, with any running animation
    /// on them stopped first.</summary>
    private void Paint(bool rubber = false)
    {
        var side = FrameSide;
        var offset = FrameOffset;
        var edge = StageSide;
        Frame.Width = Frame.Height = side;
        Frame.CornerRadius = new CornerRadius(side * 0.28);
        Canvas.SetLeft(Frame, offset);
        Canvas.SetTop(Frame, offset);
        // The dim is rebuilt whenever the stage size changes.
        if (Dim.Data is not { } dim || dim.Bounds.Width != edge)
            Dim.Data = new CombinedGeometry(GeometryCombineMode.Exclude,
                new RectangleGeometry(new Rect(0, 0, edge, edge)),
                new RectangleGeometry(new Rect(offset, offset, side, side), side * 0.28, side * 0.28));

        // Without a picture only the frame and the dim are drawn. The small-picture note is hidden
        // because there is nothing to measure.
        if (_picture is not { } picture) { SmallNote.Visibility = Visibility.Collapsed; return; }
        var width = picture.PixelWidth;
        var height = picture.PixelHeight;

        // The stage may show the unclamped, rubber-banded crop while dragging, but only with
        // motion on.
        Place(StageImage, StageTurn, _crop.Layout(width, height, side, offset, rubber && Motion.Enabled));
        // Each avatar is laid out at its own size.
        foreach (var (_, drawing, turn, size) in _previews)
            Place(drawing, turn, _crop.Clamped(width, height).Layout(width, height, size, 0, false));

        // The note appears when the cropped side covers fewer than 144 source pixels.
        SmallNote.Visibility = _crop.Clamped(width, height).Side(width, height) < AvatarCrop.SmallBelow ? Visibility.Visible : Visibility.Collapsed;

        // The slider carries the zoom as its share of what would fit; its own
        // change while it is written here asks for no new zoom.
        _painting = true;
        ZoomSlider.Value = _crop.Clamped(width, height).Slider(width, height);
        _painting = false;
        AutomationProperties.SetItemStatus(ZoomSlider, string.Format(Strings.Crop_ZoomValue, Math.Round(_crop.Clamped(width, height).Zoom * 100)));
    }

    private static readonly (double Size, Func<string> Label)[] Previews =
    {
        (52, () => Strings.Crop_PreviewCard),
        (30, () => Strings.Crop_PreviewStories),
        (20, () => Strings.Crop_PreviewFriends),
    };

    private static void Place(Image image, RotateTransform turn, (double X, double Y, double W, double H, double Side, int Turn) at)
    {
        // Any running snap-back animation is removed first. An active animation would override the
        // local value set below.
        image.BeginAnimation(Canvas.LeftProperty, null);
        image.BeginAnimation(Canvas.TopProperty, null);
        Canvas.SetLeft(image, at.X);
        Canvas.SetTop(image, at.Y);
        image.Width = at.W;
        image.Height = at.H;
        turn.Angle = at.Turn;
    }

    // ----- dragging and zooming -----

    private Point? _dragFrom;
    private bool _painting;

    private void OnStageDown(object sender, MouseButtonEventArgs e)
    {
        if (!Editable) return;
        Stage.Focus(); // so the keys find their way to the dialog
        _dragFrom = e.GetPosition(Stage);
        Stage.CaptureMouse();
        // The dim is lighter while dragging (alpha 107 against the resting 148), so more of the
        // picture outside the frame shows.
        Dim.Fill = new SolidColorBrush(Color.FromArgb(107, 8, 12, 20));
        e.Handled = true;
    }

    private void OnStageMove(object sender, MouseEventArgs e)
    {
        if (_dragFrom is not { } from || _picture is not { } picture) return;
        var at = e.GetPosition(Stage);
        // The start point moves with each event, so every move applies only the delta since the
        // last one.
        _dragFrom = at;
        _crop = _crop.Moved(picture.PixelWidth, picture.PixelHeight, FrameSide, at.X - from.X, at.Y - from.Y);
        // No motion, no reaching past the limit either.
        if (!Motion.Enabled) _crop = _crop.Clamped(picture.PixelWidth, picture.PixelHeight);
        Paint(rubber: true);
    }

    private void OnStageUp(object sender, MouseButtonEventArgs e) => Stage.ReleaseMouseCapture();

    private void OnStageLost(object sender, MouseEventArgs e)
    {
        // Capture is lost on release and also when it is taken away. Both end the drag here, and
        // only once.
        if (_dragFrom is null || _picture is null) return;
        _dragFrom = null;
        Dim.Fill = new SolidColorBrush(Color.FromArgb(148, 8, 12, 20));
        // The position is read before clamping, so the snap-back can start from where the drag
        // left the picture.
        var from = (X: Canvas.GetLeft(StageImage), Y: Canvas.GetTop(StageImage));
        _crop = _crop.Clamped(_picture.PixelWidth, _picture.PixelHeight);
        Paint();
        // The snap back is eased from where the drag left it.
        if (!Motion.Enabled) return;
        var time = Motion.Ms(300);
        // FillBehavior.Stop hands the position back to the local value, which Paint has just set
        // to the clamped spot.
        StageImage.BeginAnimation(Canvas.LeftProperty, new DoubleAnimation(from.X, Canvas.GetLeft(StageImage), time) { EasingFunction = Motion.SpringIsland, FillBehavior = FillBehavior.Stop });
        StageImage.BeginAnimation(Canvas.TopProperty, new DoubleAnimation(from.Y, Canvas.GetTop(StageImage), time) { EasingFunction = Motion.SpringIsland, FillBehavior = FillBehavior.Stop });
    }

    private void OnStageWheel(object sender, MouseWheelEventArgs e)
    {
        if (!Editable) return;
        // With Ctrl the zoom follows the wheel's distance exponentially;
        // otherwise each tick is one step in or out. The picture pivots
        // around the pointer.
        var step = Keyboard.Modifiers.HasFlag(ModifierKeys.Control)
            ? Math.Exp(e.Delta / 120d)
            : e.Delta > 0 ? 1.1 : 0.9090909090909091;
        var at = e.GetPosition(Stage);
        // The pivot is measured from the frame's centre. In compact mode a pointer at (120,120)
        // gives 120 − 24 − 108 = −12 on each axis.
        ZoomTo(_crop.Zoom * step, at.X - FrameOffset - FrameSide / 2, at.Y - FrameOffset - FrameSide / 2);
        e.Handled = true;
    }

    /// <summary>Moves the zoom around the pivot <paramref name="px"/>,
    /// <paramref name="py"/>, measured from the frame's centre.</summary>
    private void ZoomTo(double zoom, double px = 0, double py = 0)
    {
        if (!Editable || _picture is not { } picture) return;
        _crop = _crop.ZoomedAt(picture.PixelWidth, picture.PixelHeight, FrameSide, zoom, px, py);
        Paint();
    }

    /// <summary>Not while <see cref="Paint"/> itself is writing the slider
    /// down: every change would come back as a new zoom.</summary>
    private void OnZoomSlider(object sender, RoutedPropertyChangedEventArgs<double> e)
    {
        if (_painting || _picture is not { } picture) return;
        ZoomTo(AvatarCrop.ZoomAt(e.NewValue, _crop.MostZoom(picture.PixelWidth, picture.PixelHeight)));
    }

    private void OnZoomIn(object sender, RoutedEventArgs e) => ZoomTo(_crop.Zoom * 1.1);
    private void OnZoomOut(object sender, RoutedEventArgs e) => ZoomTo(_crop.Zoom / 1.1);
    private void OnRotate(object sender, RoutedEventArgs e)
    {
        if (!Editable) return;
        _crop = _crop.Turned90();
        Paint();
    }

    /// <summary>The dialog's own keys.</summary>
    private void OnKey(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            // Escape leaves, unless a save is under way.
            case Key.Escape:
                if (_phase != Phase.Saving) Leave(false);
                break;
            case Key.Enter:
                // Another button with the keyboard takes the Enter itself.
                if (Keyboard.FocusedElement is System.Windows.Controls.Button && !ReferenceEquals(Keyboard.FocusedElement, SaveButton)) return;
                if (SaveButton.IsVisible && SaveButton.IsEnabled) OnSave(this, e);
                break;
            case Key.OemPlus or Key.Add:
                ZoomTo(_crop.Zoom * 1.1);
                break;
            case Key.OemMinus or Key.Subtract:
                ZoomTo(_crop.Zoom / 1.1);
                break;
            case Key.R:
                OnRotate(this, e);
                break;
            case Key.Left or Key.Right or Key.Up or Key.Down:
                if (Stage.IsKeyboardFocused && Editable && _picture is { } picture)
                {
                    // Arrows move 4 px, or 16 px with Shift, in frame coordinates.
                    var step = Keyboard.Modifiers.HasFlag(ModifierKeys.Shift) ? 16 : 4;
                    var (dx, dy) = e.Key switch
                    {
                        Key.Left => (-step, 0),
                        Key.Right => (step, 0),
                        Key.Up => (0, -step),
                        _ => (0, step),
                    };
                    // The keys move the crop, so the picture goes the other way,
                    // always within the limit.
                    _crop = _crop.Moved(picture.PixelWidth, picture.PixelHeight, FrameSide, -dx, -dy).Clamped(picture.PixelWidth, picture.PixelHeight);
                    Paint();
                    break;
                }
                // Arrows are left unhandled when the stage lacks focus or nothing can be edited,
                // so they still reach other controls.
                return;
            default: return;
        }
        e.Handled = true;
    }

    // ----- saving and closing -----

    private async void OnSave(object sender, RoutedEventArgs e)
    {
        // A save already under way, or any phase other than Ready or Offline, ignores the request.
        // Enter and the button can both arrive here.
        if (_picture is not { } picture || _upload is null || (_phase is not Phase.Ready and not Phase.Offline)) return;
        _phase = Phase.Saving;
        Fill();
        // The crop and the clear flag are copied before the await. Edits made during the save
        // cannot change what is encoded, and a leave cannot pull them away.
        var crop = _crop.Clamped(picture.PixelWidth, picture.PixelHeight);
        var clear = _clear;
        var bytes = await System.Threading.Tasks.Task.Run(() => PhotoFile.Avatar(picture, crop, clear));
        // An encode that returns null is treated as a refusal from the server.
        var result = bytes is null ? AvatarUpload.Refused : await _upload(bytes);
        // Success closes the dialog. Every other result keeps it open and shows the matching
        // phase.
        if (result == AvatarUpload.Saved) { Leave(saved: true); return; }
        _phase = result switch
        {
            AvatarUpload.DailyLimit => Phase.Limit,
            AvatarUpload.NeedsPremium => Phase.Expired,
            AvatarUpload.Refused => Phase.Bad,
            _ => Phase.Offline,
        };
        // The trouble is reset so a refused upload falls through to the generic bad-photo line,
        // not an earlier HEIC or moving message.
        _trouble = PhotoFile.AvatarTrouble.Unreadable; // a refused picture gets the generic line
        if (_phase == Phase.Bad) _picture = null; // nothing left to crop
        Fill();
    }

    private void OnCancel(object sender, RoutedEventArgs e) => Leave(saved: false);
    private void OnChoose(object sender, RoutedEventArgs e) => ChooseWanted?.Invoke();
    /// <summary>
    /// The dialog leaves first, then asks the host to show premium.
    /// </summary>
    private void OnGetPremium(object sender, RoutedEventArgs e) { Leave(saved: false); PremiumWanted?.Invoke(); }
    private void OnGetHeif(object sender, RoutedEventArgs e) => PhotoFile.OpenHeifStore();

    // ----- visibility and animation -----

    private void ShowIn()
    {
        Visibility = Visibility.Visible;
        var motion = Motion.Enabled;
        Scrim.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, Motion.Ms(motion ? 200 : 150)));
        Dialog.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, Motion.Ms(motion ? 280 : 150)) { EasingFunction = Motion.EaseOut });
        if (motion)
        {
            DialogShift.BeginAnimation(System.Windows.Media.TranslateTransform.YProperty, new DoubleAnimation(8, 0, Motion.Ms(280)) { EasingFunction = Motion.EaseOut });
            DialogScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, new DoubleAnimation(0.98, 1, Motion.Ms(280)) { EasingFunction = Motion.EaseOut });
            DialogScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, new DoubleAnimation(0.98, 1, Motion.Ms(280)) { EasingFunction = Motion.EaseOut });
        }
    }

    /// <summary>One leave for a close and a save: a decode still running is
    /// disowned at once, and once the exit animation ends the picture, the
    /// previews and the stage are let go before the host hears of it.</summary>
    private void Leave(bool saved)
    {
        if (!IsOpen) return;
        // Bumping the counter disowns any decode still in flight, so its result cannot repaint a
        // closing dialog.
        _opening++; // a decode still running changes nothing
        _dragFrom = null;
        var motion = Motion.Enabled;
        var time = Motion.Ms(motion ? 160 : 150);
        var ease = new CubicEase { EasingMode = EasingMode.EaseIn };
        // Only the scrim's fade carries the Completed handler. It is the single place the teardown
        // runs.
        var done = new DoubleAnimation(0, time) { EasingFunction = ease };
        done.Completed += (_, _) =>
        {
            Visibility = Visibility.Collapsed;
            // Animations are cleared so the next ShowIn starts from fresh values rather than from
            // held end states.
            Scrim.BeginAnimation(OpacityProperty, null);
            Dialog.BeginAnimation(OpacityProperty, null);
            DialogScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, null);
            DialogScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, null);
            _picture = null;
            StageImage.Source = null;
            _previews.Clear();
            // The host hears of it only after the picture and previews are released and the
            // control is collapsed.
            Closed?.Invoke(saved);
        };
        if (motion)
        {
            DialogScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleXProperty, new DoubleAnimation(0.98, time) { EasingFunction = ease });
            DialogScale.BeginAnimation(System.Windows.Media.ScaleTransform.ScaleYProperty, new DoubleAnimation(0.98, time) { EasingFunction = ease });
        }
        Dialog.BeginAnimation(OpacityProperty, new DoubleAnimation(0, time) { EasingFunction = ease });
        Scrim.BeginAnimation(OpacityProperty, done);
    }

    private enum Phase { Loading, Bad, Ready, Saving, Offline, Limit, Expired }
}
