/*
 * Exposes the themes-and-sharing texts of the app as static read-only properties on Strings. Each
 * one passes the ThemesAndSharingKeys member of the same spelling to Get. The properties keep no
 * state and take no arguments. Every read calls Get again, so a caller sees what Get returns at
 * that moment. Any count, name or date a text needs, and any choice between a one-item and a
 * many-item wording, is handled by the caller. The heading comments group entries only loosely,
 * and key prefixes recur under several headings, so search by property name rather than by
 * section.
 */
namespace MeldeRio.Windows.App.Resources;

internal static partial class Strings
{
    // ====== file sending ======

    public static string Shot_LinkDailyLimit => Get(ThemesAndSharingKeys.Shot_LinkDailyLimit);
    /// <summary>
    /// Upload_Failed, File_SendFailedTitle and File_ReceiveFailed read three different keys.
    /// Rewording one failure message leaves the other two unchanged.
    /// </summary>
    public static string Upload_Failed => Get(ThemesAndSharingKeys.Upload_Failed);
    /// <summary>
    /// The property name and its ThemesAndSharingKeys key are spelled the same on purpose. When adding an entry,
    /// pass the matching key, because the compiler cannot catch a property that points at a
    /// neighbouring key.
    /// </summary>
    public static string File_Sending => Get(ThemesAndSharingKeys.File_Sending);
    /// <summary>
    /// Takes no argument, so the expiry to show is not passed here. A caller that needs it in the
    /// sentence has to format it into the returned text itself.
    /// </summary>
    public static string File_ExpiresIn => Get(ThemesAndSharingKeys.File_ExpiresIn);
    public static string File_SendFailedTitle => Get(ThemesAndSharingKeys.File_SendFailedTitle);
    /// <summary>
    /// File_TooLarge, Video_TooLarge and Rpv_TooLarge are separate keys. A size message changed for
    /// one flow has to be changed in each of the others where the same wording is wanted.
    /// </summary>
    public static string File_TooLarge => Get(ThemesAndSharingKeys.File_TooLarge);
    public static string File_PremiumOnly => Get(ThemesAndSharingKeys.File_PremiumOnly);
    public static string File_Unreadable => Get(ThemesAndSharingKeys.File_Unreadable);
    public static string File_CopyCode => Get(ThemesAndSharingKeys.File_CopyCode);
    public static string File_ReceiveHint => Get(ThemesAndSharingKeys.File_ReceiveHint);
    /// <summary>
    /// File_Finding, File_NotFound and File_TooManyTries are independent keys. The order in which
    /// they appear to a user is decided by the caller, not by this list.
    /// </summary>
    public static string File_Finding => Get(ThemesAndSharingKeys.File_Finding);
    public static string File_NotFound => Get(ThemesAndSharingKeys.File_NotFound);
    public static string File_TooManyTries => Get(ThemesAndSharingKeys.File_TooManyTries);
    public static string File_SaveFailed => Get(ThemesAndSharingKeys.File_SaveFailed);
    public static string File_ReceiveFailed => Get(ThemesAndSharingKeys.File_ReceiveFailed);
    public static string File_HubTitle => Get(ThemesAndSharingKeys.File_HubTitle);

    // ====== notes ======

    public static string Island_Tab_Notes => Get(ThemesAndSharingKeys.Island_Tab_Notes);
    public static string Note_General => Get(ThemesAndSharingKeys.Note_General);
    public static string Note_New => Get(ThemesAndSharingKeys.Note_New);
    public static string Note_Progress => Get(ThemesAndSharingKeys.Note_Progress);
    public static string Note_Title => Get(ThemesAndSharingKeys.Note_Title);
    /// <summary>
    /// Note_Title and Note_TitleRequired are two keys, so the field label and the message for a
    /// missing title can be translated apart.
    /// </summary>
    public static string Note_TitleRequired => Get(ThemesAndSharingKeys.Note_TitleRequired);
    public static string Note_Body => Get(ThemesAndSharingKeys.Note_Body);
    public static string Note_Bold => Get(ThemesAndSharingKeys.Note_Bold);
    public static string Note_Italic => Get(ThemesAndSharingKeys.Note_Italic);
    public static string Note_Underline => Get(ThemesAndSharingKeys.Note_Underline);
    public static string Note_Strike => Get(ThemesAndSharingKeys.Note_Strike);
    public static string Note_Bullets => Get(ThemesAndSharingKeys.Note_Bullets);
    public static string Note_Numbering => Get(ThemesAndSharingKeys.Note_Numbering);
    public static string Note_Checklist => Get(ThemesAndSharingKeys.Note_Checklist);
    public static string Note_AddItem => Get(ThemesAndSharingKeys.Note_AddItem);
    public static string Note_AddItemTip => Get(ThemesAndSharingKeys.Note_AddItemTip);
    public static string Note_Reminder => Get(ThemesAndSharingKeys.Note_Reminder);
    public static string Note_TimePast => Get(ThemesAndSharingKeys.Note_TimePast);
    public static string Note_Save => Get(ThemesAndSharingKeys.Note_Save);
    /// <summary>
    /// Note_Cancel, Lan_Cancel and Account_Cancel each read their own key. Every screen can carry
    /// its own wording, and editing one leaves the others as they were.
    /// </summary>
    public static string Note_Cancel => Get(ThemesAndSharingKeys.Note_Cancel);
    public static string Note_Delete => Get(ThemesAndSharingKeys.Note_Delete);
    public static string Note_DeleteConfirm => Get(ThemesAndSharingKeys.Note_DeleteConfirm);
    /// <summary>
    /// Note_Close, Lan_Close and Window_Close are likewise three keys. A shared close label has to
    /// be kept in step by hand in each.
    /// </summary>
    public static string Note_Close => Get(ThemesAndSharingKeys.Note_Close);
    /// <summary>
    /// The Reminder_ prefix differs from Note_ but sits in the notes group. Reminder_Done is a key
    /// distinct from Note_Save and Note_Delete.
    /// </summary>
    public static string Reminder_SnoozeTip => Get(ThemesAndSharingKeys.Reminder_SnoozeTip);
    public static string Reminder_Done => Get(ThemesAndSharingKeys.Reminder_Done);

