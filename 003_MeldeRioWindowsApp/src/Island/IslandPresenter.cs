using MeldeRio.Windows.App.Media;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.Core.Island;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// Decides what the island shows from everything that may ask for it. Pure: the window samples
/// its state and hands it in, so the order of precedence lives in one place.
/// </summary>
internal static class IslandPresenter
{
    /// <summary>How long a paused track still counts as music, so a short pause does not fold the music pill.</summary>
    public static readonly TimeSpan PausedLinger = TimeSpan.FromSeconds(30);

    /// <summary>How long a finished session keeps its Done pill.</summary>
    private static readonly TimeSpan DoneLinger = PetPolicy.HappyFor;

    /// <summary>
    /// The mode, highest claim first: hidden under a fullscreen app; a prompt waiting on the user;
    /// a recording; a drag or upload; an open note; the hub; a toast; a sticker; the water
    /// reminder; the pointer resting on the island; agent sessions; music; else the bar.
    /// </summary>
    public static IslandMode Decide(IslandSnapshot s, NowPlaying? music, bool hovering, bool suppressed, DateTimeOffset now,
        bool clipboardActive, RecordingPhase recording, bool updatePending, bool uploading, bool notesActive, bool noteOpen,
        bool hubOpen, bool toastShowing, bool stickerShowing, bool socialAvailable, bool waterShowing)
    {
        if (suppressed) return IslandMode.Hidden;
        if (s.Pending.Count > 0)
            return s.Pending[0].ToolName == AgentQuestion.ToolName ? IslandMode.Question : IslandMode.Permission;
        switch (recording)
        {
            case RecordingPhase.Setup: return IslandMode.RecordSetup;
            case RecordingPhase.Countdown: return IslandMode.Countdown;
            case RecordingPhase.Recording: return IslandMode.Recording;
        }
        if (uploading) return IslandMode.Upload;
        if (noteOpen) return IslandMode.Note;
        if (hubOpen) return IslandMode.Hub;
        if (toastShowing) return IslandMode.Toast;
        if (stickerShowing) return IslandMode.Sticker;
        if (waterShowing) return IslandMode.Water;
        // The expanded island always has its Now tab; the other tabs (clipboard, notes, friends,
        // garden, incense, the update card) join it as they are available.
        if (hovering) return IslandMode.Expanded;
        if (SessionsShown(s, now)) return IslandMode.Sessions;
        if (IsMusic(music, now)) return IslandMode.Music;
        return IslandMode.Bar;
    }

    /// <summary>The sessions pill: the agents asking for the user first, then the ones at work, then a fresh finish.</summary>
    public static IslandWindow.IslandView SessionsPill(IslandSnapshot s, NowPlaying? music, DateTimeOffset now)
    {
        if (s.HasAttention) return IslandWindow.IslandView.Needs;
        if (s.Sessions.Any(x => x.State == AgentSessionState.Working)) return IslandWindow.IslandView.Working;
        if (s.Sessions.Any(x => JustDone(x, now))) return IslandWindow.IslandView.Done;
        // Nothing left to tell about the sessions: the music pill, or the resting pill.
        return IsMusic(music, now) ? IslandWindow.IslandView.Music : IslandWindow.IslandView.Rest;
    }

    private static bool SessionsShown(IslandSnapshot s, DateTimeOffset now) =>
        s.HasAttention || s.Sessions.Any(x => x.State == AgentSessionState.Working || JustDone(x, now));

    private static bool JustDone(AgentSession session, DateTimeOffset now) =>
        session.State == AgentSessionState.Done && now - session.UpdatedAt < DoneLinger;

    private static bool IsMusic(NowPlaying? music, DateTimeOffset now) =>
        music is not null && (music.IsPlaying || music.PausedAt is { } paused && now - paused <= PausedLinger);
}
