using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using MeldeRio.Windows.App.Clipboard;
using MeldeRio.Windows.App.Recording;
using MeldeRio.Windows.App.Screenshot;
using MeldeRio.Windows.App.Views;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>Persisted user preferences — the Windows slice of settings/settings.dart.</summary>
/// <remarks>
/// Windows can send crash reports too: same Sentry project,
/// tagged client=windows.
/// </remarks>
internal sealed class AppSettings
{
    private const string SettingsFileName = "settings.json";
    private const string DefaultScreenshotShortcut = "Ctrl+Shift+S";
    private const string LegacyScreenshotShortcut = "Ctrl+Alt+A";

    /// <summary>Share anonymous usage. Ask once: null until the user decides (desktop shows the same question).</summary>
    public bool? UsageTrackingEnabled { get; set; }

    /// <summary>Send crash reports; on unless a damaged or empty settings file reset it.</summary>
    public bool CrashReportingEnabled { get; set; } = true;

    /// <summary>
    /// The first run on this machine registers autostart once — after that the value in the user
    /// hive is the reader's, because Task Manager's Startup tab writes it.
    /// </summary>
    public bool AutostartDefaultApplied { get; set; }

    /// <summary>Whether the welcome view has offered its one question on this machine.</summary>
    public bool IntroSeen { get; set; }

    /// <summary>The version whose welcome the user last saw — the announcement for an update shows once.</summary>
    public string? LastSeenVersion { get; set; }

    /// <summary>Off until turned on; the old <see cref="IslandEnabled"/> key turns it on.</summary>
    public bool ClaudeIslandEnabled { get; set; }

    public bool CodexIslandEnabled { get; set; }

    /// <summary>The Island's light appearance. Cosmetic, never channel state.</summary>
    public bool IslandLight { get; set; }

    /// <summary>The notched Island shape; on by default.</summary>
    public bool IslandNotch { get; set; } = true;

    /// <summary>
    /// Whatever the machine was before the notched Island existed: a WideTopBar user on a laptop
    /// finds the notch gone after the update, with nothing of theirs changed. From then on the
    /// switch is the user's and an update leaves it alone — IslandYield's pattern.
    /// </summary>
    public bool IslandNotchDefaultApplied { get; set; }

    /// <summary>Called once the Island is built — before the first Apply paints a silhouette.</summary>
    public bool ApplyNotchDefault()
    {
        // Returns true only the first time; the caller can then save, and later calls leave a
        // user's choice alone.
        if (IslandNotchDefaultApplied) return false;
        // The notch is forced on once, whatever the setting read from the file, before the flag
        // marks it done.
        IslandNotchDefaultApplied = IslandNotch = true;
        return true;
    }

    /// <summary>
    /// Yield to a notch-less fullscreen app (this session's ask): a generically-named fullscreen
    /// process is treated as a game and the Island steps aside, notched machine or not.
    /// </summary>
    public bool IslandYield { get; set; }

    /// <summary>
    /// The plain Island's Dynamic Island pair: a pill that is itself the black top bar — no notch
    /// dent to yield. Absent until the reader has chosen; the Island shape's pair yield defaults
    /// differently per shape, so a shape switch follows the shape's own default, once, and the
    /// reader's 点按 after that holds across the switch.
    /// </summary>
    public bool? IslandTopBar { get; set; }

    public bool ApplyTopBarDefault()
    {
        // Once set, the value is the user's; this only fills in an absent choice.
        if (IslandTopBar.HasValue) return false;
        // The pill is the top bar unless the notch is on and the Island yields to fullscreen apps.
        IslandTopBar = !IslandNotch || !IslandYield;
        return true;
    }

    /// <summary>
    /// Device name of the picked display, null or empty for Automatic: one picker, Sky pins
    /// the Island to this display, and Automatic means the built-in one else the primary. The pane follows.
    /// </summary>
    public string? IslandScreen { get; set; }

    /// <summary>AutoDetect defers to the desk (zh-CN here), Chinese/English are explicit.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public LanguagePreference Language { get; set; }

    /// <summary>Dark by default.</summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public ThemePreference Theme { get; set; } = ThemePreference.Dark;

    /// <summary>
    /// The registered premium-check credential — what /api/share-token?key= takes, re-checked on
    /// launch and each returning day so a removed key stops working (client/S005a). Null means no
    /// registered key, or an offline miss the caller treats as unknown, never as should-sync.
    /// </summary>
    public string? PremiumToken { get; set; }

    /// <summary>The chosen pet.</summary>
    public string PetId { get; set; } = Island.PetFaces.DefaultPet;

    /// <summary>动态旋律 amounts to nothing while 宠物 is 关闭, and the window says so.</summary>
    public bool PetMusicEnabled { get; set; } = true;

    /// <summary>On from the first launch; a system hint carries the same night preference.</summary>
    public bool NotificationsEnabled { get; set; } = true;

    /// <summary>Show device batteries; on by default.</summary>
    public bool DeviceBatteries { get; set; } = true;

