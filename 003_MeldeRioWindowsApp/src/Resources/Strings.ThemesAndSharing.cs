namespace MeldeRio.Windows.App.Resources;

internal static partial class Strings
{
    // ====== file sending ======

    public static string Shot_LinkDailyLimit => Get(Texts.Shot_LinkDailyLimit);
    /// <summary>
    /// Every entry is expression-bodied, so Get runs on each read and nothing is cached here.
    /// Callers that read again after a language change get the new text. A XAML x:Static reference
    /// reads the value only once, at load.
    /// </summary>
    public static string Upload_Failed => Get(Texts.Upload_Failed);
    /// <summary>
    /// The property name and its Texts key are spelled the same on purpose. When adding an entry,
    /// pass the matching key, because the compiler cannot catch a property that points at a
    /// neighbouring key.
    /// </summary>
    public static string File_Sending => Get(Texts.File_Sending);
    public static string File_ExpiresIn => Get(Texts.File_ExpiresIn);
    public static string File_SendFailedTitle => Get(Texts.File_SendFailedTitle);
    public static string File_TooLarge => Get(Texts.File_TooLarge);
    public static string File_PremiumOnly => Get(Texts.File_PremiumOnly);
    public static string File_Unreadable => Get(Texts.File_Unreadable);
    public static string File_CopyCode => Get(Texts.File_CopyCode);
    public static string File_ReceiveHint => Get(Texts.File_ReceiveHint);
    public static string File_Finding => Get(Texts.File_Finding);
    public static string File_NotFound => Get(Texts.File_NotFound);
    public static string File_TooManyTries => Get(Texts.File_TooManyTries);
    public static string File_SaveFailed => Get(Texts.File_SaveFailed);
    public static string File_ReceiveFailed => Get(Texts.File_ReceiveFailed);
    /// <summary>
    /// The class is partial, so a property with the same name declared in another part of Strings
    /// fails to compile. Pick new names with that in mind.
    /// </summary>
    public static string File_HubTitle => Get(Texts.File_HubTitle);

    // ====== notes ======

    public static string Island_Tab_Notes => Get(Texts.Island_Tab_Notes);
    public static string Note_General => Get(Texts.Note_General);
    public static string Note_New => Get(Texts.Note_New);
    public static string Note_Progress => Get(Texts.Note_Progress);
    public static string Note_Title => Get(Texts.Note_Title);
    public static string Note_TitleRequired => Get(Texts.Note_TitleRequired);
    public static string Note_Body => Get(Texts.Note_Body);
    public static string Note_Bold => Get(Texts.Note_Bold);
    public static string Note_Italic => Get(Texts.Note_Italic);
    public static string Note_Underline => Get(Texts.Note_Underline);
    public static string Note_Strike => Get(Texts.Note_Strike);
    public static string Note_Bullets => Get(Texts.Note_Bullets);
    public static string Note_Numbering => Get(Texts.Note_Numbering);
    public static string Note_Checklist => Get(Texts.Note_Checklist);
    public static string Note_AddItem => Get(Texts.Note_AddItem);
    public static string Note_AddItemTip => Get(Texts.Note_AddItemTip);
    public static string Note_Reminder => Get(Texts.Note_Reminder);
    public static string Note_TimePast => Get(Texts.Note_TimePast);
    public static string Note_Save => Get(Texts.Note_Save);
    public static string Note_Cancel => Get(Texts.Note_Cancel);
    public static string Note_Delete => Get(Texts.Note_Delete);
    public static string Note_DeleteConfirm => Get(Texts.Note_DeleteConfirm);
    /// <summary>
    /// Note_Close, Lan_Close and Window_Close each use a separate key, so one screen's wording can
    /// change without affecting the others.
    /// </summary>
    public static string Note_Close => Get(Texts.Note_Close);
    public static string Reminder_SnoozeTip => Get(Texts.Reminder_SnoozeTip);
    public static string Reminder_Done => Get(Texts.Reminder_Done);

    // ====== walkie-talkie ======

