using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;

namespace MeldeRio.Windows.App.Island;

/// <summary>The skin: a picture backdrop behind the island with its scrim, head shade, frosted cards,
/// sweep, edge and animated motes, posed for the pill, the panel or the note.</summary>
internal sealed partial class IslandWindow
{
    private string? _skinPicture;

    /// <summary>The chosen skin's id; without premium only the free skin shows.</summary>
    public string Skin
    {
        get => _skinId;
        set
        {
            _skinId = value;
            ResolveSkin();
        }
    }

    private void ResolveSkin()
    {
        var skin = IslandSkins.Effective(_skinId, Plan.IsPremium);
        if (!ReferenceEquals(skin, _skin))
        {
            _skin = skin;
            BuildSkinFx();
        }
        PlaceSkin();
        UpdateSkin();
    }

    /// <summary>Puts the skin's layers behind the views, once; they stay hidden until a skin is set.</summary>
    private void InitSkin()
    {
        var pose = new TransformGroup();
        pose.Children.Add(_sceneScale);
        pose.Children.Add(_sceneShift);
        _scenePicture.RenderTransform = pose;
        _scene.Children.Add(_scenePicture);
        _glass.Children.Add(_glassPicture);
        _glass.Background = Brushes.Transparent;
        _glass.Opacity = 1;
        _glass.Visibility = Visibility.Collapsed;
        _head.Fill = new LinearGradientBrush(Color.FromArgb(160, 0, 0, 0), Colors.Transparent, 90);
        var sweep = new TransformGroup();
        sweep.Children.Add(new SkewTransform(-20, 0));
        sweep.Children.Add(new TranslateTransform());
        _sweep.RenderTransform = sweep;
        _sweep.Fill = new LinearGradientBrush(Colors.Transparent, Color.FromArgb(70, 255, 255, 255), 0);
        _sweep.Opacity = 0;
        _sweep.Width = 60;
        foreach (var layer in new UIElement[] { _scene, _scrim, _head, _glass, _sweep, _edge })
            _skinRoot.Children.Add(layer);
        ContentHost.Children.Insert(0, _skinRoot);
        Plan.Changed += () => Dispatcher.BeginInvoke(ResolveSkin);
    }

    /// <summary>One element per decorative effect of the skin, on the scene.</summary>
    private void BuildSkinFx()
    {
        foreach (var (_, host) in _skinFx) _scene.Children.Remove(host);
        _skinFx.Clear();
        _skinMotion = SkinMotion.Off;
        if (_skin is not { } skin) return;
        foreach (var fx in skin.Effects)
        {
            var element = SkinFxElement(fx);
            Panel.SetZIndex(element, fx.Layer);
            _scene.Children.Add(element);
            _skinFx.Add((fx, element));
        }
    }

    /// <summary>The current skin, or none.</summary>
    private IslandSkin? SkinNow() => _skin;

    /// <summary>Which pose a view gives the skin: none for the bar and countdown.</summary>
    private static SkinAnchor? AnchorFor(IslandView view) => view switch
    {
        IslandView.Bar or IslandView.Countdown => null,
        IslandView.Note => SkinAnchor.Note,
        _ when IsCompact(view) => SkinAnchor.Pill,
        _ => SkinAnchor.Panel,
    };

    /// <summary>Sizes the layers to the shell and places the picture for the pose of the current view.</summary>
    private void PlaceSkin()
    {
        var (w, h, r) = _shellTarget;
        if (w <= 0 || h <= 0) (w, h, r) = (Shell.ActualWidth, Shell.ActualHeight, ShellRadius);
        if (w <= 0 || h <= 0) return;
        _skinRoot.Width = _scene.Width = _glass.Width = w;
        _skinRoot.Height = _scene.Height = _glass.Height = h;
        _scrim.Width = _edge.Width = w;
        _scrim.Height = _edge.Height = h;
        _edge.RadiusX = _edge.RadiusY = r;
        _head.Width = w;
        _sweep.Height = h;
        _skinRoot.Clip = new RectangleGeometry(new Rect(0, 0, w, h), r, r);
        if (_skin is not { } skin || _view is not { } view || AnchorFor(view) is not { } anchor) return;
        var pose = SkinPose.For(skin, anchor);
        var (pw, ph, left, top) = IslandSkins.Place(skin.Aspect, w, h, pose.Anchor, pose.Zoom);
        foreach (var picture in new[] { _scenePicture, _glassPicture })
        {
            picture.Width = pw;
            picture.Height = ph;
            Canvas.SetLeft(picture, left);
            Canvas.SetTop(picture, top);
        }
        foreach (var (fx, host) in _skinFx)
        {
            Canvas.SetLeft(host, left + pw * fx.X / 100 - fx.Size / 2);
            Canvas.SetTop(host, top + ph * fx.Y / 100 - fx.Size / 2);
        }
    }

    /// <summary>Shows the skin for the view on stage: its picture, scrim and head for the pose, the motion
    /// for a pill or a panel, and the frost over the cards.</summary>
    private void UpdateSkin()
    {
        if (_skin is not { } skin || _view is not { } view || AnchorFor(view) is not { } anchor || _notch && IsCompact(view))
        {
            _skinRoot.Visibility = Visibility.Collapsed;
            Shell.Background = Brushes.Black;
            SetSkinMotion(SkinMotion.Off);
            return;
        }
        if (_skinPicture != skin.Picture)
        {
            _skinPicture = skin.Picture;
            var picture = IslandSkin.Load(skin.Picture, 1280);
            _scenePicture.Source = picture;
            _glassPicture.Source = IslandSkins.Blurred(picture, skin.Blur);
            _earPicture.ImageSource = picture;
        }
        _skinRoot.Visibility = Visibility.Visible;
        var pose = SkinPose.For(skin, anchor);
        _scrim.Opacity = pose.Scrim;
        _head.Opacity = pose.Head;
        _glassPicture.Opacity = skin.Glass > 0 ? 1 : 0;
        _edge.Visibility = Visible(anchor != SkinAnchor.Pill);
        PlaceSkin();
        SetSkinMotion(!Motion.Enabled ? SkinMotion.Still : anchor == SkinAnchor.Pill ? SkinMotion.Pill : SkinMotion.Panel);
        if (!_glassQueued)
        {
            _glassQueued = true;
            Dispatcher.BeginInvoke(DispatcherPriority.Loaded, UpdateGlass);
        }
    }
}