    // ====== walkie-talkie ======

    public static string Lan_DropTitle => Get(ThemesAndSharingKeys.Lan_DropTitle);
    /// <summary>
    /// Listed under the walkie-talkie heading by position only. Pet_PremiumLock, Pets_PremiumHint
    /// and IslandSkin_PremiumLock are three different keys with different prefixes.
    /// </summary>
    public static string Pet_PremiumLock => Get(ThemesAndSharingKeys.Pet_PremiumLock);

    // ====== island themes ======

    public static string MusicTheme_None => Get(ThemesAndSharingKeys.MusicTheme_None);
    public static string MusicTheme_Eq => Get(ThemesAndSharingKeys.MusicTheme_Eq);
    public static string MusicTheme_Breathe => Get(ThemesAndSharingKeys.MusicTheme_Breathe);
    public static string MusicTheme_Retro => Get(ThemesAndSharingKeys.MusicTheme_Retro);
    public static string MusicTheme_Drop => Get(ThemesAndSharingKeys.MusicTheme_Drop);
    public static string MusicTheme_Neon => Get(ThemesAndSharingKeys.MusicTheme_Neon);
    public static string MusicTheme_Aurora => Get(ThemesAndSharingKeys.MusicTheme_Aurora);
    public static string MusicTheme_Bolt => Get(ThemesAndSharingKeys.MusicTheme_Bolt);
    public static string MusicTheme_Wave => Get(ThemesAndSharingKeys.MusicTheme_Wave);
    public static string MusicTheme_Marquee => Get(ThemesAndSharingKeys.MusicTheme_Marquee);
    public static string MusicTheme_Spark => Get(ThemesAndSharingKeys.MusicTheme_Spark);
    public static string MusicTheme_Pulse => Get(ThemesAndSharingKeys.MusicTheme_Pulse);
    public static string MusicTheme_Title => Get(ThemesAndSharingKeys.MusicTheme_Title);
    public static string MusicTheme_Text => Get(ThemesAndSharingKeys.MusicTheme_Text);
    /// <summary>
    /// MusicTheme_Default and MusicTheme_None are separate keys, so the two can read differently.
    /// </summary>
    public static string MusicTheme_Default => Get(ThemesAndSharingKeys.MusicTheme_Default);
    /// <summary>
    /// MusicTheme_Free, Account_Free and IslandSkin_FreeNote are separate keys. Changing the
    /// wording of one free label does not carry over to the others.
    /// </summary>
    public static string MusicTheme_Free => Get(ThemesAndSharingKeys.MusicTheme_Free);
    /// <summary>
    /// Settings_MusicTheme_Notch near the end is a different key from this one. A note that should
    /// read the same in both places has to be kept in step by hand.
    /// </summary>
    public static string MusicTheme_EdgeNote => Get(ThemesAndSharingKeys.MusicTheme_EdgeNote);

    // ====== theme colors ======

    public static string ThemeColors_Title => Get(ThemesAndSharingKeys.ThemeColors_Title);
    public static string ThemeColors_Skin => Get(ThemesAndSharingKeys.ThemeColors_Skin);
    public static string ThemeColors_Cover => Get(ThemesAndSharingKeys.ThemeColors_Cover);
    public static string ThemeColors_HelpSkin => Get(ThemesAndSharingKeys.ThemeColors_HelpSkin);
    public static string ThemeColors_HelpCover => Get(ThemesAndSharingKeys.ThemeColors_HelpCover);
    public static string ThemeColors_NoArt => Get(ThemesAndSharingKeys.ThemeColors_NoArt);
    public static string ThemeColors_SkinColors => Get(ThemesAndSharingKeys.ThemeColors_SkinColors);

    // ====== island skin category ======

