/*
 * Exposes user-facing text as static string properties on the partial class Strings, each of which
 * gets its text by calling Get with a key spelled exactly like the property's own name. None of
 * these properties stores anything. Each is an expression-bodied getter, so every read runs Get
 * again, and a caller that keeps the returned string holds that value even if a later Get call
 * would return something else. Members are grouped by a name prefix for each area. Because the
 * class is partial, they merge with members of Strings declared in its other files.
 */
namespace MeldeRio.Windows.App.Resources;

internal static partial class Strings
{
    /// <summary>
    /// The literal passed to Get is an ordinary string, so the compiler does not tie it to the
    /// property name. Renaming Pairing_Title alone leaves the lookup key as "Pairing_Title".
    /// Editing only the literal changes the text that every caller of this property receives.
    /// </summary>
    public static string Pairing_Title => Get("Pairing_Title");
    public static string Pairing_Instructions => Get("Pairing_Instructions");
    public static string Pairing_ExpiresIn => Get("Pairing_ExpiresIn");
    public static string Pairing_Cancel => Get("Pairing_Cancel");
    public static string Pairing_Expired => Get("Pairing_Expired");
    public static string Pairing_VerificationFailed => Get("Pairing_VerificationFailed");
    public static string Pairing_LanUnavailable => Get("Pairing_LanUnavailable");
    /// <summary>
    /// The Paired_ keys differ from the Pairing_ keys above by only a few letters. Lookup uses the
    /// literal as written, so passing one family's key where the other was meant still compiles and
    /// runs, and simply yields the other family's text.
    /// </summary>
    public static string Paired_Title => Get("Paired_Title");
    public static string Paired_DefaultDevice => Get("Paired_DefaultDevice");
    public static string Paired_Body => Get("Paired_Body");
    public static string Paired_LastFailed => Get("Paired_LastFailed");
    public static string Paired_Revoked => Get("Paired_Revoked");
    public static string Paired_Unpair => Get("Paired_Unpair");
    public static string Paired_Repair => Get("Paired_Repair");
    public static string Paired_UnpairConfirm => Get("Paired_UnpairConfirm");
    /// <summary>
    /// Autostart_EnabledByDefault and Row_Autostart further down are two separate keys, each
    /// fetched by its own Get call, so changing the text for one leaves the other as it was.
    /// </summary>
    public static string Autostart_EnabledByDefault => Get("Autostart_EnabledByDefault");
    /// <summary>
    /// Each of these two labels has a matching save-failure key (CrashReporting_SaveFailed,
    /// UsageTracking_SaveFailed). The link between a label and its failure text exists only in the
    /// naming; nothing here looks one up from the other.
    /// </summary>
    public static string Row_CrashReporting => Get("Row_CrashReporting");
    public static string CrashReporting_SaveFailed => Get("CrashReporting_SaveFailed");
    public static string Row_UsageTracking => Get("Row_UsageTracking");
    public static string UsageTracking_SaveFailed => Get("UsageTracking_SaveFailed");
    /// <summary>
    /// Like every member in this class, these are get-only with no setter and no backing field. The
    /// text cannot be replaced by assigning to the property; it changes only with what Get returns
    /// for the key.
    /// </summary>
    public static string Footer_CloseHint => Get("Footer_CloseHint");
    public static string Footer_Exit => Get("Footer_Exit");
    /// <summary>
    /// Toasts come in Title/Body pairs (plain, Failed, Revoked). Each half is its own key, so code
    /// that shows a title with a body must read both properties.
    /// </summary>
    public static string Toast_Title => Get("Toast_Title");
    public static string Toast_Body => Get("Toast_Body");
    public static string Toast_FailedTitle => Get("Toast_FailedTitle");
    public static string Toast_FailedBody => Get("Toast_FailedBody");
    public static string Toast_RevokedTitle => Get("Toast_RevokedTitle");
    public static string Toast_RevokedBody => Get("Toast_RevokedBody");
    /// <summary>
    /// These three error keys are separate entries. Code that picks one for a particular failure
    /// and falls back to Island_Error_Generic makes that choice outside this class, since no
    /// property here chooses between them.
    /// </summary>
    public static string Island_Error_SettingsUnreadable => Get("Island_Error_SettingsUnreadable");
    public static string Island_Error_PipeInUse => Get("Island_Error_PipeInUse");
    public static string Island_Error_Generic => Get("Island_Error_Generic");
    /// <summary>
    /// Each read of these properties makes a fresh Get call. Code that shows the same text
    /// repeatedly, for example per session row, triggers that call on every access rather than
    /// reading a stored field.
    /// </summary>
    public static string Island_Sessions => Get("Island_Sessions");
    /// <summary>
    /// The Island_State_ keys and the Pet_ keys lower down name a similar set of states, but they
    /// are independent keys. The island has Idle where the pet has Sleeping, so the two families of
    /// text can differ and change separately.
    /// </summary>
    public static string Island_State_Idle => Get("Island_State_Idle");
    public static string Island_State_Working => Get("Island_State_Working");
    public static string Island_State_NeedsApproval => Get("Island_State_NeedsApproval");
    public static string Island_State_NeedsInput => Get("Island_State_NeedsInput");
    public static string Island_State_Done => Get("Island_State_Done");
    /// <summary>
    /// The permission prompt (Title, Allow, Deny, AskInAgent) and the question prompt (Title,
    /// Other, Send) each use their own keys. Island_Question_Title and Island_Permission_Title are
    /// distinct, so they can carry different text.
    /// </summary>
    public static string Island_Permission_Title => Get("Island_Permission_Title");
    public static string Island_Allow => Get("Island_Allow");
    public static string Island_Deny => Get("Island_Deny");
    public static string Island_AskInAgent => Get("Island_AskInAgent");
    public static string Island_Question_Title => Get("Island_Question_Title");
    public static string Island_Question_Other => Get("Island_Question_Other");
    public static string Island_Question_Send => Get("Island_Question_Send");
    /// <summary>
    /// Island_Truncated and Island_Queue are getters with no parameters: Get receives only the key.
    /// Any count or item to be combined with this text must be added by the caller after the string
    /// is returned.
    /// </summary>
    public static string Island_Truncated => Get("Island_Truncated");
    public static string Island_Queue => Get("Island_Queue");
    /// <summary>
    /// Host-name keys are split: Desktop, VSCode and Terminal sit here, while ChatGPT and CodexCli
    /// appear after Island_Codex_TrustHint. Member order in a class has no effect on lookup, so
    /// their position in the file does not matter.
    /// </summary>
    public static string Island_Host_Desktop => Get("Island_Host_Desktop");
    public static string Island_Host_VSCode => Get("Island_Host_VSCode");
    public static string Island_Host_Terminal => Get("Island_Host_Terminal");
    public static string Island_FocusHint => Get("Island_FocusHint");
    /// <summary>
    /// The three media-control keys are fetched independently. Island_Media_PlayPause is a single
    /// key, so one text serves both the play and the pause state.
    /// </summary>
    public static string Island_Media_Previous => Get("Island_Media_Previous");
    public static string Island_Media_PlayPause => Get("Island_Media_PlayPause");
    public static string Island_Media_Next => Get("Island_Media_Next");
    /// <summary>
    /// Island_Codex_TrustHint is placed among the host names but is looked up by its own key like
    /// any other member, regardless of its neighbours.
    /// </summary>
    public static string Island_Codex_TrustHint => Get("Island_Codex_TrustHint");
    public static string Island_Host_ChatGPT => Get("Island_Host_ChatGPT");
    public static string Island_Host_CodexCli => Get("Island_Host_CodexCli");
    /// <summary>
    /// Settings_Theme is the heading key, and the three Settings_Theme_ keys are one key per
    /// option. Adding a theme option needs a new property and a new key; nothing here enumerates
    /// the options.
    /// </summary>
    public static string Settings_Theme => Get("Settings_Theme");
    public static string Settings_Theme_System => Get("Settings_Theme_System");
    public static string Settings_Theme_Light => Get("Settings_Theme_Light");
    public static string Settings_Theme_Dark => Get("Settings_Theme_Dark");
    /// <summary>
    /// Island_Tab_Now here and Island_Tab_Clipboard below are separate keys. The update keys
    /// (Ready, Now, Later) are also fetched one by one, with no shared lookup.
    /// </summary>
    public static string Island_Tab_Now => Get("Island_Tab_Now");
    public static string Island_Update_Ready => Get("Island_Update_Ready");
    public static string Island_Update_Now => Get("Island_Update_Now");
    public static string Island_Update_Later => Get("Island_Update_Later");
    public static string Island_Tab_Clipboard => Get("Island_Tab_Clipboard");
    /// <summary>
    /// The Clip_ family is the largest group. Clip_Pause/Clip_Resume and Clip_Pin/Clip_Unpin are
    /// separate keys, so code that switches between states must read a different property for each
    /// state.
    /// </summary>
    public static string Clip_Hint => Get("Clip_Hint");
    public static string Clip_Empty => Get("Clip_Empty");
    public static string Clip_Pause => Get("Clip_Pause");
    public static string Clip_Resume => Get("Clip_Resume");
    public static string Clip_PausedNote => Get("Clip_PausedNote");
    public static string Clip_Clear => Get("Clip_Clear");
    public static string Clip_Pin => Get("Clip_Pin");
    public static string Clip_Unpin => Get("Clip_Unpin");
    public static string Clip_Delete => Get("Clip_Delete");
    /// <summary>
    /// Clip_Copied, Clip_CopyFailed and Clip_DragFailed each have their own key. Clip_LinkCopied
    /// and Clip_Saved further down are also distinct, so each outcome can carry its own text.
    /// </summary>
    public static string Clip_Copied => Get("Clip_Copied");
    public static string Clip_CopyFailed => Get("Clip_CopyFailed");
    public static string Clip_DragFailed => Get("Clip_DragFailed");
    /// <summary>
    /// The four Clip_Ago_ keys take no argument; Get is called with the key alone. Any elapsed
    /// number must be joined to the returned text by the caller, and which of the four applies is
    /// decided outside this class.
    /// </summary>
    public static string Clip_Ago_Now => Get("Clip_Ago_Now");
    public static string Clip_Ago_Minutes => Get("Clip_Ago_Minutes");
    public static string Clip_Ago_Hours => Get("Clip_Ago_Hours");
    public static string Clip_Ago_Days => Get("Clip_Ago_Days");
    /// <summary>
    /// Clip_Chars, Clip_Files, Clip_Image and Clip_Images are looked up the same way, with no count
    /// passed in. Singular and plural image texts are two separate keys (Clip_Image, Clip_Images).
    /// </summary>
    public static string Clip_Chars => Get("Clip_Chars");
    public static string Clip_Files => Get("Clip_Files");
    public static string Clip_Image => Get("Clip_Image");
    /// <summary>
    /// The folder-related Clip_ keys (AllItems, FolderEmpty, SavedToFolder, RemovedFromFolder,
    /// FoldersFull) are separate from the Folders_ keys further down, even though both deal with
    /// folders. Clip_FoldersFull and Folders_ErrorLimit are two different keys.
    /// </summary>
    public static string Clip_AllItems => Get("Clip_AllItems");
    public static string Clip_FolderEmpty => Get("Clip_FolderEmpty");
    public static string Clip_SavedToFolder => Get("Clip_SavedToFolder");
    public static string Clip_RemovedFromFolder => Get("Clip_RemovedFromFolder");
    public static string Clip_FoldersFull => Get("Clip_FoldersFull");
    public static string Clip_Copy => Get("Clip_Copy");
    public static string Clip_CopyLink => Get("Clip_CopyLink");
    public static string Clip_LinkCopied => Get("Clip_LinkCopied");
    public static string Clip_Saved => Get("Clip_Saved");
    public static string Clip_Images => Get("Clip_Images");
    /// <summary>
    /// Detail_ keys each map to one Get call. Detail_Unsaved and Detail_Discard are independent
    /// entries, so the question text and its action text can change separately.
    /// </summary>
    public static string Detail_Close => Get("Detail_Close");
    public static string Detail_Paste => Get("Detail_Paste");
    public static string Detail_DropHint => Get("Detail_DropHint");
    public static string Detail_SaveFailed => Get("Detail_SaveFailed");
    public static string Detail_CopyImage => Get("Detail_CopyImage");
    public static string Detail_Remove => Get("Detail_Remove");
    public static string Detail_Unsaved => Get("Detail_Unsaved");
    public static string Detail_Discard => Get("Detail_Discard");
    /// <summary>
    /// Detail_TooMany and Detail_NotAdded have no parameters. Any limit or count to be shown must
    /// be combined with the returned string by the caller.
    /// </summary>
    public static string Detail_TooMany => Get("Detail_TooMany");
    public static string Detail_NotAdded => Get("Detail_NotAdded");
    public static string Detail_AddPicture => Get("Detail_AddPicture");
    public static string Detail_PickTitle => Get("Detail_PickTitle");
    public static string Detail_PickPictures => Get("Detail_PickPictures");
    /// <summary>
    /// Folders_ErrorEmpty, Folders_ErrorDuplicate and Folders_ErrorLimit give each rejection reason
    /// its own key. Choosing among them happens outside this class, which only returns the text for
    /// the key it is given.
    /// </summary>
    public static string Nav_Folders => Get("Nav_Folders");
    public static string Folders_Add => Get("Folders_Add");
    public static string Folders_NewName => Get("Folders_NewName");
    public static string Folders_Empty => Get("Folders_Empty");
    public static string Folders_Delete => Get("Folders_Delete");
    public static string Folders_DeleteConfirm => Get("Folders_DeleteConfirm");
    public static string Folders_ErrorEmpty => Get("Folders_ErrorEmpty");
    public static string Folders_ErrorDuplicate => Get("Folders_ErrorDuplicate");
    public static string Folders_ErrorLimit => Get("Folders_ErrorLimit");
    /// <summary>
    /// Five Pet_ keys mirror the five Island_State_ keys above in count. They are still independent
    /// strings, with Sleeping standing where the island uses Idle.
    /// </summary>
    public static string Pet_Sleeping => Get("Pet_Sleeping");
    public static string Pet_Working => Get("Pet_Working");
    public static string Pet_NeedsApproval => Get("Pet_NeedsApproval");
    public static string Pet_NeedsInput => Get("Pet_NeedsInput");
    public static string Pet_Done => Get("Pet_Done");
    /// <summary>
    /// Settings_Language_System is a single key for the system option. Any other language choices
    /// are not listed as properties in this class.
    /// </summary>
    public static string Settings_Language => Get("Settings_Language");
    public static string Settings_Language_System => Get("Settings_Language_System");
    public static string Session_Dismiss => Get("Session_Dismiss");
    /// <summary>
    /// Nav_ members are also spread across the file (Nav_Folders, Nav_Screenshot, Nav_Recording,
    /// Nav_About, Nav_Privacy). Grouping by prefix is naming only and has no effect on how the text
    /// is fetched.
    /// </summary>
    public static string Nav_Pairing => Get("Nav_Pairing");
    public static string Nav_General => Get("Nav_General");
    public static string Nav_Island => Get("Nav_Island");
    public static string Nav_Pets => Get("Nav_Pets");
    public static string Nav_Agents => Get("Nav_Agents");
    /// <summary>
    /// Row_ keys are independent of their matching Nav_ keys. Row_Clipboard and
    /// Island_Tab_Clipboard, for example, are two entries that can hold different text.
    /// </summary>
    public static string Row_Autostart => Get("Row_Autostart");
    public static string Row_Notifications => Get("Row_Notifications");
    public static string Row_Music => Get("Row_Music");
    public static string Row_Pet => Get("Row_Pet");
    public static string Row_PetSkin => Get("Row_PetSkin");
    public static string Row_PetRoam => Get("Row_PetRoam");
    public static string Row_IslandYield => Get("Row_IslandYield");
    public static string Row_PetMusic => Get("Row_PetMusic");
    public static string Row_Clipboard => Get("Row_Clipboard");
    public static string Row_QuickPaste => Get("Row_QuickPaste");
    public static string Row_LanReceive => Get("Row_LanReceive");
    /// <summary>
    /// QuickPaste_Empty has its own key, separate from Clip_Empty. Both read through the same Get
    /// path.
    /// </summary>
    public static string QuickPaste_Empty => Get("QuickPaste_Empty");
    public static string Row_Claude => Get("Row_Claude");
    public static string Row_Codex => Get("Row_Codex");
    /// <summary>
    /// Screenshot settings keys are grouped here, with more Screenshot_ keys further down.
    /// Screenshot_HotkeyFailed and Rec_HotkeyFailed are separate, so the two hotkey failures can
    /// have different text.
    /// </summary>
    public static string Nav_Screenshot => Get("Nav_Screenshot");
    public static string Row_Screenshot => Get("Row_Screenshot");
    public static string Row_ScreenshotHotkey => Get("Row_ScreenshotHotkey");
    public static string Screenshot_TakeNow => Get("Screenshot_TakeNow");
    public static string Screenshot_HotkeyFailed => Get("Screenshot_HotkeyFailed");
    /// <summary>
    /// Shot_Tool_ defines eight tool keys, one per tool name. Adding a tool needs a new property
    /// with a matching key, because nothing here builds the key from a tool value.
    /// </summary>
    public static string Shot_Hint => Get("Shot_Hint");
    public static string Shot_Tool_Pen => Get("Shot_Tool_Pen");
    public static string Shot_Tool_Line => Get("Shot_Tool_Line");
    public static string Shot_Tool_Arrow => Get("Shot_Tool_Arrow");
    public static string Shot_Tool_Rectangle => Get("Shot_Tool_Rectangle");
    public static string Shot_Tool_Marker => Get("Shot_Tool_Marker");
    public static string Shot_Tool_Text => Get("Shot_Tool_Text");
    public static string Shot_Tool_MosaicBox => Get("Shot_Tool_MosaicBox");
    public static string Shot_Tool_MosaicBrush => Get("Shot_Tool_MosaicBrush");
    /// <summary>
    /// Sizes use three keys and colors use seven. Each is a fixed property, so the number of
    /// labelled sizes and colors is set by these members.
    /// </summary>
    public static string Shot_Size_Thin => Get("Shot_Size_Thin");
    public static string Shot_Size_Medium => Get("Shot_Size_Medium");
    public static string Shot_Size_Thick => Get("Shot_Size_Thick");
    public static string Shot_Color_Red => Get("Shot_Color_Red");
    public static string Shot_Color_Orange => Get("Shot_Color_Orange");
    public static string Shot_Color_Yellow => Get("Shot_Color_Yellow");
    public static string Shot_Color_Green => Get("Shot_Color_Green");
    public static string Shot_Color_Blue => Get("Shot_Color_Blue");
    public static string Shot_Color_Black => Get("Shot_Color_Black");
    public static string Shot_Color_White => Get("Shot_Color_White");
    /// <summary>
    /// Shot_Close and Shot_PinClose are separate keys, and so are the Shot_Copy action and its
    /// failure text Shot_CopyFailed.
    /// </summary>
    public static string Shot_Undo => Get("Shot_Undo");
    public static string Shot_Pin => Get("Shot_Pin");
    public static string Shot_Save => Get("Shot_Save");
    public static string Shot_Copy => Get("Shot_Copy");
    public static string Shot_Close => Get("Shot_Close");
    public static string Shot_PinClose => Get("Shot_PinClose");
    /// <summary>
    /// Result texts are split into Title keys (SaveTitle, SavedTitle, LinkCopiedTitle,
    /// LinkFailedTitle, FailedTitle) and body keys. A notice that needs both reads two properties.
    /// </summary>
    public static string Shot_SaveTitle => Get("Shot_SaveTitle");
    public static string Shot_SavedTitle => Get("Shot_SavedTitle");
    public static string Shot_SaveFailed => Get("Shot_SaveFailed");
    public static string Shot_CopyFailed => Get("Shot_CopyFailed");
    public static string Shot_Link => Get("Shot_Link");
    public static string Shot_LinkCopiedTitle => Get("Shot_LinkCopiedTitle");
    public static string Shot_LinkFailedTitle => Get("Shot_LinkFailedTitle");
    /// <summary>
    /// Shot_LinkFailed and Shot_LinkRateLimited are separate keys. Upload_RateLimited further down
    /// is a third, independent entry for a similar outcome.
    /// </summary>
    public static string Shot_LinkFailed => Get("Shot_LinkFailed");
    public static string Shot_LinkRateLimited => Get("Shot_LinkRateLimited");
    public static string Shot_FailedTitle => Get("Shot_FailedTitle");
    public static string Shot_CaptureFailed => Get("Shot_CaptureFailed");
    public static string Island_Screenshot => Get("Island_Screenshot");
    public static string Screenshot_Record => Get("Screenshot_Record");
    public static string Screenshot_Recording => Get("Screenshot_Recording");
    public static string Screenshot_Reset => Get("Screenshot_Reset");
    public static string Screenshot_NeedsModifier => Get("Screenshot_NeedsModifier");
    /// <summary>
    /// The tray keys here are independent of Rec_Stop and Screenshot_Record below. The tray and the
    /// recording controls can therefore show different words for similar actions.
    /// </summary>
    public static string Tray_Record => Get("Tray_Record");
    public static string Tray_StopRecording => Get("Tray_StopRecording");
    public static string Nav_Recording => Get("Nav_Recording");
    public static string Row_Recording => Get("Row_Recording");
    /// <summary>
    /// Rec_Area is the heading, with one key for each area option (Screen, Region).
    /// Rec_HighlightCursor and Rec_HighlightCursorHint are separate entries for the label and its
    /// hint.
    /// </summary>
    public static string Rec_Area => Get("Rec_Area");
    public static string Rec_Area_Screen => Get("Rec_Area_Screen");
    public static string Rec_Area_Region => Get("Rec_Area_Region");
    public static string Rec_Fps => Get("Rec_Fps");
    public static string Rec_Cursor => Get("Rec_Cursor");
    public static string Rec_HighlightCursor => Get("Rec_HighlightCursor");
    public static string Rec_HighlightCursorHint => Get("Rec_HighlightCursorHint");
    public static string Rec_Folder => Get("Rec_Folder");
    public static string Rec_ChooseFolder => Get("Rec_ChooseFolder");
    public static string Rec_OpenFolder => Get("Rec_OpenFolder");
    public static string Rec_StartNow => Get("Rec_StartNow");
    public static string Rec_FolderPickTitle => Get("Rec_FolderPickTitle");
    public static string Rec_HotkeyFailed => Get("Rec_HotkeyFailed");
    /// <summary>
    /// Rec_Pause/Rec_Resume and Rec_Paused are three keys, so the paused status text is separate
    /// from the action labels.
    /// </summary>
    public static string Rec_Label => Get("Rec_Label");
    public static string Rec_Paused => Get("Rec_Paused");
    public static string Rec_Pause => Get("Rec_Pause");
    public static string Rec_Resume => Get("Rec_Resume");
    public static string Rec_Stop => Get("Rec_Stop");
    public static string Rec_CancelCountdown => Get("Rec_CancelCountdown");
    public static string Island_Record => Get("Island_Record");
    public static string Rec_PickHint => Get("Rec_PickHint");
    /// <summary>
    /// Recording failures use separate keys for too small, start and stop. Rec_FailedTitle and
    /// Rec_SavedTitle are title keys that pair with whatever body text the caller chooses.
    /// </summary>
    public static string Rec_FailedTitle => Get("Rec_FailedTitle");
    public static string Rec_MoveArea => Get("Rec_MoveArea");
    public static string Rec_TooSmall => Get("Rec_TooSmall");
    public static string Rec_StartFailed => Get("Rec_StartFailed");
    public static string Rec_StopFailed => Get("Rec_StopFailed");
    public static string Rec_SavedTitle => Get("Rec_SavedTitle");
    /// <summary>
    /// RecSetup_ keys give each audio source a label, a switch key and a source key. Mic and System
    /// are handled symmetrically as separate entries.
    /// </summary>
    public static string RecSetup_Title => Get("RecSetup_Title");
    public static string RecSetup_Mic => Get("RecSetup_Mic");
    public static string RecSetup_System => Get("RecSetup_System");
    public static string RecSetup_MicSwitch => Get("RecSetup_MicSwitch");
    public static string RecSetup_SystemSwitch => Get("RecSetup_SystemSwitch");
    public static string RecSetup_MicSource => Get("RecSetup_MicSource");
    public static string RecSetup_SystemSource => Get("RecSetup_SystemSource");
    /// <summary>
    /// RecSetup_NoMic and RecSetup_NoMicShort are two keys, so a long and a short form are fetched
    /// independently.
    /// </summary>
    public static string RecSetup_NoMic => Get("RecSetup_NoMic");
    public static string RecSetup_NoMicShort => Get("RecSetup_NoMicShort");
    public static string RecSetup_MicBlocked => Get("RecSetup_MicBlocked");
    public static string RecSetup_OpenPrivacy => Get("RecSetup_OpenPrivacy");
    public static string RecSetup_Off => Get("RecSetup_Off");
    public static string RecSetup_RecordFrom => Get("RecSetup_RecordFrom");
    public static string RecSetup_RecordPlayingOn => Get("RecSetup_RecordPlayingOn");
    public static string RecSetup_Default => Get("RecSetup_Default");
    public static string RecSetup_AllSound => Get("RecSetup_AllSound");
    /// <summary>
    /// RecSetup_RecordsMic, RecordsSystem, RecordsBoth and VideoOnly are four separate keys.
    /// Selecting one from the switch state happens outside this class.
    /// </summary>
    public static string RecSetup_RecordsMic => Get("RecSetup_RecordsMic");
    public static string RecSetup_RecordsSystem => Get("RecSetup_RecordsSystem");
    public static string RecSetup_RecordsBoth => Get("RecSetup_RecordsBoth");
    public static string RecSetup_VideoOnly => Get("RecSetup_VideoOnly");
    public static string RecSetup_Cancel => Get("RecSetup_Cancel");
    public static string RecSetup_Start => Get("RecSetup_Start");
    /// <summary>
    /// Mute/unmute keys come in pairs for each source. The getter returns one fixed key's text, so
    /// the caller must read the opposite property when the state flips.
    /// </summary>
    public static string Rec_MuteMic => Get("Rec_MuteMic");
    public static string Rec_UnmuteMic => Get("Rec_UnmuteMic");
    public static string Rec_MuteSystem => Get("Rec_MuteSystem");
    public static string Rec_UnmuteSystem => Get("Rec_UnmuteSystem");
    public static string Rec_Audio => Get("Rec_Audio");
    public static string Rec_AudioHint => Get("Rec_AudioHint");
    public static string Rec_SystemDesc => Get("Rec_SystemDesc");
    public static string Rec_MicDesc => Get("Rec_MicDesc");
    /// <summary>
    /// About_ keys cover the update check states (Checking, UpdateAvailable, Downloading,
    /// CheckFailed, UpdateFailed) as separate entries. No property derives one state's text from
    /// another.
    /// </summary>
    public static string Nav_About => Get("Nav_About");
    public static string Nav_Privacy => Get("Nav_Privacy");
    public static string About_Tagline => Get("About_Tagline");
    public static string About_Version => Get("About_Version");
    public static string About_Copyright => Get("About_Copyright");
    public static string About_CheckUpdate => Get("About_CheckUpdate");
    public static string About_Checking => Get("About_Checking");
    public static string About_UpdateAvailable => Get("About_UpdateAvailable");
    public static string About_Install => Get("About_Install");
    public static string About_NotInstalled => Get("About_NotInstalled");
    public static string About_CheckFailed => Get("About_CheckFailed");
    public static string About_Downloading => Get("About_Downloading");
    public static string About_UpdateFailed => Get("About_UpdateFailed");
    /// <summary>
    /// Tray_Update and the Toast_Update pair are independent of the About_ update keys, so the same
    /// update event can use different text in each place.
    /// </summary>
    public static string Tray_Update => Get("Tray_Update");
    public static string Toast_UpdateTitle => Get("Toast_UpdateTitle");
    public static string Toast_UpdateBody => Get("Toast_UpdateBody");
    public static string About_UpdateNote => Get("About_UpdateNote");
    public static string About_Website => Get("About_Website");
    public static string About_Releases => Get("About_Releases");
    public static string About_OpenFailed => Get("About_OpenFailed");
    /// <summary>
    /// Feedback_ keys are fetched one per property with no arguments. Feedback_UploadFailedOne and
    /// Feedback_UploadFailedMany are separate keys for the singular and plural cases.
    /// </summary>
    public static string Feedback_Title => Get("Feedback_Title");
    public static string Feedback_Hint => Get("Feedback_Hint");
    public static string Feedback_Message => Get("Feedback_Message");
    public static string Feedback_Send => Get("Feedback_Send");
    public static string Feedback_Sending => Get("Feedback_Sending");
    public static string Feedback_Sent => Get("Feedback_Sent");
    public static string Feedback_Failed => Get("Feedback_Failed");
    public static string Feedback_Prompt => Get("Feedback_Prompt");
    public static string Feedback_Placeholder => Get("Feedback_Placeholder");
    public static string Feedback_AddPicture => Get("Feedback_AddPicture");
    public static string Feedback_RemovePicture => Get("Feedback_RemovePicture");
    public static string Feedback_PastedName => Get("Feedback_PastedName");
    /// <summary>
    /// Feedback_PictureCount receives no count from this getter. The caller must add any number to
    /// the returned text itself.
    /// </summary>
    public static string Feedback_PictureCount => Get("Feedback_PictureCount");
    public static string Feedback_PicturesFull => Get("Feedback_PicturesFull");
    public static string Feedback_UploadFirst => Get("Feedback_UploadFirst");
    public static string Feedback_Uploading => Get("Feedback_Uploading");
    public static string Feedback_UploadFailedOne => Get("Feedback_UploadFailedOne");
    public static string Feedback_UploadFailedMany => Get("Feedback_UploadFailedMany");
    public static string Feedback_TryAgain => Get("Feedback_TryAgain");
    public static string Feedback_DailyLimit => Get("Feedback_DailyLimit");
    public static string Feedback_SendWithoutPictures => Get("Feedback_SendWithoutPictures");
    public static string Feedback_NotPicture => Get("Feedback_NotPicture");
    public static string Feedback_Unreadable => Get("Feedback_Unreadable");
    /// <summary>
    /// Privacy texts use five Title/Body pairs (Clipboard, Local, Agents, Network, Feedback) plus
    /// intro and action keys. Each half of a pair is its own Get call.
    /// </summary>
    public static string Privacy_Intro => Get("Privacy_Intro");
    public static string Privacy_Clipboard_Title => Get("Privacy_Clipboard_Title");
    public static string Privacy_Clipboard_Body => Get("Privacy_Clipboard_Body");
    public static string Privacy_Local_Title => Get("Privacy_Local_Title");
    public static string Privacy_Local_Body => Get("Privacy_Local_Body");
    public static string Privacy_Agents_Title => Get("Privacy_Agents_Title");
    public static string Privacy_Agents_Body => Get("Privacy_Agents_Body");
    public static string Privacy_Network_Title => Get("Privacy_Network_Title");
    public static string Privacy_Network_Body => Get("Privacy_Network_Body");
    public static string Privacy_Feedback_Title => Get("Privacy_Feedback_Title");
    public static string Privacy_Feedback_Body => Get("Privacy_Feedback_Body");
    public static string Privacy_OpenData => Get("Privacy_OpenData");
    public static string Privacy_OpenFailed => Get("Privacy_OpenFailed");
    /// <summary>
    /// Upload_ result keys (Copied, NotCopied, None) are separate. The choice between them is made
    /// by the caller; this class only returns the text for the key it is given.
    /// </summary>
    public static string Upload_DropTitle => Get("Upload_DropTitle");
    public static string Upload_DropHint => Get("Upload_DropHint");
    public static string Upload_Progress => Get("Upload_Progress");
    public static string Upload_ResultTitle => Get("Upload_ResultTitle");
    public static string Upload_ResultCopied => Get("Upload_ResultCopied");
    public static string Upload_ResultNotCopied => Get("Upload_ResultNotCopied");
    public static string Upload_ResultNone => Get("Upload_ResultNone");
    public static string Upload_CopyLink => Get("Upload_CopyLink");
    public static string Upload_CopyAll => Get("Upload_CopyAll");
    public static string Upload_Copied => Get("Upload_Copied");
    /// <summary>
    /// The upload error keys (TooLarge, TooMany, Unreadable, RateLimited, DailyLimit) are separate
    /// from the similar Feedback_ and Detail_ keys. Changing one does not affect the others.
    /// </summary>
    public static string Upload_TooLarge => Get("Upload_TooLarge");
    public static string Upload_TooMany => Get("Upload_TooMany");
    public static string Upload_Unreadable => Get("Upload_Unreadable");
    public static string Upload_RateLimited => Get("Upload_RateLimited");
    public static string Upload_DailyLimit => Get("Upload_DailyLimit");
}
