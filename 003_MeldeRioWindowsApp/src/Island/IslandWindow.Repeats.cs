/*
 * Helpers for the island window. They probe video files, track upload percent, handle the
 * free-text "other" answer to an agent question, and send a capture to LAN PCs and other
 * recipients, mapping each to an outcome. They also upload a file for a share link, time out
 * comment loads and pending comments, and manage a single pending comment undo. Progress updates
 * share _sendPercent and redraw through FillUpload. The comment helpers share _viewing,
 * _commentsAsk, _commentsLoad, _pending and _undo, and redraw through FillComments.
 */
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Garden;
using MeldeRio.Windows.App.Island.Dock;
using MeldeRio.Windows.App.Kiosk;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Services;
using MeldeRio.Windows.App.Styles;
using MeldeRio.Windows.App.Toast;
using MeldeRio.Windows.App.Ui.Runtime;
using MeldeRio.Windows.App.Platform.Win32;
using MeldeRio.Windows.App.Platform.Clipboard;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using LaunchItem = MeldeRio.Windows.App.Services.LaunchItem;
using CBorderSide = System.Windows.Controls.Border;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Growl;
using MeldeRio.Windows.App.Dock;
using MeldeRio.Windows.App.Widgets;
using MeldeRio.Windows.App.Shortcuts;
using MeldeRio.Windows.App.Theme;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.App.Screenshot;
using MeldeRio.Windows.Core.Usage;
using MeldeRio.Windows.App.Bookmarks;
using MeldeRio.Windows.App.Updates;
using MeldeRio.Windows.Core.Island;
using Microsoft.Win32;
using FolderDialog = System.Windows.Forms.FolderBrowserDialog;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Reminder;
using MeldeRio.Windows.Core.Share;
using MeldeRio.Windows.Core.Sticker;
using System.Windows.Threading;
using MeldeRio.Windows.Core.Launch;
using System.Runtime.InteropServices;
using Rectangle = System.Windows.Shapes.Rectangle;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using QRCoder;
using Clipboard = MeldeRio.Windows.App.Clipboard.Clipboard;
using FileDialog = Microsoft.Win32.OpenFileDialog;
using Image = System.Windows.Controls.Image;
namespace MeldeRio.Windows.App.Island;
internal sealed partial class IslandWindow : Window, Notes.INoteHost, IDropHost, IReceivedHost
{
	private static VideoInfo ProbeVideo(string path)
	{
		// The stream is disposed as soon as Probe returns, so the probe must finish reading inside
		// this call.
		using (FileStream stream = File.OpenRead(path))
		{
			return VideoFile.Probe(stream);
		}
	}

	private void ReportUpload(double part)
	{
		// Truncates a 0..1 fraction to a whole percent, e.g. 0.437 gives 43.
		_sendPercent = (int)(part * 100.0);
		FillUpload();
	}

	private void OnOtherTextChanged(AgentQuestion question, TextBlock hint, TextBox other, List<ToggleButton> options)
	{
		hint.Visibility = Visible(other.Text.Length == 0);
		// In single-select questions, typing other text clears every option toggle, so the typed
		// answer replaces any chosen option.
		if (!question.MultiSelect && other.Text.Length > 0)
		{
			options.ForEach(delegate(ToggleButton option)
			{
				option.IsChecked = false;
			});
		}
		RefreshSend();
	}

	private void OnOtherKeyDown(TextBox other, KeyEventArgs e)
	{
		if (e.Key == Key.Return && QuestionSendButton.IsEnabled)
		{
			// Marking the key handled keeps the TextBox from processing Enter again after the
			// answer is submitted.
			e.Handled = true;
			OnAllow(other, e);
		}
	}

	private static bool IsChosenPc(IReadOnlyList<CaptureRecipient> to, LanPeer peer)
	{
		// Only PC recipients match; a non-PC recipient with the same Id does not count.
		return to.Any((CaptureRecipient r) => r.Pc && r.Id == peer.Id);
	}

	private void ReportPart(double[] parts, bool ring, int part, double value)
	{
		parts[part] = value;
		// Overall percent is the truncated average of every slot, e.g. parts [1.0, 0.5] gives 75.
		// Only a ring upload whose percent changed redraws.
		int percent = (int)(parts.Average() * 100.0);
		if (ring && percent != _sendPercent)
		{
			_sendPercent = percent;
			FillUpload();
		}
	}

