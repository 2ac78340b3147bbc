using System.Windows;
using System.Windows.Automation;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The photo's comments, surfaced beside the popup. Stopping keeps the draft and
/// bumps the generation count <see cref="_commentsAsk"/>.
/// </summary>
internal sealed partial class IslandWindow
{
    /// <summary>
    /// Escape first leaves a non-empty draft by moving focus away, so the typed text is never lost;
    /// only a second press closes the column. Returns whether the key was used.
    /// </summary>
    private bool CommentsEscape()
    {
        if (CommentInput.IsKeyboardFocused && CommentInput.Text.Length > 0)
        {
            // Focus goes to the list when it shows, otherwise back to the button that opened it.
            if (CommentsList.Visibility == Visibility.Visible) CommentsList.Focus();
            else PhotoCommentsButton.Focus();
            return true;
        }
        if (!_commentsOpen) return false;
        CloseCommentsColumn();
        return true;
    }

    private void FillCommentLost()
    {
        // Both the notice and its copy button show only when a non-empty draft was lost.
        CommentLost.Visibility = CommentLostCopy.Visibility = Visible(_lostDraft is { Length: > 0 });
        CommentLost.Text = Strings.Comments_Lost;
        CommentLostCopy.Content = Strings.Comments_CopyIt;
    }

    private void OnCommentLostCopy(object sender, System.Windows.RoutedEventArgs e)
    {
        // Nothing to copy for a null or empty draft.
        if (_lostDraft is not { Length: > 0 } text) return;
        try
        {
            System.Windows.Clipboard.SetText(text);
            CommentLostCopy.Content = Strings.Friends_Copied;
        }
        catch (System.Runtime.InteropServices.COMException)
        {
        }
    }

    /// <summary>Stop reading this photo's comments. The draft stays where it is.</summary>
    private void StopComments()
    {
        // The draft is kept before the undo commit and before the column closes, so stopping never
        // drops text.
        KeepDraft();
        CommitUndo();
        _commentsOpen = false;
        // Bumping the count lets a comment load that is already in flight recognise it is stale.
        _commentsAsk++;
        ShowCommentsPanel(false);
    }

    /// <summary>The note count, for the share zone; empty when there are none to show.</summary>
    private static string WithComments(string line, FriendsState state)
    {
        // While disconnected the count reads as zero, so the line comes back unchanged.
        var count = state.Connected ? state.Comments.Count : 0;
        return count == 0 ? line : line + " · " + (count == 1 ? Strings.Comments_One : Strings.Format(Strings.Comments_Many, count));
    }

    private string OwnerFirstName()
    {
        // Another person's photo falls back to the unnamed label when that friend is not in the
        // list.
        var name = ViewingMine ? _friends?.MyName : (_friends?.List.FirstOrDefault(f => f.Uid == _viewing)?.Name ?? Strings.Friends_Unnamed);
        // Only the part before the first space is kept, so "Ana Maria Lee" gives "Ana".
        return name?.Split(' ')[0] ?? Strings.Friends_Unnamed;
    }

    /// <summary>
    /// One line, whatever survives sync: the Board's tap handler takes the
    /// whole text after the first space as the sentence, so a newline would lose
    /// it; NBSP is whitespace there but Unicode's WS. The agreed direction leaves
    /// nothing behind, an emoji stays as what was sent.
    /// </summary>
    internal static string OneLine(string text)
        => System.Text.RegularExpressions.Regex.Replace(text, @"[\s \u0085 ]*[\r\n\t]+[\s \u0085 ]*", " ");

    /// <summary>
    /// Eight or fewer emoji and nothing else, so a reaction can suppress its sentence.
    /// </summary>
    internal static bool EmojiOnly(string text)
    {
        // At least one emoji is needed: empty or whitespace-only text returns false.
        var count = 0;
        var it = System.Globalization.StringInfo.GetTextElementEnumerator(text.Trim());
        while (it.MoveNext())
        {
            var element = (string)it.Current;
            if (string.IsNullOrWhiteSpace(element)) continue;
            // Only the first code point of each grapheme is tested, so a flag or skin-tone
            // sequence counts once.
            var code = System.Text.Rune.GetRuneAt(element, 0).Value;
            var pictograph = code >= 0x1F000 || code is >= 0x2600 and <= 0x27BF
                             || System.Text.Rune.GetUnicodeCategory(System.Text.Rune.GetRuneAt(element, 0))
                             == System.Globalization.UnicodeCategory.OtherSymbol;
            // The ninth emoji already fails; any non-pictograph element fails at once.
            if (!pictograph || ++count > 8) return false;
        }
        return count > 0;
    }

    private static CommentRow? RowOf(object? sender)
        => (sender as FrameworkElement)?.DataContext as CommentRow;
}
