/*
 * Holds one immutable bundle of state: a companion snapshot, a status message and a long flat set
 * of feature toggles, theme and language preferences, capture shortcuts, recording options, and
 * optional extras such as per-folder counts and cover art. Because it is a record, instances
 * compare by value, and changed copies come from with-expressions.
 */
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.Core.Companion;

namespace MeldeRio.Windows.App.Views;

/// <summary>
/// Every parameter after Busy has a default, so callers can leave them out. IslandScale's default
/// has to be a compile-time constant, which is why it points at AppSettings.DefaultIslandScale.
/// FolderCounts, BatteryHidden, CoverArt and the nullable strings default to null. Record equality
/// compares the list and dictionary members with their own Equals, so two states holding equal
/// contents in different collection instances can still compare unequal.
/// </summary>
internal sealed record MainWindowState(
    CompanionSnapshot Snapshot, string Message, bool Autostart, bool Notifications,
    bool MusicIsland, bool ClaudeIsland, bool CodexIsland, bool Pet, bool ClipboardIsland,
    ThemePreference Theme, LanguagePreference Language,
    IReadOnlyList<ClipboardFolder> Folders,
    bool Screenshot, MeldeRio.Windows.App.Screenshot.HotkeySpec ScreenshotShortcut,
    bool Recording, MeldeRio.Windows.App.Screenshot.HotkeySpec RecordingShortcut,
    MeldeRio.Windows.App.Recording.RecordingArea RecordingArea, int RecordingFps, bool RecordingCursor,
    string RecordingFolder, bool Busy, bool PetRoam = true, bool PetMusic = true, string PetId = "puff",
    bool CrashReporting = true, bool UsageTracking = true, bool QuickPaste = true, bool LanReceive = true,
    IReadOnlyDictionary<string, int>? FolderCounts = null,
    bool IslandLight = false, bool IslandNotch = false, int IslandScale = AppSettings.DefaultIslandScale,
    bool RecordingMicrophone = false, string? RecordingMicrophoneDevice = null,
    bool RecordingSystemAudio = true, string? RecordingSpeakerDevice = null, bool RecordingCursorHighlight = false,
    bool IslandYield = false,
    bool Incense = false, bool IncenseSignedIn = false,
    bool IslandInCapture = false,
    string MusicTheme = "eq",
    string? IslandScreen = null,
    string IslandSkin = "none",
    bool TopBarLyrics = true,
    string? MusicThemeColors = "skin",
    string? MusicThemeCoverTones = null,
    System.Windows.Media.Imaging.BitmapSource? CoverArt = null,
    bool DeviceBatteries = true,
    IReadOnlyList<string>? BatteryHidden = null,
    bool IslandTopBar = true,
    bool RecordingBusy = false);
