/*
 * Drives the music view while the island is in strip mode. StripPlayNow works out playing, paused
 * or stopped. UpdateStripMusic reacts to changes in that state, loads lyrics once per song through
 * EnsureLyrics, switches the lyrics view, and runs a 100 ms timer that pushes the current line to
 * the top bar through PushLyric. UpdateNotchProgress sizes the progress fill as position over
 * duration.
 */
using System.Windows;
using System.Windows.Threading;
using MeldeRio.Windows.App.Media;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

// The strip's music: playing state, synced lyrics on the top bar and the notch progress.
sealed partial class IslandWindow
{
    public bool StripLyricsEnabled
    {
        get => _stripLyrics;
        // The setter refreshes the bar at once.
        set { _stripLyrics = value; UpdateBar(); }
    }
    StripPlay StripPlayNow()
    {
        if (!Strip || _music is not { } music || _mode == IslandMode.Hidden) return StripPlay.Stopped;
        if (music.IsPlaying) return StripPlay.Playing;
        // A pause that has lingered too long counts as stopped.
        return music.PausedAt is { } paused && DateTimeOffset.UtcNow - paused > IslandPresenter.PausedLinger
            ? StripPlay.Stopped : StripPlay.Paused;
    }
    bool StripDim => _view is { } view && !IsCompact(view);
    void UpdateStripMusic(TopBarWindow bar)
    {
        StripPlay play = StripPlayNow();
        if (play != _stripPlay)
        {
            _stripPlay = play;
            // Effects start only on a state change, and only when they animate and are not already
            // running.
            if (_fx != null && _fx.Animates && !_fxRunning) StartMusicFx();
        }
        bool wanted = _stripLyrics && play != StripPlay.Stopped && _music != null;
        if (wanted) EnsureLyrics(_music!);
        bool on = wanted && _lyrics is { Count: > 0 };
        if (on != _stripLyricsOn)
        {
            _stripLyricsOn = on;
            // Render is queued on the dispatcher rather than called inline.
            Dispatcher.BeginInvoke(new Action(Render));
        }
        PushLyric(bar);
        UpdateNotchProgress();
        bool ticking = on && play == StripPlay.Playing;
        // The tick timer is created on first need, then enabled only while lyrics are on and the
        // music is playing.
        if (ticking && _stripLyricsTick == null)
            _stripLyricsTick = new DispatcherTimer(TimeSpan.FromMilliseconds(100), DispatcherPriority.Normal,
                (_, _) => { if (_bar is { } shown) PushLyric(shown); }, Dispatcher);
        if (_stripLyricsTick is { } tick && tick.IsEnabled != ticking) tick.IsEnabled = ticking;
    }
    void PushLyric(TopBarWindow bar)
    {
        if (!_stripLyricsOn || _music is not { } music || _lyrics is not { Count: > 0 } lyrics)
        {
            bar.SetLyrics(false, StripLyric.Nothing, false);
            return;
        }
        TimeSpan at = music.CurrentPosition(DateTimeOffset.UtcNow);
        // The bar's position runs ahead by Lead, while the line lookup uses the unshifted time.
        bar.SetPosition(at + StripLyrics.Lead);
        bar.SetLyrics(true, StripLyrics.At(lyrics, at, music.Duration), !music.IsPlaying);
    }
    // One lookup per song: title, artist and length make the key.
    void EnsureLyrics(NowPlaying music)
    {
        // A 215.7 s track gives the key "Title|Artist|215". An unchanged key returns early, and a
        // new one clears the shown lyrics before loading.
        string key = $"{music.Title}|{music.Artist}|{(int)music.Duration.TotalSeconds}";
        if (key == _lyricsKey) return;
        _lyricsKey = key;
        ShowLyrics(null);
        LoadLyrics(key, music);
    }
    void FitNotchMusic()
    {
        Equalizer.Visibility = Visible(!Strip);
        MiniProgress.Visibility = Visible(Strip);
        MiniPaused.Visibility = Visible(Strip && _music is { IsPlaying: false });
        MiniPaused.Text = Strings.TopBar_Paused;
        // In strip mode, a 14 px right margin is added only while playing.
        MusicAgent.Margin = new Thickness(PillTop, 0, Strip && _music is { IsPlaying: true } ? 14 : 0, 0);
        MiniArtist.Visibility = Visible(!Strip || !_stripLyricsOn);
        UpdateNotchProgress();
    }
    void UpdateNotchProgress()
    {
        // Written as !(x > 0), so a zero, negative or NaN duration also skips the update.
        if (!Strip || _music is not { } music || !(music.Duration.TotalSeconds > 0)) return;
        double done = Math.Clamp(
            music.CurrentPosition(DateTimeOffset.UtcNow).TotalSeconds / music.Duration.TotalSeconds, 0, 1);
        // 90 s into a 180 s song on a 120 px bar gives a 60 px fill.
        MiniProgressFill.Width = Math.Max(0, MiniProgress.ActualWidth * done);
    }
}
