/*
 * Draws an animated pixel-art incense scene on a WPF canvas and keeps interactive overlays on top
 * of it. Show takes a new arrangement and compares it with the previous one to start light-up and
 * burn-out animations. It then rebuilds invisible per-stick hit targets, which drive the tooltip
 * and raise StickPicked. OnRender paints the desk, props, stubs and sticks in depth order. A 50 ms
 * dispatcher timer, switched by Running, expires animation entries and redraws only when the
 * picture changes; all timing is in Environment.TickCount64 milliseconds, which SetState can
 * freeze while offline.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;

namespace MeldeRio.Windows.App.Incense;

/// <summary>
/// Drawing happens in design coordinates and OnRender shifts it up by _cutTop. Positioned children
/// subtract _cutTop themselves.
/// </summary>
internal sealed class IncenseStage : Canvas
{
    /// <summary>
    /// Design rows trimmed off the top: 6 normally, 0 in still mode. For example, a stick foot at
    /// design Y 120 lands at canvas Y 114.
    /// </summary>
    private readonly double _cutTop;
    /// <summary>
    /// Still mode gets no hit targets and no you tag, and it uses frame 0 for smoke, ember and
    /// clouds.
    /// </summary>
    private readonly bool _still;
    private readonly DispatcherTimer _timer;
    private readonly Border _tip;
    private readonly Border _youTag;
    private readonly Border _more;
    private readonly TextBlock _moreText;
    private readonly StackPanel _empty;
    private readonly Border _notice;
    private readonly TextBlock _noticeText;

    /// <summary>
    /// Maps stick id to the time it appeared. This drives the lift, spark, fade-in and smoke delay;
    /// Tick drops entries after 1000 ms.
    /// </summary>
    private Dictionary<long, long> _litAt = new();
    /// <summary>
    /// Maps stub id to the time its stick finished going out. The stub flashes orange for the first
    /// 300 ms, and the entry is dropped at 600 ms.
    /// </summary>
    private Dictionary<long, long> _stubFlash = new();
    /// <summary>
    /// Sticks that turned into stubs, kept with their last placement and start time. The burn-out
    /// is drawn in place of the stub until Tick removes the entry.
    /// </summary>
    private List<(Core.Share.IncenseScene.PlacedStick Stick, long Since)> _going = new();
    private Dictionary<long, Border> _hits = new();
    private Func<Core.Share.IncenseScene.PlacedStick, StickLabel>? _describe;
    /// <summary>
    /// Starts empty, so an animated first Show treats every stick as newly lit.
    /// </summary>
    private Core.Share.IncenseScene.Arrangement _scene = new([], [], 0, false, 0, null);
    private bool _dark;
    /// <summary>
    /// Clock value captured on going offline. While it is 0 or more, OnRender uses it instead of
    /// Now, and smoke frames, ember flicker and idle redraws stop; -1 means live.
    /// </summary>
    private long _frozen = -1;
    /// <summary>
    /// Last idle-frame key computed by Tick; a redraw happens only when the key changes.
    /// </summary>
    private long _lastKey = -1;
    /// <summary>
    /// Art mode draws only the desk, a censer and optionally one stick; the next Show turns it off.
    /// </summary>
    private bool _art;
    private bool _artStick;
    private bool _offline;
    private bool _loading;

    /// <summary>
    /// Raised with the stick's Uid on a left click, or on Enter or Space while its hit target has
    /// focus.
    /// </summary>
    public event Action<string>? StickPicked;

    public IncenseStage(double width, double designHeight, bool still = false)
    {
        _still = still;
        _cutTop = still ? 0 : 6;
        Width = width;
        Height = designHeight - _cutTop;
        // Rounds the corners by 20 and hides anything the upward translate pushes above the top
        // edge.
        Clip = new RectangleGeometry(new Rect(0, 0, width, Height), 20, 20);
        SetResourceReference(BackgroundProperty, "SurfaceBrush");
        // Nearest-neighbour scaling and aliased edges keep the 2× sprites and the 2-unit
        // rectangles crisp.
        RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.NearestNeighbor);
        RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        SnapsToDevicePixels = true;
        // Ticks every 50 ms at render priority, but stays stopped until Running is set to true.
        _timer = new DispatcherTimer(TimeSpan.FromMilliseconds(50), DispatcherPriority.Render, (_, _) => Tick(), Dispatcher);
        _timer.Stop();

        // All overlays ignore hit testing, so they never take the mouse from stick targets. The
        // z-indices stack the notice over the tip, over the you tag, over the more pill.
        _tip = new Border { Height = 24, Padding = new Thickness(4, 0, 9, 0), CornerRadius = new CornerRadius(12), Visibility = Visibility.Collapsed, IsHitTestVisible = false };
        _tip.SetResourceReference(Border.BackgroundProperty, "TooltipBrush");
        Panel.SetZIndex(_tip, 900);
        Children.Add(_tip);

        var tipText = new TextBlock { FontSize = 9.5, FontWeight = FontWeights.ExtraBold, VerticalAlignment = VerticalAlignment.Center };
        tipText.SetResourceReference(TextBlock.ForegroundProperty, "TooltipText");
        _youTag = new Border { Height = 16, Padding = new Thickness(6, 0, 6, 0), CornerRadius = new CornerRadius(8), Child = tipText, Visibility = Visibility.Collapsed, IsHitTestVisible = false };
        _youTag.SetResourceReference(Border.BackgroundProperty, "AccentBrush");
        Panel.SetZIndex(_youTag, 800);
        Children.Add(_youTag);

        _moreText = new TextBlock { FontSize = 11, FontWeight = FontWeights.Bold, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center };
        var moreInner = new StackPanel { Orientation = Orientation.Horizontal };
        moreInner.Children.Add(Ember(new Thickness(0, 0, 6, 0)));
        moreInner.Children.Add(_moreText);
        _more = new Border { Height = 22, Padding = new Thickness(10, 0, 10, 0), CornerRadius = new CornerRadius(11), Background = new SolidColorBrush(Color.FromArgb(0xC7, 0x11, 0x11, 0x14)), Child = moreInner, Visibility = Visibility.Collapsed, IsHitTestVisible = false };
        Panel.SetZIndex(_more, 700);
        Children.Add(_more);

        _empty = new StackPanel { Width = width - 48, Visibility = Visibility.Collapsed, IsHitTestVisible = false };
        SetLeft(_empty, 24); SetTop(_empty, 28 - _cutTop);
        Children.Add(_empty);

        _noticeText = new TextBlock { FontSize = 11.5, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center };
        _noticeText.SetResourceReference(TextBlock.ForegroundProperty, "TooltipText");
        _notice = new Border { Height = 26, Padding = new Thickness(11, 0, 11, 0), CornerRadius = new CornerRadius(13), Child = _noticeText, Visibility = Visibility.Collapsed, IsHitTestVisible = false };
        _notice.SetResourceReference(Border.BackgroundProperty, "NoticeBrush");
        Panel.SetZIndex(_notice, 950);
        Children.Add(_notice);
    }

    /// <summary>
    /// A 6-unit dot in the hot ember colour. It is shown before the more text and is public for
    /// other views.
    /// </summary>
    public static FrameworkElement Ember(Thickness margin) => new Border
    {
        Width = 6, Height = 6, CornerRadius = new CornerRadius(3),
        Margin = margin, VerticalAlignment = VerticalAlignment.Center,
        Background = new SolidColorBrush(Color.FromRgb(0xFF, 0x8A, 0x3D)),
    };

    private static long Now => Environment.TickCount64;

    /// <summary>
    /// Write-only switch that touches the timer only when the requested state differs from the
    /// current one.
    /// </summary>
    public bool Running { set { if (value != _timer.IsEnabled) { if (value) _timer.Start(); else _timer.Stop(); } } }

    public void SetDark(bool dark)
    {
        // Skips the redraw when the theme is unchanged. Sprites, the desk and stub shading all
        // read _dark at render time.
        if (dark == _dark) return;
        _dark = dark;
        InvalidateVisual();
    }

    /// <summary>
    /// Only the rendering switches here; hit targets, the tag and the overlays are left as they
    /// were.
    /// </summary>
    public void ShowArt(bool stick)
    {
        _art = true;
        _artStick = stick;
        InvalidateVisual();
    }

    /// <summary>
    /// Rebuilds both text blocks on every call; Show decides whether the panel is visible.
    /// </summary>
    public void SetEmptyText(string title, string subtitle)
    {
        _empty.Children.Clear();
        var titleBlock = new TextBlock { Text = title, FontSize = 13.5, FontWeight = FontWeights.Bold, TextAlignment = TextAlignment.Center };
        titleBlock.SetResourceReference(TextBlock.ForegroundProperty, "TooltipText");
        var subtitleBlock = new TextBlock { Text = subtitle, FontSize = 12, Margin = new Thickness(0, 4, 0, 0), TextAlignment = TextAlignment.Center };
        subtitleBlock.SetResourceReference(TextBlock.ForegroundProperty, "SubtleTextBrush");
        _empty.Children.Add(titleBlock);
        _empty.Children.Add(subtitleBlock);
    }

    public void SetState(bool offline, bool loading, string? notice)
    {
        // The freeze time is captured only on the change from online to offline. Repeated offline
        // calls keep the first time, and going online clears it.
        if (offline && !_offline) _frozen = Now;
        else if (!offline) _frozen = -1;
        _offline = offline;
        _loading = loading;
        _noticeText.Text = notice ?? string.Empty;
        _notice.Visibility = notice is null ? Visibility.Collapsed : Visibility.Visible;
        if (notice is not null)
        {
            // An unbounded measure gives the natural width used for centring. For example, width
            // 300 and a 120-wide pill gives left 90.
            _notice.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            SetLeft(_notice, Math.Round((Width - _notice.DesiredSize.Width) / 2));
            SetTop(_notice, 10 - _cutTop);
        }
        InvalidateVisual();
    }

    public void Show(Core.Share.IncenseScene.Arrangement scene, Func<Core.Share.IncenseScene.PlacedStick, StickLabel> describe, string? you, string? more, bool empty, bool animate)
    {
        // One timestamp for the whole call, so every change in this update shares the same start
        // time.
        var now = Now;
        _art = false;
        // A non-animated update drops every pending animation, so the new scene appears at rest.
        if (animate)
        {
            // Compares against the previous scene by id; ToDictionary throws if two sticks share
            // an id. Ids new to Sticks start the lit animation, while ids already lit keep their
            // original time. A stub whose id was a stick before is queued as going out, using its
            // prior placement.
            var before = _scene.Sticks.ToDictionary(s => s.Stick.Id);
            foreach (var stick in scene.Sticks.Where(s => !before.ContainsKey(s.Stick.Id))) _litAt[stick.Stick.Id] = now;
            foreach (var stub in scene.Stubs)
                if (before.TryGetValue(stub.Stick.Id, out var prior)) _going.Add((prior, now));
        }
        else { _litAt.Clear(); _going.Clear(); _stubFlash.Clear(); }

        _scene = scene;
        _describe = describe;

        ((TextBlock)_youTag.Child).Text = you;
        // A null string hides the pill. Otherwise the pill is centred on x = 160 at design row
        // 150.
        _moreText.Text = more ?? string.Empty;
        _more.Visibility = more is null ? Visibility.Collapsed : Visibility.Visible;
        if (more is not null)
        {
            _more.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            SetLeft(_more, Math.Round(160 - _more.DesiredSize.Width / 2));
            SetTop(_more, 150 - _cutTop);
        }
        _empty.Visibility = empty ? Visibility.Visible : Visibility.Collapsed;

        // Still stages get no hit targets, so they have no tips, keyboard focus or picks.
        if (!_still) SyncHits();
        InvalidateVisual();
    }

    /// <summary>
    /// Full stick height: 2 ash + 2 ember + body + 22 red + 2 base, which is body + 28, the same
    /// sum DrawStick uses.
    /// </summary>
    private static double TotalHeight(Core.Share.IncenseScene.PlacedStick stick) => 4 + stick.BodyDip + 24;

    /// <summary>
    /// Removes borders whose stick left the scene and creates borders for new sticks. It then
    /// repositions every border, because placement and depth can change between scenes.
    /// </summary>
    private void SyncHits()
    {
        var live = _scene.Sticks.Select(s => s.Stick.Id).ToHashSet();
        // ToList copies the stale keys first, so the dictionary can be changed inside the loop.
        foreach (var id in _hits.Keys.Where(id => !live.Contains(id)).ToList()) { Children.Remove(_hits[id]); _hits.Remove(id); }
        foreach (var stick in _scene.Sticks)
        {
            if (!_hits.TryGetValue(stick.Stick.Id, out var el))
            {
                el = new Border { Width = 14, Background = Brushes.Transparent, Focusable = true, Cursor = Cursors.Arrow };
                el.SetResourceReference(FocusVisualStyleProperty, "FocusRect");
                // Id and Uid are captured per border, so the handlers stay tied to this stick
                // across later updates.
                var id = stick.Stick.Id;
                el.MouseEnter += (_, _) => ShowTip(id);
                el.MouseLeave += (_, _) => HideTip();
                el.GotKeyboardFocus += (_, _) => ShowTip(id);
                el.LostKeyboardFocus += (_, _) => HideTip();
                var uid = stick.Stick.Uid;
                el.MouseLeftButtonUp += (_, e) => { StickPicked?.Invoke(uid); e.Handled = true; };
                el.KeyDown += (_, e) => { if (e.Key is Key.Enter or Key.Space) { StickPicked?.Invoke(uid); e.Handled = true; } };
                _hits[id] = el;
                Children.Add(el);
            }
            // The target covers the stick plus 4 units above it and spans 14 units from X-6. For
            // example, X 100 covers 94–108 around the 2-wide stick at 100–102.
            var top = stick.Y - TotalHeight(stick) - _cutTop;
            el.Height = TotalHeight(stick) + 4;
            SetLeft(el, stick.X - 6);
            SetTop(el, top - 4);
            // Depth matches the paint order, so where targets overlap, the front stick takes the
            // click.
            Panel.SetZIndex(el, stick.Z);
            // Screen readers get the same label text the tooltip is built from.
            if (_describe is not null) AutomationProperties.SetName(el, _describe(stick).Aria);
        }
        PlaceYou();
    }

    /// <summary>
    /// Places the tag 8 units right of your stick and 6 above its top. It stays hidden for 300 ms
    /// after the stick lights, and Tick calls this again later to reveal it.
    /// </summary>
    private void PlaceYou()
    {
        if (_still || _scene.Mine is not { } mine) { _youTag.Visibility = Visibility.Collapsed; return; }
        SetLeft(_youTag, mine.X + 8);
        SetTop(_youTag, mine.Y - TotalHeight(mine) - _cutTop - 6);
        var burst = _litAt.TryGetValue(mine.Stick.Id, out var at) && Now - at < 300;
        _youTag.Visibility = burst ? Visibility.Collapsed : Visibility.Visible;
    }

    private void ShowTip(long id)
    {
        // Looks the stick up in the current scene, so a tip for a stick that has since left is
        // skipped.
        var stick = _scene.Sticks.FirstOrDefault(s => s.Stick.Id == id);
        if (stick is null || _describe is null) return;
        var label = _describe(stick);
        var tipText = new TextBlock { Text = label.Tip, FontSize = 11.5, FontWeight = FontWeights.SemiBold, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(6, 0, 0, 0) };
        tipText.SetResourceReference(TextBlock.ForegroundProperty, "NoticeText");
        var panel = new StackPanel { Orientation = Orientation.Horizontal };
        panel.Children.Add(new Views.AvatarView { Avatar = label.Avatar, NameText = label.Name, Seed = label.Seed, Size = 16, VerticalAlignment = VerticalAlignment.Center });
        panel.Children.Add(tipText);
        _tip.Child = panel;
        _tip.Visibility = Visibility.Visible;
        _tip.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var foot = stick.Y;
        // Centred on the stick and kept 4 inside both edges; a tip too wide for both sits 4 from the left.
        SetLeft(_tip, Math.Max(4, Math.Min(stick.X + 1 - _tip.DesiredSize.Width / 2, Width - _tip.DesiredSize.Width - 4)));
        // The tip's 24-unit height plus a 10-unit gap sit above the stick top, but never above row
        // 4. For example, Y 120 and body 40 give 120 − 68 − 6 − 34 = 12.
        SetTop(_tip, Math.Max(4, foot - TotalHeight(stick) - _cutTop - 10 - 24));
    }

    private void HideTip() => _tip.Visibility = Visibility.Collapsed;

    // -- animation ----------------------------------------------------

    private void Tick()
    {
        // Pending animations force a redraw on every tick; otherwise only a smoke or cloud frame
        // change does.
        var now = Now;
        if (_litAt.Count > 0 || _going.Count > 0 || _stubFlash.Count > 0)
        {
            // Lit entries expire at 1000 ms, after the lift (0–240), spark (240–600) and smoke
            // return (600) are over.
            foreach (var id in _litAt.Where(p => now - p.Value >= 1000).Select(p => p.Key).ToList()) _litAt.Remove(id);
            // Going-out entries last 1200 ms with motion and 200 ms without. With motion, an
            // expired stick hands over to a stub flash. Iterating backwards keeps indices valid
            // while removing.
            for (var i = _going.Count - 1; i >= 0; i--)
                if (now - _going[i].Since >= (Motion.Enabled ? 1200 : 200))
                { if (Motion.Enabled) _stubFlash[_going[i].Stick.Stick.Id] = now; _going.RemoveAt(i); }
            foreach (var id in _stubFlash.Where(p => now - p.Value >= 600).Select(p => p.Key).ToList()) _stubFlash.Remove(id);
            // Lets the you tag appear once its 300 ms window has passed.
            PlaceYou();
            InvalidateVisual();
        }
        else if (Motion.Enabled && _frozen < 0)
        {
            // The smoke frame advances every 300 ms. In a crowd, the 400 ms cloud counter is
            // shifted into the key as well, so cloud frame changes also move it.
            var key = _scene.Crowd ? (now / 300) ^ ((now / 400) << 20) : now / 300;
            if (key != _lastKey) { _lastKey = key; InvalidateVisual(); }
        }
    }

    // -- render -------------------------------------------------------

    protected override void OnRender(DrawingContext dc)
    {
        base.OnRender(dc);
        // While offline, every time-based frame reads the frozen instant.
        var ms = _frozen >= 0 ? _frozen : Now;
        // Everything below is drawn in design coordinates; the translate is popped on each return
        // path.
        dc.PushTransform(new TranslateTransform(0, -_cutTop));
        DrawDesk(dc);

        if (_art)
        {
            Draw(dc, Sprite.Censer, 22, 146);
            if (_artStick) DrawStick(dc, 118, 166, 60, new StickLook(false, false, false, true, 0, ms), ms);
            dc.Pop();
            return;
        }

        // While loading, the props draw at 35% and rendering stops there, with no glow, stubs,
        // sticks or clouds.
        var opacity = _loading ? 0.35 : 1;
        if (opacity < 1) dc.PushOpacity(opacity);
        Draw(dc, Sprite.Mug, 16, 152);
        Draw(dc, Sprite.Notes, 260, 148);
        Draw(dc, Sprite.Censer, 64, 108);
        // Pops the opacity first, then the translate.
        if (opacity < 1) { dc.Pop(); dc.Pop(); return; }

        // A flat ellipse behind the sticks, centred at (160, 121), faded by the scene's glow
        // value.
        if (_scene.Glow > 0)
        {
            var glow = new RadialGradientBrush(Color.FromArgb(0x80, 0xFF, 0x8C, 0x3C), Color.FromArgb(0, 0xFF, 0x8C, 0x3C));
            glow.Freeze();
            dc.PushOpacity(_scene.Glow);
            dc.DrawEllipse(glow, null, new Point(160, 121), 78, 9);
            dc.Pop();
        }

        // Stubs of sticks still going out stay hidden while the stick itself is drawn.
        var hiddenStubs = _going.Select(g => g.Stick.Stick.Id).ToHashSet();
        // Items paint in ascending Z. OrderBy is stable, so at equal Z, stubs come first, then
        // sticks, then going-out sticks.
        var items = new List<(int Z, Action Draw)>();
        foreach (var stub in _scene.Stubs.Where(s => !hiddenStubs.Contains(s.Stick.Id)))
            items.Add((stub.Z, () => DrawStub(dc, stub, ms)));
        foreach (var stick in _scene.Sticks)
            items.Add((stick.Z, () => DrawPlaced(dc, stick, ms, null)));
        foreach (var (stick, since) in _going)
            items.Add((stick.Z, () => DrawPlaced(dc, stick, ms, Now - since)));
        foreach (var (_, draw) in items.OrderBy(i => i.Z)) draw();

        if (_scene.Crowd)
        {
            // Each entry is cloud x, y and phase. The phases are 400 apart and frames are 400 ms
            // long, so neighbouring clouds run one frame apart.
            var clouds = new[] { (104, 6, 0), (132, 0, 400), (160, 10, 800), (188, 2, 1200) };
            foreach (var (x, y, phase) in clouds)
            {
                // Still mode shows frame 0, motion cycles four frames, and reduced motion shows
                // frame 0 at 70% opacity.
                if (_still) Draw(dc, Sprite.Cloud(0), x, y);
                else if (Motion.Enabled) Draw(dc, Sprite.Cloud((int)((ms + phase) / 400 % 4)), x, y);
                else { dc.PushOpacity(0.7); Draw(dc, Sprite.Cloud(0), x, y); dc.Pop(); }
            }
        }
        dc.Pop();
    }

    private void DrawPlaced(DrawingContext dc, Core.Share.IncenseScene.PlacedStick stick, long ms, long? going)
    {
        // In a crowd, each stick's own smoke is turned off and the clouds stand in for it.
        var look = new StickLook(stick.Back, stick.Ending, _scene.Crowd, false, stick.PhaseMs, ms);
        if (!Motion.Enabled)
        {
            // Without motion, a new stick fades in over 200 ms instead of lifting; for example,
            // 100 ms after appearing its opacity is 0.5.
            var opacity = _litAt.TryGetValue(stick.Stick.Id, out var giftAt) ? Math.Min(1, (Now - giftAt) / 200.0) : 1;
            dc.PushOpacity(opacity);
            DrawStick(dc, stick.X, stick.Y, stick.BodyDip, look, ms, going: going);
            dc.Pop();
            return;
        }

        var lift = 0;
        long? age = null;
        // The lift starts 8 units up and drops 2 units every 60 ms: age 0–59 gives -8, 60–119
        // gives -6, 180–239 gives -2, and from 240 it is 0.
        if (_litAt.TryGetValue(stick.Stick.Id, out var at)) { age = Now - at; if (age is < 240) lift = -8 + 2 * (int)(age.Value / 60); }
        DrawStick(dc, stick.X, stick.Y + lift, stick.BodyDip, look, ms, age, going);
    }

    private void DrawStick(DrawingContext dc, double x, double foot, int body, StickLook look, long ms, long? litAge = null, long? going = null)
    {
        var top = foot - (4 + body + 24);
        // Smoke is drawn unless NoSmoke is set, for the first 600 ms after lighting, or once a
        // burn-out reaches 1200 ms. A null litAge passes the check.
        if (!look.NoSmoke && litAge is not < 600 && going is null or < 1200)
        {
            // Reduced motion on a live stage gives 70% smoke, an ending stick gives 60%, and
            // otherwise smoke is fully opaque.
            var smokeOpacity = !_still && !Motion.Enabled ? 0.7 : look.Ending ? 0.6 : 1;
            // Four frames at 300 ms each, offset per stick by PhaseMs so neighbouring plumes do
            // not move in step.
            var smokeFrame = Motion.Enabled && _frozen < 0 && !_still ? (int)((ms + look.PhaseMs) / 300 % 4) : 0;
            dc.PushOpacity(smokeOpacity);
            Draw(dc, Sprite.Smoke(smokeFrame), x - 6, top - 48);
            dc.Pop();
        }

        var y = top;
        // Ash stays during the first 750 ms of a burn-out with motion, and is gone at once without
        // motion.
        if (going is not { } t || Motion.Enabled && t < 750)
        {
            // From 300 ms the ash drops: 300–449 gives 2, 450–599 gives 4, and 600 or more gives 6
            // units.
            var trough = going is { } g and >= 300 ? 2 * Math.Min(3, (int)((g - 300) / 150) + 1) : 0;
            Fill(dc, Paint(184, 178, 168, look.Back), x, y + trough, 2, 2);
        }
        y += 2;
        var (ember, glow) = EmberColors(look, ms, going);
        // The glow is a 6×6 square centred on the 2×2 ember.
        if (glow.A > 0) Fill(dc, glow, x - 2, y - 2, 6, 6);
        Fill(dc, ember, x, y, 2, 2);
        y += 2;
        // The body alternates 6-unit light bands and 2-unit dark bands. For example, body 15 gives
        // 6 light, 2 dark, 6 light and 1 dark.
        for (var i = 0; i < body;)
        {
            var run = Math.Min(6, body - i);
            Fill(dc, Paint(123, 82, 54, look.Back), x, y + i, 2, run);
            i += run;
            if (i < body)
            {
                var dark = Math.Min(2, body - i);
                Fill(dc, Paint(103, 67, 48, look.Back), x, y + i, 2, dark);
                i += dark;
            }
        }
        y += body;
        Fill(dc, Paint(216, 69, 47, look.Back), x, y, 2, 22);
        Fill(dc, Paint(166, 46, 34, look.Back), x, y + 22, 2, 2);

        // The spark plays between 240 and 600 ms: 240–359 gives frame 0, 360–479 frame 1, and
        // 480–599 frame 2.
        if (litAge is { } a and >= 240 and < 600 && Motion.Enabled)
            Draw(dc, Sprite.Spark((int)Math.Min(2, (a - 240) / 120)), x - 6, top - 6);
    }

    private (Color Ember, Color Glow) EmberColors(StickLook look, long ms, long? going)
    {
        var hot = Color.FromRgb(0xFF, 0x8A, 0x3D);
        // With motion, a going-out ember stays hot for 300 ms, then dims until 600 ms. After that,
        // or without motion, it is dark with no glow.
        if (going is { } g && Motion.Enabled && g < 600)
        {
            if (g < 300) return (hot, Color.FromArgb(0x61, 0xFF, 0x8A, 0x3D));
            return (Color.FromRgb(0xAC, 0x62, 0x33), Color.FromArgb(0x30, 0xFF, 0x8A, 0x3D));
        }
        if (going is not null) return (Color.FromRgb(0x5A, 0x3A, 0x2A), Colors.Transparent);
        if (look.Ending) return (Tone(Color.FromRgb(0xE0, 0x7A, 0x3A)), Color.FromArgb(0x33, 0xFF, 0x8A, 0x3D));
        // The brighter pulse appears on odd 600 ms slots, giving a 1200 ms flicker. It holds
        // steady when motion is off, the clock is frozen or the stage is still.
        if (!Motion.Enabled || _frozen >= 0 || _still || (ms + look.PhaseMs) / 600 % 2 != 1)
            return (Tone(hot), Color.FromArgb(0x61, 0xFF, 0x8A, 0x3D));
        return (Tone(Color.FromRgb(0xFF, 0xB2, 0x5C)), Color.FromArgb(0x33, 0xFF, 0x8A, 0x3D));
    }

    private void DrawStub(DrawingContext dc, Core.Share.IncenseScene.PlacedStub stub, long ms)
    {
        // The top 2 units hold the ash, and the stub then extends down in 2-unit steps toward
        // stub.Y.
        var x = stub.X; var bottom = stub.Y - stub.HeightDip;
        // The ash flashes orange during the first 300 ms of the flash entry.
        var flashing = _stubFlash.TryGetValue(stub.Stick.Id, out var flashedAt) && Now - flashedAt < 300;
        var ash = flashing ? Color.FromRgb(0xFF, 0x8A, 0x3D) : Stub(43, 33, 28);
        Fill(dc, ash, x, bottom, 2, 2);
        for (var y = 2; y < stub.HeightDip; y += 2)
        {
            // The step colour blends from (0x8f,0x3a,0x2e) toward (0xb2,0x45,0x34). For a 6-unit
            // stub, y 2 gives f 0 and y 4 gives f 0.5.
            var f = stub.HeightDip <= 2 ? 0 : (double)(y - 2) / (stub.HeightDip - 2);
            Fill(dc, Stub((byte)(0x8f + f * 0x23), (byte)(0x3a + f * 0x0b), (byte)(0x2e + f * 0x06)), x, bottom + y, 2, 2);
        }
    }

    // Stubs are shaded down on a dark surface; back sticks always are.
    private Color Stub(byte r, byte g, byte b) => _dark ? Shade(r, g, b, 0.82) : Color.FromRgb(r, g, b);
    /// <summary>
    /// A back stick is dimmed to 82% before Tone, so 216 becomes 177.
    /// </summary>
    private Color Paint(byte r, byte g, byte b, bool back) => Tone(back ? Shade(r, g, b, 0.82) : Color.FromRgb(r, g, b));

    /// <summary>
    /// The byte cast truncates, so 0.82 × 123 = 100.86 becomes 100.
    /// </summary>
    private static Color Shade(byte r, byte g, byte b, double k) => Color.FromRgb((byte)(r * k), (byte)(g * k), (byte)(b * k));

    // Offline, colours are washed halfway to gray.
    private Color Tone(Color color)
    {
        if (!_offline) return color;
        // For example, hot ember (255,138,61) gives gray 164 and the result (209,151,112).
        var gray = (byte)(color.R * 0.30 + color.G * 0.59 + color.B * 0.11);
        return Color.FromRgb((byte)((color.R + gray) / 2), (byte)((color.G + gray) / 2), (byte)((color.B + gray) / 2));
    }

    private static void Fill(DrawingContext dc, Color color, double x, double y, double w, double h)
    {
        // Each rectangle gets its own frozen brush.
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        dc.DrawRectangle(brush, null, new Rect(x, y, w, h));
    }

    private void DrawDesk(DrawingContext dc)
    {
        var image = Sprite.Desk(_dark);
        // In design coordinates the desk sits 44 units above the design bottom, so after the
        // translate it meets the canvas bottom. The 64-wide tiles repeat until the width is
        // covered.
        var top = (Height + _cutTop) - 44;
        for (var x = 0d; x < Width; x += 64)
            dc.DrawImage(image, new Rect(x, top, 64, 44));
    }

    /// <summary>
    /// Every sprite is drawn at twice its sheet size.
    /// </summary>
    private void Draw(DrawingContext dc, Sprite.Cell cell, double x, double y) =>
        dc.DrawImage(Sprite.Image(cell, _dark), new Rect(x, y, cell.W * 2, cell.H * 2));

    private readonly record struct StickLook(bool Back, bool Ending, bool NoSmoke, bool Art, int PhaseMs, long Ms);

    /// <summary>
    /// Cells are in sheet pixels. The day and dark sheets share one layout, so a single Cell
    /// addresses both.
    /// </summary>
    private static class Sprite
    {
        public readonly record struct Cell(int X, int Y, int W, int H);

        public static readonly Cell Censer = new(0, 0, 96, 40);
        public static readonly Cell Mug = new(32, 40, 14, 16);
        public static readonly Cell Notes = new(48, 40, 24, 18);
        /// <summary>
        /// Animated strips sit side by side on sheet row 64, with the frame number choosing the
        /// column.
        /// </summary>
        public static Cell Smoke(int frame) => new(frame * 8, 64, 8, 24);
        public static Cell Cloud(int frame) => new(32 + frame * 14, 64, 14, 40);
        public static Cell Spark(int frame) => new(88 + frame * 7, 64, 7, 7);

        private static readonly BitmapSource Day = Load("pets.png");
        private static readonly BitmapSource Night = Load("pets-dark.png");
        private static readonly BitmapSource DeskDay = Load("desk.png");
        private static readonly BitmapSource DeskNight = Load("desk-dark.png");
        /// <summary>
        /// Caches one frozen crop per cell and theme, so repeated frames reuse the same crop.
        /// </summary>
        private static readonly Dictionary<(Cell, bool), ImageSource> Cache = new();

        public static ImageSource Desk(bool dark) => dark ? DeskNight : DeskDay;

        public static ImageSource Image(Cell cell, bool dark)
        {
            if (!Cache.TryGetValue((cell, dark), out var image))
            {
                var crop = new CroppedBitmap(dark ? Night : Day, new Int32Rect(cell.X, cell.Y, cell.W, cell.H));
                crop.Freeze();
                Cache[(cell, dark)] = image = crop;
            }
            return image;
        }

        private static BitmapSource Load(string name)
        {
            var image = new BitmapImage();
            image.BeginInit();
            // Loads the image from the application's embedded resources and decodes it at once, so
            // the image can be frozen.
            image.UriSource = new Uri($"pack://application:,,,/Assets/Incense/{name}");
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            return image;
        }
    }
}
