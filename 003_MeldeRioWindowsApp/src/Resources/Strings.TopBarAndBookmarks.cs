namespace MeldeRio.Windows.App.Resources
{
    internal static partial class Strings
    {
        /// <summary>
        /// Every property here is expression-bodied, so Get runs again on each read and nothing is
        /// cached in this class. A read made after the current language changes goes through the
        /// lookup again. A value copied into a field or control earlier keeps the old text.
        /// </summary>
        public static string Battery_MenuChoose => Get(S.Battery_MenuChoose);
        public static string Battery_LowAria => Get(S.Battery_LowAria);
        public static string Battery_SettingsTitle => Get(S.Battery_SettingsTitle);
        public static string Battery_SettingsDesc => Get(S.Battery_SettingsDesc);
        public static string Battery_SettingsDevices => Get(S.Battery_SettingsDevices);
        public static string Battery_NotConnected => Get(S.Battery_NotConnected);
        public static string Battery_ShowOnBar => Get(S.Battery_ShowOnBar);
        public static string Battery_Footer => Get(S.Battery_Footer);
        public static string Battery_PillNote => Get(S.Battery_PillNote);
        public static string Battery_TopBarOffNote => Get(S.Battery_TopBarOffNote);
        /// <summary>
        /// These two use a Row_ and Desc_ prefix rather than Battery_. They sit here because they
        /// belong to the battery and top-bar settings shown around them. Moving or renaming them
        /// changes which key is read, not just where the text appears.
        /// </summary>
        public static string Row_IslandTopBar => Get(S.Row_IslandTopBar);
        public static string Desc_IslandTopBar => Get(S.Desc_IslandTopBar);
        /// <summary>
        /// This is a separate key from Desc_IslandTopBar, not a variant picked by Get. Any choice
        /// between the plain text and the _Pill text is made by whoever reads these properties.
        /// </summary>
        public static string Desc_IslandTopBar_Pill => Get(S.Desc_IslandTopBar_Pill);
        public static string Battery_UseNotch => Get(S.Battery_UseNotch);
        public static string Battery_EmptyTitle => Get(S.Battery_EmptyTitle);
        public static string Battery_EmptyBody => Get(S.Battery_EmptyBody);
        public static string TopBar_GardenNew => Get(S.TopBar_GardenNew);
        public static string TopBar_GardenOff => Get(S.TopBar_GardenOff);
        /// <summary>
        /// The update chip has one label, tooltip and button key per state: ready, downloading,
        /// installing and failed. Adding a state means adding a new S key and a matching property
        /// here; nothing in this class derives one text from another.
        /// </summary>
        public static string TopBar_UpdateChip => Get(S.TopBar_UpdateChip);
        public static string TopBar_UpdateDownloading => Get(S.TopBar_UpdateDownloading);
        public static string TopBar_UpdateInstalling => Get(S.TopBar_UpdateInstalling);
        public static string TopBar_UpdateRetry => Get(S.TopBar_UpdateRetry);
        public static string TopBar_UpdateReadyTip => Get(S.TopBar_UpdateReadyTip);
        public static string TopBar_UpdateDownloadingTip => Get(S.TopBar_UpdateDownloadingTip);
        public static string TopBar_UpdateInstallingTip => Get(S.TopBar_UpdateInstallingTip);
        public static string TopBar_UpdateFailedTip => Get(S.TopBar_UpdateFailedTip);
        public static string TopBar_UpdateNow => Get(S.TopBar_UpdateNow);
        public static string TopBar_UpdateTryAgain => Get(S.TopBar_UpdateTryAgain);
        public static string TopBar_UpdateLater => Get(S.TopBar_UpdateLater);
        public static string TopBar_UpdateLaterNote => Get(S.TopBar_UpdateLaterNote);
        public static string Garden_TurnedOn => Get(S.Garden_TurnedOn);
        public static string Garden_TurnedOnToday => Get(S.Garden_TurnedOnToday);
        public static string TopBar_Clipboard => Get(S.TopBar_Clipboard);
        public static string TopBar_Screenshot => Get(S.TopBar_Screenshot);
        public static string TopBar_Record => Get(S.TopBar_Record);
        public static string TopBar_StopRecording => Get(S.TopBar_StopRecording);
        public static string TopBar_NewNote => Get(S.TopBar_NewNote);
        public static string TopBar_SendReceive => Get(S.TopBar_SendReceive);
        /// <summary>
        /// The singular and plural forms are separate keys. This class does no counting, so the
        /// caller picks the form from its own count. A language with more than two plural forms has
        /// only these two texts to choose from.
        /// </summary>
        public static string TopBar_FileWaiting => Get(S.TopBar_FileWaiting);
        public static string TopBar_FilesWaiting => Get(S.TopBar_FilesWaiting);
        public static string TopBar_Water => Get(S.TopBar_Water);
        public static string TopBar_WaterDone => Get(S.TopBar_WaterDone);
        public static string TopBar_WaterLog => Get(S.TopBar_WaterLog);
        public static string Settings_IslandSize => Get(S.Settings_IslandSize);
        public static string Settings_IslandSize_Text => Get(S.Settings_IslandSize_Text);
        public static string Settings_IslandSize_Reset => Get(S.Settings_IslandSize_Reset);
        public static string Settings_IslandSize_Default => Get(S.Settings_IslandSize_Default);
        public static string Screen_Title => Get(S.Screen_Title);
        public static string Screen_Text => Get(S.Screen_Text);
        public static string Screen_Follow => Get(S.Screen_Follow);
        public static string Screen_FollowSub => Get(S.Screen_FollowSub);
        public static string Screen_Name => Get(S.Screen_Name);
        public static string Screen_Main => Get(S.Screen_Main);
        public static string Screen_NotConnected => Get(S.Screen_NotConnected);
        public static string Screen_GoneNote => Get(S.Screen_GoneNote);
        public static string Screen_Single => Get(S.Screen_Single);
        public static string Screen_Identify => Get(S.Screen_Identify);
        public static string Screen_Identifying => Get(S.Screen_Identifying);
        public static string Screen_MapNote => Get(S.Screen_MapNote);
        public static string Screen_IdentifyNote => Get(S.Screen_IdentifyNote);
        public static string Screen_Moved => Get(S.Screen_Moved);
        public static string Screen_Follows => Get(S.Screen_Follows);
        public static string Screen_Dragged => Get(S.Screen_Dragged);
        public static string Screen_New => Get(S.Screen_New);
        public static string Screen_MapLabel => Get(S.Screen_MapLabel);
        /// <summary>
        /// The short and long forms of the five-hour and weekly usage labels are independent keys.
        /// Changing one does not change the other.
        /// </summary>
        public static string Usage_FiveHour => Get(S.Usage_FiveHour);
        public static string Usage_Week => Get(S.Usage_Week);
        public static string Usage_FiveHourLong => Get(S.Usage_FiveHourLong);
        public static string Usage_WeekLong => Get(S.Usage_WeekLong);
        public static string Usage_ResetsIn => Get(S.Usage_ResetsIn);
        public static string Usage_Tip => Get(S.Usage_Tip);
        public static string Usage_Active => Get(S.Usage_Active);
        public static string Island_Screenshot_Short => Get(S.Island_Screenshot_Short);
        public static string Island_Settings => Get(S.Island_Settings);
        public static string Island_SendReceive => Get(S.Island_SendReceive);
        public static string Island_Record_Short => Get(S.Island_Record_Short);
        public static string Lan_PeerDetail => Get(S.Lan_PeerDetail);
        public static string Lan_DropOnPc => Get(S.Lan_DropOnPc);
        public static string Lan_SendTo => Get(S.Lan_SendTo);
        public static string Lan_SelectAll => Get(S.Lan_SelectAll);
        public static string Lan_ClearPick => Get(S.Lan_ClearPick);
        /// <summary>
        /// Island_SentTo and Island_SentToMany are again a singular and plural pair, as are
        /// Drop_OnePeer and Drop_Peers below. The choice between them is left to the reader of the
        /// property.
        /// </summary>
        public static string Island_SentTo => Get(S.Island_SentTo);
        public static string Island_SentToMany => Get(S.Island_SentToMany);
        public static string Drop_Lan => Get(S.Drop_Lan);
        public static string Drop_OnePeer => Get(S.Drop_OnePeer);
        public static string Drop_Peers => Get(S.Drop_Peers);
        public static string Note_Untitled => Get(S.Note_Untitled);
        public static string Island_Uploaded => Get(S.Island_Uploaded);
        public static string Drop_Header => Get(S.Drop_Header);
        public static string Drop_ShareCode => Get(S.Drop_ShareCode);
        public static string Drop_ShareLimit => Get(S.Drop_ShareLimit);
        public static string Upload_DropZone => Get(S.Upload_DropZone);
        public static string Island_AiSessions => Get(S.Island_AiSessions);
        public static string Island_Lyrics => Get(S.Island_Lyrics);
        public static string Island_LyricsSearching => Get(S.Island_LyricsSearching);
        public static string Island_LyricsNotFound => Get(S.Island_LyricsNotFound);
        public static string Island_Automation => Get(S.Island_Automation);
        public static string Island_View_Rest => Get(S.Island_View_Rest);
        public static string Island_View_Music => Get(S.Island_View_Music);
        public static string Island_View_Expanded => Get(S.Island_View_Expanded);
        public static string Island_View_Send => Get(S.Island_View_Send);
        public static string Island_NeedsAnswer => Get(S.Island_NeedsAnswer);
        /// <summary>
        /// The generic Toast_Copied and the text, picture and files variants are distinct keys, and
        /// none falls back to another here. A missing variant is handled only by whatever Get does
        /// for that key.
        /// </summary>
        public static string Toast_Copied => Get(S.Toast_Copied);
        public static string Toast_CopiedText => Get(S.Toast_CopiedText);
        public static string Toast_CopiedPicture => Get(S.Toast_CopiedPicture);
        public static string Toast_CopiedFiles => Get(S.Toast_CopiedFiles);
        public static string Toast_FromIphoneTitle => Get(S.Toast_FromIphoneTitle);
        public static string Toast_FromIphone => Get(S.Toast_FromIphone);
        public static string Toast_Screenshot => Get(S.Toast_Screenshot);
        public static string Toast_RecordingSaved => Get(S.Toast_RecordingSaved);
        public static string Note_ClearPicks => Get(S.Note_ClearPicks);
        public static string Note_Picked => Get(S.Note_Picked);
        public static string Note_CopyImage => Get(S.Note_CopyImage);
        /// <summary>
        /// Note_CopyImage and Note_CopyImages form a singular and plural pair, and so do
        /// Note_ImageCopied and Note_ImagesCopied. Keep both members of each pair when editing.
        /// </summary>
        public static string Note_CopyImages => Get(S.Note_CopyImages);
        public static string Note_ImageCopied => Get(S.Note_ImageCopied);
        public static string Note_ImagesCopied => Get(S.Note_ImagesCopied);
        public static string File_JustSent => Get(S.File_JustSent);
        public static string File_ExpiredShort => Get(S.File_ExpiredShort);
        public static string File_Copied => Get(S.File_Copied);
        public static string File_CopyShort => Get(S.File_CopyShort);
        public static string File_ReceiveLabel => Get(S.File_ReceiveLabel);
        public static string File_Open => Get(S.File_Open);
        public static string File_ReceiveAnother => Get(S.File_ReceiveAnother);
        public static string File_SavedToDownloads => Get(S.File_SavedToDownloads);
        public static string File_SentLive => Get(S.File_SentLive);
        public static string File_NoneSent => Get(S.File_NoneSent);
        public static string File_Downloading => Get(S.File_Downloading);
        public static string File_ShareCode => Get(S.File_ShareCode);
        public static string File_Done => Get(S.File_Done);
        public static string Reminder_SnoozeButton => Get(S.Reminder_SnoozeButton);
        public static string Reminder_Meta => Get(S.Reminder_Meta);
        /// <summary>
        /// Note_EveryDay and Note_Daily are separate keys even though their names are close.
        /// Reminder_Meta and Reminder_MetaDaily are likewise read separately, so each must exist in
        /// every language.
        /// </summary>
        public static string Note_Repeat => Get(S.Note_Repeat);
        public static string Note_Once => Get(S.Note_Once);
        public static string Note_EveryDay => Get(S.Note_EveryDay);
        public static string Note_Daily => Get(S.Note_Daily);
        public static string Reminder_MetaDaily => Get(S.Reminder_MetaDaily);
        public static string Reminder_DoneToday => Get(S.Reminder_DoneToday);
        public static string Lan_Decline => Get(S.Lan_Decline);
        public static string Lan_OfferMeta => Get(S.Lan_OfferMeta);
        public static string Hub_QrTip => Get(S.Hub_QrTip);
        public static string Hub_QrTitle => Get(S.Hub_QrTitle);
        public static string Hub_QrHint => Get(S.Hub_QrHint);
        public static string Phone_Button => Get(S.Phone_Button);
        public static string Phone_Title => Get(S.Phone_Title);
        public static string Phone_QrLabel => Get(S.Phone_QrLabel);
        /// <summary>
        /// The three phone steps are numbered only by their key names. Their order on screen is set
        /// by the caller, not by anything in this class.
        /// </summary>
        public static string Phone_Step1 => Get(S.Phone_Step1);
        public static string Phone_Step2 => Get(S.Phone_Step2);
        public static string Phone_Step3 => Get(S.Phone_Step3);
        public static string Phone_Waiting => Get(S.Phone_Waiting);
        public static string Phone_Uploading => Get(S.Phone_Uploading);
        public static string Phone_Connected => Get(S.Phone_Connected);
        public static string Phone_FileWaiting => Get(S.Phone_FileWaiting);
        public static string Phone_Receiving => Get(S.Phone_Receiving);
        public static string Phone_Saved => Get(S.Phone_Saved);
        public static string Phone_ShowFolder => Get(S.Phone_ShowFolder);
        public static string Phone_More => Get(S.Phone_More);
        public static string Share_ScanTitle => Get(S.Share_ScanTitle);
        public static string Share_ScanFile => Get(S.Share_ScanFile);
        public static string Share_ScanMedia => Get(S.Share_ScanMedia);
        /// <summary>
        /// The number appears only in the key name. The text itself comes from the lookup, so
        /// changing how long a share lasts elsewhere does not update this text.
        /// </summary>
        public static string Share_Lasts30 => Get(S.Share_Lasts30);
        public static string Upload_OneTitle => Get(S.Upload_OneTitle);
        public static string Inbox_QrNew => Get(S.Inbox_QrNew);
        public static string Inbox_QrFailed => Get(S.Inbox_QrFailed);
        public static string Inbox_SomeDevice => Get(S.Inbox_SomeDevice);
        public static string Inbox_OfferMeta => Get(S.Inbox_OfferMeta);
        /// <summary>
        /// These Page_ keys name settings pages. Page_Friends appears further down, next to
        /// Nav_Friends, and is a separate key from it.
        /// </summary>
        public static string Page_General => Get(S.Page_General);
        public static string Page_Island => Get(S.Page_Island);
        public static string Page_Pets => Get(S.Page_Pets);
        public static string Page_Screenshot => Get(S.Page_Screenshot);
        public static string Page_Recording => Get(S.Page_Recording);
        public static string Page_Folders => Get(S.Page_Folders);
        public static string Page_Agents => Get(S.Page_Agents);
        public static string Page_Account => Get(S.Page_Account);
        /// <summary>
        /// The Desc_ keys in this block give one description per settings row. Row_IslandInCapture
        /// is the only row title in the block and is paired with Desc_IslandInCapture.
        /// </summary>
        public static string Desc_Autostart => Get(S.Desc_Autostart);
        public static string Desc_Notifications => Get(S.Desc_Notifications);
        public static string Desc_Crash => Get(S.Desc_Crash);
        public static string Desc_Usage => Get(S.Desc_Usage);
        public static string Desc_Music => Get(S.Desc_Music);
        public static string Desc_Clipboard => Get(S.Desc_Clipboard);
        public static string Desc_QuickPaste => Get(S.Desc_QuickPaste);
        public static string Desc_Lan => Get(S.Desc_Lan);
        public static string Desc_Pet => Get(S.Desc_Pet);
        public static string Desc_PetRoam => Get(S.Desc_PetRoam);
        public static string Desc_IslandYield => Get(S.Desc_IslandYield);
        public static string Desc_PetMusic => Get(S.Desc_PetMusic);
        public static string Desc_Screenshot => Get(S.Desc_Screenshot);
        public static string Desc_Hotkey => Get(S.Desc_Hotkey);
        public static string Desc_Recording => Get(S.Desc_Recording);
        public static string Desc_Cursor => Get(S.Desc_Cursor);
        public static string Row_IslandInCapture => Get(S.Row_IslandInCapture);
        public static string Desc_IslandInCapture => Get(S.Desc_IslandInCapture);
        public static string Desc_Claude => Get(S.Desc_Claude);
        public static string Desc_Codex => Get(S.Desc_Codex);
        public static string Desc_Feedback => Get(S.Desc_Feedback);
        public static string Account_SignInFailedShort => Get(S.Account_SignInFailedShort);
        /// <summary>
        /// The bookmark block keeps its own Bm_Cancel, Bm_Close and Bm_Copy keys rather than
        /// sharing keys with other features. A change to one of these texts affects only the
        /// screens that read the Bm_ property.
        /// </summary>
        public static string Island_Tab_Bookmarks => Get(S.Island_Tab_Bookmarks);
        public static string Bm_AllBookmarks => Get(S.Bm_AllBookmarks);
        public static string Bm_Folders => Get(S.Bm_Folders);
        public static string Bm_NewFolder => Get(S.Bm_NewFolder);
        public static string Bm_FoldersFullTip => Get(S.Bm_FoldersFullTip);
        public static string Bm_FolderName => Get(S.Bm_FolderName);
        public static string Bm_Rename => Get(S.Bm_Rename);
        public static string Bm_Delete => Get(S.Bm_Delete);
        public static string Bm_DeleteAsk => Get(S.Bm_DeleteAsk);
        public static string Bm_Unsorted => Get(S.Bm_Unsorted);
        public static string Bm_AddFiles => Get(S.Bm_AddFiles);
        public static string Bm_AddHint => Get(S.Bm_AddHint);
        public static string Bm_AddFilesMenu => Get(S.Bm_AddFilesMenu);
        public static string Bm_AddFolderMenu => Get(S.Bm_AddFolderMenu);
        public static string Bm_Search => Get(S.Bm_Search);
        public static string Bm_Results => Get(S.Bm_Results);
        public static string Bm_ResultsFor => Get(S.Bm_ResultsFor);
        /// <summary>
        /// Bm_Items and Bm_OneItem are the plural and singular forms of the item count. The caller
        /// chooses between them.
        /// </summary>
        public static string Bm_Items => Get(S.Bm_Items);
        public static string Bm_OneItem => Get(S.Bm_OneItem);
        public static string Bm_Folder => Get(S.Bm_Folder);
        public static string Bm_Empty => Get(S.Bm_Empty);
        public static string Bm_NoMatch => Get(S.Bm_NoMatch);
        public static string Bm_Missing => Get(S.Bm_Missing);
        public static string Bm_Open => Get(S.Bm_Open);
        public static string Bm_ShowInFolder => Get(S.Bm_ShowInFolder);
        public static string Bm_CopyPath => Get(S.Bm_CopyPath);
        public static string Bm_MoveTo => Get(S.Bm_MoveTo);
        public static string Bm_Copy => Get(S.Bm_Copy);
        public static string Bm_Remove => Get(S.Bm_Remove);
        public static string Bm_Create => Get(S.Bm_Create);
        public static string Bm_SaveName => Get(S.Bm_SaveName);
        public static string Bm_Cancel => Get(S.Bm_Cancel);
        public static string Bm_Close => Get(S.Bm_Close);
        public static string Bm_OpenFailed => Get(S.Bm_OpenFailed);
        public static string Bm_Zone => Get(S.Bm_Zone);
        public static string Bm_ZoneHint => Get(S.Bm_ZoneHint);
        public static string Bm_DropOnFolder => Get(S.Bm_DropOnFolder);
        public static string Bm_ScrollMore => Get(S.Bm_ScrollMore);
        public static string Bm_Saved => Get(S.Bm_Saved);
        /// <summary>
        /// Bm_Saved, Bm_SavedMany, Bm_SavedIn and Bm_SavedPartial are four independent keys. Which
        /// one is shown after saving is decided outside this class.
        /// </summary>
        public static string Bm_SavedMany => Get(S.Bm_SavedMany);
        public static string Bm_SavedIn => Get(S.Bm_SavedIn);
        public static string Bm_SavedPartial => Get(S.Bm_SavedPartial);
        /// <summary>
        /// These are the free-tier limit and upgrade texts for bookmarks. Any limit numbers they
        /// mention live in the translated text, not in code here, so a change to the real limit
        /// needs the texts in every language updated as well.
        /// </summary>
        public static string Bm_FreeFolders => Get(S.Bm_FreeFolders);
        public static string Bm_FilesOnFree => Get(S.Bm_FilesOnFree);
        public static string Bm_Full => Get(S.Bm_Full);
        public static string Bm_FullHint => Get(S.Bm_FullHint);
        public static string Bm_ZoneFull => Get(S.Bm_ZoneFull);
        public static string Bm_ZoneFullHint => Get(S.Bm_ZoneFullHint);
        public static string Bm_Upgrade => Get(S.Bm_Upgrade);
        /// <summary>
        /// Bm_GetPremium and Friends_GetPremium are different keys, so their wording can drift
        /// apart between features.
        /// </summary>
        public static string Bm_GetPremium => Get(S.Bm_GetPremium);
        public static string Note_AllNotes => Get(S.Note_AllNotes);
        /// <summary>
        /// The notes limit texts mirror the bookmark ones: Full, FullHint and OnFree. They are
        /// still separate keys with their own translations.
        /// </summary>
        public static string Note_Full => Get(S.Note_Full);
        public static string Note_FullHint => Get(S.Note_FullHint);
        public static string Note_OnFree => Get(S.Note_OnFree);
        /// <summary>
        /// These are the premium limit notices. Any sizes or counts they show are part of each
        /// translation, not computed in this class.
        /// </summary>
        public static string Premium_TooBig => Get(S.Premium_TooBig);
        public static string Premium_CloudLimit => Get(S.Premium_CloudLimit);
        public static string Premium_LanLimit => Get(S.Premium_LanLimit);
        public static string Premium_VideoLinks => Get(S.Premium_VideoLinks);
        public static string Nav_Friends => Get(S.Nav_Friends);
        public static string Page_Friends => Get(S.Page_Friends);
        public static string Friends_SignInTitle => Get(S.Friends_SignInTitle);
        public static string Friends_SignInBody => Get(S.Friends_SignInBody);
        public static string Friends_GoToAccount => Get(S.Friends_GoToAccount);
        public static string Friends_Offline => Get(S.Friends_Offline);
        public static string Friends_Retry => Get(S.Friends_Retry);
        public static string Friends_CodeTitle => Get(S.Friends_CodeTitle);
        public static string Friends_CodeHint => Get(S.Friends_CodeHint);
        public static string Friends_CopyCode => Get(S.Friends_CopyCode);
        public static string Friends_Copied => Get(S.Friends_Copied);
        public static string Friends_ChangeCode => Get(S.Friends_ChangeCode);
        public static string Friends_ChangeConfirm => Get(S.Friends_ChangeConfirm);
        /// <summary>
        /// Friends_Cancel is its own key, distinct from Bm_Cancel.
        /// </summary>
        public static string Friends_Cancel => Get(S.Friends_Cancel);
        public static string Friends_Changed => Get(S.Friends_Changed);
        public static string Friends_EnterTitle => Get(S.Friends_EnterTitle);
        public static string Friends_Add => Get(S.Friends_Add);
        public static string Friends_EnterHint => Get(S.Friends_EnterHint);
        public static string Friends_Added => Get(S.Friends_Added);
        public static string Friends_Wrong => Get(S.Friends_Wrong);
        public static string Friends_Already => Get(S.Friends_Already);
        /// <summary>
        /// Friends_LimitYou is the limit on the current user's side and Friends_LimitThem the limit
        /// on the other person's side. Both exist alongside the generic Friends_RateLimited and
        /// Friends_Failed.
        /// </summary>
        public static string Friends_LimitYou => Get(S.Friends_LimitYou);
        public static string Friends_GetPremium => Get(S.Friends_GetPremium);
        public static string Friends_LimitThem => Get(S.Friends_LimitThem);
        public static string Friends_RateLimited => Get(S.Friends_RateLimited);
        public static string Friends_Failed => Get(S.Friends_Failed);
        public static string Friends_InviteTitle => Get(S.Friends_InviteTitle);
        public static string Friends_InviteBody => Get(S.Friends_InviteBody);
        public static string Friends_CopyInvite => Get(S.Friends_CopyInvite);
        public static string Friends_InviteCopied => Get(S.Friends_InviteCopied);
        public static string Friends_NoSticker => Get(S.Friends_NoSticker);
        public static string Friends_ListTitle => Get(S.Friends_ListTitle);
        /// <summary>
        /// Friends_Count and Friends_CountOne are the plural and singular forms of the friend
        /// count, chosen by the caller.
        /// </summary>
        public static string Friends_Count => Get(S.Friends_Count);
        public static string Friends_CountOne => Get(S.Friends_CountOne);
        public static string Photo_Post => Get(S.Photo_Post);
        public static string Photo_PaneTitle => Get(S.Photo_PaneTitle);
        public static string Photo_PaneBody => Get(S.Photo_PaneBody);
        public static string Photo_Close => Get(S.Photo_Close);
        public static string Photo_Limit => Get(S.Photo_Limit);
        public static string Photo_Bad => Get(S.Photo_Bad);
        public static string Photo_Offline => Get(S.Photo_Offline);
        public static string Photo_ChoosePc => Get(S.Photo_ChoosePc);
        public static string Photo_DropHint => Get(S.Photo_DropHint);
        public static string Photo_Formats => Get(S.Photo_Formats);
        /// <summary>
        /// The QR flow has a title and body key for each state: waiting, scanned, uploading,
        /// expired and limit. The short Photo_Scanned, Photo_Uploading and Photo_Expired keys
        /// further down are separate texts again.
        /// </summary>
        public static string Photo_QrWaitTitle => Get(S.Photo_QrWaitTitle);
        public static string Photo_QrWaitBody => Get(S.Photo_QrWaitBody);
        public static string Photo_QrScannedTitle => Get(S.Photo_QrScannedTitle);
        public static string Photo_QrScannedBody => Get(S.Photo_QrScannedBody);
        public static string Photo_QrUploadTitle => Get(S.Photo_QrUploadTitle);
        public static string Photo_QrUploadBody => Get(S.Photo_QrUploadBody);
        public static string Photo_QrExpiredTitle => Get(S.Photo_QrExpiredTitle);
        public static string Photo_QrExpiredBody => Get(S.Photo_QrExpiredBody);
        public static string Photo_QrLimitTitle => Get(S.Photo_QrLimitTitle);
        public static string Photo_QrLimitBody => Get(S.Photo_QrLimitBody);
        public static string Photo_NoCode => Get(S.Photo_NoCode);
        public static string Photo_QrLabel => Get(S.Photo_QrLabel);
        public static string Photo_Left => Get(S.Photo_Left);
        public static string Photo_NewCode => Get(S.Photo_NewCode);
        public static string Photo_Expired => Get(S.Photo_Expired);
        public static string Photo_Scanned => Get(S.Photo_Scanned);
        public static string Photo_Uploading => Get(S.Photo_Uploading);
        /// <summary>
        /// Photo_SizeBig and Photo_SizeSmall are two separate keys. The choice between them is made
        /// outside this class.
        /// </summary>
        public static string Photo_SizeBig => Get(S.Photo_SizeBig);
        public static string Photo_SizeSmall => Get(S.Photo_SizeSmall);
        public static string Photo_Compressing => Get(S.Photo_Compressing);
        public static string Photo_Posting => Get(S.Photo_Posting);
        public static string Photo_Another => Get(S.Photo_Another);
        public static string Photo_PostPhoto => Get(S.Photo_PostPhoto);
        public static string Photo_Picked => Get(S.Photo_Picked);
        public static string Photo_Posted => Get(S.Photo_Posted);
        public static string Photo_View => Get(S.Photo_View);
        public static string Photo_Yours => Get(S.Photo_Yours);

    }
}