    public static string Lan_DropTitle => Get(Texts.Lan_DropTitle);
    /// <summary>
    /// Entries sit under a heading by where they are shown, not by prefix. This one keeps its Pet_
    /// key even though it appears under walkie-talkie, and moving it between headings changes
    /// nothing at runtime.
    /// </summary>
    public static string Pet_PremiumLock => Get(Texts.Pet_PremiumLock);

    // ====== island themes ======

    public static string MusicTheme_None => Get(Texts.MusicTheme_None);
    public static string MusicTheme_Eq => Get(Texts.MusicTheme_Eq);
    public static string MusicTheme_Breathe => Get(Texts.MusicTheme_Breathe);
    public static string MusicTheme_Retro => Get(Texts.MusicTheme_Retro);
    public static string MusicTheme_Drop => Get(Texts.MusicTheme_Drop);
    public static string MusicTheme_Neon => Get(Texts.MusicTheme_Neon);
    public static string MusicTheme_Aurora => Get(Texts.MusicTheme_Aurora);
    public static string MusicTheme_Bolt => Get(Texts.MusicTheme_Bolt);
    public static string MusicTheme_Wave => Get(Texts.MusicTheme_Wave);
    public static string MusicTheme_Marquee => Get(Texts.MusicTheme_Marquee);
    public static string MusicTheme_Spark => Get(Texts.MusicTheme_Spark);
    public static string MusicTheme_Pulse => Get(Texts.MusicTheme_Pulse);
    public static string MusicTheme_Title => Get(Texts.MusicTheme_Title);
    public static string MusicTheme_Text => Get(Texts.MusicTheme_Text);
    public static string MusicTheme_Default => Get(Texts.MusicTheme_Default);
    public static string MusicTheme_Free => Get(Texts.MusicTheme_Free);
    public static string MusicTheme_EdgeNote => Get(Texts.MusicTheme_EdgeNote);

    // ====== theme colors ======

    public static string ThemeColors_Title => Get(Texts.ThemeColors_Title);
    public static string ThemeColors_Skin => Get(Texts.ThemeColors_Skin);
    public static string ThemeColors_Cover => Get(Texts.ThemeColors_Cover);
    public static string ThemeColors_HelpSkin => Get(Texts.ThemeColors_HelpSkin);
    public static string ThemeColors_HelpCover => Get(Texts.ThemeColors_HelpCover);
    public static string ThemeColors_NoArt => Get(Texts.ThemeColors_NoArt);
    public static string ThemeColors_SkinColors => Get(Texts.ThemeColors_SkinColors);

    // ====== island skin category ======

    public static string IslandSkin_Title => Get(Texts.IslandSkin_Title);
    public static string IslandSkin_Text => Get(Texts.IslandSkin_Text);
    public static string IslandSkin_None => Get(Texts.IslandSkin_None);
    public static string IslandSkin_NoneSub => Get(Texts.IslandSkin_NoneSub);
    public static string IslandSkin_Forest => Get(Texts.IslandSkin_Forest);
    public static string IslandSkin_Terraces => Get(Texts.IslandSkin_Terraces);
    public static string IslandSkin_Desert => Get(Texts.IslandSkin_Desert);
    public static string IslandSkin_Crystal => Get(Texts.IslandSkin_Crystal);
    public static string IslandSkin_Moon => Get(Texts.IslandSkin_Moon);
    public static string IslandSkin_Sky => Get(Texts.IslandSkin_Sky);
    public static string IslandSkin_Dawn => Get(Texts.IslandSkin_Dawn);
    public static string IslandSkin_Elf => Get(Texts.IslandSkin_Elf);
    public static string IslandSkin_Livery => Get(Texts.IslandSkin_Livery);
    public static string IslandSkin_NeonKin => Get(Texts.IslandSkin_NeonKin);
    public static string IslandSkin_Visor => Get(Texts.IslandSkin_Visor);
    public static string IslandSkin_Knight => Get(Texts.IslandSkin_Knight);
    public static string IslandSkin_Candy => Get(Texts.IslandSkin_Candy);
    public static string IslandSkin_Wedge => Get(Texts.IslandSkin_Wedge);
    public static string IslandSkin_Sentinel => Get(Texts.IslandSkin_Sentinel);
    public static string IslandSkin_Grasp => Get(Texts.IslandSkin_Grasp);
    public static string IslandSkin_Storm => Get(Texts.IslandSkin_Storm);
    public static string IslandSkin_Awakening => Get(Texts.IslandSkin_Awakening);
    public static string IslandSkin_Warden => Get(Texts.IslandSkin_Warden);
    public static string IslandSkin_Ronin => Get(Texts.IslandSkin_Ronin);
    public static string IslandSkin_GroupScenery => Get(Texts.IslandSkin_GroupScenery);
    public static string IslandSkin_GroupCharacters => Get(Texts.IslandSkin_GroupCharacters);
    public static string IslandSkin_GroupAfterDark => Get(Texts.IslandSkin_GroupAfterDark);
    public static string IslandSkin_FreeNote => Get(Texts.IslandSkin_FreeNote);
    public static string IslandSkin_Premium => Get(Texts.IslandSkin_Premium);
    public static string IslandSkin_PremiumLock => Get(Texts.IslandSkin_PremiumLock);
    /// <summary>
    /// This MusicTheme_ entry is grouped with the skin picker rather than the theme list above. The
    /// Texts key stays MusicTheme_NeedsNowPlaying, so renaming it here would break every caller.
    /// </summary>
    public static string MusicTheme_NeedsNowPlaying => Get(Texts.MusicTheme_NeedsNowPlaying);