    public static string IslandSkin_Title => Get(ThemesAndSharingKeys.IslandSkin_Title);
    public static string IslandSkin_Text => Get(ThemesAndSharingKeys.IslandSkin_Text);
    /// <summary>
    /// IslandSkin_None and IslandSkin_NoneSub are a pair of keys read separately. A caller showing
    /// both reads two properties.
    /// </summary>
    public static string IslandSkin_None => Get(ThemesAndSharingKeys.IslandSkin_None);
    public static string IslandSkin_NoneSub => Get(ThemesAndSharingKeys.IslandSkin_NoneSub);
    /// <summary>
    /// The twenty lines from IslandSkin_Forest to IslandSkin_Ronin are independent keys. Which skin
    /// falls under which of the three IslandSkin_Group headings below is not set in this file.
    /// </summary>
    public static string IslandSkin_Forest => Get(ThemesAndSharingKeys.IslandSkin_Forest);
    public static string IslandSkin_Terraces => Get(ThemesAndSharingKeys.IslandSkin_Terraces);
    public static string IslandSkin_Desert => Get(ThemesAndSharingKeys.IslandSkin_Desert);
    public static string IslandSkin_Crystal => Get(ThemesAndSharingKeys.IslandSkin_Crystal);
    public static string IslandSkin_Moon => Get(ThemesAndSharingKeys.IslandSkin_Moon);
    public static string IslandSkin_Sky => Get(ThemesAndSharingKeys.IslandSkin_Sky);
    public static string IslandSkin_Dawn => Get(ThemesAndSharingKeys.IslandSkin_Dawn);
    public static string IslandSkin_Elf => Get(ThemesAndSharingKeys.IslandSkin_Elf);
    public static string IslandSkin_Livery => Get(ThemesAndSharingKeys.IslandSkin_Livery);
    public static string IslandSkin_NeonKin => Get(ThemesAndSharingKeys.IslandSkin_NeonKin);
    public static string IslandSkin_Visor => Get(ThemesAndSharingKeys.IslandSkin_Visor);
    public static string IslandSkin_Knight => Get(ThemesAndSharingKeys.IslandSkin_Knight);
    public static string IslandSkin_Candy => Get(ThemesAndSharingKeys.IslandSkin_Candy);
    public static string IslandSkin_Wedge => Get(ThemesAndSharingKeys.IslandSkin_Wedge);
    public static string IslandSkin_Sentinel => Get(ThemesAndSharingKeys.IslandSkin_Sentinel);
    public static string IslandSkin_Grasp => Get(ThemesAndSharingKeys.IslandSkin_Grasp);
    public static string IslandSkin_Storm => Get(ThemesAndSharingKeys.IslandSkin_Storm);
    public static string IslandSkin_Awakening => Get(ThemesAndSharingKeys.IslandSkin_Awakening);
    public static string IslandSkin_Warden => Get(ThemesAndSharingKeys.IslandSkin_Warden);
    public static string IslandSkin_Ronin => Get(ThemesAndSharingKeys.IslandSkin_Ronin);
    /// <summary>
    /// The group headings are plain texts. Adding a fourth group means adding a key and a property
    /// here, since none is built from the others.
    /// </summary>
    public static string IslandSkin_GroupScenery => Get(ThemesAndSharingKeys.IslandSkin_GroupScenery);
    public static string IslandSkin_GroupCharacters => Get(ThemesAndSharingKeys.IslandSkin_GroupCharacters);
    public static string IslandSkin_GroupAfterDark => Get(ThemesAndSharingKeys.IslandSkin_GroupAfterDark);
    public static string IslandSkin_FreeNote => Get(ThemesAndSharingKeys.IslandSkin_FreeNote);
    public static string IslandSkin_Premium => Get(ThemesAndSharingKeys.IslandSkin_Premium);
    /// <summary>
    /// IslandSkin_Premium and IslandSkin_PremiumLock are read apart from each other, so the badge
    /// wording and the lock wording can differ.
    /// </summary>
    public static string IslandSkin_PremiumLock => Get(ThemesAndSharingKeys.IslandSkin_PremiumLock);
    /// <summary>
    /// This MusicTheme_ entry is grouped with the skin picker rather than the theme list above. The
    /// ThemesAndSharingKeys key stays MusicTheme_NeedsNowPlaying, so renaming it here would break every caller.
    /// </summary>
    public static string MusicTheme_NeedsNowPlaying => Get(ThemesAndSharingKeys.MusicTheme_NeedsNowPlaying);

    // ====== video → GIF ======

    public static string Premium_VideoOnly => Get(ThemesAndSharingKeys.Premium_VideoOnly);
    public static string Video_DropTitle => Get(ThemesAndSharingKeys.Video_DropTitle);
    public static string Video_DropHint => Get(ThemesAndSharingKeys.Video_DropHint);
    public static string Video_TooLarge => Get(ThemesAndSharingKeys.Video_TooLarge);
    public static string Video_Unsupported => Get(ThemesAndSharingKeys.Video_Unsupported);
    /// <summary>
    /// Video_DailyLimit and Shot_LinkDailyLimit are two keys. A change to the wording of one daily
    /// limit does not reach the other.
    /// </summary>
    public static string Video_DailyLimit => Get(ThemesAndSharingKeys.Video_DailyLimit);
    public static string Video_ResultTitle => Get(ThemesAndSharingKeys.Video_ResultTitle);

    // ---- walkie-talkie ----
    public static string Lan_OneFile => Get(ThemesAndSharingKeys.Lan_OneFile);
    public static string Lan_ManyFiles => Get(ThemesAndSharingKeys.Lan_ManyFiles);
    public static string Lan_Skipped => Get(ThemesAndSharingKeys.Lan_Skipped);
    /// <summary>
    /// The Folder_ entries sit with the walkie-talkie group. Folders_Items and Folders_OneItem near
    /// the end have a different prefix and are separate keys.
    /// </summary>
    public static string Folder_Zipping => Get(ThemesAndSharingKeys.Folder_Zipping);
    public static string Folder_Empty => Get(ThemesAndSharingKeys.Folder_Empty);
    public static string Folder_Unreadable => Get(ThemesAndSharingKeys.Folder_Unreadable);
    public static string Lan_FolderFailed => Get(ThemesAndSharingKeys.Lan_FolderFailed);
    public static string Lan_NoPeers => Get(ThemesAndSharingKeys.Lan_NoPeers);
    public static string Lan_Send => Get(ThemesAndSharingKeys.Lan_Send);
    public static string Lan_Cancel => Get(ThemesAndSharingKeys.Lan_Cancel);
    public static string Lan_Close => Get(ThemesAndSharingKeys.Lan_Close);
    public static string Lan_Waiting => Get(ThemesAndSharingKeys.Lan_Waiting);
    public static string Lan_Delivered => Get(ThemesAndSharingKeys.Lan_Delivered);
    public static string Lan_Declined => Get(ThemesAndSharingKeys.Lan_Declined);
    public static string Lan_Failed => Get(ThemesAndSharingKeys.Lan_Failed);
    /// <summary>
    /// Lan_OfferOne and Lan_OfferMany are again a one-and-many pair that the caller picks between.
    /// </summary>
    public static string Lan_OfferOne => Get(ThemesAndSharingKeys.Lan_OfferOne);
    public static string Lan_OfferMany => Get(ThemesAndSharingKeys.Lan_OfferMany);

