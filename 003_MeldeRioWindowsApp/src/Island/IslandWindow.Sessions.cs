using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Island;

namespace MeldeRio.Windows.App.Island;

/// <summary>Agent sessions on the Now tab, the permission and question prompts, and the music card.</summary>
internal sealed partial class IslandWindow
{
    /// <summary>
    /// RequestId whose card was last built. A refill for the same request keeps its answers and
    /// arming.
    /// </summary>
    private string? _promptFor;

    // ── Sessions ──

    /// <summary>The Now tab's session list: one row per session, newest first; a click focuses it.</summary>
    private void FillSessions()
    {
        // Newest activity first, by UpdatedAt.
        var rows = _snapshot.Sessions
            .OrderByDescending(s => s.UpdatedAt)
            .Select(ToSessionRow)
            .ToList();
        SessionList.ItemsSource = rows;
        SessionsSection.Visibility = Visible(rows.Count > 0);
        // The count appears only when there are two or more sessions.
        SessionsHeader.Text = rows.Count > 1 ? $"{Strings.Island_Sessions} {Count(rows.Count)}" : Strings.Island_Sessions;
        HintText.Visibility = Visible(rows.Count > 0);
    }

    private static SessionRow ToSessionRow(AgentSession session)
    {
        // Any state not listed here, including values added later, shows as Done.
        var (state, pill, ink) = session.State switch
        {
            AgentSessionState.Working => (Strings.Island_State_Working, SkyPill, SkyInk),
            AgentSessionState.NeedsApproval => (Strings.Island_State_NeedsApproval, OrangePill, OrangeInk),
            AgentSessionState.NeedsInput => (Strings.Island_State_NeedsInput, OrangePill, OrangeInk),
            AgentSessionState.Idle => (Strings.Island_State_Idle, GrayPill, GrayInk),
            _ => (Strings.Island_State_Done, GreenPill, GreenInk),
        };
        // A blank or whitespace-only project name falls back to the agent name.
        var title = string.IsNullOrWhiteSpace(session.ProjectName) ? session.Agent : session.ProjectName!;
        return new SessionRow(title, HostName(session.HostProcess, session.Entrypoint), state, pill, ink, session);
    }

    /// <summary>Where the session runs, as the user knows it: desktop app, VS Code or a terminal.</summary>
    private static string HostName(string? process, string? entrypoint)
    {
        // The process name wins over the entrypoint, and matching ignores case. The first match
        // below decides the host.
        var name = (process ?? entrypoint ?? string.Empty).ToLowerInvariant();
        // "codex" also contains "code", so it has to be told apart inside this branch.
        if (name.Contains("code")) return name.Contains("codex") ? Strings.Island_Host_CodexCli : Strings.Island_Host_VSCode;
        if (name.Contains("chatgpt")) return Strings.Island_Host_ChatGPT;
        if (name.Contains("claude") || name.Contains("desktop")) return Strings.Island_Host_Desktop;
        return Strings.Island_Host_Terminal;
    }