    // ====== video → GIF ======

    public static string Premium_VideoOnly => Get(Texts.Premium_VideoOnly);
    public static string Video_DropTitle => Get(Texts.Video_DropTitle);
    public static string Video_DropHint => Get(Texts.Video_DropHint);
    public static string Video_TooLarge => Get(Texts.Video_TooLarge);
    public static string Video_Unsupported => Get(Texts.Video_Unsupported);
    public static string Video_DailyLimit => Get(Texts.Video_DailyLimit);
    public static string Video_ResultTitle => Get(Texts.Video_ResultTitle);

    // ---- walkie-talkie ----
    public static string Lan_OneFile => Get(Texts.Lan_OneFile);
    /// <summary>
    /// Lan_OneFile and Lan_ManyFiles are separate entries with no count parameter. The caller picks
    /// one by number of files, and any count inserted into the text is the caller's job too.
    /// </summary>
    public static string Lan_ManyFiles => Get(Texts.Lan_ManyFiles);
    public static string Lan_Skipped => Get(Texts.Lan_Skipped);
    public static string Folder_Zipping => Get(Texts.Folder_Zipping);
    public static string Folder_Empty => Get(Texts.Folder_Empty);
    public static string Folder_Unreadable => Get(Texts.Folder_Unreadable);
    public static string Lan_FolderFailed => Get(Texts.Lan_FolderFailed);
    public static string Lan_NoPeers => Get(Texts.Lan_NoPeers);
    public static string Lan_Send => Get(Texts.Lan_Send);
    public static string Lan_Cancel => Get(Texts.Lan_Cancel);
    public static string Lan_Close => Get(Texts.Lan_Close);
    public static string Lan_Waiting => Get(Texts.Lan_Waiting);
    public static string Lan_Delivered => Get(Texts.Lan_Delivered);
    public static string Lan_Declined => Get(Texts.Lan_Declined);
    public static string Lan_Failed => Get(Texts.Lan_Failed);
    public static string Lan_OfferOne => Get(Texts.Lan_OfferOne);
    /// <summary>
    /// Lan_OfferOne and Lan_OfferMany follow the same one/many split. Keep both in step when the
    /// offer wording changes.
    /// </summary>
    public static string Lan_OfferMany => Get(Texts.Lan_OfferMany);

    // ---- received panel (copy / edit) ----
    public static string Rpv_CopyPicture => Get(Texts.Rpv_CopyPicture);
    public static string Rpv_CopyLink => Get(Texts.Rpv_CopyLink);
    public static string Rpv_CopyLinkPremium => Get(Texts.Rpv_CopyLinkPremium);
    public static string Rpv_CopyingWhenReady => Get(Texts.Rpv_CopyingWhenReady);
    public static string Rpv_Edit => Get(Texts.Rpv_Edit);
    public static string Rpv_EditingWhenReady => Get(Texts.Rpv_EditingWhenReady);
    public static string Rpv_EditNotKept => Get(Texts.Rpv_EditNotKept);
    public static string Drop_Edit => Get(Texts.Drop_Edit);
    public static string Drop_EditHint => Get(Texts.Drop_EditHint);
    public static string Drop_EditName => Get(Texts.Drop_EditName);