	private Task<LanSendResult> SendToPcAsync(LanFileService lan, LanPeer peer, string path, double[] parts, bool ring, int index)
	{
		// The callback captures index, so each transfer writes only its own slot in parts.
		return lan.SendAsync(peer, new string[1] { path }, new Progress<double>(delegate(double value)
		{
			ReportPart(parts, ring, index, value);
		}), CancellationToken.None);
	}

	private static (CaptureRecipient Recipient, CaptureOutcome Outcome) OutcomeFor(CaptureRecipient recipient, List<LanPeer> pcs, LanSendResult[] results, SentFile? sent)
	{
		if (!recipient.Pc)
		{
			return (Recipient: recipient, Outcome: (sent != null) ? CaptureOutcome.Delivered : CaptureOutcome.Failed);
		}
		// A PC result is found by the peer's position in pcs, so results must be in the same order
		// as pcs.
		int index = pcs.FindIndex((LanPeer p) => p.Id == recipient.Id);
		// A peer missing from pcs, or a short results array, counts as Failed rather than
		// throwing.
		if (index < 0 || index >= results.Length)
		{
			return (Recipient: recipient, Outcome: CaptureOutcome.Failed);
		}
		CaptureOutcome outcome = results[index] switch
		{
			LanSendResult.Sent => CaptureOutcome.Delivered,
			LanSendResult.Declined => CaptureOutcome.Declined,
			_ => CaptureOutcome.Failed
		};
		return (Recipient: recipient, Outcome: outcome);
	}

	private async Task SendCaptureAsync(string path)
	{
		try
		{
			await SendFileAsync(path);
		}
		finally
		{
			// The capture folder is deleted whether the send succeeds or throws.
			DeleteCaptureFolder(path);
		}
	}

	private async Task<(CloudLink? Link, string? FailureDetail)> UploadForLinkAsync(ShareClient share, string file, IProgress<double> progress)
	{
		// Exactly one file is passed, so [0] is its only result; the per-index callback does
		// nothing.
		UploadResult uploadResult = (await ImageUploads.RunAsync(new string[1] { file }, (byte[] bytes, string type) => share.UploadAsync(bytes, type, CancellationToken.None, progress), delegate(int _)
		{
		}))[0];
		Uri? url = uploadResult.Url;
		// A null Url means the upload failed, and the failure detail comes from UploadRow.
		if (url == null)
		{
			return (Link: null, FailureDetail: new UploadRow(uploadResult).Detail);
		}
		ActivityCompleted?.Invoke(GoodNewsCatalog.ShareLinkCopied);
		return (Link: fyf(url), FailureDetail: null);
	}

	private async Task ExpireCommentsLoadAsync(int token, string uid)
	{
		await Task.Delay(CommentsWait);
		// The token check makes timers from earlier requests do nothing. A load is marked Failed
		// only if it is still Idle after the wait and the same uid is still viewed.
		if (token == _commentsAsk && _commentsLoad == CommentsLoad.Idle && _viewing == uid)
		{
			_commentsLoad = CommentsLoad.Failed;
			FillComments();
		}
	}

	private async Task ExpirePendingCommentAsync(string owner, PendingComment pending)
	{
		await Task.Delay(CommentSendWait);
		// The lookup is by nonce because positions in _pending can shift; if the comment has left
		// the list, nothing changes.
		int num = _pending.FindIndex((PendingComment p) => p.Nonce == pending.Nonce);
		if (num >= 0 && _viewing == owner)
		{
			// The with-expression builds a copy with Failed set, which replaces the entry in the
			// list.
			_pending[num] = _pending[num] with
			{
				Failed = true
			};
			FillComments();
		}
	}

	private void OnUndoTimerTick(DispatcherTimer timer)
	{
		// Ticks from a timer that no longer belongs to the current undo are ignored.
		if (_undo?.Timer == timer)
		{
			CommitUndo();
		}
	}

	private void OfferUndo(StoryComment comment, string owner, DispatcherTimer timer)
	{
		// Any earlier undo is committed first, so at most one undo is pending at a time.
		CommitUndo();
		_undo = new Undoable(comment, owner, timer);
		timer.Start();
		FillComments();
		CommentUndoButton.Focus();
		CommentUndo.BeginAnimation(UIElement.OpacityProperty, Motion.FromTo(0.0, 1.0, 200.0, null, 0.0));
	}
}
