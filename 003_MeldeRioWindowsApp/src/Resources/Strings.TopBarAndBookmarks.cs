/*
 * Supplies user-facing texts as read-only static properties, one per key. Each property passes one
 * member of TopBarAndBookmarksKeys to Get and returns whatever string Get gives back, so the key
 * behind each text is fixed in one place and callers can read a text without handling its key. No
 * property stores a value or depends on another, so they can be read in any order and any number
 * of times. Every read makes its own Get call.
 */
namespace MeldeRio.Windows.App.Resources
{
    internal static partial class Strings
    {
        /// <summary>
        /// Every property has this shape: an expression-bodied getter with no backing field.
        /// Reading Battery_MenuChoose calls Get with the key of the same name each time and hands
        /// the result straight back. A caller that keeps the returned string keeps that one value,
        /// and reading the property again asks Get afresh. Adding a text means adding a member to
        /// TopBarAndBookmarksKeys and a matching property. The order of properties in the class has
        /// no effect on lookup.
        /// </summary>
        public static string Battery_MenuChoose => Get(TopBarAndBookmarksKeys.Battery_MenuChoose);
        public static string Battery_LowAria => Get(TopBarAndBookmarksKeys.Battery_LowAria);
        public static string Battery_SettingsTitle => Get(TopBarAndBookmarksKeys.Battery_SettingsTitle);
        public static string Battery_SettingsDesc => Get(TopBarAndBookmarksKeys.Battery_SettingsDesc);
        public static string Battery_SettingsDevices => Get(TopBarAndBookmarksKeys.Battery_SettingsDevices);
        public static string Battery_NotConnected => Get(TopBarAndBookmarksKeys.Battery_NotConnected);
        public static string Battery_ShowOnBar => Get(TopBarAndBookmarksKeys.Battery_ShowOnBar);
        public static string Battery_Footer => Get(TopBarAndBookmarksKeys.Battery_Footer);
        public static string Battery_PillNote => Get(TopBarAndBookmarksKeys.Battery_PillNote);
        public static string Battery_TopBarOffNote => Get(TopBarAndBookmarksKeys.Battery_TopBarOffNote);
        /// <summary>
        /// Row_IslandTopBar and the two Desc_IslandTopBar entries sit among the Battery_ properties
        /// but use their own keys. Their placement changes nothing, since each getter names its key
        /// directly.
        /// </summary>
        public static string Row_IslandTopBar => Get(TopBarAndBookmarksKeys.Row_IslandTopBar);
        public static string Desc_IslandTopBar => Get(TopBarAndBookmarksKeys.Desc_IslandTopBar);
        /// <summary>
        /// Desc_IslandTopBar and Desc_IslandTopBar_Pill are two separate keys fetched by two
        /// separate calls. Nothing here switches between them, so the choice is made wherever they
        /// are read.
        /// </summary>
        public static string Desc_IslandTopBar_Pill => Get(TopBarAndBookmarksKeys.Desc_IslandTopBar_Pill);
        public static string Battery_UseNotch => Get(TopBarAndBookmarksKeys.Battery_UseNotch);
        public static string Battery_EmptyTitle => Get(TopBarAndBookmarksKeys.Battery_EmptyTitle);
        public static string Battery_EmptyBody => Get(TopBarAndBookmarksKeys.Battery_EmptyBody);
        public static string TopBar_GardenNew => Get(TopBarAndBookmarksKeys.TopBar_GardenNew);
        public static string TopBar_GardenOff => Get(TopBarAndBookmarksKeys.TopBar_GardenOff);
        /// <summary>
        /// The update-related texts come as one property per label or tooltip. None of them reads
        /// any update status, so matching a state to TopBar_UpdateDownloading,
        /// TopBar_UpdateInstalling or a retry text happens where they are read. Each property
        /// returns its key's text whatever is going on.
        /// </summary>
        public static string TopBar_UpdateChip => Get(TopBarAndBookmarksKeys.TopBar_UpdateChip);
        public static string TopBar_UpdateDownloading => Get(TopBarAndBookmarksKeys.TopBar_UpdateDownloading);
        public static string TopBar_UpdateInstalling => Get(TopBarAndBookmarksKeys.TopBar_UpdateInstalling);
        public static string TopBar_UpdateRetry => Get(TopBarAndBookmarksKeys.TopBar_UpdateRetry);
        public static string TopBar_UpdateReadyTip => Get(TopBarAndBookmarksKeys.TopBar_UpdateReadyTip);
        public static string TopBar_UpdateDownloadingTip => Get(TopBarAndBookmarksKeys.TopBar_UpdateDownloadingTip);
        public static string TopBar_UpdateInstallingTip => Get(TopBarAndBookmarksKeys.TopBar_UpdateInstallingTip);
        public static string TopBar_UpdateFailedTip => Get(TopBarAndBookmarksKeys.TopBar_UpdateFailedTip);
        public static string TopBar_UpdateNow => Get(TopBarAndBookmarksKeys.TopBar_UpdateNow);
        public static string TopBar_UpdateTryAgain => Get(TopBarAndBookmarksKeys.TopBar_UpdateTryAgain);
        public static string TopBar_UpdateLater => Get(TopBarAndBookmarksKeys.TopBar_UpdateLater);
        public static string TopBar_UpdateLaterNote => Get(TopBarAndBookmarksKeys.TopBar_UpdateLaterNote);
        public static string Garden_TurnedOn => Get(TopBarAndBookmarksKeys.Garden_TurnedOn);
        public static string Garden_TurnedOnToday => Get(TopBarAndBookmarksKeys.Garden_TurnedOnToday);
        public static string TopBar_Clipboard => Get(TopBarAndBookmarksKeys.TopBar_Clipboard);
        public static string TopBar_Screenshot => Get(TopBarAndBookmarksKeys.TopBar_Screenshot);
        public static string TopBar_Record => Get(TopBarAndBookmarksKeys.TopBar_Record);
        public static string TopBar_StopRecording => Get(TopBarAndBookmarksKeys.TopBar_StopRecording);
        public static string TopBar_NewNote => Get(TopBarAndBookmarksKeys.TopBar_NewNote);
        public static string TopBar_SendReceive => Get(TopBarAndBookmarksKeys.TopBar_SendReceive);
        /// <summary>
        /// TopBar_FileWaiting and TopBar_FilesWaiting are separate keys, and neither getter
        /// receives a count. With 1 waiting file or with 3, the choice between them is made where
        /// they are read. Any count placed into the text is also handled outside these getters,
        /// which return the looked-up string unchanged.
        /// </summary>
        public static string TopBar_FileWaiting => Get(TopBarAndBookmarksKeys.TopBar_FileWaiting);
        public static string TopBar_FilesWaiting => Get(TopBarAndBookmarksKeys.TopBar_FilesWaiting);
        /// <summary>
        /// The three water texts are independent lookups. TopBar_WaterDone is not built from
        /// TopBar_Water, so changing one key's text leaves the others untouched.
        /// </summary>
        public static string TopBar_Water => Get(TopBarAndBookmarksKeys.TopBar_Water);
        public static string TopBar_WaterDone => Get(TopBarAndBookmarksKeys.TopBar_WaterDone);
        public static string TopBar_WaterLog => Get(TopBarAndBookmarksKeys.TopBar_WaterLog);
        /// <summary>
        /// The IslandSize settings texts take no arguments. Getters named Default or Reset return
        /// text only and perform no reset or default computation themselves.
        /// </summary>
        public static string Settings_IslandSize => Get(TopBarAndBookmarksKeys.Settings_IslandSize);
        public static string Settings_IslandSize_Text => Get(TopBarAndBookmarksKeys.Settings_IslandSize_Text);
        public static string Settings_IslandSize_Reset => Get(TopBarAndBookmarksKeys.Settings_IslandSize_Reset);
        public static string Settings_IslandSize_Default => Get(TopBarAndBookmarksKeys.Settings_IslandSize_Default);
        /// <summary>
        /// Screen_ properties are plain lookups like the rest. Reading Screen_Identifying or
        /// Screen_Moved triggers nothing beyond the call to Get.
        /// </summary>
        public static string Screen_Title => Get(TopBarAndBookmarksKeys.Screen_Title);
        public static string Screen_Text => Get(TopBarAndBookmarksKeys.Screen_Text);
        public static string Screen_Follow => Get(TopBarAndBookmarksKeys.Screen_Follow);
        public static string Screen_FollowSub => Get(TopBarAndBookmarksKeys.Screen_FollowSub);
        public static string Screen_Name => Get(TopBarAndBookmarksKeys.Screen_Name);
        public static string Screen_Main => Get(TopBarAndBookmarksKeys.Screen_Main);
        public static string Screen_NotConnected => Get(TopBarAndBookmarksKeys.Screen_NotConnected);
        public static string Screen_GoneNote => Get(TopBarAndBookmarksKeys.Screen_GoneNote);
        public static string Screen_Single => Get(TopBarAndBookmarksKeys.Screen_Single);
        public static string Screen_Identify => Get(TopBarAndBookmarksKeys.Screen_Identify);
        public static string Screen_Identifying => Get(TopBarAndBookmarksKeys.Screen_Identifying);
        public static string Screen_MapNote => Get(TopBarAndBookmarksKeys.Screen_MapNote);
        public static string Screen_IdentifyNote => Get(TopBarAndBookmarksKeys.Screen_IdentifyNote);
        public static string Screen_Moved => Get(TopBarAndBookmarksKeys.Screen_Moved);
        public static string Screen_Follows => Get(TopBarAndBookmarksKeys.Screen_Follows);
        public static string Screen_Dragged => Get(TopBarAndBookmarksKeys.Screen_Dragged);
        public static string Screen_New => Get(TopBarAndBookmarksKeys.Screen_New);
        public static string Screen_MapLabel => Get(TopBarAndBookmarksKeys.Screen_MapLabel);
        /// <summary>
        /// Usage_FiveHour and Usage_FiveHourLong, like Usage_Week and Usage_WeekLong, are two keys
        /// each. The short and long forms come from two Get calls, and nothing here shortens one
        /// into the other.
        /// </summary>
        public static string Usage_FiveHour => Get(TopBarAndBookmarksKeys.Usage_FiveHour);
        public static string Usage_Week => Get(TopBarAndBookmarksKeys.Usage_Week);
        public static string Usage_FiveHourLong => Get(TopBarAndBookmarksKeys.Usage_FiveHourLong);
        public static string Usage_WeekLong => Get(TopBarAndBookmarksKeys.Usage_WeekLong);
        /// <summary>
        /// No time value is passed to Usage_ResetsIn or computed here. The getter returns the text
        /// for its key unchanged.
        /// </summary>
        public static string Usage_ResetsIn => Get(TopBarAndBookmarksKeys.Usage_ResetsIn);
        public static string Usage_Tip => Get(TopBarAndBookmarksKeys.Usage_Tip);
        public static string Usage_Active => Get(TopBarAndBookmarksKeys.Usage_Active);
        /// <summary>
        /// The _Short suffix belongs only to the property and key names. The getter shortens
        /// nothing, and Island_Screenshot_Short returns exactly what Get yields for its own key.
        /// </summary>
        public static string Island_Screenshot_Short => Get(TopBarAndBookmarksKeys.Island_Screenshot_Short);
        public static string Island_Settings => Get(TopBarAndBookmarksKeys.Island_Settings);
        public static string Island_SendReceive => Get(TopBarAndBookmarksKeys.Island_SendReceive);
        public static string Island_Record_Short => Get(TopBarAndBookmarksKeys.Island_Record_Short);
        /// <summary>
        /// The Lan_ picking texts are independent lookups. Reading Lan_SelectAll or Lan_ClearPick
        /// does not select or clear anything.
        /// </summary>
        public static string Lan_PeerDetail => Get(TopBarAndBookmarksKeys.Lan_PeerDetail);
        public static string Lan_DropOnPc => Get(TopBarAndBookmarksKeys.Lan_DropOnPc);
        public static string Lan_SendTo => Get(TopBarAndBookmarksKeys.Lan_SendTo);
        public static string Lan_SelectAll => Get(TopBarAndBookmarksKeys.Lan_SelectAll);
        public static string Lan_ClearPick => Get(TopBarAndBookmarksKeys.Lan_ClearPick);
        /// <summary>
        /// Island_SentTo and Island_SentToMany follow the same one-key-per-form rule as the
        /// waiting-file pair. Which one applies for a given number of receivers is decided where
        /// they are read.
        /// </summary>
        public static string Island_SentTo => Get(TopBarAndBookmarksKeys.Island_SentTo);
        public static string Island_SentToMany => Get(TopBarAndBookmarksKeys.Island_SentToMany);
        /// <summary>
        /// Drop_OnePeer and Drop_Peers are a singular and plural pair with separate keys. A peer
        /// count of 1 versus 2 makes no difference to either getter, since neither receives a
        /// number.
        /// </summary>
        public static string Drop_Lan => Get(TopBarAndBookmarksKeys.Drop_Lan);
        public static string Drop_OnePeer => Get(TopBarAndBookmarksKeys.Drop_OnePeer);
        public static string Drop_Peers => Get(TopBarAndBookmarksKeys.Drop_Peers);
        /// <summary>
        /// Note_Untitled returns its key's text like every other property. It is not compared with,
        /// or written into, any note here.
        /// </summary>
        public static string Note_Untitled => Get(TopBarAndBookmarksKeys.Note_Untitled);
        public static string Island_Uploaded => Get(TopBarAndBookmarksKeys.Island_Uploaded);
        public static string Drop_Header => Get(TopBarAndBookmarksKeys.Drop_Header);
        public static string Drop_ShareCode => Get(TopBarAndBookmarksKeys.Drop_ShareCode);
        public static string Drop_ShareLimit => Get(TopBarAndBookmarksKeys.Drop_ShareLimit);
        public static string Upload_DropZone => Get(TopBarAndBookmarksKeys.Upload_DropZone);
        /// <summary>
        /// Island_Lyrics, Island_LyricsSearching and Island_LyricsNotFound each have their own key.
        /// Nothing here tracks a search, so the property matching the current state is picked where
        /// they are read.
        /// </summary>
        public static string Island_AiSessions => Get(TopBarAndBookmarksKeys.Island_AiSessions);
        public static string Island_Lyrics => Get(TopBarAndBookmarksKeys.Island_Lyrics);
        public static string Island_LyricsSearching => Get(TopBarAndBookmarksKeys.Island_LyricsSearching);
        public static string Island_LyricsNotFound => Get(TopBarAndBookmarksKeys.Island_LyricsNotFound);
        public static string Island_Automation => Get(TopBarAndBookmarksKeys.Island_Automation);
        /// <summary>
        /// The four Island_View_ properties are separate keys, one per view name. No getter builds
        /// a name from a view value, so a new view text needs a new key and a new property.
        /// </summary>
        public static string Island_View_Rest => Get(TopBarAndBookmarksKeys.Island_View_Rest);
        public static string Island_View_Music => Get(TopBarAndBookmarksKeys.Island_View_Music);
        public static string Island_View_Expanded => Get(TopBarAndBookmarksKeys.Island_View_Expanded);
        public static string Island_View_Send => Get(TopBarAndBookmarksKeys.Island_View_Send);
        public static string Island_NeedsAnswer => Get(TopBarAndBookmarksKeys.Island_NeedsAnswer);
        /// <summary>
        /// The Toast_ texts are fetched one key at a time. Toast_Copied, Toast_CopiedText,
        /// Toast_CopiedPicture and Toast_CopiedFiles share no base string here, so each can change
        /// on its own.
        /// </summary>
        public static string Toast_Copied => Get(TopBarAndBookmarksKeys.Toast_Copied);
        public static string Toast_CopiedText => Get(TopBarAndBookmarksKeys.Toast_CopiedText);
        public static string Toast_CopiedPicture => Get(TopBarAndBookmarksKeys.Toast_CopiedPicture);
        public static string Toast_CopiedFiles => Get(TopBarAndBookmarksKeys.Toast_CopiedFiles);
        public static string Toast_FromIphoneTitle => Get(TopBarAndBookmarksKeys.Toast_FromIphoneTitle);
        public static string Toast_FromIphone => Get(TopBarAndBookmarksKeys.Toast_FromIphone);
        public static string Toast_Screenshot => Get(TopBarAndBookmarksKeys.Toast_Screenshot);
        public static string Toast_RecordingSaved => Get(TopBarAndBookmarksKeys.Toast_RecordingSaved);
        /// <summary>
        /// Note_ClearPicks and Note_Picked are text lookups with no selection state attached.
        /// Reading them neither clears nor counts picks.
        /// </summary>
        public static string Note_ClearPicks => Get(TopBarAndBookmarksKeys.Note_ClearPicks);
        public static string Note_Picked => Get(TopBarAndBookmarksKeys.Note_Picked);
        public static string Note_CopyImage => Get(TopBarAndBookmarksKeys.Note_CopyImage);
        /// <summary>
        /// Note_CopyImage, Note_CopyImages, Note_ImageCopied and Note_ImagesCopied form two
        /// singular and plural pairs. For 1 image versus 4 a different property is read, since none
        /// of these getters receives a count.
        /// </summary>
        public static string Note_CopyImages => Get(TopBarAndBookmarksKeys.Note_CopyImages);
        public static string Note_ImageCopied => Get(TopBarAndBookmarksKeys.Note_ImageCopied);
        public static string Note_ImagesCopied => Get(TopBarAndBookmarksKeys.Note_ImagesCopied);
        /// <summary>
        /// The File_ texts use one key each. File_Copied and File_CopyShort, for instance, are
        /// distinct keys and no code here relates them.
        /// </summary>
        public static string File_JustSent => Get(TopBarAndBookmarksKeys.File_JustSent);
        public static string File_ExpiredShort => Get(TopBarAndBookmarksKeys.File_ExpiredShort);
        public static string File_Copied => Get(TopBarAndBookmarksKeys.File_Copied);
        public static string File_CopyShort => Get(TopBarAndBookmarksKeys.File_CopyShort);
        public static string File_ReceiveLabel => Get(TopBarAndBookmarksKeys.File_ReceiveLabel);
        public static string File_Open => Get(TopBarAndBookmarksKeys.File_Open);
        public static string File_ReceiveAnother => Get(TopBarAndBookmarksKeys.File_ReceiveAnother);
        public static string File_SavedToDownloads => Get(TopBarAndBookmarksKeys.File_SavedToDownloads);
        public static string File_SentLive => Get(TopBarAndBookmarksKeys.File_SentLive);
        public static string File_NoneSent => Get(TopBarAndBookmarksKeys.File_NoneSent);
        public static string File_Downloading => Get(TopBarAndBookmarksKeys.File_Downloading);
        public static string File_ShareCode => Get(TopBarAndBookmarksKeys.File_ShareCode);
        public static string File_Done => Get(TopBarAndBookmarksKeys.File_Done);
        /// <summary>
        /// The reminder and repeat texts are fixed lookups. Note_Once, Note_EveryDay and Note_Daily
        /// hold no schedule, so matching one to a reminder is decided where they are read.
        /// </summary>
        public static string Reminder_SnoozeButton => Get(TopBarAndBookmarksKeys.Reminder_SnoozeButton);
        public static string Reminder_Meta => Get(TopBarAndBookmarksKeys.Reminder_Meta);
        public static string Note_Repeat => Get(TopBarAndBookmarksKeys.Note_Repeat);
        public static string Note_Once => Get(TopBarAndBookmarksKeys.Note_Once);
        public static string Note_EveryDay => Get(TopBarAndBookmarksKeys.Note_EveryDay);
        public static string Note_Daily => Get(TopBarAndBookmarksKeys.Note_Daily);
        public static string Reminder_MetaDaily => Get(TopBarAndBookmarksKeys.Reminder_MetaDaily);
        public static string Reminder_DoneToday => Get(TopBarAndBookmarksKeys.Reminder_DoneToday);
        /// <summary>
        /// Lan_Decline and Lan_OfferMeta are looked up on each read like the others. Lan_OfferMeta
        /// is passed no sender or file details, so nothing is combined inside the getter.
        /// </summary>
        public static string Lan_Decline => Get(TopBarAndBookmarksKeys.Lan_Decline);
        public static string Lan_OfferMeta => Get(TopBarAndBookmarksKeys.Lan_OfferMeta);
        /// <summary>
        /// The Hub_Qr texts and the Phone_ texts after them are independent keys. Phone_Step1 to
        /// Phone_Step3 are three separate properties, not an indexed list, so the steps appear in
        /// order only if they are read in that order.
        /// </summary>
        public static string Hub_QrTip => Get(TopBarAndBookmarksKeys.Hub_QrTip);
        public static string Hub_QrTitle => Get(TopBarAndBookmarksKeys.Hub_QrTitle);
        public static string Hub_QrHint => Get(TopBarAndBookmarksKeys.Hub_QrHint);
        public static string Phone_Button => Get(TopBarAndBookmarksKeys.Phone_Button);
        public static string Phone_Title => Get(TopBarAndBookmarksKeys.Phone_Title);
        public static string Phone_QrLabel => Get(TopBarAndBookmarksKeys.Phone_QrLabel);
        public static string Phone_Step1 => Get(TopBarAndBookmarksKeys.Phone_Step1);
        public static string Phone_Step2 => Get(TopBarAndBookmarksKeys.Phone_Step2);
        public static string Phone_Step3 => Get(TopBarAndBookmarksKeys.Phone_Step3);
        public static string Phone_Waiting => Get(TopBarAndBookmarksKeys.Phone_Waiting);
        /// <summary>
        /// Phone_Waiting, Phone_Uploading, Phone_Connected, Phone_Receiving and Phone_Saved give
        /// one text per state. None of these getters reads a connection or transfer status.
        /// </summary>
        public static string Phone_Uploading => Get(TopBarAndBookmarksKeys.Phone_Uploading);
        public static string Phone_Connected => Get(TopBarAndBookmarksKeys.Phone_Connected);
        public static string Phone_FileWaiting => Get(TopBarAndBookmarksKeys.Phone_FileWaiting);
        public static string Phone_Receiving => Get(TopBarAndBookmarksKeys.Phone_Receiving);
        public static string Phone_Saved => Get(TopBarAndBookmarksKeys.Phone_Saved);
        public static string Phone_ShowFolder => Get(TopBarAndBookmarksKeys.Phone_ShowFolder);
        public static string Phone_More => Get(TopBarAndBookmarksKeys.Phone_More);
        /// <summary>
        /// The Share_ texts and Upload_OneTitle are plain lookups. Share_Lasts30 carries digits
        /// only in its name, and its getter computes nothing from them.
        /// </summary>
        public static string Share_ScanTitle => Get(TopBarAndBookmarksKeys.Share_ScanTitle);
        public static string Share_ScanFile => Get(TopBarAndBookmarksKeys.Share_ScanFile);
        public static string Share_ScanMedia => Get(TopBarAndBookmarksKeys.Share_ScanMedia);
        public static string Share_Lasts30 => Get(TopBarAndBookmarksKeys.Share_Lasts30);
        public static string Upload_OneTitle => Get(TopBarAndBookmarksKeys.Upload_OneTitle);
        /// <summary>
        /// Inbox_QrNew and Inbox_QrFailed are separate keys for two outcomes. Inbox_SomeDevice and
        /// Inbox_OfferMeta take no device or offer data and return only their keys' texts.
        /// </summary>
        public static string Inbox_QrNew => Get(TopBarAndBookmarksKeys.Inbox_QrNew);
        public static string Inbox_QrFailed => Get(TopBarAndBookmarksKeys.Inbox_QrFailed);
        public static string Inbox_SomeDevice => Get(TopBarAndBookmarksKeys.Inbox_SomeDevice);
        public static string Inbox_OfferMeta => Get(TopBarAndBookmarksKeys.Inbox_OfferMeta);
        /// <summary>
        /// This group has eight Page_ title properties, and Page_Friends sits further down among
        /// the friends texts. Each is its own key, so titles are looked up one by one.
        /// </summary>
        public static string Page_General => Get(TopBarAndBookmarksKeys.Page_General);
        public static string Page_Island => Get(TopBarAndBookmarksKeys.Page_Island);
        public static string Page_Pets => Get(TopBarAndBookmarksKeys.Page_Pets);
        public static string Page_Screenshot => Get(TopBarAndBookmarksKeys.Page_Screenshot);
        public static string Page_Recording => Get(TopBarAndBookmarksKeys.Page_Recording);
        public static string Page_Folders => Get(TopBarAndBookmarksKeys.Page_Folders);
        public static string Page_Agents => Get(TopBarAndBookmarksKeys.Page_Agents);
        public static string Page_Account => Get(TopBarAndBookmarksKeys.Page_Account);
        /// <summary>
        /// Each Desc_ property returns a description for one key. None reads any setting value, so
        /// reading them does not check whether a setting is on.
        /// </summary>
        public static string Desc_Autostart => Get(TopBarAndBookmarksKeys.Desc_Autostart);
        public static string Desc_Notifications => Get(TopBarAndBookmarksKeys.Desc_Notifications);
        public static string Desc_Crash => Get(TopBarAndBookmarksKeys.Desc_Crash);
        public static string Desc_Usage => Get(TopBarAndBookmarksKeys.Desc_Usage);
        public static string Desc_Music => Get(TopBarAndBookmarksKeys.Desc_Music);
        public static string Desc_Clipboard => Get(TopBarAndBookmarksKeys.Desc_Clipboard);
        public static string Desc_QuickPaste => Get(TopBarAndBookmarksKeys.Desc_QuickPaste);
        public static string Desc_Lan => Get(TopBarAndBookmarksKeys.Desc_Lan);
        public static string Desc_Pet => Get(TopBarAndBookmarksKeys.Desc_Pet);
        public static string Desc_PetRoam => Get(TopBarAndBookmarksKeys.Desc_PetRoam);
        public static string Desc_IslandYield => Get(TopBarAndBookmarksKeys.Desc_IslandYield);
        public static string Desc_PetMusic => Get(TopBarAndBookmarksKeys.Desc_PetMusic);
        public static string Desc_Screenshot => Get(TopBarAndBookmarksKeys.Desc_Screenshot);
        public static string Desc_Hotkey => Get(TopBarAndBookmarksKeys.Desc_Hotkey);
        public static string Desc_Recording => Get(TopBarAndBookmarksKeys.Desc_Recording);
        public static string Desc_Cursor => Get(TopBarAndBookmarksKeys.Desc_Cursor);
        /// <summary>
        /// Row_IslandInCapture and Desc_IslandInCapture pair a row label with its description
        /// through two keys. As with Row_IslandTopBar and Desc_IslandTopBar above, they are linked
        /// by name only.
        /// </summary>
        public static string Row_IslandInCapture => Get(TopBarAndBookmarksKeys.Row_IslandInCapture);
        public static string Desc_IslandInCapture => Get(TopBarAndBookmarksKeys.Desc_IslandInCapture);
        public static string Desc_Claude => Get(TopBarAndBookmarksKeys.Desc_Claude);
        public static string Desc_Codex => Get(TopBarAndBookmarksKeys.Desc_Codex);
        public static string Desc_Feedback => Get(TopBarAndBookmarksKeys.Desc_Feedback);
        /// <summary>
        /// Account_SignInFailedShort returns only its key's text. No sign-in result is read here.
        /// </summary>
        public static string Account_SignInFailedShort => Get(TopBarAndBookmarksKeys.Account_SignInFailedShort);
        /// <summary>
        /// Island_Tab_Bookmarks begins the Bm_ texts, fetched one key per property. No shared
        /// prefix string is joined at run time; the Bm_ part exists only in the names.
        /// </summary>
        public static string Island_Tab_Bookmarks => Get(TopBarAndBookmarksKeys.Island_Tab_Bookmarks);
        public static string Bm_AllBookmarks => Get(TopBarAndBookmarksKeys.Bm_AllBookmarks);
        public static string Bm_Folders => Get(TopBarAndBookmarksKeys.Bm_Folders);
        public static string Bm_NewFolder => Get(TopBarAndBookmarksKeys.Bm_NewFolder);
        /// <summary>
        /// Bm_FoldersFullTip, like Bm_Full, Bm_ZoneFull and their hints below, gives text only. No
        /// folder count or limit is checked in any getter, so when the text applies is decided
        /// where it is read.
        /// </summary>
        public static string Bm_FoldersFullTip => Get(TopBarAndBookmarksKeys.Bm_FoldersFullTip);
        public static string Bm_FolderName => Get(TopBarAndBookmarksKeys.Bm_FolderName);
        public static string Bm_Rename => Get(TopBarAndBookmarksKeys.Bm_Rename);
        public static string Bm_Delete => Get(TopBarAndBookmarksKeys.Bm_Delete);
        /// <summary>
        /// Bm_DeleteAsk is a separate key from Bm_Delete. Reading either performs no deletion, and
        /// no folder name is passed into the text here.
        /// </summary>
        public static string Bm_DeleteAsk => Get(TopBarAndBookmarksKeys.Bm_DeleteAsk);
        public static string Bm_Unsorted => Get(TopBarAndBookmarksKeys.Bm_Unsorted);
        public static string Bm_AddFiles => Get(TopBarAndBookmarksKeys.Bm_AddFiles);
        public static string Bm_AddHint => Get(TopBarAndBookmarksKeys.Bm_AddHint);
        public static string Bm_AddFilesMenu => Get(TopBarAndBookmarksKeys.Bm_AddFilesMenu);
        public static string Bm_AddFolderMenu => Get(TopBarAndBookmarksKeys.Bm_AddFolderMenu);
        public static string Bm_Search => Get(TopBarAndBookmarksKeys.Bm_Search);
        /// <summary>
        /// Bm_Results and Bm_ResultsFor are separate keys, and Bm_ResultsFor receives no search
        /// term. Bm_Items and Bm_OneItem form another count pair: 1 item and 7 items need different
        /// properties, since neither getter takes the number.
        /// </summary>
        public static string Bm_Results => Get(TopBarAndBookmarksKeys.Bm_Results);
        public static string Bm_ResultsFor => Get(TopBarAndBookmarksKeys.Bm_ResultsFor);
        public static string Bm_Items => Get(TopBarAndBookmarksKeys.Bm_Items);
        public static string Bm_OneItem => Get(TopBarAndBookmarksKeys.Bm_OneItem);
        public static string Bm_Folder => Get(TopBarAndBookmarksKeys.Bm_Folder);
        public static string Bm_Empty => Get(TopBarAndBookmarksKeys.Bm_Empty);
        public static string Bm_NoMatch => Get(TopBarAndBookmarksKeys.Bm_NoMatch);
        public static string Bm_Missing => Get(TopBarAndBookmarksKeys.Bm_Missing);
        public static string Bm_Open => Get(TopBarAndBookmarksKeys.Bm_Open);
        public static string Bm_ShowInFolder => Get(TopBarAndBookmarksKeys.Bm_ShowInFolder);
        public static string Bm_CopyPath => Get(TopBarAndBookmarksKeys.Bm_CopyPath);
        public static string Bm_MoveTo => Get(TopBarAndBookmarksKeys.Bm_MoveTo);
        public static string Bm_Copy => Get(TopBarAndBookmarksKeys.Bm_Copy);
        public static string Bm_Remove => Get(TopBarAndBookmarksKeys.Bm_Remove);
        public static string Bm_Create => Get(TopBarAndBookmarksKeys.Bm_Create);
        public static string Bm_SaveName => Get(TopBarAndBookmarksKeys.Bm_SaveName);
        /// <summary>
        /// Bm_Cancel and Bm_Close are distinct from Friends_Cancel and Photo_Close further down.
        /// Each passes its own key, so the texts are looked up independently even where the names
        /// look alike.
        /// </summary>
        public static string Bm_Cancel => Get(TopBarAndBookmarksKeys.Bm_Cancel);
        public static string Bm_Close => Get(TopBarAndBookmarksKeys.Bm_Close);
        public static string Bm_OpenFailed => Get(TopBarAndBookmarksKeys.Bm_OpenFailed);
        public static string Bm_Zone => Get(TopBarAndBookmarksKeys.Bm_Zone);
        public static string Bm_ZoneHint => Get(TopBarAndBookmarksKeys.Bm_ZoneHint);
        public static string Bm_DropOnFolder => Get(TopBarAndBookmarksKeys.Bm_DropOnFolder);
        public static string Bm_ScrollMore => Get(TopBarAndBookmarksKeys.Bm_ScrollMore);
        /// <summary>
        /// Bm_Saved, Bm_SavedMany, Bm_SavedIn and Bm_SavedPartial are four separate texts. Saving 1
        /// file reads a different property than saving 5, and no getter receives a folder name or a
        /// count.
        /// </summary>
        public static string Bm_Saved => Get(TopBarAndBookmarksKeys.Bm_Saved);
        public static string Bm_SavedMany => Get(TopBarAndBookmarksKeys.Bm_SavedMany);
        public static string Bm_SavedIn => Get(TopBarAndBookmarksKeys.Bm_SavedIn);
        public static string Bm_SavedPartial => Get(TopBarAndBookmarksKeys.Bm_SavedPartial);
        /// <summary>
        /// Bm_FreeFolders through Bm_GetPremium read no account state. They return their keys'
        /// texts whether or not any limit applies.
        /// </summary>
        public static string Bm_FreeFolders => Get(TopBarAndBookmarksKeys.Bm_FreeFolders);
        public static string Bm_FilesOnFree => Get(TopBarAndBookmarksKeys.Bm_FilesOnFree);
        public static string Bm_Full => Get(TopBarAndBookmarksKeys.Bm_Full);
        public static string Bm_FullHint => Get(TopBarAndBookmarksKeys.Bm_FullHint);
        public static string Bm_ZoneFull => Get(TopBarAndBookmarksKeys.Bm_ZoneFull);
        public static string Bm_ZoneFullHint => Get(TopBarAndBookmarksKeys.Bm_ZoneFullHint);
        public static string Bm_Upgrade => Get(TopBarAndBookmarksKeys.Bm_Upgrade);
        public static string Bm_GetPremium => Get(TopBarAndBookmarksKeys.Bm_GetPremium);
        /// <summary>
        /// Note_AllNotes, Note_Full, Note_FullHint and Note_OnFree are looked up like the Bm_ limit
        /// texts, with no note count involved.
        /// </summary>
        public static string Note_AllNotes => Get(TopBarAndBookmarksKeys.Note_AllNotes);
        public static string Note_Full => Get(TopBarAndBookmarksKeys.Note_Full);
        public static string Note_FullHint => Get(TopBarAndBookmarksKeys.Note_FullHint);
        public static string Note_OnFree => Get(TopBarAndBookmarksKeys.Note_OnFree);
        /// <summary>
        /// The Premium_ texts are four independent lookups. No size or limit value reaches them, so
        /// each returns its key's text on every read.
        /// </summary>
        public static string Premium_TooBig => Get(TopBarAndBookmarksKeys.Premium_TooBig);
        public static string Premium_CloudLimit => Get(TopBarAndBookmarksKeys.Premium_CloudLimit);
        public static string Premium_LanLimit => Get(TopBarAndBookmarksKeys.Premium_LanLimit);
        public static string Premium_VideoLinks => Get(TopBarAndBookmarksKeys.Premium_VideoLinks);
        /// <summary>
        /// Nav_Friends and Page_Friends are two keys, so the navigation label and the page title
        /// come from separate lookups even if they read alike.
        /// </summary>
        public static string Nav_Friends => Get(TopBarAndBookmarksKeys.Nav_Friends);
        public static string Page_Friends => Get(TopBarAndBookmarksKeys.Page_Friends);
        public static string Friends_SignInTitle => Get(TopBarAndBookmarksKeys.Friends_SignInTitle);
        public static string Friends_SignInBody => Get(TopBarAndBookmarksKeys.Friends_SignInBody);
        public static string Friends_GoToAccount => Get(TopBarAndBookmarksKeys.Friends_GoToAccount);
        public static string Friends_Offline => Get(TopBarAndBookmarksKeys.Friends_Offline);
        public static string Friends_Retry => Get(TopBarAndBookmarksKeys.Friends_Retry);
        /// <summary>
        /// Friends_CodeTitle through Friends_Changed cover showing, copying and changing a code.
        /// Reading Friends_CopyCode or Friends_ChangeCode only returns text and touches neither the
        /// clipboard nor any code.
        /// </summary>
        public static string Friends_CodeTitle => Get(TopBarAndBookmarksKeys.Friends_CodeTitle);
        public static string Friends_CodeHint => Get(TopBarAndBookmarksKeys.Friends_CodeHint);
        public static string Friends_CopyCode => Get(TopBarAndBookmarksKeys.Friends_CopyCode);
        public static string Friends_Copied => Get(TopBarAndBookmarksKeys.Friends_Copied);
        public static string Friends_ChangeCode => Get(TopBarAndBookmarksKeys.Friends_ChangeCode);
        public static string Friends_ChangeConfirm => Get(TopBarAndBookmarksKeys.Friends_ChangeConfirm);
        public static string Friends_Cancel => Get(TopBarAndBookmarksKeys.Friends_Cancel);
        public static string Friends_Changed => Get(TopBarAndBookmarksKeys.Friends_Changed);
        public static string Friends_EnterTitle => Get(TopBarAndBookmarksKeys.Friends_EnterTitle);
        public static string Friends_Add => Get(TopBarAndBookmarksKeys.Friends_Add);
        public static string Friends_EnterHint => Get(TopBarAndBookmarksKeys.Friends_EnterHint);
        public static string Friends_Added => Get(TopBarAndBookmarksKeys.Friends_Added);
        /// <summary>
        /// Friends_Wrong, Friends_Already, Friends_LimitYou, Friends_LimitThem, Friends_RateLimited
        /// and Friends_Failed give one text per outcome. The getters inspect no response, so the
        /// matching text is chosen where they are read.
        /// </summary>
        public static string Friends_Wrong => Get(TopBarAndBookmarksKeys.Friends_Wrong);
        public static string Friends_Already => Get(TopBarAndBookmarksKeys.Friends_Already);
        public static string Friends_LimitYou => Get(TopBarAndBookmarksKeys.Friends_LimitYou);
        public static string Friends_GetPremium => Get(TopBarAndBookmarksKeys.Friends_GetPremium);
        public static string Friends_LimitThem => Get(TopBarAndBookmarksKeys.Friends_LimitThem);
        public static string Friends_RateLimited => Get(TopBarAndBookmarksKeys.Friends_RateLimited);
        public static string Friends_Failed => Get(TopBarAndBookmarksKeys.Friends_Failed);
        public static string Friends_InviteTitle => Get(TopBarAndBookmarksKeys.Friends_InviteTitle);
        public static string Friends_InviteBody => Get(TopBarAndBookmarksKeys.Friends_InviteBody);
        public static string Friends_CopyInvite => Get(TopBarAndBookmarksKeys.Friends_CopyInvite);
        public static string Friends_InviteCopied => Get(TopBarAndBookmarksKeys.Friends_InviteCopied);
        public static string Friends_NoSticker => Get(TopBarAndBookmarksKeys.Friends_NoSticker);
        public static string Friends_ListTitle => Get(TopBarAndBookmarksKeys.Friends_ListTitle);
        /// <summary>
        /// Friends_Count and Friends_CountOne are another count pair. Neither getter receives a
        /// number, so the choice for 1 friend versus 6 is made where they are read.
        /// </summary>
        public static string Friends_Count => Get(TopBarAndBookmarksKeys.Friends_Count);
        public static string Friends_CountOne => Get(TopBarAndBookmarksKeys.Friends_CountOne);
        /// <summary>
        /// The Photo_ texts span picking, uploading, compressing and posting, each with its own
        /// key. Nothing here follows an upload, so no getter changes its output as a post proceeds.
        /// </summary>
        public static string Photo_Post => Get(TopBarAndBookmarksKeys.Photo_Post);
        public static string Photo_PaneTitle => Get(TopBarAndBookmarksKeys.Photo_PaneTitle);
        public static string Photo_PaneBody => Get(TopBarAndBookmarksKeys.Photo_PaneBody);
        public static string Photo_Close => Get(TopBarAndBookmarksKeys.Photo_Close);
        public static string Photo_Limit => Get(TopBarAndBookmarksKeys.Photo_Limit);
        public static string Photo_Bad => Get(TopBarAndBookmarksKeys.Photo_Bad);
        public static string Photo_Offline => Get(TopBarAndBookmarksKeys.Photo_Offline);
        public static string Photo_ChoosePc => Get(TopBarAndBookmarksKeys.Photo_ChoosePc);
        public static string Photo_DropHint => Get(TopBarAndBookmarksKeys.Photo_DropHint);
        public static string Photo_Formats => Get(TopBarAndBookmarksKeys.Photo_Formats);
        /// <summary>
        /// The Photo_Qr entries come as title and body pairs for Wait, Scanned, Upload, Expired and
        /// Limit, ten keys in all. A title and its body are two Get calls, so showing both means
        /// reading both properties.
        /// </summary>
        public static string Photo_QrWaitTitle => Get(TopBarAndBookmarksKeys.Photo_QrWaitTitle);
        public static string Photo_QrWaitBody => Get(TopBarAndBookmarksKeys.Photo_QrWaitBody);
        public static string Photo_QrScannedTitle => Get(TopBarAndBookmarksKeys.Photo_QrScannedTitle);
        public static string Photo_QrScannedBody => Get(TopBarAndBookmarksKeys.Photo_QrScannedBody);
        public static string Photo_QrUploadTitle => Get(TopBarAndBookmarksKeys.Photo_QrUploadTitle);
        public static string Photo_QrUploadBody => Get(TopBarAndBookmarksKeys.Photo_QrUploadBody);
        public static string Photo_QrExpiredTitle => Get(TopBarAndBookmarksKeys.Photo_QrExpiredTitle);
        public static string Photo_QrExpiredBody => Get(TopBarAndBookmarksKeys.Photo_QrExpiredBody);
        public static string Photo_QrLimitTitle => Get(TopBarAndBookmarksKeys.Photo_QrLimitTitle);
        public static string Photo_QrLimitBody => Get(TopBarAndBookmarksKeys.Photo_QrLimitBody);
        public static string Photo_NoCode => Get(TopBarAndBookmarksKeys.Photo_NoCode);
        public static string Photo_QrLabel => Get(TopBarAndBookmarksKeys.Photo_QrLabel);
        public static string Photo_Left => Get(TopBarAndBookmarksKeys.Photo_Left);
        public static string Photo_NewCode => Get(TopBarAndBookmarksKeys.Photo_NewCode);
        public static string Photo_Expired => Get(TopBarAndBookmarksKeys.Photo_Expired);
        public static string Photo_Scanned => Get(TopBarAndBookmarksKeys.Photo_Scanned);
        public static string Photo_Uploading => Get(TopBarAndBookmarksKeys.Photo_Uploading);
        /// <summary>
        /// Photo_SizeBig and Photo_SizeSmall take no size value and return fixed lookups. No sizing
        /// or compression happens in these getters.
        /// </summary>
        public static string Photo_SizeBig => Get(TopBarAndBookmarksKeys.Photo_SizeBig);
        public static string Photo_SizeSmall => Get(TopBarAndBookmarksKeys.Photo_SizeSmall);
        public static string Photo_Compressing => Get(TopBarAndBookmarksKeys.Photo_Compressing);
        public static string Photo_Posting => Get(TopBarAndBookmarksKeys.Photo_Posting);
        public static string Photo_Another => Get(TopBarAndBookmarksKeys.Photo_Another);
        public static string Photo_PostPhoto => Get(TopBarAndBookmarksKeys.Photo_PostPhoto);
        public static string Photo_Picked => Get(TopBarAndBookmarksKeys.Photo_Picked);
        public static string Photo_Posted => Get(TopBarAndBookmarksKeys.Photo_Posted);
        public static string Photo_View => Get(TopBarAndBookmarksKeys.Photo_View);
        /// <summary>
        /// Photo_Yours, the last property, follows the same rule: one key and one Get call per
        /// read, with nothing stored.
        /// </summary>
        public static string Photo_Yours => Get(TopBarAndBookmarksKeys.Photo_Yours);

    }
}
