using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Media;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Diagnostics;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    internal static (double Left, string Screen) DragStop(
        IReadOnlyList<(string Name, Rect Area)> screens, double left, double width)
    {
        // The window's left edge is clamped to the span of all screens, so it can neither start
        // left of the leftmost screen nor run past the rightmost one. Example: with screens
        // spanning 0..3840 and a width of 400, a left of 3700 becomes 3440.
        left = Math.Max(screens.Min(s => s.Area.Left), Math.Min(left, screens.Max(s => s.Area.Right) - width));
        double middle = left + width / 2;
        // The screen is the one that holds the pill's middle, with each left edge included and
        // each right edge excluded. If the middle falls in a gap between screens, the name comes
        // back null.
        var screen = screens.FirstOrDefault(s => s.Area.Left <= middle && middle < s.Area.Right).Name;
        return (left, screen);
    }

    /// The pill's row, horizontally centred on the chosen monitor.
    private void PlaceTopCenter()
    {
        // At a notch the pill stays exactly centred, and the drag offset is ignored.
        Left = ClampLeft(CenteredLeft() + (_notch ? 0 : _offsetX));
        Top = RowTop;
    }

    private double CenteredLeft()
    {
        Rect area = WorkArea;
        return area.Left + (area.Width - Width) / 2;
    }

    private double ClampLeft(double left)
    {
        Rect area = WorkArea;
        return Math.Max(area.Left, Math.Min(left, area.Right - Width));
    }

    /// The monitor the island sits on; a name that matches no screen falls back to the primary one.
    public string ScreenName
    {
        get => _screenName;
        set
        {
            _screenName = value;
            // A new monitor drops the drag offset, so the pill lands centred there.
            _offsetX = 0;
            if (IsLoaded) { PlaceTopCenter(); UpdateTopBar(); }
        }
    }
    
    public event Action<string> ScreenChosen;

    private System.Windows.Forms.Screen IslandScreen =>
        System.Windows.Forms.Screen.AllScreens.FirstOrDefault(s => s.DeviceName == _screenName)
        ?? System.Windows.Forms.Screen.PrimaryScreen ?? System.Windows.Forms.Screen.AllScreens[0];

    private Rect WorkArea => Dips(IslandScreen.WorkingArea);

    private Rect Dips(System.Drawing.Rectangle pixels)
    {
        // Only the X DPI scale is used, so this assumes square pixels.
        double scale = VisualTreeHelper.GetDpi(this).DpiScaleX; // screen rects are device pixels
        return new(pixels.X / scale, pixels.Y / scale, pixels.Width / scale, pixels.Height / scale);
    }

    private void OnDisplaysChanged(object sender, EventArgs e) =>
        Dispatcher.BeginInvoke(() =>
        {
            // Placement waits for the dispatcher, so that screen and DPI data have settled before
            // the pill is moved.
            if (_grabX == null && IsLoaded) // a held drag's own move will land it
            {
                PlaceTopCenter();
                UpdateTopBar();
            }
        });

    public ICompanionLog Log
    { get => _listener.Log; init => _listener.Log = value; }

    /// The music visualizer's theme name.
    public string MusicTheme
    {
        get => _musicTheme;
        set { _musicTheme = value; UpdateMusicFx(); }
    }

    public string MusicColorSource
    {
        get => _musicColors;
        set { _musicColors = value; UpdateMusicFx(); }
    }

    /// Glide the surface graphics into the pick. The first pick adopts, instantly, and
    /// an unchanged pick is nothing.
    private void BlendTones((Color First, Color Second) to, double ms)
    {
        // This compares against the target and not the current colour, so a glide already heading
        // to the same pick carries on undisturbed.
        if (_tonesSet && to == _toneTo) return;
        bool first = !_tonesSet;
        _tonesSet = true;
        // The glide starts from whatever is on screen now, which may be partway through an earlier
        // glide, so a retarget never snaps.
        _toneFrom = _fx.Cover;
        _toneTo = to;
        _toneMs = ms;
        _toneClock.Restart();
        if (first || !Motion.Enabled) { ApplyTones(to); return; }
        // The ease runs on its own timer, not the frame loop.
        (_toneTimer ??= new DispatcherTimer(TimeSpan.FromMilliseconds(33),
            DispatcherPriority.Render, (_, _) => StepTones(), Dispatcher)).Start();
    }

    private void StepTones()
    {
        static Color Lerp(Color a, Color b, double t) => Color.FromRgb(
            (byte)Math.Round(a.R + (b.R - a.R) * t), (byte)Math.Round(a.G + (b.G - a.G) * t),
            (byte)Math.Round(a.B + (b.B - a.B) * t));
        // p runs from 0 to 1 across _toneMs and clamps at 1. The last tick therefore lands exactly
        // on the target, and then the timer stops.
        double p = Math.Min(1, _toneClock.Elapsed.TotalMilliseconds / _toneMs);
        // This is a quadratic ease-in-out. For example, p = 0.25 gives 0.125 and p = 0.75 gives
        // 0.875.
        double e = p < 0.5 ? 2 * p * p : 1 - Math.Pow(-2 * p + 2, 2) / 2; // ease-in-out
        ApplyTones((Lerp(_toneFrom.First, _toneTo.First, e), Lerp(_toneFrom.Second, _toneTo.Second, e)));
        if (p >= 1) _toneTimer.Stop();
    }

    private void ApplyTones((Color First, Color Second) tones)
    {
        _fx.Cover = tones;
        // While the frame loop runs, it draws the new tones itself.
        if (!_fxRunning) _fx.Draw(FxOuterSize(), Shell.CornerRadius, FxInnerSize(), true);
    }

    private void InitMusicFx()
    {
        MusicFxOuter.Children.Add(_fxParts.Outer);
        MusicFxTop.Children.Add(_fxParts.Top);
        MusicFxInnerHost.Child = _fxParts.Inner;
        Equalizer.Child = _fxParts.Indicator;
        _fxParts.Title = MiniTitle;
        _fxParts.Artist = MiniArtist;
        _fx = new MusicFx(_fxParts);
        _fx.PetBeat += s => _companion?.BobToBeat(s);
        EdgeFxOuter.Children.Add(_rim.Outer);
        EdgeFxTop.Children.Add(_rim.Inner);
        MusicFxOuter.Visibility = MusicFxTop.Visibility = Visibility.Collapsed;
    }

    private void UpdateMusicFx()
    {
        if (_fx == null) return;
        // The music view leads only when it is the island's own expanded view.
        bool leading = !Strip && _view == IslandView.Music && _mode != IslandMode.Hidden;
        _fx.Theme = MusicThemes.Effective(_musicTheme);
        _fx.Palette = PaletteNow();
        // The cover's own two colours, read only when the cover CHANGES object: this runs
        // on every playback notification.
        bool recolour = false;
        if (!_fxCoverSet || !ReferenceEquals(_music?.Artwork, _fxCoverSource))
        {
            _fxCoverSource = _music?.Artwork;
            // The first cover read adopts its tones without a recolour. Only later cover swaps
            // take the longer 600 ms glide.
            recolour = _fxCoverSet;
            // A cover that goes away keeps the previous tones rather than resetting them. Only the
            // very first read computes tones from a null cover.
            if (_fxCoverSource != null || !_fxCoverSet)
                _coverTones = CoverColors.From(_fxCoverSource, _fx.Palette);
            _fxCoverSet = true; // the null before any frame is not "no cover", it is "not asked"
        }
        BlendTones(MusicColors.Pick(_musicColors, IslandSkins.Effective(_skinId, Plan.IsPremium),
            _coverTones), recolour ? 600 : 400);
        _bar?.SetMusicTheme(Strip ? _fx.Theme : "none", _toneTo);
        _fxParts.Halo.OpacityMask = _petBeside ? PetSideMask : null;
        UpdateEdge();
        if (!_fx.Animates) { StopMusicFx(); MusicFxOuter.Visibility = MusicFxTop.Visibility = Visibility.Collapsed; _fx.Draw(FxOuterSize(), Shell.CornerRadius, FxInnerSize(), true); return; }
        // The backdrop stays visible after leaving the music view until its idle motion settles,
        // and then the frame loop collapses it.
        MusicFxOuter.Visibility = MusicFxTop.Visibility = leading || _fxRunning && !_fx.Settled ? Visibility.Visible : Visibility.Collapsed;
        if (((leading && _music?.IsPlaying == true) || (_edgeOn && Motion.Enabled && (_music?.IsPlaying == true || !_rim.Settled)) ||
         (Strip && _bar is { IsVisible: true } && StripPlayNow() == StripPlay.Playing)) && !_fxRunning)
        {
            // Returning into the music view with the effect already entered restarts it with no
            // delay. A fresh entry waits MusicFxEnterDelay.
            if (leading) _fx.Restart(_fxEnteredMusic ? 0 : MusicFxEnterDelay);
            StartMusicFx();
        }
        else if (!leading && !_fxRunning) _listener.Listen(false);
        _fxEnteredMusic = leading;
        if (leading && !_fxRunning) _fx.Draw(FxOuterSize(), Shell.CornerRadius, FxInnerSize(), true);
    }

    /// Draw the music backdrop at the shell's live geometry while no frame loop is running.
    private void FollowShellWithMusicFx()
    {
        if (_fx != null && !_fxRunning && MusicFxOuter.Visibility == Visibility.Visible)
            _fx.Draw(FxOuterSize(), Shell.CornerRadius, FxInnerSize(), true);
    }

    private void StartMusicFx()
    {
        Log?.Info($"fx: start {_fx.Theme} motion={Motion.Enabled}");
        _fxRunning = true;
        _fxLast = default;
        // Removing the handler before adding it keeps it attached only once, even if a start comes
        // while already running.
        CompositionTarget.Rendering -= OnMusicFxFrame;
        CompositionTarget.Rendering += OnMusicFxFrame;
    }

    private void StopMusicFx()
    {
        if (_fxRunning) { _fxRunning = false; CompositionTarget.Rendering -= OnMusicFxFrame; Log?.Info("fx: stop"); }
        _listener.Listen(false);
    }

    private void OnMusicFxFrame(object sender, EventArgs e)
    {
        TimeSpan now = e is RenderingEventArgs r ? r.RenderingTime : TimeSpan.Zero;
        // This check depends on StartMusicFx resetting _fxLast to default, so that the first frame
        // after a start is treated as fresh.
        if (now == _fxLast) return; // dispatcher passes that carry no new frame
        // The first frame after a start assumes 1/60 s. Later steps are capped at 0.05 s, so a
        // stall such as a hidden window or a busy dispatcher cannot make the animation jump.
        double dt = _fxLast == default ? 1.0 / 60 : Math.Clamp((now - _fxLast).TotalSeconds, 0, 0.05);
        _fxLast = now;
        // The music strip animates from the same frame as the music view.
        bool full = !Strip && _view == IslandView.Music && _mode != IslandMode.Hidden;
        StripPlay stripPlay = Strip && _bar is { IsVisible: true } ? StripPlayNow() : StripPlay.Idle;
        bool playing = (full || _edgeOn || stripPlay == StripPlay.Playing) && _music is { IsPlaying: true };
        bool heard = playing && Motion.Enabled; // no tap while motion is off
        _listener.Listen(heard);
        var frame = _listener.Next(dt, !heard);
        CountForLog(frame, heard);
        if (full || !_fx.Settled) // skip only once both the view and idle are at rest
        {
            _fx.Step(dt, frame, full && playing, !full);
            _fx.Draw(FxOuterSize(), Shell.CornerRadius, FxInnerSize(), false);
        }
        else if (MusicFxOuter.Visibility == Visibility.Visible)
            MusicFxOuter.Visibility = MusicFxTop.Visibility = Visibility.Collapsed;
        if (_edgeOn) StepEdge(dt, now, frame, playing);
        if (_bar != null && (Strip || !_bar.MusicSettled))
            _bar.Music(dt, frame, stripPlay, StripDim, Shell.ActualWidth);
        // Stop only once every part has settled.
        if (_fx.Settled && (!_edgeOn || _rim.Settled) && (_bar?.MusicSettled ?? true))
        {
            StopMusicFx();
            if (!full) MusicFxOuter.Visibility = MusicFxTop.Visibility = Visibility.Collapsed;
        }
    }

    private void CountForLog(MusicFrame frame, bool heard)
    {
        if (frame.Fake) _logFake++; else _logReal++;
        _logBeats += frame.Beat > 0 ? 1 : 0;
        // The count is frames and not time: at 60 fps this is about 30 s, and at lower rates it is
        // longer.
        if (++_logFrames >= 1800) // ~30 s at 60 fps
        {
            Log?.Info($"motion: source={heard} real={_logReal} fake={_logFake} beats={_logBeats} | {_listener.Diagnose()}");
            _logFrames = _logReal = _logFake = _logBeats = 0;
        }
    }

    private Size FxOuterSize() => new(
        Shell.ActualWidth > 0 ? Shell.ActualWidth : Shell.Width,
        Shell.ActualHeight > 0 ? Shell.ActualHeight : Shell.Height);

    /// ActualWidth lags the element's Width by a layout pass while its storyboards animate;
    /// MusicView.Width is what the frame will hold, so the visualizer fits the destination.
    private Size FxInnerSize() => new(MusicView.Width, MusicView.Height);

    private MusicFxPalette PaletteNow()
    {
        Color bg = (TryFindResource("BgBrush") as SolidColorBrush)?.Color ?? MusicFxPalette.Dark.Bg;
        Color fill2 = (TryFindResource("Fill2Brush") as SolidColorBrush)?.Color ?? MusicFxPalette.Dark.Fill2;
        // This is Rec. 709 relative luminance of the background brush. Above half brightness, the
        // palette counts as a light theme.
        bool lightTheme = (0.2126 * bg.R + 0.7152 * bg.G + 0.0722 * bg.B) / 255.0 > 0.5;
        return new MusicFxPalette(lightTheme, bg, fill2);
    }

    private static Brush CreatePetSideMask()
    {
        var mask = new LinearGradientBrush
        {
            MappingMode = BrushMappingMode.Absolute,
            StartPoint = new Point(0, 0),
            EndPoint = new Point(64, 0)
        };
        mask.GradientStops.Add(new GradientStop(Colors.Transparent, 0.0));
        // The mask is fully transparent over the first 16 px of its 64 px absolute span, then
        // fades in to opaque by 64 px.
        mask.GradientStops.Add(new GradientStop(Colors.Transparent, 0.25));
        mask.GradientStops.Add(new GradientStop(Colors.Black, 1.0));
        mask.Freeze();
        return mask;
    }

    internal static double CompactWidth(IslandView view, bool notch, double width) =>
        notch && IsCompact(view) && view is not (IslandView.Sent or IslandView.Music or IslandView.Countdown or IslandView.Water)
            ? NotchPillWidth
            : width;

    public bool Notch
    {
        get => _notch;
        set
        {
            if (_notch == value) return;
            _notch = value;
            PlaceShellTop();
            if (IsLoaded) PlaceTopCenter();
            UpdateTopBar();
            ApplyYield();
            EarLeft.Visibility = EarRight.Visibility = Visible(value);
            ApplyStageScale(animate: false);
            OnShellRadiusChanged(ShellRadius);
            if (IsVisible) Render();
        }
    }

    /// <summary>The island's own Dark or Light theme: its dictionary stands before the app's theme in
    /// this window's resources, and its colours go to the island's menus.</summary>
    public bool Light
    {
        set
        {
            Resources.MergedDictionaries.Clear();
            Resources.MergedDictionaries.Add(ThemeManager.Theme(dark: !value));
            ThemeManager.UsePopupColors(Resources, Resources, true);
            if (IsVisible) Render();
        }
    }

    public double Scale
    {
        get => SizeScale.ScaleX;
        set { _size = value; ApplyStageScale(animate: false); PlaceShellTop(); UpdateTopBar(); }
    }

    /// A size setting in percent: anything but 70..100 in steps of 5 reads as the 85 default.
    internal static double ScaleFor(int percent) =>
        (percent is >= 70 and <= 100 && percent % 5 == 0 ? percent : AppSettings.DefaultIslandScale) / 100.0;

    private static double PillHeight => Dims[IslandView.Rest].Height;

    internal static bool IsCompact(IslandView view) => Dims[view].Height <= PillHeight;

    /// The stage scale of a view: at a notch, compact views use the notch's own scale.
    internal static double StageScale(IslandView view, bool notch, double size) =>
        notch ? (IsCompact(view) ? NotchCompactScale : ScaleFor(AppSettings.DefaultIslandScale)) : size;

    /// At a notch, pill-sized views take the pill's height and a corner of 10 or 14
    /// visual pixels, by width.
    internal static (double Width, double Height, double Radius) ShapeDims(
        (double Width, double Height, double Radius) dims, bool notch)
    {
        if (!notch || dims.Height > PillHeight) return dims;
        // The corner is fixed in visual pixels, so it is divided by the notch scale to turn it
        // into layout units.
        int corner = dims.Width <= Dims[IslandView.Rest].Width ? 10 : 14;
        return (dims.Width, PillHeight, corner / NotchCompactScale);
    }

    internal static double ShoulderSize(double corner) =>
        corner <= 14 ? Math.Max(8, 8 + (corner - PillTop) / 2)
        : Math.Min(36, corner - 4 * Math.Max(0, 1 - (corner - 14) / PillTop));

    internal static double EarSize(double radius, double scale)
    {
        // The shoulder is sized in visual pixels and then converted back to layout units, rounded
        // to 0.1.
        double visual = ShoulderSize(radius * scale);
        return Math.Round(visual / scale, 1);
    }

    /// The tools strip folds with the spring; folding back to the pill at a notch uses the
    /// standard ease.
    private (double Milliseconds, IEasingFunction Easing) MorphTiming(double toHeight) =>
        _toolsFolding || ToolsStripOpen
            ? (620, Motion.SpringIsland)
            : _notch && toHeight <= PillHeight + 0.5 && _shellTarget.H > PillHeight + 0.5
                ? (FoldMs, Motion.Standard) : (MorphMs, Motion.SpringIsland);

    /// The shell's top edge in layout units. At a notch the shell sits at the window's top.
    internal static double ShellTop(bool notch, double scale) => notch ? 0 : PillTop / scale;

    private void PlaceShellTop() => Shell.Margin = new Thickness(0, ShellTop(_notch, _size), 0, 0);

    // ---- one scale: the old size sets as a transform, animatable ----

    private void ApplyStageScale(bool animate)
    {
        IslandView? activeView = _view;
        // The Sent view with the tools notice always shows at full scale. With no view, the rest
        // scale applies.
        double to = activeView == IslandView.Sent && ToolsNotice ? 1
            : activeView is { } view ? StageScale(view, _notch, _size) : _notch ? NotchCompactScale : _size;
        if (animate && Motion.Enabled && Math.Abs(SizeScale.ScaleX - to) > 0.001)
        {
            (double ms, IEasingFunction easing) = MorphTiming(activeView is { } shown ? Dims[shown].Height : PillHeight);
            SizeScale.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.To(to, ms, easing));
            SizeScale.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.To(to, ms, easing));
        }
        else
        {
            // A null animation releases the held animated value, so that the plain assignment
            // below takes effect.
            SizeScale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
            SizeScale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
            SizeScale.ScaleX = SizeScale.ScaleY = to;
        }
    }

    // ---- notch housing ----

    private void InitEars()
    {
        // Slide first, then scale.
        EarLeft.RenderTransform = new TransformGroup { Children = { _earLeftShift, GulpScale } };
        EarRight.RenderTransform = new TransformGroup { Children = { _earRightShift, GulpScale } };
        // The ears follow the stage scale.
        SizeScale.Changed += (_, _) => PlaceEars();
    }

    /// Each ear hangs beside its own shoulder of the pill, sized from the shell's corner.
    private void PlaceEars()
    {
        if (!_notch) return;
        double pill = Shell.ActualWidth > 0 ? Shell.ActualWidth : Shell.Width;
        double size = EarSize(ShellRadius, SizeScale.ScaleX);
        EarLeft.Width = EarRight.Width = EarLeft.Height = EarRight.Height = size;
        // Each ear's centre sits half the pill width plus half its own size out from the middle,
        // just outside a shoulder.
        _earLeftShift.X = -(pill + size) / 2;
        _earRightShift.X = (pill + size) / 2;
    }

    // ---- notes (INoteHost): the note card, and the reminder that borrows its chrome ----

    private bool NotesActive => _notes != null;

    internal NoteEditor NoteCard => _noteEditor;

    internal ReminderWindow ReminderCard => _reminderCard;

    /// A user card or an open offer card holds the slot; a reminder yields to them.
    private bool OtherCardOpen => UserCardOpen || _offerCard?.IsOpen == true;

    /// Listen to a notebook's changes, dropping the previous one's.
    public void AttachNotes(NoteBook notes)
    {
        // Unhooking the old notebook stops its changes from re-rendering this island.
        if (_notes != null) _notes.Changed -= OnNotesChanged;
        _notes = notes;
        _notesDirty = true;
        notes.Changed += OnNotesChanged;
        Render();
    }

    private void InitNotesUi()
    {
        NotesTab.Content = Strings.Island_Tab_Notes;
        _noteEditor?.Localize();
    }
    
    private void OnNotesChanged()
    {
        _notesDirty = true;
        CheckReminders();
        if (_mode == IslandMode.Expanded) Render();
    }

    /// Offer the next due reminder on its card. An open card is cancelled when another card
    /// holds the slot, closed when its note is no longer the due one, and refilled otherwise.
    private void CheckReminders()
    {
        Note next = _notes?.NextDue(DateTimeOffset.UtcNow);
        var open = _reminderCard;
        if (open != null && open.IsOpen)
        {
            // Its own close animation is running: the offer must not be re-presented into it.
            if (open.IsClosing) return;
            if (OtherCardOpen || _mode == IslandMode.Hidden)
            {
                open.Cancel();
                return;
            }
            // The card is closed when the due note changed, and refreshed in place when it is the
            // same note.
            if (next == null || next.Id != open.NoteId) open.BeginClose();
            else open.Fill(next, ReminderWhen(next));
            return;
        }
        // A new reminder is shown only on a visible, non-hidden island with the slot free.
        if (next == null || OtherCardOpen || _mode == IslandMode.Hidden || !IsVisible) return;
        ReminderCardWindow().Present(next, ReminderWhen(next));
        Glow(ReminderGlow);
    }

    /// Created on first use.
    private ReminderWindow ReminderCardWindow()
    {
        if (_reminderCard == null)
        {
            _reminderCard = new ReminderWindow(new QuietDropHost(this));
            // Opening a reminder marks it done before the note opens. OpenNote would cancel the
            // card anyway.
            _reminderCard.OpenRequested += id => { _reminderCard.Cancel(); _notes?.ReminderDone(id, DateTimeOffset.UtcNow); OpenNote(_notes?.Find(id)); };
            _reminderCard.Snoozed += id => _notes?.Snooze(id, DateTimeOffset.UtcNow);
            _reminderCard.Dismissed += id => _notes?.ReminderDone(id, DateTimeOffset.UtcNow);
        }
        return _reminderCard;
    }

    /// Open a note's body card on the shared slot (null: a new one), cancelling the
    /// transfer cards and the reminder card and holding off the collapse timer.
    internal void OpenNote(Note? note = null)
    {
        if (_notes == null) return;
        _uploads?.Cancel();
        _files?.Cancel();
        _reminderCard?.Cancel();
        _collapseTimer.Stop();
        if (_noteEditor == null)
        {
            _noteEditor = new NoteEditor(this);
            _noteEditor.Closed += OnNoteClosed;
            _noteEditor.PicturesChanged += Render;       // the attachment list redraws live
            NoteView.Content = _noteEditor;
        }
        // A new note goes into the currently browsed folder.
        _noteEditor.Open(_notes, note, note == null ? _notesFolderId : note.FolderId);
        Render();
    }

    private void OnNoteClosed(bool saved)
    {
        if (saved)
        {
            // After a save, the Notes tab stays shown under hover, so the collapse below keeps the
            // island open.
            _tab = IslandTab.Notes;
            _hovering = true;
        }
        Render();
        CollapseUnlessHeld();
    }
}