    // ---- received panel (copy / edit) ----
    public static string Rpv_CopyPicture => Get(ThemesAndSharingKeys.Rpv_CopyPicture);
    public static string Rpv_CopyLink => Get(ThemesAndSharingKeys.Rpv_CopyLink);
    /// <summary>
    /// Rpv_CopyLink and Rpv_CopyLinkPremium are distinct keys. Deciding which of them applies is
    /// left to the caller.
    /// </summary>
    public static string Rpv_CopyLinkPremium => Get(ThemesAndSharingKeys.Rpv_CopyLinkPremium);
    /// <summary>
    /// Rpv_CopyingWhenReady and Rpv_EditingWhenReady are separate keys, so the copy and edit flows
    /// can word their wait differently.
    /// </summary>
    public static string Rpv_CopyingWhenReady => Get(ThemesAndSharingKeys.Rpv_CopyingWhenReady);
    public static string Rpv_Edit => Get(ThemesAndSharingKeys.Rpv_Edit);
    public static string Rpv_EditingWhenReady => Get(ThemesAndSharingKeys.Rpv_EditingWhenReady);
    public static string Rpv_EditNotKept => Get(ThemesAndSharingKeys.Rpv_EditNotKept);
    /// <summary>
    /// The Drop_ entries sit with the Rpv_ ones under this heading. Drop_UpgradeShort further down
    /// is another Drop_ key in the capture section.
    /// </summary>
    public static string Drop_Edit => Get(ThemesAndSharingKeys.Drop_Edit);
    public static string Drop_EditHint => Get(ThemesAndSharingKeys.Drop_EditHint);
    public static string Drop_EditName => Get(ThemesAndSharingKeys.Drop_EditName);

    // ---- sending to phone / story ----
    public static string ToPhone_Sending => Get(ThemesAndSharingKeys.ToPhone_Sending);
    public static string Personal_Title => Get(ThemesAndSharingKeys.Personal_Title);
    public static string Personal_Hint => Get(ThemesAndSharingKeys.Personal_Hint);
    /// <summary>
    /// Personal_SignIn and Personal_SignInShort are two keys, so a long and a short wording can sit
    /// side by side. Nothing here chooses between them.
    /// </summary>
    public static string Personal_SignIn => Get(ThemesAndSharingKeys.Personal_SignIn);
    public static string Personal_SignInShort => Get(ThemesAndSharingKeys.Personal_SignInShort);
    /// <summary>
    /// Personal_Name and Personal_NameOut are separate keys, as are Me_Desc and Me_DescOut below.
    /// Each such pair is read apart.
    /// </summary>
    public static string Personal_Name => Get(ThemesAndSharingKeys.Personal_Name);
    public static string Personal_NameOut => Get(ThemesAndSharingKeys.Personal_NameOut);
    public static string Personal_DropOnOne => Get(ThemesAndSharingKeys.Personal_DropOnOne);
    public static string Personal_DropOnCard => Get(ThemesAndSharingKeys.Personal_DropOnCard);
    public static string Personal_Phone => Get(ThemesAndSharingKeys.Personal_Phone);
    public static string Personal_PhoneReady => Get(ThemesAndSharingKeys.Personal_PhoneReady);
    public static string Personal_PhoneReadyAny => Get(ThemesAndSharingKeys.Personal_PhoneReadyAny);
    /// <summary>
    /// Personal_NoPhone and Hub_NoPhone are different keys. A change meant for both has to be made
    /// in each.
    /// </summary>
    public static string Personal_NoPhone => Get(ThemesAndSharingKeys.Personal_NoPhone);
    public static string Personal_Story => Get(ThemesAndSharingKeys.Personal_Story);
    public static string Personal_StorySub => Get(ThemesAndSharingKeys.Personal_StorySub);
    public static string Personal_StoryPremium => Get(ThemesAndSharingKeys.Personal_StoryPremium);
    public static string Personal_Upgrade => Get(ThemesAndSharingKeys.Personal_Upgrade);
    public static string Personal_TooLong => Get(ThemesAndSharingKeys.Personal_TooLong);
    public static string Personal_Unreadable => Get(ThemesAndSharingKeys.Personal_Unreadable);
    /// <summary>
    /// Personal_NeedsHeif and Edit_NeedsHeif read separate keys, so the story flow and the edit
    /// flow can show different wording.
    /// </summary>
    public static string Personal_NeedsHeif => Get(ThemesAndSharingKeys.Personal_NeedsHeif);
    public static string Personal_Resize => Get(ThemesAndSharingKeys.Personal_Resize);
    public static string Story_Posting => Get(ThemesAndSharingKeys.Story_Posting);
    public static string Story_Posted => Get(ThemesAndSharingKeys.Story_Posted);
    /// <summary>
    /// Story_Undo and Story_UndoName are two keys, read independently by whichever caller shows
    /// them.
    /// </summary>
    public static string Story_Undo => Get(ThemesAndSharingKeys.Story_Undo);
    public static string Story_UndoName => Get(ThemesAndSharingKeys.Story_UndoName);
    public static string Story_Removed => Get(ThemesAndSharingKeys.Story_Removed);
    public static string Story_Failed => Get(ThemesAndSharingKeys.Story_Failed);
    public static string Story_TryAgain => Get(ThemesAndSharingKeys.Story_TryAgain);
    public static string ToPhone_TextSent => Get(ThemesAndSharingKeys.ToPhone_TextSent);

