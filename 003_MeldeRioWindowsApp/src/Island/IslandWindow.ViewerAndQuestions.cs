using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;
using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Island;
using MeldeRio.Windows.Core.Share;
using Microsoft.Win32;

namespace MeldeRio.Windows.App.Island;

// Dynamic-Island-style overlay: collapsed notch pill <-> expanded panel (NotesView).
internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost
{
    // Fires when the user stops a recording from the overlay pill (timer click / ⏹).
    public event Action? RecordingStopRequested;
    // ⏸/▶ on the notch timer.
    public event Action? RecordingPauseToggled;
    // Ends the powered-off countdown without starting the session it was counting to.
    public event Action? CountdownCancelled;
    // The user clicked the new-note button. The host decides what that means.
    public event Action? RecordRequested;

    // ---- photo + video viewer ---------------------------------------------

    // Opens a friend's (or your own) photo or video status in the overlay's own panel.
    internal async Task OpenPhotoViewerAsync(string uid)
    {
        FriendsState friends = _friends;
        IPhotoStatuses photos = Photos;

        if ((friends is null) || (photos is null))
            return;

        // Stopping first releases any earlier video file before a new view replaces it.
        StopVideo(); // the tile tap lands first; the button's own PreviewMouseDown stops too
        bool mine = (uid == friends.MyUid);
        FriendInfo friend = friends.List.FirstOrDefault((f) => (f.Uid == uid));
        bool video = (mine ? friends.MyVideo : (friend?.Video ?? false));
        string name = (mine
            ? friends.MyName
            : friend?.Name);
        // Only the first word of the name goes into the caption; a missing name falls back to the
        // unnamed label.
        string who = (name ?? Strings.Friends_Unnamed).Split(' ')[0];
        _viewing = uid;
        // Every open takes a fresh token; an await that resumes with a different token knows a
        // newer open or a close has happened since.
        int token = ++_viewToken;
        PhotoViewer.Visibility = Visibility.Visible;
        UpdateSkin();
        PhotoViewerAvatar.Avatar = (mine ? friends.MyAvatar : friend?.Avatar);
        PhotoViewerAvatar.NameText = name;
        PhotoViewerAvatar.Seed = uid;
        PhotoViewerTitle.Text = (mine
            ? (video
                ? Strings.Video_Yours
                : Strings.Photo_Yours)
            : (name ?? Strings.Friends_Unnamed));
        AutomationProperties.SetName(PhotoViewer, (mine
            ? PhotoViewerTitle.Text
            : Strings.Format((video
                ? Strings.Video_Theirs
                : Strings.Photo_Theirs), (name ?? Strings.Friends_Unnamed))));
        DateTimeOffset? stamp = (mine ? friends.MyStatusAt : friend?.StatusAt);
        // Hours left in the 24-hour lifetime, rounded up and floored at 1: posted 3.2 hours ago
        // gives ceil(20.8) = 21; posted 30 hours ago still reads 1.
        int remaining = (stamp.HasValue
            ? Math.Max(1, (int)Math.Ceiling(24 - (DateTimeOffset.UtcNow - stamp.Value).TotalHours))
            : 24);
        string when = (stamp.HasValue
            ? Ago(stamp.Value)
            : Strings.Friends_JustNow);
        PhotoViewerMeta.Text = (mine
            ? Strings.Format(Strings.Photo_MetaMine, when, remaining)
            : Strings.Format(Strings.Photo_MetaFriend, when, remaining));
        PhotoViewerCaption.Text = (mine
            ? Strings.Photo_CapMine
            : Strings.Format(Strings.Photo_CapFriend, who));
        PhotoViewerClose.ToolTip = Strings.Photo_Close;
        AutomationProperties.SetName(PhotoViewerClose, Strings.Photo_Close);
        PhotoViewerRemove.Content = Strings.Photo_Remove;
        PhotoViewerRemove.Visibility = Visibility.Collapsed;
        PhotoViewerImage.Source = null;
        // The magnifier stays hidden until a decoded photo is on screen, so the zoom has nothing
        // to open early.
        PhotoViewerZoom.Visibility = Visibility.Collapsed; // nothing under the cursor
        // Clearing the bytes makes OnPhotoZoom a no-op until this view has decoded its own photo.
        _viewerPhoto = null;
        _zoomMeta = Strings.Format((mine
            ? Strings.Photo_ZoomMetaMine
            : Strings.Photo_ZoomMetaFriend), when);
        _zoomLabel = (mine
            ? Strings.Photo_ZoomLabelMine
            : Strings.Format(Strings.Photo_ZoomLabelFriend, (name ?? Strings.Friends_Unnamed)));
        PhotoViewerGone.Visibility = Visibility.Collapsed;
        PhotoViewerFoot.Visibility = Visibility.Visible;
        PhotoViewerLoading.Visibility = Visibility.Visible;
        PhotoViewerLoading.Text = (video
            ? Strings.Video_Loading
            : Strings.Photo_Loading);
        PhotoGoneIcon.Data = (Geometry)FindResource(video
            ? "StateBusyIcon"
            : "PhotoIcon");
        _viewingAt = stamp;
        _viewingVideo = video;
        StartComments(mine);
        FillOpeners();
        SetViewerKeys(mine);

        if (video)
        {
            await OpenVideoAsync(uid, mine, photos, token);
            return;
        } // if

        byte[] bytes;

        // Your own photo never needs the network.
        try
        {
            // Your own photo is served from the cached bytes when present; otherwise it is fetched
            // like any friend's.
            bytes = mine && (_myPhoto is not null) ? _myPhoto : await photos.OpenAsync(uid);
        }
        catch (Exception ex) when
            (ex is FriendsException or ShareException or HttpRequestException)
        {
            // A failed fetch falls through to the same gone state as bytes that cannot be decoded.
            bytes = null;
        } // catch

        // Awaiting the download yields the UI thread, so the viewer may have been closed or
        // reopened for another uid meanwhile; a stale token means this result belongs to a view
        // that no longer exists.
        if ((token != _viewToken) || (PhotoViewer.Visibility != Visibility.Visible))
            return;

        PhotoViewerLoading.Visibility = Visibility.Collapsed;

        // Decodes to a bounded size, so a 12 MP phone photo does not sit in memory
        // at more than the pixels it is drawn with. The zoom window takes the full decode.
        ImageSource decoded = (bytes is null ? null : Preview(bytes, 1200));

        if (decoded is null)
        {
            ShowGone(false);
            return;
        } // if

        PhotoViewerImage.Source = decoded;
        AutomationProperties.SetName(PhotoViewerImage, PhotoViewerTitle.Text);
        PhotoViewerRemove.Visibility = Visible(mine);
        _viewerPhoto = bytes; // the window gets the full bytes, not a downscale
        PhotoViewerZoom.Visibility = Visibility.Visible;
        PhotoViewerZoom.Cursor = ZoomCursors.In;
        PhotoViewerZoom.ToolTip = Strings.Photo_ZoomTip;
        AutomationProperties.SetName(PhotoViewerZoom, Strings.Photo_ZoomOpen);
        FillOpeners();
    }

    // Both click paths land here: clicking the photo, and the magnifier that only
    // appears over it. A second one is ignored until the first closes.
    private void OnPhotoZoom(object sender, RoutedEventArgs e)
    {
        byte[] bytes = _viewerPhoto;

        // While a zoom window is open, further clicks are ignored, so at most one exists.
        if ((bytes is null) || (_zoom is not null))
            return;

        // The full-size decode is tried first; if it yields nothing, the on-screen preview is
        // reused.
        ImageSource full = PhotoFile.Decode(bytes) ?? PhotoViewerImage.Source;
        _collapseTimer.Stop(); // about to leave — do not race the animation away
        _hoverDwell.Stop();
        _zoom = new PhotoZoomWindow(this, full, PhotoViewerTitle.Text, _zoomMeta, _zoomLabel,
            Shell.ActualHeight);
        // The collapse timer was stopped before opening, so the panel only gets the chance to
        // collapse once the zoom closes.
        _zoom.Closed += (_, _) => { _zoom = null; CollapseUnlessHeld(); };
        _zoom.Show();
    }

    // The ways there is nothing to show use the same statements and differ only
    // in which are true: a status that is gone, and a video that cannot play.
    private void ShowGone(bool video, bool cantPlay = false)
    {
        PhotoViewerLoading.Visibility = Visibility.Collapsed;
        PhotoViewerVideoBox.Visibility = Visibility.Collapsed;

        // A video that cannot play keeps its meta line and footer, since the status still exists;
        // only a gone status hides them.
        if (!cantPlay)
        {
            PhotoViewerMeta.Text = (video
                ? Strings.Video_MetaGone
                : Strings.Photo_MetaGone);
            PhotoViewerFoot.Visibility = Visibility.Collapsed;
        } // if

        PhotoViewerGone.Visibility = Visibility.Visible;
        PhotoGoneTitle.Text = (cantPlay
            ? Strings.Video_CantPlayTitle
            : video
                ? Strings.Video_GoneTitle
                : Strings.Photo_GoneTitle);
        PhotoGoneBody.Text = (cantPlay
            ? Strings.Video_CantPlayBody
            : Strings.Photo_GoneBody);
        PhotoGoneClose.Content = Strings.Photo_Close;
        FillCommentLost();
        FillOpeners(); // nothing to share either
    }

    // Fetches into %TEMP% and plays from there. The file is deleted the moment
    // the viewer closes.
    private async Task OpenVideoAsync(string uid, bool mine, IPhotoStatuses photos, int token)
    {
        // A fresh GUID per open means two views never share, or delete, each other's file.
        string file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), AppIdentity.AppId + "-" + Guid.NewGuid().ToString("N") + ".mp4");
        bool saved;

        try
        {
            saved = await photos.SaveVideoAsync(uid, file);
        }
        catch (Exception ex) when (ex is FriendsException or ShareException or HttpRequestException or IOException)
        {
            saved = false;
        } // catch

        // The token check covers both a close and a reopen while the download ran; either way the
        // temp file is deleted, and the gone state is shown only when this same view is still open
        // and the save failed.
        if ((token != _viewToken) || (PhotoViewer.Visibility != Visibility.Visible) || !saved)
        {
            TryDelete(file); // closed mid-download, or nothing downloaded

            if ((token == _viewToken) && (PhotoViewer.Visibility == Visibility.Visible))
                ShowGone(true);
            return;
        } // if

        PhotoViewerLoading.Visibility = Visibility.Collapsed;
        _videoFile = file;
        PhotoViewerVideoBox.Visibility = Visibility.Visible;
        AutomationProperties.SetName(PhotoViewerVideoBox, PhotoViewerTitle.Text);
        int rotation;
        await using (FileStream source = File.OpenRead(file))
        {
            // The stream is closed before playback starts, so the player is not competing with an
            // open handle.
            rotation = (VideoFile.Probe(source)?.Rotation ?? 0);
        } // await using
        // Rotation metadata is applied as a layout transform, so a rotated 90-degree clip also
        // swaps its layout width and height.
        PhotoViewerVideo.LayoutTransform = (rotation == 0 ? Transform.Identity : new RotateTransform(rotation));
        PhotoViewerVideo.Source = new(file);
        PhotoViewerVideo.Play();
        _videoPlaying = true;
        _videoEnded = false;

        // The timer is created once and reused across views; FillVideoBar starts or stops it
        // according to the playing state.
        _videoTimer ??= new(TimeSpan.FromMilliseconds(250), DispatcherPriority.Normal,
            (_, _) => FillVideoBar(), Dispatcher);
        _videoTimer.Start();
        PhotoViewerRemove.Visibility = Visible(mine);
        FillVideoBar();
        FillOpeners();
    }

    private void StopVideo()
    {
        _videoTimer?.Stop();
        _videoPlaying = false;
        PhotoViewerVideo.Stop();
        // The media element holds the file open while playing, so the source is cleared before the
        // file is deleted.
        PhotoViewerVideo.Source = null; // releases the file before it is deleted
        PhotoViewerVideo.Close();
        PhotoViewerVideoBox.Visibility = Visibility.Collapsed;

        if (_videoFile is not null)
        {
            // The field is cleared before deleting, so a second StopVideo call never tries the
            // same path again.
            string file = _videoFile;
            _videoFile = null;
            TryDelete(file);
        } // if
    }

    // One reading for the big button, the corner one and Space: paused -> playing
    // -> at the end plays again from the start.
    private void ToggleVideo()
    {
        if (_videoPlaying)
        {
            PhotoViewerVideo.Pause();
            _videoPlaying = false;
        }
        else
        {
            if (_videoEnded)
            {
                // After the end, play restarts at zero instead of resuming at the final frame.
                PhotoViewerVideo.Position = TimeSpan.Zero;
                _videoEnded = false;
            } // if
            PhotoViewerVideo.Play();
            _videoPlaying = true;
        } // if

        FillVideoBar();
    }

    private void PauseVideo()
    {
        if (_videoPlaying)
            ToggleVideo();
    }

    private void OnVideoClick(object sender, MouseButtonEventArgs e)
    {
        ToggleVideo();
    }

    private void OnVideoBarClick(object sender, MouseButtonEventArgs e)
    {
        // The bar is part of the player's own surface — a click on it must not
        // also pause at whatever point it was clicked.
        e.Handled = true;
    }

    // The corner button is the only one that can take focus, so Space reaches
    // playback through it.
    private void OnVideoPlayButton(object sender, RoutedEventArgs e)
    {
        ToggleVideo();
    }

    private void OnVideoMute(object sender, RoutedEventArgs e)
    {
        PhotoViewerVideo.IsMuted = !PhotoViewerVideo.IsMuted;
        FillVideoBar();
    }

    private void OnVideoOpened(object sender, RoutedEventArgs e)
    {
        FillVideoBar();
    }

    private void OnVideoEnded(object sender, RoutedEventArgs e)
    {
        _videoPlaying = false;
        _videoEnded = true;
        FillVideoBar();
    }

    private void OnVideoFailed(object sender, ExceptionRoutedEventArgs e)
    {
        _videoTimer?.Stop();
        ShowGone(true, cantPlay: true);
    }

    // The scrubber width is the track width scaled by the position.
    private void FillVideoBar()
    {
        TimeSpan length = (PhotoViewerVideo.NaturalDuration.HasTimeSpan
            ? PhotoViewerVideo.NaturalDuration.TimeSpan
            : TimeSpan.Zero);
        // Once ended, the position is pinned to the length so the bar reads full, e.g. 0:12 of
        // 0:12.
        TimeSpan position = (_videoEnded ? length : PhotoViewerVideo.Position);
        PhotoVideoBig.Visibility = Visible(!_videoPlaying);
        SetIcon(PhotoVideoBigIcon, _videoEnded ? IslandPlayer.ReplayIcon : IslandPlayer.PlayIcon, _videoEnded);
        // Play -> Pause -> Replay: the same reading as the big button.
        SetIcon(PhotoVideoPlayIcon, (_videoPlaying ? IslandPlayer.PauseIcon : (_videoEnded ? IslandPlayer.ReplayIcon : IslandPlayer.PlayIcon)), (_videoEnded && !_videoPlaying));
        string play = (_videoPlaying
            ? Strings.Video_Pause
            : _videoEnded
                ? Strings.Video_Replay
                : Strings.Video_PlayLabel);
        PhotoVideoPlay.ToolTip = play;
        AutomationProperties.SetName(PhotoVideoPlay, play);
        PhotoVideoTime.Text = (Clock(position.TotalSeconds) + Strings.Video_Of + Clock(length.TotalSeconds));
        // Until the duration is known the length is zero and the fill stays empty; this also
        // avoids dividing by zero.
        PhotoVideoTrackFill.Width = (length > TimeSpan.Zero
            ? Math.Clamp(position / length, 0, 1) * Math.Max(0, PhotoVideoTrack.ActualWidth)
            : 0);
        PhotoVideoMuteIcon.Data = Geometry.Parse(PhotoViewerVideo.IsMuted ? IslandPlayer.MutedGeometry : IslandPlayer.UnmutedGeometry);
        string mute = (PhotoViewerVideo.IsMuted
            ? Strings.Video_Unmute
            : Strings.Video_Mute);
        PhotoVideoMute.ToolTip = mute;
        AutomationProperties.SetName(PhotoVideoMute, mute);

        if (_videoPlaying)
            _videoTimer?.Start();
        else
            _videoTimer?.Stop();
    }

    private static void SetIcon(System.Windows.Shapes.Path icon, string data, bool stroked)
    {
        icon.Data = Geometry.Parse(data);
        icon.Fill = (stroked ? Brushes.Transparent : Brushes.White);
        icon.Stroke = (stroked ? Brushes.White : Brushes.Transparent);
    }

    private static string Ago(DateTimeOffset since)
    {
        TimeSpan ago = (DateTimeOffset.UtcNow - since);
        // Under a minute reads "just now", under an hour whole minutes, otherwise whole hours
        // truncated: 90 minutes gives 1 hour.
        return (ago < TimeSpan.FromMinutes(1)
            ? Strings.Friends_JustNow
            : ago < TimeSpan.FromHours(1)
                ? Strings.Format(Strings.Friends_Minutes, (int)ago.TotalMinutes)
                : Strings.Format(Strings.Friends_Hours, (int)ago.TotalHours));
    }

    private void OnPhotoViewerClose(object sender, RoutedEventArgs e)
    {
        ClosePhotoViewer();
    }

    // Bumping the token makes a download still in flight drop its result rather
    // than fill a viewer nobody has open.
    private void ClosePhotoViewer()
    {
        StopComments();
        _viewing = null;
        // A download still in flight compares this token when it resumes and drops its result.
        _viewToken++;
        StopVideo();
        // The zoom window is stale the moment the underlying photo goes.
        _zoom?.CloseOnce();
        _viewerPhoto = null;
        PhotoViewer.Visibility = Visibility.Collapsed;
        UpdateSkin();
        PhotoViewerImage.Source = null;
        PhotoViewerZoom.Visibility = Visibility.Collapsed;
        _openersOpen = false;
        ShowOpenersList(false);
        SetViewerKeys(false);
    }

    private void OnPhotoViewerRemove(object sender, RoutedEventArgs e)
    {
        ClosePhotoViewer();
        _myPhoto = null;
        _myVideoFrame = null;
        // An empty status posted after closing clears your own status.
        PostStatus(string.Empty);
    }

    // ---- InteractiveAgent question panel ------------------------------------

    private void FillQuestions(IReadOnlyList<AgentQuestion>? questions)
    {
        StopTyping(); // a fresh decision starts with nothing open

        QuestionPanel.Children.Clear();
        OtherAnswerHost.Children.Clear();
        // With exactly one question, no heading is drawn and the free-text row moves to the shared
        // host below the panel.
        _singleQuestion = (questions is not null && (questions.Count == 1));
        // A null list means no questions; QuestionsAnswered then counts as answered and the panel
        // is hidden.
        _questions = (questions is null
            ? null
            : questions.Select(BuildQuestion).ToList());
        QuestionPanel.Visibility = Visible(_questions is not null);
    }

    private QuestionInput BuildQuestion(AgentQuestion question, int index)
    {
        StackPanel panel = new()
        {
            Margin = new(0, (index == 0 ? 0 : 12), 0, 0)
        };

        if (!(_singleQuestion))
        {
            TextBlock heading = new()
            {
                Text = question.Question,
                TextWrapping = TextWrapping.Wrap,
                FontWeight = FontWeights.SemiBold,
                Margin = new(0, 0, 0, 8)
            };
            heading.SetResourceReference(TextBlock.ForegroundProperty, "IslandTextBrush");
            panel.Children.Add(heading);
        } // if

        List<ToggleButton> options = [];

        foreach (AgentQuestionOption option in question.Options)
        {
            ToggleButton choice;

            if (!(question.MultiSelect))
            {
                choice = new RadioButton
                {
                    GroupName = ("AgentQuestion" + index.ToString())
                };
            }
            else
            {
                choice = new CheckBox();
            } // if

            choice.Style = (Style)FindResource("NotesOption");
            // The tag holds the plain label, which Answer reads back rather than the rendered
            // content.
            choice.Tag = option.Label;
            choice.Content = OptionContent(option);
            choice.Checked += (_, _) => OnOptionChecked(question);
            choice.Unchecked += (_, _) => RefreshSend();
            options.Add(choice);
            panel.Children.Add(choice);
        } // foreach

        TextBox otherBox = new()
        {
            Style = (Style)FindResource("NotesAnswer")
        };

        TextBox other = (otherBox);
        TextBlock otherHint = new()
        {
            Text = Strings.Island_Question_Other,
            IsHitTestVisible = false,
            Margin = new(16, 0, 14, 0),
            VerticalAlignment = VerticalAlignment.Center
        };
        otherHint.SetResourceReference(TextBlock.ForegroundProperty, "IslandDimQuietBrush");

        other.PreviewMouseLeftButtonDown += (_, _) => StartTyping();
        other.TextChanged += delegate
        {
            otherHint.Visibility = Visible(other.Text.Length == 0);

            // On a single-choice question, typing free text clears the picked option, so only one
            // answer is given.
            if (!(question.MultiSelect) && (other.Text.Length > 0))
            {
                options.ForEach((o) => o.IsChecked = false);
            } // if

            RefreshSend();
        };
        other.KeyDown += (_, e) =>
        {
            // Enter submits only when the send button is enabled, so an incomplete set of answers
            // is never sent.
            if ((e.Key == Key.Enter) && QuestionSendButton.IsEnabled)
            {
                e.Handled = true;
                OnAllow(other, e);
            } // if
        };
        Grid otherRow = new();
        otherRow.Children.Add(other);
        otherRow.Children.Add(otherHint);

        if (_singleQuestion)
        {
            OtherAnswerHost.Children.Add(otherRow);
        }
        else
        {
            panel.Children.Add(otherRow);
        } // if

        QuestionPanel.Children.Add(panel);

        return (new(question, options, other));
    }

    private static DockPanel OptionContent(AgentQuestionOption option)
    {
        DockPanel row = new();

        if (!(string.IsNullOrWhiteSpace(option.Description)))
        {
            TextBlock description = new()
            {
                Text = option.Description,
                TextWrapping = TextWrapping.Wrap,
                FontSize = ZoneGap,
                MaxWidth = 240,
                TextAlignment = TextAlignment.Right,
                Margin = new(ZoneGap, 1, 0, 0)
            };
            description.SetResourceReference(TextBlock.ForegroundProperty, "IslandDimQuietBrush");
            DockPanel.SetDock(description, Dock.Right);
            row.Children.Add(description);
        } // if

        TextBlock label = new()
        {
            Text = option.Label,
            TextWrapping = TextWrapping.Wrap,
            FontSize = 13.5
        };
        label.SetResourceReference(TextBlock.ForegroundProperty, "IslandTextBrush");
        row.Children.Add(label);

        return (row);
    }

    private void OnOptionChecked(AgentQuestion question)
    {
        QuestionInput input = _questions?.FirstOrDefault((q) => (q.Question == question));

        if ((input is not null) && !(question.MultiSelect))
        {
            // Picking an option on a single-choice question clears the free text; together with
            // the text handler above, the two exclude each other.
            input.Other.Text = string.Empty;
        } // if
        RefreshSend();
    }

    // The selected labels first, then any free text; joined by commas. A row with
    // neither answer contributes nothing, so the caller can tell the two apart.
    private static string Answer(QuestionInput input)
    {
        // Example: "A" and "B" checked plus " other " typed gives "A, B, other"; nothing chosen
        // gives an empty string.
        List<string> answers = input.Options
            .Where((o) => (o.IsChecked == true))
            .Select((o) => (string)o.Tag).ToList();

        if (!(string.IsNullOrWhiteSpace(input.Other.Text)))
        {
            answers.Add(input.Other.Text.Trim());
        } // if

        return (string.Join(", ", answers));
    }

    private bool QuestionsAnswered()
    {
        // Every question needs at least one checked option or non-blank text.
        return ((_questions is null) || _questions.All((q) => (Answer(q).Length > 0)));
    }

    private string AnswersJson()
    {
        // The agent owns how to render it. Keys are the question texts.
        JsonObject answers = new();

        // Keys are the question texts, so two questions with the same text share one key and the
        // later answer overwrites the earlier.
        foreach (QuestionInput input in _questions)
        {
            answers[input.Question.Question] = Answer(input);
        } // foreach

        return (answers.ToJsonString());
    }

    private void RefreshSend()
    {
        SetDecisionButtonsEnabled(_decisionsArmed);
    }

    // A click-through overlay cannot take keyboard focus, so the panel becomes
    // activatable while the user types, and hands focus back once typing ends.
    private void StartTyping()
    {
        // Repeat clicks in the text box do not re-activate the window.
        if (_typing)
            return;

        _typing = true;
        OverlayNative.SetActivatable(new WindowInteropHelper(this).Handle, true);
        Activate();
    }

    private void StopTyping()
    {
        if (!(_typing))
            return;

        _typing = false;
        // Focus stays available if the typing panel, _bmFocus or the viewer keys still need it.
        OverlayNative.SetActivatable(new WindowInteropHelper(this).Handle, (_typingPanel || _bmFocus || _viewerKeys));
    }

    // The new-note button only shows where the host decided one is wanted.
    public bool RecordButtonEnabled
    {
        get { return _recordButton; }
        set
        {
            if (_recordButton == value)
                return;

            _recordButton = value;

            // A collapsed pill does not show the button, so it only re-renders when expanded.
            if (_mode != IslandMode.Hidden)
                Render();
        } // set
    }
} // IslandWindow
