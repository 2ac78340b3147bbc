using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Infrastructure;
using MeldeRio.Windows.App.Office;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.App.Screenshot;

namespace MeldeRio.Windows.App.Views;

/// <summary>
/// Everything the settings window asks of the app. Each user change goes out through one of these;
/// the new state comes back through <see cref="MainWindow.ApplyState"/>.
/// </summary>
internal interface IMainWindowCommands
{
    // Tools page
    Action<string, string> NotifyTools { get; }
    Action<string> ReportOfficeEvent { get; }
    string OfficeDataFolder { get; }
    PdfSharing PdfSharing { get; }

    // Pairing page
    Task StartPairingAsync();
    Task CancelPairingAsync();
    Task UnpairAsync();

    // General page
    void SetAutostart(bool on);
    void SetNotifications(bool on);
    void SetCrashReporting(bool on);
    void SetUsageTracking(bool on);
    void SetTheme(ThemePreference theme);
    void SetLanguage(LanguagePreference language);

    // Island page
    Task SetMusicIslandAsync(bool on);
    void SetClipboardIsland(bool on);
    void SetQuickPasteEnabled(bool on);
    void SetLanReceiveEnabled(bool on);
    void SetIslandTopBar(bool on);
    void SetIslandYield(bool on);
    void SetIslandInCapture(bool on);
    void SetIslandLight(bool light);
    void SetIslandNotch(bool notch);
    void SetIslandScale(int percent);
    void SetIslandScreen(string? device);
    void SetIslandSkin(string id);
    void SetMusicTheme(string id);
    void SetMusicThemeColors(string choice);
    void SetTopBarLyrics(bool on);
    void SetIncenseEnabled(bool on);
    void SetDeviceBatteries(bool on);
    void SetBatteryHidden(string id, bool hidden);

    // Pets page
    void SetPetEnabled(bool on);
    void SetPetRoamEnabled(bool on);
    void SetPetMusicEnabled(bool on);
    void SetPetSkin(string id);

    // Screenshot page
    void SetScreenshotEnabled(bool on);
    void SetScreenshotShortcut(HotkeySpec shortcut);
    void CaptureScreenshot();

    // Recording page
    void SetRecordingEnabled(bool on);
    void SetRecordingShortcut(HotkeySpec shortcut);
    void SetRecordingArea(RecordingArea area);
    void SetRecordingFps(int fps);
    void SetRecordingCursor(bool on);
    void SetRecordingCursorHighlight(bool on);
    void SetRecordingSystemAudio(bool on, string? deviceId);
    void SetRecordingMicrophone(bool on, string? deviceId);
    void ChooseRecordingFolder();
    void OpenRecordingFolder();
    void StartRecording();

    // Folders page: AddClipboardFolder updates the state's Folders before it returns.
    void AddClipboardFolder(string name);
    void RenameClipboardFolder(string id, string name);
    void DeleteClipboardFolder(string id);

    // Agents page
    Task SetClaudeIslandAsync(bool on);
    Task SetCodexIslandAsync(bool on);
    void OpenCodexHooksSettings();

    // Account page
    Task SignInAsync();
    void CancelSignIn();
    Task RefreshAccountAsync();
    Task SignOutAsync();
    Task<AvatarUpload> UploadAvatarAsync(byte[] png);

    // About page
    Task CheckForUpdatesAsync();
    Task InstallUpdateAsync();
    void ReplayIntro();
    /// <summary>Uploads one feedback picture and gives its address; a failed upload throws ShareException.</summary>
    Task<Uri> UploadFeedbackPictureAsync(string path);
    Task<bool> SendFeedbackAsync(string message, IReadOnlyList<Uri> pictures);

    // The window's Exit: closes the window for good and ends the app.
    void Exit();
}