    // ---- Me (sign-in QR) ----
    public static string Me_Title => Get(ThemesAndSharingKeys.Me_Title);
    public static string Me_New => Get(ThemesAndSharingKeys.Me_New);
    public static string Me_Desc => Get(ThemesAndSharingKeys.Me_Desc);
    public static string Me_DescOut => Get(ThemesAndSharingKeys.Me_DescOut);
    /// <summary>
    /// Me_SignInFirst, Hub_SignInFirst and Personal_SignIn are three keys for sign-in prompts on
    /// different screens.
    /// </summary>
    public static string Me_SignInFirst => Get(ThemesAndSharingKeys.Me_SignInFirst);
    public static string Me_GoToAccount => Get(ThemesAndSharingKeys.Me_GoToAccount);
    /// <summary>
    /// Me_ShowQr and Me_HideQr are a pair. The caller picks one to match the current QR state.
    /// </summary>
    public static string Me_ShowQr => Get(ThemesAndSharingKeys.Me_ShowQr);
    public static string Me_HideQr => Get(ThemesAndSharingKeys.Me_HideQr);
    public static string Me_InUse => Get(ThemesAndSharingKeys.Me_InUse);
    public static string Me_QrName => Get(ThemesAndSharingKeys.Me_QrName);
    public static string Me_QrTitle => Get(ThemesAndSharingKeys.Me_QrTitle);
    /// <summary>
    /// Me_QrStep1 to Me_QrStep3 are three fixed keys. An extra step would need another key and
    /// property, since nothing here builds the steps from a count.
    /// </summary>
    public static string Me_QrStep1 => Get(ThemesAndSharingKeys.Me_QrStep1);
    public static string Me_QrStep2 => Get(ThemesAndSharingKeys.Me_QrStep2);
    public static string Me_QrStep3 => Get(ThemesAndSharingKeys.Me_QrStep3);
    public static string Me_QrFoot => Get(ThemesAndSharingKeys.Me_QrFoot);