    // ---- sending to phone / story ----
    public static string ToPhone_Sending => Get(Texts.ToPhone_Sending);
    public static string Personal_Title => Get(Texts.Personal_Title);
    public static string Personal_Hint => Get(Texts.Personal_Hint);
    public static string Personal_SignIn => Get(Texts.Personal_SignIn);
    public static string Personal_SignInShort => Get(Texts.Personal_SignInShort);
    public static string Personal_Name => Get(Texts.Personal_Name);
    public static string Personal_NameOut => Get(Texts.Personal_NameOut);
    public static string Personal_DropOnOne => Get(Texts.Personal_DropOnOne);
    public static string Personal_DropOnCard => Get(Texts.Personal_DropOnCard);
    public static string Personal_Phone => Get(Texts.Personal_Phone);
    public static string Personal_PhoneReady => Get(Texts.Personal_PhoneReady);
    public static string Personal_PhoneReadyAny => Get(Texts.Personal_PhoneReadyAny);
    public static string Personal_NoPhone => Get(Texts.Personal_NoPhone);
    public static string Personal_Story => Get(Texts.Personal_Story);
    public static string Personal_StorySub => Get(Texts.Personal_StorySub);
    public static string Personal_StoryPremium => Get(Texts.Personal_StoryPremium);
    public static string Personal_Upgrade => Get(Texts.Personal_Upgrade);
    public static string Personal_TooLong => Get(Texts.Personal_TooLong);
    public static string Personal_Unreadable => Get(Texts.Personal_Unreadable);
    public static string Personal_NeedsHeif => Get(Texts.Personal_NeedsHeif);
    public static string Personal_Resize => Get(Texts.Personal_Resize);
    public static string Story_Posting => Get(Texts.Story_Posting);
    public static string Story_Posted => Get(Texts.Story_Posted);
    public static string Story_Undo => Get(Texts.Story_Undo);
    public static string Story_UndoName => Get(Texts.Story_UndoName);
    public static string Story_Removed => Get(Texts.Story_Removed);
    public static string Story_Failed => Get(Texts.Story_Failed);
    public static string Story_TryAgain => Get(Texts.Story_TryAgain);
    public static string ToPhone_TextSent => Get(Texts.ToPhone_TextSent);

    // ---- Me (sign-in QR) ----
    public static string Me_Title => Get(Texts.Me_Title);
    public static string Me_New => Get(Texts.Me_New);
    public static string Me_Desc => Get(Texts.Me_Desc);
    public static string Me_DescOut => Get(Texts.Me_DescOut);
    public static string Me_SignInFirst => Get(Texts.Me_SignInFirst);
    public static string Me_GoToAccount => Get(Texts.Me_GoToAccount);
    public static string Me_ShowQr => Get(Texts.Me_ShowQr);
    public static string Me_HideQr => Get(Texts.Me_HideQr);
    public static string Me_InUse => Get(Texts.Me_InUse);
    public static string Me_QrName => Get(Texts.Me_QrName);
    public static string Me_QrTitle => Get(Texts.Me_QrTitle);
    public static string Me_QrStep1 => Get(Texts.Me_QrStep1);
    public static string Me_QrStep2 => Get(Texts.Me_QrStep2);
    public static string Me_QrStep3 => Get(Texts.Me_QrStep3);
    public static string Me_QrFoot => Get(Texts.Me_QrFoot);

