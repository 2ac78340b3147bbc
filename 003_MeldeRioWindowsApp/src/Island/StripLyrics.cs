using System;
using System.Collections.Generic;

namespace MeldeRio.Windows.App.Island;

/// <summary>What the ▶ shows: a lyric line, or a pause with dots filling up.</summary>
internal readonly record struct StripLyric(string? Text, int Dots, TimeSpan Start, TimeSpan End)
{
    /// <summary>
    /// Dots of -1 marks a lyric line; 0 to 3 is a pause gauge.
    /// </summary>
    public static readonly StripLyric Nothing = new(null, -1, TimeSpan.Zero, TimeSpan.Zero);
}

/// <summary>Playback position → what the ▶ shows. Pure and testable, so the timing lives in one place.</summary>
internal static class StripLyrics
{
    /// <summary>How early the display looks, to cover audio output latency.</summary>
    public static readonly TimeSpan Lead = TimeSpan.FromMilliseconds(120);

    /// <summary>A gap longer than this is a pause worth showing.</summary>
    public static readonly TimeSpan LongGap = TimeSpan.FromSeconds(4);

    public static readonly TimeSpan OutroDots = TimeSpan.FromSeconds(2);

    public static StripLyric At(IReadOnlyList<LyricLine> lines, TimeSpan position, TimeSpan duration)
    {
        if (lines.Count == 0)
        {
            return StripLyric.Nothing;
        }

        // Looks ahead by Lead, so a line starting at 10.00 s already shows at 9.88 s.
        TimeSpan p = position + Lead;
        int i = LyricsSource.IndexAt(lines, p);
        if (i < 0)
        {
            // Before the first line: the intro shows a gauge only if it lasts longer than LongGap.
            return Pause(p, TimeSpan.Zero, lines[0].At); // 前奏
        }

        LyricLine cur = lines[i];
        TimeSpan? next = i + 1 < lines.Count ? lines[i + 1].At : null;
        if (!string.IsNullOrWhiteSpace(cur.Text))
        {
            // The last line ends at the track duration, or LongGap after it starts when the
            // duration is unknown or earlier.
            return new StripLyric(cur.Text.Trim(), -1, cur.At, next ?? (duration > cur.At ? duration : cur.At + LongGap));
        }

        // A blank line with nothing after it is the end of the lyrics.
        if (next == null)
        {
            // 最後の歌詞のあと 2 秒だけドット（そのあとは何も映さない）
            return p - cur.At < OutroDots ? new StripLyric(null, 0, cur.At, cur.At + OutroDots) : StripLyric.Nothing;
        }

        // 間奏は短いままの方がいい——4 秒を超える間だけ ・・・ ゲージに切り替える
        if (next.Value - cur.At > LongGap)
        {
            return Pause(p, cur.At, next.Value); // ・・・のゲージ
        }

        // A short blank gap keeps the nearest earlier non-blank line on screen until the next line
        // starts.
        for (int j = i - 1; j >= 0; j--)
        {
            if (!string.IsNullOrWhiteSpace(lines[j].Text))
            {
                return new StripLyric(lines[j].Text.Trim(), -1, lines[j].At, next.Value); // 直前の歌詞を残す
            }
        }

        return StripLyric.Nothing;
    }

    /// <summary>
    /// Dots run from 0 to 3 over the gap, e.g. 5 s into a 10 s gap gives floor(2) = 2; gaps of
    /// LongGap or less show nothing.
    /// </summary>
    private static StripLyric Pause(TimeSpan at, TimeSpan start, TimeSpan end) =>
        end - start <= LongGap
            ? StripLyric.Nothing // 短い間は何も出さない
            : new StripLyric(null, Math.Clamp((int)Math.Floor((at - start).TotalSeconds / (end - start).TotalSeconds * 4d), 0, 3), start, end);

    /// <summary>2 行に分ける：半分から最も近い空白で。空白がなければ半分で切って - を付ける。</summary>
    public static (string Top, string Bottom) Halves(string text)
    {
        // Searches outward from the middle, checking left before right, so the nearer space wins
        // and a tie goes to the left; index 0 is never used.
        int half = text.Length / 2, at = -1;
        for (int d = 0; d <= half; d++)
        {
            if (half - d > 0 && text[half - d] == ' ')
            {
                at = half - d;
                break;
            }

            if (half + d < text.Length && text[half + d] == ' ')
            {
                at = half + d;
                break;
            }
        }

        // With no space both halves carry a hyphen; with a space the space is dropped and each
        // half gets one pad space on its inner side.
        return at < 0
            ? (text[..half] + "-", "-" + text[half..]) // 空白がないときだけ -
            : (text[..at].TrimEnd() + " ", " " + text[(at + 1)..].TrimStart());
    }
}
