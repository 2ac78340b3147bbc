using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Media;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    /// <summary>The client for the lyrics lookup, with its own user agent.</summary>
    private static HttpClient LyricsHttp()
    {
        // Ten seconds bounds a lookup; a timeout lands in LoadLyrics' catch like any other
        // failure.
        var http = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        http.DefaultRequestHeaders.UserAgent.ParseAdd(LyricsSource.UserAgent);
        return http;
    }

    /// <summary>Lyrics for what Windows says is playing, looked up once per song while the island is expanded.</summary>
    private void FillLyrics(IslandMode mode)
    {
        // Lyrics show only while music plays and no session is listed.
        var show = _music is not null && _snapshot.Sessions.Count == 0;
        LyricsSection.Visibility = Visible(show);
        if (!show || mode != IslandMode.Expanded) { _lyricsTick?.Stop(); return; }   // not asked for them while nobody is looking

        var music = _music!;
        // NUL separators keep titles and artists that contain each other from making equal keys;
        // the duration is cut to whole seconds.
        var key = $"{music.Title}\u0000{music.Artist}\u0000{(int)music.Duration.TotalSeconds}";
        if (key != _lyricsKey)
        {
            _lyricsKey = key;
            // Null means searching, so the old song's lines go before the lookup starts.
            ShowLyrics(null);
            LoadLyrics(key, music);
        }

        if (_lyricsTick is null)
        {
            _lyricsTick = Timer(TimeSpan.FromMilliseconds(100), UpdateLyrics);
            // Setting -2 forces the next update to place the line again, without a glide.
            LyricsViewport.SizeChanged += (_, _) => { _lyricIndex = -2; UpdateLyrics(); };   // the current line is centred on the viewport's height
        }
        LyricsStatus.Text = _lyrics is null ? Strings.Island_LyricsSearching : _lyrics.Count == 0 ? Strings.Island_LyricsNotFound : string.Empty;
        // The tick runs only while there are lines to follow.
        _lyricsTick.IsEnabled = _lyrics is { Count: > 0 };
        UpdateLyrics();
    }

    /// <summary>
    /// Async void: every exception from the lookup is caught here.
    /// </summary>
    private async void LoadLyrics(string key, NowPlaying music)
    {
        IReadOnlyList<LyricLine> found;
        try
        {
            found = await LyricsLookup.FindAsync(music.Title, music.Artist, music.Duration);
        }
        catch (Exception)
        {
            found = [];                                    // a failed lookup shows as none found for now
            // The retry clears the key only if the same song is still current, so it never resets
            // a newer song's lyrics.
            _ = Task.Delay(LyricsRetry).ContinueWith(_ =>  // ...and is asked again after this delay
            {
                if (key == _lyricsKey) { _lyricsKey = null; Render(); }  // the next Render asks once more
            }, TaskScheduler.FromCurrentSynchronizationContext());
        }
        if (key != _lyricsKey) return;                     // the song moved while we asked
        ShowLyrics(found);
        Render();
    }

    /// <summary>Every line is its own box of one row's height, so the list can slide by exactly one of them.</summary>
    private void ShowLyrics(IReadOnlyList<LyricLine>? lines)
    {
        _lyrics = lines;
        // -2 differs from every index IndexAt returns, so the first update always paints.
        _lyricIndex = -2;                                  // nothing painted yet, and that is not a position
        LyricsList.Children.Clear();
        foreach (var line in lines ?? [])
        {
            var text = new TextBlock { Text = line.Text, FontSize = 15, FontWeight = FontWeights.SemiBold, TextTrimming = TextTrimming.CharacterEllipsis, VerticalAlignment = VerticalAlignment.Center };
            text.SetResourceReference(TextBlock.ForegroundProperty, "MeldeRio.Muted");
            LyricsList.Children.Add(new Border
            {
                Height = LyricRow, Padding = new Thickness(PillTop, 0, PillTop, 0),
                Opacity = 0.28,                                       // the value a non-current line settles on below; starts parked
                Child = text, RenderTransformOrigin = new Point(0, 0.5), RenderTransform = new ScaleTransform(),
            });
        }
    }

    private void UpdateLyrics()
    {
        if (_lyrics is not { Count: > 0 } lines || _music is not { } music) return;
        var index = LyricsSource.IndexAt(lines, music.CurrentPosition(DateTimeOffset.UtcNow));
        if (index == _lyricIndex) return;
        // A glide from an unknown place would sweep through the list.
        var jump = _lyricIndex == -2;                      // first pass after opening: place, never glide
        _lyricIndex = index;
        MarkLyric(index, jump);
    }

    private void MarkLyric(int index, bool jump)
    {
        for (var i = 0; i < LyricsList.Children.Count; i++)
        {
            var box = (Border)LyricsList.Children[i];
            var text = (TextBlock)box.Child;
            var current = i == index;
            text.FontSize = current ? 16.5 : 15;
            text.FontWeight = current ? FontWeights.ExtraBold : FontWeights.SemiBold;
            // Example: with line 4 current, lines 3 and 5 get 0.5, the rest 0.28.
            var opacity = current ? 1.0 : Math.Abs(i - index) == 1 ? 0.5 : 0.28;
            var grow = current ? 1.02 : 1.0;
            var scale = (ScaleTransform)box.RenderTransform;
            // Boxes already at their target are skipped so a running animation is not restarted.
            if (Math.Abs(box.Opacity - opacity) < 0.001 && Math.Abs(scale.ScaleX - grow) < 0.001) continue;
            if (jump)
            {
                // The animations are removed first, or they would hold the old values over the
                // ones set next.
                box.BeginAnimation(OpacityProperty, null);
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, null);
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, null);
                box.Opacity = opacity;
                scale.ScaleX = scale.ScaleY = grow;
            }
            else
            {
                box.BeginAnimation(OpacityProperty, Motion.To(opacity, 500));
                scale.BeginAnimation(ScaleTransform.ScaleXProperty, Motion.To(grow, 500, Motion.EaseOut));
                scale.BeginAnimation(ScaleTransform.ScaleYProperty, Motion.To(grow, 500, Motion.EaseOut));
            }
        }
        // the row goes to the centre, not the top
        var target = LyricsViewport.ActualHeight / 2 - 15 - Math.Max(index, 0) * LyricRow;
        if (jump)
        {
            LyricsShift.BeginAnimation(TranslateTransform.YProperty, null);
            LyricsShift.Y = target;
            return;
        }
        LyricsShift.BeginAnimation(TranslateTransform.YProperty, Motion.To(target, 600, Motion.EaseOut));
    }
}