    // ---- page strip (capture) ----
    public static string Capture_GroupYou => Get(Texts.Capture_GroupYou);
    public static string Capture_NotSetUp => Get(Texts.Capture_NotSetUp);
    public static string Capture_PhoneFirst => Get(Texts.Capture_PhoneFirst);
    public static string Capture_PhoneOffName => Get(Texts.Capture_PhoneOffName);
    public static string Capture_PhoneOn => Get(Texts.Capture_PhoneOn);
    public static string Capture_YourPhone => Get(Texts.Capture_YourPhone);
    public static string Hub_ToPhone => Get(Texts.Hub_ToPhone);
    public static string Hub_PasteText => Get(Texts.Hub_PasteText);
    public static string Hub_Send => Get(Texts.Hub_Send);
    public static string Hub_ChooseFile => Get(Texts.Hub_ChooseFile);
    public static string Hub_SendMore => Get(Texts.Hub_SendMore);
    public static string Hub_NoPhone => Get(Texts.Hub_NoPhone);
    public static string Hub_NoPhoneHint => Get(Texts.Hub_NoPhoneHint);
    public static string Hub_SignInFirst => Get(Texts.Hub_SignInFirst);
    public static string Hub_TextName => Get(Texts.Hub_TextName);
    public static string ToPhone_Sent => Get(Texts.ToPhone_Sent);
    public static string ToPhone_SentMeta => Get(Texts.ToPhone_SentMeta);
    public static string Drop_UpgradeShort => Get(Texts.Drop_UpgradeShort);
    public static string Edit_CantOpen => Get(Texts.Edit_CantOpen);
    /// <summary>
    /// The Spoken variants are separate keys from the visible ones, so the spoken and displayed
    /// wording can differ. Changing one does not change the other.
    /// </summary>
    public static string Edit_CantOpenSpoken => Get(Texts.Edit_CantOpenSpoken);
    public static string Edit_NeedsHeif => Get(Texts.Edit_NeedsHeif);
    public static string Edit_HeifDetail => Get(Texts.Edit_HeifDetail);
    public static string Edit_GetHeif => Get(Texts.Edit_GetHeif);
    public static string Edit_OpeningStore => Get(Texts.Edit_OpeningStore);
    public static string Edit_Dismiss => Get(Texts.Edit_Dismiss);
    public static string Edit_HeifSpoken => Get(Texts.Edit_HeifSpoken);
    public static string Rpv_Getting => Get(Texts.Rpv_Getting);
    public static string Rpv_MakingLink => Get(Texts.Rpv_MakingLink);
    public static string Rpv_MakingLinkSpoken => Get(Texts.Rpv_MakingLinkSpoken);
    public static string Rpv_StageReceive => Get(Texts.Rpv_StageReceive);
    public static string Rpv_StageUpload => Get(Texts.Rpv_StageUpload);
    public static string Rpv_LinkFailed => Get(Texts.Rpv_LinkFailed);
    public static string Rpv_LinkFailedSpoken => Get(Texts.Rpv_LinkFailedSpoken);
    public static string Rpv_Loading => Get(Texts.Rpv_Loading);
    public static string Rpv_TooLarge => Get(Texts.Rpv_TooLarge);
    public static string Rpv_LoadFailed => Get(Texts.Rpv_LoadFailed);
    public static string Rpv_WhyOffline => Get(Texts.Rpv_WhyOffline);
    public static string Rpv_WhyGone => Get(Texts.Rpv_WhyGone);
    public static string Rpv_VideoPremium => Get(Texts.Rpv_VideoPremium);
    public static string Rpv_TookBack => Get(Texts.Rpv_TookBack);
    public static string Rpv_PreviewName => Get(Texts.Rpv_PreviewName);
    public static string Rpv_PreviewLoading => Get(Texts.Rpv_PreviewLoading);
    public static string Rpv_PreviewBig => Get(Texts.Rpv_PreviewBig);
    public static string Rpv_PictureCopied => Get(Texts.Rpv_PictureCopied);
    public static string Shot_SendTip => Get(Texts.Shot_SendTip);
    public static string Shot_GroupLan => Get(Texts.Shot_GroupLan);
    public static string Shot_GroupFriends => Get(Texts.Shot_GroupFriends);
    public static string Shot_Search => Get(Texts.Shot_Search);
    public static string Shot_NoMatch => Get(Texts.Shot_NoMatch);
    public static string Shot_NoMatchHint => Get(Texts.Shot_NoMatchHint);
    public static string Shot_LookingForPcs => Get(Texts.Shot_LookingForPcs);
    public static string Shot_SignInText => Get(Texts.Shot_SignInText);
    public static string Shot_SignIn => Get(Texts.Shot_SignIn);
    public static string Shot_PickHint => Get(Texts.Shot_PickHint);
    public static string Shot_Selected => Get(Texts.Shot_Selected);
    public static string Shot_SelectedHidden => Get(Texts.Shot_SelectedHidden);
    public static string Shot_SendButton => Get(Texts.Shot_SendButton);
    public static string Shot_SendCount => Get(Texts.Shot_SendCount);
    public static string Shot_SendToRecipients => Get(Texts.Shot_SendToRecipients);
    /// <summary>
    /// Shot_SendToRecipientsOne, Shot_SentToTwo and Shot_SentToMore each cover a separate count
    /// case. Which one applies is chosen outside this class.
    /// </summary>
    public static string Shot_SendToRecipientsOne => Get(Texts.Shot_SendToRecipientsOne);
    public static string Shot_RowLan => Get(Texts.Shot_RowLan);
    public static string Shot_RowOnline => Get(Texts.Shot_RowOnline);
    public static string Shot_RowSelected => Get(Texts.Shot_RowSelected);
    public static string Shot_RowNotSelected => Get(Texts.Shot_RowNotSelected);
    public static string Shot_SendingTo => Get(Texts.Shot_SendingTo);
    public static string Shot_SentToTwo => Get(Texts.Shot_SentToTwo);
    public static string Shot_SentToMore => Get(Texts.Shot_SentToMore);
    public static string Shot_SentPartly => Get(Texts.Shot_SentPartly);
    public static string Shot_SendFailed => Get(Texts.Shot_SendFailed);
    /// <summary>
    /// Shot_SentPartly and Shot_SentPartlyFailed are distinct keys. Swapping them compiles cleanly
    /// but shows the wrong message.
    /// </summary>
    public static string Shot_SentPartlyFailed => Get(Texts.Shot_SentPartlyFailed);
    public static string Lan_Download => Get(Texts.Lan_Download);
    public static string Lan_Receiving => Get(Texts.Lan_Receiving);
    public static string Lan_ReceiveFailed => Get(Texts.Lan_ReceiveFailed);
    public static string Note_TimeHint => Get(Texts.Note_TimeHint);
    public static string Note_PresetQuarter => Get(Texts.Note_PresetQuarter);
    public static string Note_PresetHour => Get(Texts.Note_PresetHour);
    public static string Note_PresetEvening => Get(Texts.Note_PresetEvening);
    public static string Note_PresetMorning => Get(Texts.Note_PresetMorning);
    public static string Note_Today => Get(Texts.Note_Today);
    public static string Note_Tomorrow => Get(Texts.Note_Tomorrow);
    public static string Note_Limit => Get(Texts.Note_Limit);
    public static string Nav_Account => Get(Texts.Nav_Account);
    public static string Account_SignedOutTitle => Get(Texts.Account_SignedOutTitle);
    public static string Account_SignedOutBody => Get(Texts.Account_SignedOutBody);
    public static string Account_SignIn => Get(Texts.Account_SignIn);
    public static string Account_Waiting => Get(Texts.Account_Waiting);
    public static string Account_Cancel => Get(Texts.Account_Cancel);
    public static string Account_Premium => Get(Texts.Account_Premium);
    public static string Account_Free => Get(Texts.Account_Free);
    public static string Account_GetPremium => Get(Texts.Account_GetPremium);
    public static string Account_Manage => Get(Texts.Account_Manage);
    public static string Account_Refresh => Get(Texts.Account_Refresh);
    public static string Account_Refreshing => Get(Texts.Account_Refreshing);
    public static string Account_SignOut => Get(Texts.Account_SignOut);
    public static string Account_SignOutConfirm => Get(Texts.Account_SignOutConfirm);
    public static string Account_SignInFailed => Get(Texts.Account_SignInFailed);
    public static string Account_RefreshFailed => Get(Texts.Account_RefreshFailed);
    public static string Account_BrowserDone => Get(Texts.Account_BrowserDone);
    public static string Account_IphoneNote => Get(Texts.Account_IphoneNote);