    /// <summary>Devices whose battery the user has hidden.</summary>
    public List<string> BatteryHidden { get; set; } = [];

    /// <summary>The Island's reading right.</summary>
    public bool TopBarLyrics { get; set; } = true;

    /// <summary>The lock-screen skin's size, in percent.</summary>
    public int IslandScale { get; set; } = DefaultIslandScale;

    /// <summary>The Island's default scale, in percent.</summary>
    public const int DefaultIslandScale = 85;

    /// <summary>
    /// False stills the skin's own cover (大小中心 ship theirs) without turning the Island off —
    /// the shell still follows the track for the bottom strip, 接管 and the share card.
    /// </summary>
    public bool MusicIslandEnabled { get; set; } = true;

    public bool PetEnabled { get; set; } = true;

    /// <summary>A joint of its own: off just leaves 宠物 on its defaults.</summary>
    public bool IncenseEnabled { get; set; } = true;

    /// <summary>Own-state roaming — its toggle sits with 宠物. Off until turned on.</summary>
    public bool PetRoamEnabled { get; set; }

    /// <summary>A one-time flag — set on the first run so an existing 电音 choice survives the update.</summary>
    public bool MusicThemeNeonApplied { get; set; }

    /// <summary>
    /// Four presets and 自定义. Unset on an old machine reads as 电音, the
    /// default; the two 换肤 skins swap their own cover, which 自定义 does not.
    /// </summary>
    public string MusicTheme { get; set; } = Island.MusicFx.Neon;

    public string MusicThemeColors { get; set; } = Island.MusicColors.Skin;

    /// <summary>The one value a cover reads to tint, whichever path got it there.</summary>
    public string? MusicThemeCoverTones { get; set; }

    /// <summary>The lock-screen skin — the client's three; anything else it never wrote is the default.</summary>
    public string IslandSkin { get; set; } = Island.IslandSkins.NoneId;

    /// <summary>On by default: screen clipboard records replace the built-in screenshot history.</summary>
    public bool ClipboardIslandEnabled { get; set; } = true;

    /// <summary>On from the first launch (macOS quick paste defaults on; the toggle hotkey is one built-in like screenshot/PTT).</summary>
    public bool QuickPasteEnabled { get; set; } = true;

    /// <summary>On from the first run.</summary>
    public bool LanReceiveEnabled { get; set; } = true;

    /// <summary>The paid folders, stored whether or not the tier gates them — the desktop keeps formats.json for the same reason, so a lapse does not lose what was typed.</summary>
    public List<ClipboardFolder> ClipboardFolders
    {
        // The setter turns a null from JSON into an empty list, so readers never see null.
        get => _clipboardFolders;
        set => _clipboardFolders = value ?? [];
    }

    private List<ClipboardFolder> _clipboardFolders = [];

    /// <summary>On by default: screen region screenshots.</summary>
    public bool ScreenshotEnabled { get; set; } = true;

    /// <summary>The hotkey as virtual-key codes: no modifiers and Print Screen by default; a recorded shortcut replaces them.</summary>
    public uint ScreenshotModifiers { get; set; }

    /// <summary>
    /// 44 is the virtual-key code of Print Screen, with no modifiers.
    /// </summary>
    public uint ScreenshotKey { get; set; } = 44;

    /// <summary>
    /// The client's hotkeys are two modifiers and a key — one pair was all it gave the
    /// recorder, and only WinKit's default is that shape. The camel pair keeps reading:
    /// an absent pair falls back to the defaults the flat pair left behind.
    /// </summary>
    [JsonIgnore]
    public HotkeySpec ScreenshotShortcut
    {
        // Ignored by JSON; the two flat properties are what is stored, and this pair is built from
        // them on each read.
        get => new(ScreenshotModifiers, ScreenshotKey);
        set => (ScreenshotModifiers, ScreenshotKey) = (value.Modifiers, value.VirtualKey);
    }

    [JsonIgnore]
    public HotkeySpec RecordingShortcut
    {
        get => new(RecordingModifiers, RecordingKey);
        set => (RecordingModifiers, RecordingKey) = (value.Modifiers, value.VirtualKey);
    }

    /// <summary>
    /// The text hotkey older settings files carried: read once into the shortcut pair, never
    /// written. Anything it does not recognise becomes the default shortcut.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ScreenshotHotkey
    {
        // Always null when read, so with WhenWritingNull the legacy key is never written back.
        get => null;
        // Only the two known strings map to their chords; anything else, including null, becomes
        // HotkeySpec.Default.
        set => ScreenshotShortcut = value == DefaultScreenshotShortcut
            ? new HotkeySpec(6, 83) // Ctrl+Shift+S
            : value == LegacyScreenshotShortcut ? new HotkeySpec(3, 65) /* Ctrl+Alt+A */ : HotkeySpec.Default;
    }

    /// <summary>截图 in front of the Island and screen recording below it; off back is the old pair.</summary>
    public bool IslandInCapture { get; set; }

    /// <summary>Screen recording; on by default.</summary>
    public bool RecordingEnabled { get; set; } = true;