    private void OnSessionRowClick(object sender, MouseButtonEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: SessionRow row }) return;
        e.Handled = true;
        SessionActivated?.Invoke(row.Session);
    }

    private void OnSessionDismiss(object sender, RoutedEventArgs e)
    {
        if (sender is not FrameworkElement { DataContext: SessionRow row }) return;
        e.Handled = true;
        SessionDismissed?.Invoke(row.Session.Id);
    }

    // ── Permission and question prompts ──

    private PendingPermission? _prompt;

    /// <summary>Fills the permission card or the question card for the first pending request, and arms
    /// the buttons only after <see cref="ArmDelay"/>, so a click already on its way cannot answer it.</summary>
    private void FillPermission(PendingPermission? pending)
    {
        _prompt = pending;
        // A null request clears the question card only if a prompt had been shown, then disarms.
        if (pending is null)
        {
            if (_promptFor is not null) FillQuestions(null);
            _promptFor = null;
            _armTimer.Stop();
            return;
        }
        // Counts the other waiting requests: with 3 pending it reports 2.
        var queue = _snapshot.Pending.Count > 1 ? Strings.Format(Strings.Island_Queue, _snapshot.Pending.Count - 1) : string.Empty;
        var session = _snapshot.Sessions.FirstOrDefault(s => s.Id == pending.SessionId);
        // If the session is not in the snapshot, the request's own project name is used.
        var host = session is null ? pending.ProjectName ?? string.Empty
            : $"{session.ProjectName ?? session.Agent} · {HostName(session.HostProcess, session.Entrypoint)}";
        QueueText.Text = QuestionQueue.Text = queue;
        QueueText.Visibility = QuestionQueue.Visibility = Visible(queue.Length > 0);
        PermissionTitle.Text = Strings.Format(Strings.Island_Permission_Title, pending.ToolName ?? string.Empty);
        QuestionTitle.Text = Strings.Island_Question_Title;
        PermissionHost.Text = QuestionHost.Text = host;
        PermissionMono.Agent = QuestionMono.Agent = session?.Agent;
        PermissionCommand.Text = (pending.ToolInput ?? string.Empty) + (pending.ToolInputTruncated ? Strings.Island_Truncated : string.Empty);
        AskButton.Content = QuestionAskButton.Content = Strings.Island_AskInAgent;
        // For the same request only the texts refresh; answers and arming carry over.
        if (_promptFor == pending.RequestId) return;
        _promptFor = pending.RequestId;
        // Questions are parsed only when both a tool name and a tool input are present.
        FillQuestions(pending.ToolName is { } tool && pending.ToolInput is { } input ? AgentQuestion.Parse(tool, input) : null);
        SetDecisionButtonsEnabled(false);
        // Stopping before starting restarts the full arm delay for each new request.
        _armTimer.Stop();
        _armTimer.Start();
    }

    private void OnAllow(object sender, RoutedEventArgs e) =>
        Decide(new PermissionReply(PermissionDecision.Allow, _questions is null ? null : AnswersJson()));

    private void OnDeny(object sender, RoutedEventArgs e) => Decide(PermissionDecision.Deny);

    private void OnAsk(object sender, RoutedEventArgs e) => Decide(PermissionReply.Pass);

    private void Decide(PermissionReply reply)
    {
        // Clicks are ignored with no prompt or before the arm delay has passed.
        if (_prompt is not { } pending || !_decisionsArmed) return;
        // Allow on a question card waits until every question is answered.
        if (reply.Decision == PermissionDecision.Allow && _questions is not null && !QuestionsAnswered()) return;
        // Buttons disable after the first decision, so a second click cannot send another.
        SetDecisionButtonsEnabled(false);
        DecisionMade?.Invoke(pending.RequestId, reply);
    }

    // ── Music ──

    /// <summary>The Now tab's music card and the mini music pill, from the current track.</summary>
    private void FillMusic()
    {
        MusicCard.Visibility = Visible(_music is not null);
        if (_music is not { } music) return;
        var art = ArtBrushFor(music.Artwork);
        SetArt(CardArt, art);
        SetArt(MiniArt, art);
        CardArtFallback.Visibility = Visible(art is null);
        CardTitle.Text = MiniTitle.Text = music.Title ?? string.Empty;
        CardArtist.Text = MiniArtist.Text = music.Artist ?? string.Empty;
        MiniPaused.Visibility = Visible(!music.IsPlaying);
        Equalizer.Visibility = Visible(music.IsPlaying);
        var position = music.CurrentPosition(DateTimeOffset.UtcNow);
        // A zero or unknown duration leaves the bars empty and the duration text blank.
        var part = music.Duration > TimeSpan.Zero ? Math.Clamp(position / music.Duration, 0, 1) : 0;
        ElapsedText.Text = Clock(position.TotalSeconds);
        DurationText.Text = music.Duration > TimeSpan.Zero ? Clock(music.Duration.TotalSeconds) : string.Empty;
        // The fill is 32 narrower than the card. It is clamped at 0 while the card is narrower
        // than that, for example before layout.
        ProgressFill.Width = Math.Max(0, MusicCard.ActualWidth - 32) * part;
        MiniProgressFill.Width = MiniProgress.ActualWidth * part;
        PlayPauseButton.Content = new System.Windows.Shapes.Path
        {
            Data = Icons.Get(music.IsPlaying ? Icons.Pause : Icons.Play),
            Fill = Brushes.White,
            Width = 14,
            Height = 14,
            Stretch = Stretch.Uniform,
        };
    }

    private ImageBrush? _artBrush;
    private BitmapSource? _artFor;

    /// <summary>One brush per cover picture, reused while the cover stays the same.</summary>
    private ImageBrush? ArtBrushFor(BitmapSource? artwork)
    {
        if (artwork is null) return null;
        // A new brush is built only for a different BitmapSource instance. The frozen brush cannot
        // be changed afterwards.
        if (!ReferenceEquals(artwork, _artFor))
        {
            _artFor = artwork;
            _artBrush = new ImageBrush(artwork) { Stretch = Stretch.UniformToFill };
            _artBrush.Freeze();
        }
        return _artBrush;
    }

    private static void SetArt(Border target, ImageBrush? art) =>
        target.Background = art ?? GrayPill;

    private void OnPrevious(object sender, RoutedEventArgs e) => MediaCommandRequested?.Invoke(MediaCommand.Previous);

    private void OnPlayPause(object sender, RoutedEventArgs e) => MediaCommandRequested?.Invoke(MediaCommand.PlayPause);

    private void OnNext(object sender, RoutedEventArgs e) => MediaCommandRequested?.Invoke(MediaCommand.Next);

    /// <summary>The progress bars that follow time: the music card's and the mini pill's.</summary>
    private void UpdateProgress()
    {
        // With no track or no known duration the bars keep their last width.
        if (_music is not { } music || music.Duration <= TimeSpan.Zero) return;
        var part = Math.Clamp(music.CurrentPosition(DateTimeOffset.UtcNow) / music.Duration, 0, 1);
        ProgressFill.Width = Math.Max(0, MusicCard.ActualWidth - 32) * part;
        MiniProgressFill.Width = MiniProgress.ActualWidth * part;
        ElapsedText.Text = Clock(music.CurrentPosition(DateTimeOffset.UtcNow).TotalSeconds);
    }
}