    // ---- settings groups ----
    public static string Settings_Group_Startup => Get(Texts.Settings_Group_Startup);
    public static string Settings_Group_Reports => Get(Texts.Settings_Group_Reports);

    // ---- account ----
    public static string Account_NotSignedIn => Get(Texts.Account_NotSignedIn);
    public static string Account_PremiumTitle => Get(Texts.Account_PremiumTitle);
    public static string Account_PremiumBlurb => Get(Texts.Account_PremiumBlurb);
    public static string Account_RenewsOn => Get(Texts.Account_RenewsOn);
    public static string Pets_PremiumHint => Get(Texts.Pets_PremiumHint);
    public static string Pets_And => Get(Texts.Pets_And);
    public static string Pets_AllUnlocked => Get(Texts.Pets_AllUnlocked);
    public static string Agents_TrustOnce => Get(Texts.Agents_TrustOnce);
    public static string Agents_OpenHooks => Get(Texts.Agents_OpenHooks);
    public static string Screenshot_Change => Get(Texts.Screenshot_Change);
    public static string Folders_Items => Get(Texts.Folders_Items);
    /// <summary>
    /// Folders_OneItem pairs with Folders_Items above. Nothing here chooses between them, so a
    /// caller that always reads Folders_Items shows the plural form even for one item.
    /// </summary>
    public static string Folders_OneItem => Get(Texts.Folders_OneItem);
    public static string About_UpdatesTitle => Get(Texts.About_UpdatesTitle);
    public static string About_Looking => Get(Texts.About_Looking);
    public static string About_YouHave => Get(Texts.About_YouHave);
    public static string About_KeepUsing => Get(Texts.About_KeepUsing);
    public static string About_DownloadingButton => Get(Texts.About_DownloadingButton);
    public static string About_UpToDateTitle => Get(Texts.About_UpToDateTitle);
    public static string About_CheckedNow => Get(Texts.About_CheckedNow);
    public static string Feedback_Counter => Get(Texts.Feedback_Counter);
    public static string Feedback_SentButton => Get(Texts.Feedback_SentButton);
    public static string Window_Minimize => Get(Texts.Window_Minimize);
    public static string Window_Maximize => Get(Texts.Window_Maximize);
    public static string Window_Close => Get(Texts.Window_Close);
    public static string Settings_IslandTheme => Get(Texts.Settings_IslandTheme);
    public static string Settings_IslandShape => Get(Texts.Settings_IslandShape);
    public static string Settings_IslandShape_Pill => Get(Texts.Settings_IslandShape_Pill);
    public static string Settings_IslandShape_Notch => Get(Texts.Settings_IslandShape_Notch);
    public static string Settings_IslandSize_Notch => Get(Texts.Settings_IslandSize_Notch);
    public static string Desc_IslandYield_TopBar => Get(Texts.Desc_IslandYield_TopBar);
    public static string TopBar_OpenLyrics => Get(Texts.TopBar_OpenLyrics);
    public static string TopBar_LyricsName => Get(Texts.TopBar_LyricsName);
    public static string TopBar_Paused => Get(Texts.TopBar_Paused);
    public static string Settings_MusicTheme_Notch => Get(Texts.Settings_MusicTheme_Notch);
    public static string Settings_TopBarLyrics => Get(Texts.Settings_TopBarLyrics);
    public static string Settings_TopBarLyrics_Text => Get(Texts.Settings_TopBarLyrics_Text);
    public static string TopBar_Settings => Get(Texts.TopBar_Settings);
    public static string Battery_One => Get(Texts.Battery_One);
    public static string Battery_About => Get(Texts.Battery_About);
    /// <summary>
    /// Battery_One, Battery_About and Battery_Many are three separate texts, and the caller chooses
    /// among them. Nothing in this class looks at a battery value.
    /// </summary>
    public static string Battery_Many => Get(Texts.Battery_Many);
    public static string Battery_Aria => Get(Texts.Battery_Aria);
    /// <summary>
    /// Battery_Aria and Battery_AriaDevice are separate from the visible battery texts, so the
    /// announced wording can be changed on its own.
    /// </summary>
    public static string Battery_AriaDevice => Get(Texts.Battery_AriaDevice);
    public static string Battery_MenuTitle => Get(Texts.Battery_MenuTitle);
    public static string Battery_MenuBluetooth => Get(Texts.Battery_MenuBluetooth);
}
