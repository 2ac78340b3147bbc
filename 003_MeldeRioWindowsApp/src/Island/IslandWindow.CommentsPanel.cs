/*
 * Runs the comments side of the photo viewer. FillComments rebuilds every visible part of the
 * panel, the button, the composer and the undo bar from the current state, and each handler calls
 * it again after changing that state. Rows come from the shown comments plus local pending sends.
 * SyncCommentRows merges them into _commentRows by key, so the list keeps its scroll position, and
 * rows from other people either raise a "new" counter or are scrolled to and animated in. A
 * deletion is held in _undo behind a timer and only reaches Photos when CommitUndo runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Share;
using Color = System.Windows.Media.Color;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;
using TranslateTransform = System.Windows.Media.TranslateTransform;


namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
	/// <summary>
	/// Order matters here. The reconnect check runs first so a fresh request can start.
	/// ShowCommentsPanel runs before _commentsShown is read, because it is what sets that flag.
	/// </summary>
	void FillComments()
	{
		var friends = _friends;
		var mine = ViewingMine;
		var viewing = _viewing != null && PhotoViewerFoot.Visibility == Visibility.Visible;
		var showRow = viewing && PhotoViewerLoading.Visibility != Visibility.Visible;
		// Connected after the picture was: ask once more, or that picture stays "no comments" all night.
		if (_commentsAfterConnect && friends?.Connected == true)
		{
			_commentsAfterConnect = false;
			AskComments();
		}
		// On the user's own picture the load state follows the connection. Connected gives Ready.
		// Disconnected keeps Loading if it was already loading, and otherwise gives Failed.
		if (mine) _commentsLoad = friends?.Connected == true ? CommentsLoad.Ready : _commentsLoad == CommentsLoad.Loading ? CommentsLoad.Loading : CommentsLoad.Failed;
		var load = _commentsLoad;
		PhotoCommentsButton.Visibility = Visible(showRow);
		PhotoViewerFoot.MinHeight = mine && viewing ? 28 : 0;
		PhotoViewerLockLine.HorizontalAlignment = mine && viewing ? HorizontalAlignment.Right : HorizontalAlignment.Center;
		// The row is hidden while the picture itself is still loading. Closing the panel also
		// resets the new-comment count.
		if (!showRow)
		{
			ShowCommentsPanel(false);
			return;
		}
		var comments = ShownComments();
		var count = comments.Count;
		// When Ready, a count of 1 gives the singular text and a count of 0 gives separate texts
		// for the user's own and others' pictures. A count of 5 is formatted into the plural text.
		// Any state other than Ready shows only the plain label.
		var title = load == CommentsLoad.Ready ? (count == 1 ? Strings.Comments_One : count == 0 ? mine ? Strings.Comments_None : Strings.Comments_Zero : Strings.Format(Strings.Comments_Many, count)) : Strings.Comments_Label;
		PhotoCommentsLabel.Text = title;
		FillCommentsButton(comments, load == CommentsLoad.Ready, mine);
		AutomationProperties.SetName(PhotoCommentsButton, Strings.Format(_commentsOpen ? Strings.Comments_Hide : Strings.Comments_Show, title));
		ShowCommentsPanel(_commentsOpen);
		if (!_commentsShown) return;
		var first = OwnerFirstName();
		AutomationProperties.SetName(PhotoCommentsPanel, mine ? Strings.Comments_ColumnMine : Strings.Format(Strings.Comments_Column, first));
		CommentsLoading.Visibility = Visible(load == CommentsLoad.Loading);
		Pulse(CommentsLoading, load == CommentsLoad.Loading);
		CommentsLoadingText.Text = Strings.Comments_Loading;
		// Pending sends count against "empty", so a comment that is still sending is never covered
		// by the no-comments message.
		var empty = load == CommentsLoad.Ready && count == 0 && _pending.Count == 0;
		CommentsMessage.Visibility = Visible(load == CommentsLoad.Failed || empty);
		CommentsMessageTitle.Text = load == CommentsLoad.Failed ? Strings.Comments_LoadFailed : Strings.Comments_None;
		CommentsMessageBody.Text = load == CommentsLoad.Failed ? _viewingVideo ? Strings.Comments_LoadFailedVideo : Strings.Comments_LoadFailedPhoto : mine ? Strings.Comments_EmptyMine : Strings.Format(_viewingVideo ? Strings.Comments_EmptyVideo : Strings.Comments_EmptyPhoto, first);
		CommentsRetry.Visibility = Visible(load == CommentsLoad.Failed);
		CommentsRetry.Content = Strings.Opened_Retry;
		// The list shows even when only pending drafts exist.
		var list = load == CommentsLoad.Ready && (count > 0 || _pending.Count > 0);
		CommentsList.Visibility = Visible(list);
		AutomationProperties.SetName(CommentsList, Strings.Format(Strings.Comments_ListLabel, count));
		// Reconciled, not rebuilt: the lists must not flicker and must keep where they were read — whatever a fresh comment from someone else does to them.
		SyncCommentRows(list ? BuildRows(comments) : []);
		CommentUndo.Visibility = Visible(_undo != null);
		CommentUndoText.Text = Strings.Comments_Deleted;
		CommentUndoButton.Content = Strings.Comments_Undo;
		CommentsNewText.Text = Strings.Format(Strings.Opened_New, _commentsNew);
		AutomationProperties.SetName(CommentsNew, CommentsNewText.Text);
		// The new-comments badge gives way to the undo bar while an undo is open.
		CommentsNew.Visibility = Visible(_commentsNew > 0 && _undo == null);
		// FillComposer reads _composerOn, so it must be set before that call.
		_composerOn = load == CommentsLoad.Ready;
		FillComposer();
	}

	/// <summary>
	/// There are three button states: open uses the pressed brush, closed with comments uses hover,
	/// and anything else uses soft.
	/// </summary>
	void FillCommentsButton(IReadOnlyList<StoryComment> comments, bool loaded, bool mine)
	{
		var has = loaded && !_commentsOpen && comments.Count > 0;
		var brush = _commentsOpen ? BrushKey(nameof(CommentBrush.BluePressed)) : has ? BrushKey(nameof(CommentBrush.BlueHover)) : BrushKey(nameof(CommentBrush.BlueSoft));
		PhotoCommentsButton.SetResourceReference(BackgroundProperty, brush);
		PhotoCommentsButton.SetResourceReference(ForegroundProperty, has ? BrushKey(nameof(CommentBrush.BlueText)) : loaded && mine && comments.Count == 0 && !_commentsOpen ? BrushKey(nameof(CommentBrush.BlueTextOnSoft)) : BrushKey(nameof(CommentBrush.BlueSoftText)));
		PhotoCommentsButton.BorderBrush = has ? new SolidColorBrush(Color.FromArgb(36, 0, 0, 0)) : (System.Windows.Media.Brush)FindResource(BrushKey(nameof(CommentBrush.BluePressed)));
		PhotoCommentsLabel.FontWeight = loaded && mine && comments.Count == 0 ? FontWeights.SemiBold : FontWeights.Bold;
		var me = _friends?.MyUid;
		// This picks up to two other people, newest first, with one avatar per person. For
		// example, comments A, B, me, A reverse to A, me, B, A. Dropping me gives A, B, A, and
		// making them distinct gives A, B.
		var tail = has ? comments.Reverse().Where(c => c.Uid != me).DistinctBy(c => c.Uid).Take(2).ToList() : [];
		PhotoCommentsStack.Children.Clear();
		PhotoCommentsStack.Visibility = Visible(tail.Count > 0);
		// The left padding is narrower when avatars lead the button.
		PhotoCommentsButton.Padding = new Thickness(tail.Count > 0 ? 5 : 12, 0, ZoneGap, 0);
		foreach (var comment in tail)
		{
			var row = ToRow(comment);
			// Each later avatar overlaps the previous one by 6. ZIndex values of 2 and then 1 keep
			// the newest avatar on top.
			var border = new Border { CornerRadius = new CornerRadius(7.6), BorderThickness = new Thickness(2), Margin = new Thickness(PhotoCommentsStack.Children.Count == 0 ? 0 : -6, 0, 0, 0) };
			Panel.SetZIndex(border, 2 - PhotoCommentsStack.Children.Count);
			border.SetResourceReference(Border.BorderBrushProperty, brush);
			border.SetResourceReference(Border.BackgroundProperty, brush);
			border.Child = new AvatarView { Avatar = row.Avatar, NameText = row.Initial, Seed = row.Uid, Size = 20 };
			PhotoCommentsStack.Children.Add(border);
		}
	}

	/// The box in the foot is how most people will comment, so it goes in the list too; once the limit is spent it
	/// becomes the note that says so, because a box that swallows what is typed and sends it nowhere is a lie.
	void FillComposer()
	{
		var mine = ViewingMine;
		var first = OwnerFirstName();
		// The limit counts only if it was reached on today's UTC date, so it lifts at UTC
		// midnight.
		var limited = _composerOn && _commentLimitDay is { } day && day == DateOnly.FromDateTime(DateTime.UtcNow);
		CommentLimit.Visibility = Visible(limited);
		CommentComposer.Visibility = Visible(_composerOn && !limited);
		CommentLimitTitle.Text = Strings.Comments_Limit;
		CommentLimitBody.Text = Strings.Comments_LimitBody;
		var text = CommentInput.Text;
		// At CommentMax characters, both the border and the counter turn amber.
		var full = text.Length >= CommentMax;
		CommentHint.Text = Strings.Comments_Placeholder;
		CommentHint.Visibility = Visible(text.Length == 0);
		var focused = CommentInput.IsKeyboardFocused;
		CommentBox.BorderThickness = new Thickness(focused || full ? 1.5 : 1);
		if (full) CommentBox.SetResourceReference(Border.BorderBrushProperty, BrushKey(nameof(CommentBrush.Amber)));
		else if (focused) CommentBox.BorderBrush = ComposerFocus;
		else CommentBox.SetResourceReference(Border.BorderBrushProperty, BrushKey(nameof(CommentBrush.BlueBorderSoft)));
		// Whitespace-only text keeps Send disabled, matching the trim in SendComment.
		var has = text.Trim().Length > 0;
		CommentSend.IsEnabled = has;
		CommentSend.Opacity = has ? 1 : 0.3;
		CommentSend.ToolTip = Strings.Comments_SendTip;
		AutomationProperties.SetName(CommentSend, Strings.Comments_Send);
		var notice = mine ? Strings.Comments_NoticeMine : Strings.Format(Strings.Comments_Notice, first);
		// The inline notice shows only on someone else's picture before the first comment.
		// Whenever the inline notice is blank, its text moves into the input's tooltip instead.
		CommentNotice.Text = mine || Photos?.CommentedOnce == true ? string.Empty : notice;
		CommentInput.ToolTip = CommentNotice.Text.Length == 0 ? notice : null;
		AutomationProperties.SetName(CommentInput, mine ? Strings.Comments_InputLabelMine : Strings.Format(Strings.Comments_InputLabel, first));
		// The counter stays blank below CommentCountFrom characters.
		CommentCount.Text = text.Length >= CommentCountFrom ? Strings.Format(Strings.Comments_Count, text.Length) : string.Empty;
		CommentCount.SetResourceReference(ForegroundProperty, full ? BrushKey(nameof(CommentBrush.Amber)) : BrushKey(nameof(CommentBrush.BlueTextOnSoft)));
		CommentFootRow.Visibility = Visible(CommentNotice.Text.Length > 0 || CommentCount.Text.Length > 0);
	}

	/// <summary>
	/// Returning early when nothing changed stops every FillComments call from restarting the
	/// slide-in animation.
	/// </summary>
	void ShowCommentsPanel(bool show)
	{
		if (show == _commentsShown) return;
		_commentsShown = show;
		PhotoCommentsPanel.Visibility = Visible(show);
		if (!show)
		{
			_commentsNew = 0;
			return;
		}
		// Clearing the rows makes the next SyncCommentRows a first fill, which scrolls to the end
		// without counting anything as new.
		_commentRows.Clear();
		_commentsNew = 0;
		PhotoCommentsSlide.BeginAnimation(TranslateTransform.XProperty, Motion.Enabled ? Motion.FromTo(ZoneGap, 0, 260, Motion.ListIn) : null);
		PhotoCommentsPanel.BeginAnimation(UIElement.OpacityProperty, Motion.FromTo(0, 1, Motion.Enabled ? 260 : CommentMax, Motion.ListIn));
		// The scroll waits for Loaded priority so that the rows have been laid out first.
		Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => _commentsScroller?.ScrollToEnd());
	}

	/// <summary>
	/// Pending drafts go after the server comments. Their keys come from the nonce so they cannot
	/// clash with id-based keys, and a null Id means they can never be deleted.
	/// </summary>
	List<CommentRow> BuildRows(IReadOnlyList<StoryComment> comments)
	{
		var rows = comments.Select(ToRow).ToList();
		var me = _friends?.MyUid ?? string.Empty;
		foreach (var pending in _pending)
		{
			var draft = ToRow(new StoryComment(0, me, null, null, pending.Text, pending.At));
			rows.Add(draft with
			{
				Key = CommentKeys.Comment + pending.Nonce, Id = null,
				When = pending.Failed ? string.Empty : Strings.Comments_Sending, Opacity = pending.Failed ? 1 : 0.6,
				FailedShown = Visible(pending.Failed), DeleteShown = Visibility.Collapsed
			});
		}
		return rows;
	}

	CommentRow ToRow(StoryComment comment)
	{
		var friends = _friends;
		// Rows for the user's own comments take the name and avatar from the friends data. Other
		// rows prefer what the comment carries and fall back to the friend list.
		var mine = comment.Uid == friends?.MyUid;
		var friend = friends?.List.FirstOrDefault(f => f.Uid == comment.Uid);
		var sender = mine ? friends?.MyName : comment.Name ?? friend?.Name;
		var avatar = mine ? friends?.MyAvatar : comment.Avatar ?? friend?.Avatar;
		var name = mine ? Strings.Comments_You : sender ?? Strings.Friends_Unnamed;
		// Anything under one minute old reads as "just now".
		var when = DateTimeOffset.UtcNow - comment.At < TimeSpan.FromMinutes(1) ? Strings.Opened_JustNow : Strings.Format(Strings.Opened_Ago, Ago(comment.At));
		var emoji = EmojiOnly(comment.Text);
		// Delete is offered on the user's own comments, and on every comment on the user's own
		// picture.
		var mayDelete = mine || ViewingMine;
		// The name makes "delete" unambiguous when several rows hold the same verb.
		var deleteLabel = mine ? Strings.Comments_DeleteMine : Strings.Format(Strings.Comments_DeleteTheirs, (sender ?? Strings.Friends_Unnamed).Split(' ')[0]);
		// Who, when, and the words: read whole, the way one row is read on its own.
		return new CommentRow(CommentKeys.Comment + comment.Id, comment.Id, comment.Uid, name, sender, avatar, when, comment.Text, emoji ? 20 : 12.5, emoji ? 26 : 17.5, 1, Visibility.Collapsed, Strings.Comments_SendFailed, Strings.Opened_Retry, Strings.Comments_Discard, Visible(mayDelete), Strings.Comments_Delete, deleteLabel, Strings.Format(Strings.Comments_Row, sender ?? name, when, comment.Text));
	}

	/// Brought to the rows as they are, only what changed: an avatar that arrived later lands on its own row without
	/// rebuilding either list, and the one somebody went to read does not move.
	void SyncCommentRows(List<CommentRow> rows)
	{
		// The merge runs in two passes: a removal pass and then an insert-or-update pass. For
		// example, old a, b, c and new a, c, d: b is removed, leaving a, c, which both match by
		// position, and d is inserted at index 2.
		var keep = rows.Select(r => r.Key).ToHashSet();
		var had = _commentRows.Select(r => r.Key).ToHashSet();
		var empty = _commentRows.Count == 0;
		// This is sampled before any edit, because inserting rows changes ScrollableHeight.
		var atEnd = AtEnd();
		// The loop runs backwards so removals do not shift the indices still to be checked.
		for (var i = _commentRows.Count - 1; i >= 0; i--) if (!keep.Contains(_commentRows[i].Key)) _commentRows.RemoveAt(i);
		for (var i = 0; i < rows.Count; i++)
		{
			if (i < _commentRows.Count && _commentRows[i].Key == rows[i].Key)
			{
				// Only a row whose record differs is replaced, which leaves the containers of
				// unchanged rows untouched.
				if (_commentRows[i] != rows[i]) _commentRows[i] = rows[i];
			}
			else _commentRows.Insert(i, rows[i]);
		}
		var arrived = rows.Where(r => !had.Contains(r.Key)).ToList();
		// A first fill, or a pass with no new keys, raises no badge. A first fill only scrolls to
		// the end.
		if (empty || arrived.Count == 0)
		{
			if (empty && rows.Count > 0) Dispatcher.BeginInvoke(DispatcherPriority.Loaded, () => _commentsScroller?.ScrollToEnd());
			return;
		}
		var me = _friends?.MyUid;
		var others = arrived.Where(r => r.Uid != me).ToList();
		// While the reader is up the thread, others' comments only raise the badge. If the user's
		// own rows arrived too, the code still scrolls to the end.
		if (others.Count > 0 && !atEnd)
		{
			_commentsNew += others.Count;
			CommentsNewText.Text = Strings.Format(Strings.Opened_New, _commentsNew);
			CommentsNew.Visibility = Visibility.Visible;
			if (others.Count == arrived.Count) return;
		}
		CommentsList.UpdateLayout();
		_commentsScroller?.ScrollToEnd();
		// Arrival animations run only when the reader was already at the end.
		foreach (var row in others.Where(_ => atEnd))
		{
			if (CommentsList.ItemContainerGenerator.ContainerFromItem(row) is not ListBoxItem item) continue;
			if (Motion.Enabled)
			{
				// The row grows from a MaxHeight of 0, using at least LyricRow in case the row has
				// not been measured yet.
				item.BeginAnimation(MaxHeightProperty, Motion.FromTo(0, Math.Max(item.ActualHeight, LyricRow), 220, Motion.ListIn));
				item.ApplyTemplate();
				(item.Template.FindName(CommentKeys.CommentBox, item) as Border)?.BeginAnimation(OpacityProperty, Motion.FromTo(1, 0, 1400, null, 220));
			}
			item.BeginAnimation(OpacityProperty, Motion.FromTo(0, 1, Motion.Enabled ? 220 : CommentMax, Motion.ListIn));
		}
	}

	/// Reading up the thread? A fresh comment must not take the reader away from where they are.
	bool AtEnd() => _commentsScroller is not { } s || s.VerticalOffset >= s.ScrollableHeight - 4;

	void OnCommentTextChanged(object sender, TextChangedEventArgs e)
	{
		// A pasted line break must not end up in a one-line caption, so the line breaks are stripped the moment they are typed.
		if (CommentInput.Text.Contains('\n') || CommentInput.Text.Contains('\r'))
		{
			// The caret is clamped because stripping the breaks shortens the text. Setting Text
			// raises this event again, but that second pass finds no breaks.
			var caret = CommentInput.CaretIndex;
			CommentInput.Text = OneLine(CommentInput.Text);
			CommentInput.CaretIndex = Math.Min(caret, CommentInput.Text.Length);
		}
		KeepDraft();
		FillComposer();
	}

	/// Kept on every keystroke, not when the homework is left: the screen can close on its own at any moment, and
	/// a closed screen takes its field — and the sentence — with it.
	void KeepDraft()
	{
		// Drafts are kept per DraftKey, and empty text removes the entry so that no blank draft
		// survives.
		if (_viewing == null) return;
		if (CommentInput.Text.Length > 0) _drafts[DraftKey] = CommentInput.Text;
		else _drafts.Remove(DraftKey);
	}

	void OnCommentFocus(object sender, KeyboardFocusChangedEventArgs e) => FillComposer();

	void OnCommentKeyDown(object sender, KeyEventArgs e)
	{
		// Every Enter is swallowed. Only a plain Enter sends, and Enter with a modifier does
		// nothing.
		if (e.Key != System.Windows.Input.Key.Enter) return;
		// Send and show a line break are different keys everywhere a person has written, and this box holds one line.
		e.Handled = true;
		if (Keyboard.Modifiers == ModifierKeys.None) SendComment();
	}

	void OnCommentSend(object sender, RoutedEventArgs e) => SendComment();

	void SendComment()
	{
		var text = OneLine(CommentInput.Text).Trim();
		// The same checks as the composer apply: non-blank text, a viewed picture, and no limit
		// reached today.
		if (text.Length == 0 || Photos == null || _viewing == null || _commentLimitDay == DateOnly.FromDateTime(DateTime.UtcNow)) return;
		// Clearing the input raises TextChanged, which removes the stored draft.
		CommentInput.Text = string.Empty;
		Send(new PendingComment(Guid.NewGuid().ToString(CommentKeys.CommentNonceFormat), text, DateTimeOffset.UtcNow, false));
		FillComments();
		_commentsScroller?.ScrollToEnd();
	}

	void Send(PendingComment pending)
	{
		// The owner is captured here so the request goes to the picture that was on screen when
		// Send was called.
		var owner = _viewing;
		_pending.Add(pending);
		if (_friends?.Connected != true)
		{
			// When offline, the pending comment just added is replaced in place by a failed copy,
			// which shows Retry and Discard.
			_pending[^1] = pending with { Failed = true };
			return;
		}
		Photos.CommentAsync(owner, pending.Text, pending.Nonce);
	}

	void OnCommentRetry(object sender, RoutedEventArgs e)
	{
		// A retry gets a fresh nonce, so its row key changes and the merge treats it as a new row.
		if (RowOf(sender) is not { Key: var key } || _pending.Find(p => CommentKeys.Comment + p.Nonce == key) is not { } pending) return;
		_pending.Remove(pending);
		Send(pending with { Nonce = Guid.NewGuid().ToString(CommentKeys.CommentNonceFormat), Failed = false });
		FillComments();
	}

	void OnCommentDiscard(object sender, RoutedEventArgs e)
	{
		if (RowOf(sender) is not { Key: var key }) return;
		// Only pending drafts match these keys, so server comments are never affected.
		_pending.RemoveAll(p => CommentKeys.Comment + p.Nonce == key);
		FillComments();
	}

	void OnCommentDelete(object sender, RoutedEventArgs e)
	{
		if (RowOf(sender) is { } row) DeleteComment(row);
	}

	void OnCommentsListKey(object sender, KeyEventArgs e)
	{
		// The Delete key acts only on a focused row whose delete button is visible.
		if (e.Key == System.Windows.Input.Key.Delete && Keyboard.FocusedElement is ListBoxItem { DataContext: CommentRow { DeleteShown: Visibility.Visible } row })
		{
			e.Handled = true;
			DeleteComment(row);
		}
	}

	void DeleteComment(CommentRow row)
	{
		// A deletion needs a server id, a viewed picture, and a comment that is still shown.
		// CommitUndo runs first so only one undo is open at a time, and any earlier deletion is
		// sent before this one.
		if (row.Id is not { } id || _viewing is not { } owner || ShownComments().FirstOrDefault(c => c.Id == id) is not { } comment) return;
		CommitUndo();
		// The timer is created here but is started only in Gone, once the row has left the screen.
		var timer = new DispatcherTimer(CommentUndoFor, DispatcherPriority.Normal, (_, _) => CommitUndo(), Dispatcher);
		var item = CommentsList.ItemContainerGenerator.ContainerFromItem(row) as ListBoxItem;
		void Gone()
		{
			_undo = new Undoable(comment, owner, timer);
			timer.Start();
			FillComments();
			if (Keyboard.FocusedElement is not ListBoxItem) CommentUndoButton.Focus();
		}
		// A row without a generated container skips the animation.
		if (item == null)
		{
			Gone();
			return;
		}
		// The fade always drives Gone. The height collapse happens only when motion is enabled.
		var fall = Motion.Enabled ? Motion.FromTo(item.ActualHeight, 0, 200) : null;
		var fade = Motion.FromTo(1, 0, 200);
		fade.Completed += (_, _) => Gone();
		if (fall != null) item.BeginAnimation(MaxHeightProperty, fall);
		item.BeginAnimation(OpacityProperty, fade);
	}

	void OnCommentUndo(object sender, RoutedEventArgs e)
	{
		// Undo stops the timer and drops _undo, so nothing is sent to Photos.
		if (_undo is not { } undo) return;
		undo.Timer.Stop();
		_undo = null;
		FillComments();
		// Focus followed the click away when the line went; what a person wants next is the comment they undid.
		CommentsList.Focus();
	}

	/// <summary>
	/// This runs from the timer, from a new deletion, or from any other caller. The id goes into
	/// _deleted before the request is made, and the list is refreshed only if the same owner is
	/// still being viewed.
	/// </summary>
	void CommitUndo()
	{
		if (_undo is not { } undo) return;
		undo.Timer.Stop();
		_undo = null;
		_deleted.Add(undo.Comment.Id);
		Photos?.UncommentAsync(undo.Owner, undo.Comment.Id);
		if (_viewing == undo.Owner) FillComments();
	}
}