    // ---- page strip (capture) ----
    public static string Capture_GroupYou => Get(ThemesAndSharingKeys.Capture_GroupYou);
    public static string Capture_NotSetUp => Get(ThemesAndSharingKeys.Capture_NotSetUp);
    public static string Capture_PhoneFirst => Get(ThemesAndSharingKeys.Capture_PhoneFirst);
    public static string Capture_PhoneOffName => Get(ThemesAndSharingKeys.Capture_PhoneOffName);
    public static string Capture_PhoneOn => Get(ThemesAndSharingKeys.Capture_PhoneOn);
    public static string Capture_YourPhone => Get(ThemesAndSharingKeys.Capture_YourPhone);
    /// <summary>
    /// The Hub_ entries follow the capture heading without a heading of their own. Hub_Send and
    /// Lan_Send are different keys.
    /// </summary>
    public static string Hub_ToPhone => Get(ThemesAndSharingKeys.Hub_ToPhone);
    public static string Hub_PasteText => Get(ThemesAndSharingKeys.Hub_PasteText);
    public static string Hub_Send => Get(ThemesAndSharingKeys.Hub_Send);
    public static string Hub_ChooseFile => Get(ThemesAndSharingKeys.Hub_ChooseFile);
    public static string Hub_SendMore => Get(ThemesAndSharingKeys.Hub_SendMore);
    public static string Hub_NoPhone => Get(ThemesAndSharingKeys.Hub_NoPhone);
    public static string Hub_NoPhoneHint => Get(ThemesAndSharingKeys.Hub_NoPhoneHint);
    public static string Hub_SignInFirst => Get(ThemesAndSharingKeys.Hub_SignInFirst);
    public static string Hub_TextName => Get(ThemesAndSharingKeys.Hub_TextName);
    public static string ToPhone_Sent => Get(ThemesAndSharingKeys.ToPhone_Sent);
    public static string ToPhone_SentMeta => Get(ThemesAndSharingKeys.ToPhone_SentMeta);
    public static string Drop_UpgradeShort => Get(ThemesAndSharingKeys.Drop_UpgradeShort);
    public static string Edit_CantOpen => Get(ThemesAndSharingKeys.Edit_CantOpen);
    /// <summary>
    /// Edit_CantOpenSpoken has its own key apart from Edit_CantOpen, as do Edit_HeifSpoken,
    /// Rpv_MakingLinkSpoken and Rpv_LinkFailedSpoken. When a visible text changes, its spoken
    /// partner is not updated with it.
    /// </summary>
    public static string Edit_CantOpenSpoken => Get(ThemesAndSharingKeys.Edit_CantOpenSpoken);
    public static string Edit_NeedsHeif => Get(ThemesAndSharingKeys.Edit_NeedsHeif);
    public static string Edit_HeifDetail => Get(ThemesAndSharingKeys.Edit_HeifDetail);
    public static string Edit_GetHeif => Get(ThemesAndSharingKeys.Edit_GetHeif);
    public static string Edit_OpeningStore => Get(ThemesAndSharingKeys.Edit_OpeningStore);
    public static string Edit_Dismiss => Get(ThemesAndSharingKeys.Edit_Dismiss);
    public static string Edit_HeifSpoken => Get(ThemesAndSharingKeys.Edit_HeifSpoken);
    public static string Rpv_Getting => Get(ThemesAndSharingKeys.Rpv_Getting);
    public static string Rpv_MakingLink => Get(ThemesAndSharingKeys.Rpv_MakingLink);
    public static string Rpv_MakingLinkSpoken => Get(ThemesAndSharingKeys.Rpv_MakingLinkSpoken);
    /// <summary>
    /// Rpv_StageReceive and Rpv_StageUpload are separate keys. Showing the right stage is up to the
    /// caller.
    /// </summary>
    public static string Rpv_StageReceive => Get(ThemesAndSharingKeys.Rpv_StageReceive);
    public static string Rpv_StageUpload => Get(ThemesAndSharingKeys.Rpv_StageUpload);
    public static string Rpv_LinkFailed => Get(ThemesAndSharingKeys.Rpv_LinkFailed);
    public static string Rpv_LinkFailedSpoken => Get(ThemesAndSharingKeys.Rpv_LinkFailedSpoken);
    public static string Rpv_Loading => Get(ThemesAndSharingKeys.Rpv_Loading);
    public static string Rpv_TooLarge => Get(ThemesAndSharingKeys.Rpv_TooLarge);
    public static string Rpv_LoadFailed => Get(ThemesAndSharingKeys.Rpv_LoadFailed);
    /// <summary>
    /// Rpv_WhyOffline and Rpv_WhyGone are two independent explanations. Neither is chosen here.
    /// </summary>
    public static string Rpv_WhyOffline => Get(ThemesAndSharingKeys.Rpv_WhyOffline);
    public static string Rpv_WhyGone => Get(ThemesAndSharingKeys.Rpv_WhyGone);
    public static string Rpv_VideoPremium => Get(ThemesAndSharingKeys.Rpv_VideoPremium);
    public static string Rpv_TookBack => Get(ThemesAndSharingKeys.Rpv_TookBack);
    public static string Rpv_PreviewName => Get(ThemesAndSharingKeys.Rpv_PreviewName);
    public static string Rpv_PreviewLoading => Get(ThemesAndSharingKeys.Rpv_PreviewLoading);
    public static string Rpv_PreviewBig => Get(ThemesAndSharingKeys.Rpv_PreviewBig);
    public static string Rpv_PictureCopied => Get(ThemesAndSharingKeys.Rpv_PictureCopied);
    /// <summary>
    /// The Shot_ entries continue from here to Shot_SentPartlyFailed with no heading.
    /// Shot_LinkDailyLimit at the top of the file belongs to the same prefix.
    /// </summary>
    public static string Shot_SendTip => Get(ThemesAndSharingKeys.Shot_SendTip);
    public static string Shot_GroupLan => Get(ThemesAndSharingKeys.Shot_GroupLan);
    public static string Shot_GroupFriends => Get(ThemesAndSharingKeys.Shot_GroupFriends);
    public static string Shot_Search => Get(ThemesAndSharingKeys.Shot_Search);
    public static string Shot_NoMatch => Get(ThemesAndSharingKeys.Shot_NoMatch);
    public static string Shot_NoMatchHint => Get(ThemesAndSharingKeys.Shot_NoMatchHint);
    public static string Shot_LookingForPcs => Get(ThemesAndSharingKeys.Shot_LookingForPcs);
    public static string Shot_SignInText => Get(ThemesAndSharingKeys.Shot_SignInText);
    public static string Shot_SignIn => Get(ThemesAndSharingKeys.Shot_SignIn);
    public static string Shot_PickHint => Get(ThemesAndSharingKeys.Shot_PickHint);
    public static string Shot_Selected => Get(ThemesAndSharingKeys.Shot_Selected);
    public static string Shot_SelectedHidden => Get(ThemesAndSharingKeys.Shot_SelectedHidden);
    public static string Shot_SendButton => Get(ThemesAndSharingKeys.Shot_SendButton);
    /// <summary>
    /// Takes no count. Any number of recipients shown with this text has to be supplied by the
    /// caller.
    /// </summary>
    public static string Shot_SendCount => Get(ThemesAndSharingKeys.Shot_SendCount);
    /// <summary>
    /// Shot_SendToRecipients and Shot_SendToRecipientsOne are another one-and-many pair that the
    /// caller chooses between.
    /// </summary>
    public static string Shot_SendToRecipients => Get(ThemesAndSharingKeys.Shot_SendToRecipients);
    public static string Shot_SendToRecipientsOne => Get(ThemesAndSharingKeys.Shot_SendToRecipientsOne);
    /// <summary>
    /// The four Shot_Row entries read separate keys for the two row kinds and the two selection
    /// states. A caller combines them as it needs.
    /// </summary>
    public static string Shot_RowLan => Get(ThemesAndSharingKeys.Shot_RowLan);
    public static string Shot_RowOnline => Get(ThemesAndSharingKeys.Shot_RowOnline);
    public static string Shot_RowSelected => Get(ThemesAndSharingKeys.Shot_RowSelected);
    public static string Shot_RowNotSelected => Get(ThemesAndSharingKeys.Shot_RowNotSelected);
    public static string Shot_SendingTo => Get(ThemesAndSharingKeys.Shot_SendingTo);
    /// <summary>
    /// Shot_SentToTwo and Shot_SentToMore are distinct keys, so the caller, not this property,
    /// decides which applies for a given number of recipients.
    /// </summary>
    public static string Shot_SentToTwo => Get(ThemesAndSharingKeys.Shot_SentToTwo);
    public static string Shot_SentToMore => Get(ThemesAndSharingKeys.Shot_SentToMore);
    /// <summary>
    /// Shot_SentPartly, Shot_SendFailed and Shot_SentPartlyFailed are three keys. Wording one
    /// outcome leaves the other two untouched.
    /// </summary>
    public static string Shot_SentPartly => Get(ThemesAndSharingKeys.Shot_SentPartly);
    public static string Shot_SendFailed => Get(ThemesAndSharingKeys.Shot_SendFailed);
    public static string Shot_SentPartlyFailed => Get(ThemesAndSharingKeys.Shot_SentPartlyFailed);
    /// <summary>
    /// These Lan_ entries sit away from the two walkie-talkie headings. Lan_ReceiveFailed and
    /// File_ReceiveFailed are different keys.
    /// </summary>
    public static string Lan_Download => Get(ThemesAndSharingKeys.Lan_Download);
    public static string Lan_Receiving => Get(ThemesAndSharingKeys.Lan_Receiving);
    public static string Lan_ReceiveFailed => Get(ThemesAndSharingKeys.Lan_ReceiveFailed);
    /// <summary>
    /// The Note_ entries resume here, well below the notes heading at the top. The preset and day
    /// keys that follow are read one by one with no shared text.
    /// </summary>
    public static string Note_TimeHint => Get(ThemesAndSharingKeys.Note_TimeHint);
    public static string Note_PresetQuarter => Get(ThemesAndSharingKeys.Note_PresetQuarter);
    public static string Note_PresetHour => Get(ThemesAndSharingKeys.Note_PresetHour);
    public static string Note_PresetEvening => Get(ThemesAndSharingKeys.Note_PresetEvening);
    public static string Note_PresetMorning => Get(ThemesAndSharingKeys.Note_PresetMorning);
    public static string Note_Today => Get(ThemesAndSharingKeys.Note_Today);
    public static string Note_Tomorrow => Get(ThemesAndSharingKeys.Note_Tomorrow);
    /// <summary>
    /// Note_Limit takes no argument. Any limit value the text needs is not passed through this
    /// property.
    /// </summary>
    public static string Note_Limit => Get(ThemesAndSharingKeys.Note_Limit);
    /// <summary>
    /// Nav_Account and the Account_ lines after it come before the account heading further down.
    /// That heading does not mark where Account_ keys start.
    /// </summary>
    public static string Nav_Account => Get(ThemesAndSharingKeys.Nav_Account);
    public static string Account_SignedOutTitle => Get(ThemesAndSharingKeys.Account_SignedOutTitle);
    public static string Account_SignedOutBody => Get(ThemesAndSharingKeys.Account_SignedOutBody);
    public static string Account_SignIn => Get(ThemesAndSharingKeys.Account_SignIn);
    public static string Account_Waiting => Get(ThemesAndSharingKeys.Account_Waiting);
    public static string Account_Cancel => Get(ThemesAndSharingKeys.Account_Cancel);
    public static string Account_Premium => Get(ThemesAndSharingKeys.Account_Premium);
    public static string Account_Free => Get(ThemesAndSharingKeys.Account_Free);
    public static string Account_GetPremium => Get(ThemesAndSharingKeys.Account_GetPremium);
    public static string Account_Manage => Get(ThemesAndSharingKeys.Account_Manage);
    public static string Account_Refresh => Get(ThemesAndSharingKeys.Account_Refresh);
    public static string Account_Refreshing => Get(ThemesAndSharingKeys.Account_Refreshing);
    public static string Account_SignOut => Get(ThemesAndSharingKeys.Account_SignOut);
    /// <summary>
    /// Account_SignOutConfirm and Note_DeleteConfirm are separate confirmation keys with no wording
    /// in common.
    /// </summary>
    public static string Account_SignOutConfirm => Get(ThemesAndSharingKeys.Account_SignOutConfirm);
    public static string Account_SignInFailed => Get(ThemesAndSharingKeys.Account_SignInFailed);
    public static string Account_RefreshFailed => Get(ThemesAndSharingKeys.Account_RefreshFailed);
    public static string Account_BrowserDone => Get(ThemesAndSharingKeys.Account_BrowserDone);
    public static string Account_IphoneNote => Get(ThemesAndSharingKeys.Account_IphoneNote);