    /// <summary>The default chord and the one an updater's settings carry forward.</summary>
    public uint RecordingModifiers { get; set; } = HotkeySpec.RecordingDefault.Modifiers;

    public uint RecordingKey { get; set; } = HotkeySpec.RecordingDefault.VirtualKey;

    public bool RecordingCursorHighlight { get; set; }

    public bool RecordingMicrophone { get; set; }

    public string? RecordingMicrophoneDevice { get; set; }

    public string? RecordingSpeakerDevice { get; set; }

    [JsonConverter(typeof(JsonStringEnumConverter))]
    public RecordingArea RecordingArea { get; set; } = RecordingArea.Region;

    /// <summary>macOS AVA's cadences — the only rates top the sidebar offers.</summary>
    public int RecordingFps { get; set; } = 30;

    public bool RecordingCursor { get; set; } = true;

    public bool RecordingSystemAudio { get; set; } = true;

    /// <summary>Null until the user picks a folder: defaults to Desktop/截图/MeldeRio (Chinese UI) or Desktop/Screenshots/MeldeRio. Files live only there (用户确认).</summary>
    public string? ScreenshotFolder { get; set; }

    /// <summary>Null until the user picks a folder: defaults to Desktop/录屏/MeldeRio (Chinese UI) or Desktop/Recordings/MeldeRio.</summary>
    public string? RecordingFolder { get; set; }

    /// <summary>
    /// Set once the user has been asked about adding a comment to a capture: after that a
    /// finished one goes straight away, and a miss stays in the client's own log rather than being
    /// asked for again.
    /// </summary>
    public bool CommentedOnce { get; set; }

    /// <summary>CloudKit identifier for the App Store follower — arrives only with the update that changes its retention.</summary>
    public List<string> MutedFriends { get; set; } = [];

    /// <summary>
    /// Who this settings profile was last signed in as — only the part that says who someone is.
    /// The avatar is a remote blob, so it has to survive a no-network morning rather than being
    /// an HTTPS download standing in between the user and their own account window; Premium is
    /// not here at all: it is the server's to say, and last time's answer is how Pro USER sat in
    /// Premium already. Everything keyed on who signed in, not on whether they were online.
    /// </summary>
    public AccountProfile? AccountProfile { get; set; }

    /// <summary>
    /// id string → last-seen millisecond stamp (client.jsonl's status.seen). One record of who was
    /// seen could not hold two devices seen at once; a map updating in place could.
    /// </summary>
    public Dictionary<string, long> StatusSeen { get; set; } = [];

    /// <summary>The old single Island switch: read once, a true turns the Claude Island on; never written.</summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public bool? IslandEnabled { get => null; set { if (value == true) ClaudeIslandEnabled = true; } }

    public static AppSettings Load(LocalFiles files)
    {
        try
        {
            var data = files.ReadAllBytesOrNull(SettingsFileName);
            if (data is not null)
            {
                var loaded = JsonSerializer.Deserialize<AppSettings>(data);
                // A file holding the JSON literal null reads as damaged: fresh settings, with
                // crash reports off.
                if (loaded is null) return new AppSettings { CrashReportingEnabled = false };

                return loaded;
            }
        }
        catch (Exception exception) when (exception is JsonException or IOException or UnauthorizedAccessException)
        {
            // A damaged settings file is the file's fault, not the user's — start clean.
            return new AppSettings { CrashReportingEnabled = false };
        }

        // No file at all is a first run, and keeps every default, crash reports included.
        return new AppSettings();
    }

    public void Save(LocalFiles files)
        => files.WriteAllBytesAtomic(SettingsFileName, JsonSerializer.SerializeToUtf8Bytes(this));
}

/// <summary>
/// Who the last account was — see <see cref="AppSettings.AccountProfile"/>. The hash, not the
/// address: what decides that the file is for this sign-in.
/// </summary>
internal sealed record AccountProfile(string EmailHash, string? Uid, string? Name, string? Avatar)
{
    public static AccountProfile? From(AccountState state, AccountProfile? last)
    {
        // Without both email and uid, no new profile is made: signed out (no email) drops the
        // profile, and an email without a uid keeps the previous one.
        if (state is not { Email: { } email, Uid: { } uid }) return state.Email is null ? null : last;
        return new AccountProfile(Hash(email), uid, state.Name, state.Avatar);
    }

    /// <summary>
    /// The panel a no-network morning opens on — another person's file never fills in a stranger's
    /// sign-in. Premium comes back as it was last ticked: the server's version replaces it, and a
    /// stale Pro USER is how the free account ever looked permanently Premium.
    /// </summary>
    public static AccountState Restore(AccountProfile? last, string? email, bool premium)
        => last is not null && email is not null && last.EmailHash == Hash(email)
            ? new AccountState(email, premium, null, false, false, null, last.Avatar, last.Name, last.Uid)
            : new AccountState(email, false, null, false, false, null, null, null, null);

    private static string Hash(string email) =>
        Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(email.Trim().ToLowerInvariant())));
}