    // ---- settings groups ----
    public static string Settings_Group_Startup => Get(ThemesAndSharingKeys.Settings_Group_Startup);
    public static string Settings_Group_Reports => Get(ThemesAndSharingKeys.Settings_Group_Reports);

    // ---- account ----
    public static string Account_NotSignedIn => Get(ThemesAndSharingKeys.Account_NotSignedIn);
    public static string Account_PremiumTitle => Get(ThemesAndSharingKeys.Account_PremiumTitle);
    public static string Account_PremiumBlurb => Get(ThemesAndSharingKeys.Account_PremiumBlurb);
    /// <summary>
    /// Takes no date. The renewal date shown with this text is the caller's to format.
    /// </summary>
    public static string Account_RenewsOn => Get(ThemesAndSharingKeys.Account_RenewsOn);
    /// <summary>
    /// Spelled Pets_ with an s, unlike Pet_PremiumLock further up. A search by prefix has to cover
    /// both spellings.
    /// </summary>
    public static string Pets_PremiumHint => Get(ThemesAndSharingKeys.Pets_PremiumHint);
    public static string Pets_And => Get(ThemesAndSharingKeys.Pets_And);
    public static string Pets_AllUnlocked => Get(ThemesAndSharingKeys.Pets_AllUnlocked);
    public static string Agents_TrustOnce => Get(ThemesAndSharingKeys.Agents_TrustOnce);
    public static string Agents_OpenHooks => Get(ThemesAndSharingKeys.Agents_OpenHooks);
    public static string Screenshot_Change => Get(ThemesAndSharingKeys.Screenshot_Change);
    /// <summary>
    /// Folders_Items and Folders_OneItem are a one-and-many pair with no count passed in.
    /// </summary>
    public static string Folders_Items => Get(ThemesAndSharingKeys.Folders_Items);
    public static string Folders_OneItem => Get(ThemesAndSharingKeys.Folders_OneItem);
    public static string About_UpdatesTitle => Get(ThemesAndSharingKeys.About_UpdatesTitle);
    public static string About_Looking => Get(ThemesAndSharingKeys.About_Looking);
    public static string About_YouHave => Get(ThemesAndSharingKeys.About_YouHave);
    public static string About_KeepUsing => Get(ThemesAndSharingKeys.About_KeepUsing);
    public static string About_DownloadingButton => Get(ThemesAndSharingKeys.About_DownloadingButton);
    public static string About_UpToDateTitle => Get(ThemesAndSharingKeys.About_UpToDateTitle);
    public static string About_CheckedNow => Get(ThemesAndSharingKeys.About_CheckedNow);
    /// <summary>
    /// Feedback_Counter takes no numbers. Any count it shows has to be filled in by the caller.
    /// </summary>
    public static string Feedback_Counter => Get(ThemesAndSharingKeys.Feedback_Counter);
    public static string Feedback_SentButton => Get(ThemesAndSharingKeys.Feedback_SentButton);
    /// <summary>
    /// Window_Minimize, Window_Maximize and Window_Close read three keys. None of them shares text
    /// with Note_Close or Lan_Close.
    /// </summary>
    public static string Window_Minimize => Get(ThemesAndSharingKeys.Window_Minimize);
    public static string Window_Maximize => Get(ThemesAndSharingKeys.Window_Maximize);
    public static string Window_Close => Get(ThemesAndSharingKeys.Window_Close);
    public static string Settings_IslandTheme => Get(ThemesAndSharingKeys.Settings_IslandTheme);
    public static string Settings_IslandShape => Get(ThemesAndSharingKeys.Settings_IslandShape);
    public static string Settings_IslandShape_Pill => Get(ThemesAndSharingKeys.Settings_IslandShape_Pill);
    public static string Settings_IslandShape_Notch => Get(ThemesAndSharingKeys.Settings_IslandShape_Notch);
    /// <summary>
    /// Settings_IslandSize_Notch is a different key from Settings_IslandShape_Notch, despite the
    /// similar names.
    /// </summary>
    public static string Settings_IslandSize_Notch => Get(ThemesAndSharingKeys.Settings_IslandSize_Notch);
    public static string Desc_IslandYield_TopBar => Get(ThemesAndSharingKeys.Desc_IslandYield_TopBar);
    /// <summary>
    /// The TopBar_ entries are mixed with the Settings_TopBarLyrics pair. TopBar_Settings at the
    /// end belongs to the same prefix.
    /// </summary>
    public static string TopBar_OpenLyrics => Get(ThemesAndSharingKeys.TopBar_OpenLyrics);
    public static string TopBar_LyricsName => Get(ThemesAndSharingKeys.TopBar_LyricsName);
    public static string TopBar_Paused => Get(ThemesAndSharingKeys.TopBar_Paused);
    public static string Settings_MusicTheme_Notch => Get(ThemesAndSharingKeys.Settings_MusicTheme_Notch);
    public static string Settings_TopBarLyrics => Get(ThemesAndSharingKeys.Settings_TopBarLyrics);
    public static string Settings_TopBarLyrics_Text => Get(ThemesAndSharingKeys.Settings_TopBarLyrics_Text);
    public static string TopBar_Settings => Get(ThemesAndSharingKeys.TopBar_Settings);
    /// <summary>
    /// Battery_One, Battery_About and Battery_Many are three keys with no count passed in. Which
    /// one applies is chosen by the caller.
    /// </summary>
    public static string Battery_One => Get(ThemesAndSharingKeys.Battery_One);
    public static string Battery_About => Get(ThemesAndSharingKeys.Battery_About);
    public static string Battery_Many => Get(ThemesAndSharingKeys.Battery_Many);
    /// <summary>
    /// Battery_Aria and Battery_AriaDevice are separate keys. Updating one leaves the other as it
    /// was.
    /// </summary>
    public static string Battery_Aria => Get(ThemesAndSharingKeys.Battery_Aria);
    public static string Battery_AriaDevice => Get(ThemesAndSharingKeys.Battery_AriaDevice);
    public static string Battery_MenuTitle => Get(ThemesAndSharingKeys.Battery_MenuTitle);
    public static string Battery_MenuBluetooth => Get(ThemesAndSharingKeys.Battery_MenuBluetooth);
}
