/*
 * Exposes a block of user-interface text as static read-only properties on the internal partial
 * Strings class, grouped by name prefix such as Photo, Opened, Comments, Video, Friends, Sticker,
 * Account, Crop, Garden and Incense. Each property is expression-bodied: on every read it calls
 * the parameterless ResourceKeys method of the same name and hands that result to Get, returning
 * whatever Get returns. Nothing here stores a value, so the properties share no state and need no
 * call order; any of them can be read at any time, from anywhere in the assembly, without an
 * instance.
 */
namespace MeldeRio.Windows.App.Resources;

internal static partial class Strings
{
    /// <summary>
    /// All the properties below have this shape, and the property name always matches the
    /// ResourceKeys method it calls. Adding an entry means adding a key method and a property with
    /// the same name. A misspelled key method fails to compile. Pairing a property with a different
    /// existing key compiles fine but returns the wrong text, so check both names when copying a
    /// line.
    /// </summary>
    public static string Photo_Theirs => Get(ResourceKeys.Photo_Theirs());

    /// <summary>
    /// The Mine, Friend and Gone variants are separate properties with separate keys. Nothing here
    /// picks among them, so calling code must decide which one fits the item it shows.
    /// </summary>
    public static string Photo_MetaMine => Get(ResourceKeys.Photo_MetaMine());

    public static string Photo_MetaFriend => Get(ResourceKeys.Photo_MetaFriend());

    public static string Photo_MetaGone => Get(ResourceKeys.Photo_MetaGone());

    /// <summary>
    /// Because the getter runs Get on every read, a caller that stores the returned string keeps
    /// that copy. A caller that reads the property again gets whatever Get returns at that moment.
    /// </summary>
    public static string Photo_Loading => Get(ResourceKeys.Photo_Loading());

    public static string Photo_GoneTitle => Get(ResourceKeys.Photo_GoneTitle());

    public static string Photo_GoneBody => Get(ResourceKeys.Photo_GoneBody());

    /// <summary>
    /// These getters take no arguments, so Get receives only a key. Choosing between the one, many
    /// and none forms, and supplying any count or name the text needs, is left to the caller.
    /// </summary>
    public static string Opened_ByOne => Get(ResourceKeys.Opened_ByOne());

    public static string Opened_ByMany => Get(ResourceKeys.Opened_ByMany());

    public static string Opened_None => Get(ResourceKeys.Opened_None());

    public static string Opened_EmptyBody => Get(ResourceKeys.Opened_EmptyBody());

    /// <summary>
    /// Opened_Offline, Opened_OfflineTitle and Opened_OfflineBody go through three distinct keys.
    /// Changing the text behind one key leaves the other two untouched.
    /// </summary>
    public static string Opened_Offline => Get(ResourceKeys.Opened_Offline());

    public static string Opened_OfflineTitle => Get(ResourceKeys.Opened_OfflineTitle());

    public static string Opened_OfflineBody => Get(ResourceKeys.Opened_OfflineBody());

    /// <summary>
    /// Opened_Retry and Opened_TryAgain are separate keys, not aliases. Callers that use one are
    /// unaffected if the text for the other changes.
    /// </summary>
    public static string Opened_Retry => Get(ResourceKeys.Opened_Retry());

    public static string Opened_TryAgain => Get(ResourceKeys.Opened_TryAgain());

    public static string Opened_Loading => Get(ResourceKeys.Opened_Loading());

    public static string Opened_Tip => Get(ResourceKeys.Opened_Tip());

    /// <summary>
    /// The Show and Hide pair only provides both labels. Which one is displayed depends on state
    /// held by the caller, since this class holds none.
    /// </summary>
    public static string Opened_ShowList => Get(ResourceKeys.Opened_ShowList());

    public static string Opened_HideList => Get(ResourceKeys.Opened_HideList());

    public static string Opened_ListTitle => Get(ResourceKeys.Opened_ListTitle());

    public static string Opened_ListLabel => Get(ResourceKeys.Opened_ListLabel());

    public static string Opened_Close => Get(ResourceKeys.Opened_Close());

    public static string Opened_CloseTip => Get(ResourceKeys.Opened_CloseTip());

    public static string Opened_New => Get(ResourceKeys.Opened_New());

    /// <summary>
    /// No time is measured or formatted here. Opened_JustNow and Opened_Ago simply return what Get
    /// yields for their keys, and any elapsed value must be computed and inserted by calling code.
    /// </summary>
    public static string Opened_JustNow => Get(ResourceKeys.Opened_JustNow());

    public static string Opened_Ago => Get(ResourceKeys.Opened_Ago());

    public static string Opened_Row => Get(ResourceKeys.Opened_Row());

    /// <summary>
    /// Thumbnail and clear texts come in photo and video pairs. The media kind decides which member
    /// a caller reads, and this file makes no such choice.
    /// </summary>
    public static string Opened_ThumbPhoto => Get(ResourceKeys.Opened_ThumbPhoto());

    public static string Opened_ThumbVideo => Get(ResourceKeys.Opened_ThumbVideo());

    public static string Opened_ThumbLabel => Get(ResourceKeys.Opened_ThumbLabel());

    public static string Opened_ClearPhoto => Get(ResourceKeys.Opened_ClearPhoto());

    public static string Opened_ClearVideo => Get(ResourceKeys.Opened_ClearVideo());

    /// <summary>
    /// Comments_One, Comments_Many and Comments_Zero mirror the count pattern above. A caller must
    /// map a count to the right property itself, for example 0 to Comments_Zero and 1 to
    /// Comments_One.
    /// </summary>
    public static string Comments_One => Get(ResourceKeys.Comments_One());

    public static string Comments_Many => Get(ResourceKeys.Comments_Many());

    public static string Comments_Zero => Get(ResourceKeys.Comments_Zero());

    public static string Comments_Label => Get(ResourceKeys.Comments_Label());

    public static string Comments_None => Get(ResourceKeys.Comments_None());

    /// <summary>
    /// The empty-state texts are split by Photo, Video and Mine. Each variant has its own key, so
    /// wording can differ per case without any branching here.
    /// </summary>
    public static string Comments_EmptyPhoto => Get(ResourceKeys.Comments_EmptyPhoto());

    public static string Comments_EmptyVideo => Get(ResourceKeys.Comments_EmptyVideo());

    public static string Comments_EmptyMine => Get(ResourceKeys.Comments_EmptyMine());

    /// <summary>
    /// Comments_LoadFailed and its Photo and Video forms are three independent lookups. Reading one
    /// never reads the others.
    /// </summary>
    public static string Comments_LoadFailed => Get(ResourceKeys.Comments_LoadFailed());

    public static string Comments_LoadFailedPhoto => Get(ResourceKeys.Comments_LoadFailedPhoto());

    public static string Comments_LoadFailedVideo => Get(ResourceKeys.Comments_LoadFailedVideo());

    public static string Comments_Loading => Get(ResourceKeys.Comments_Loading());

    public static string Comments_Placeholder => Get(ResourceKeys.Comments_Placeholder());

    /// <summary>
    /// The Notice and InputLabel entries each have a Mine twin. The caller picks the twin when the
    /// item belongs to the current user, and this file only supplies both.
    /// </summary>
    public static string Comments_Notice => Get(ResourceKeys.Comments_Notice());

    public static string Comments_NoticeMine => Get(ResourceKeys.Comments_NoticeMine());

    public static string Comments_InputLabel => Get(ResourceKeys.Comments_InputLabel());

    public static string Comments_InputLabelMine => Get(ResourceKeys.Comments_InputLabelMine());

    public static string Comments_Send => Get(ResourceKeys.Comments_Send());

    public static string Comments_SendTip => Get(ResourceKeys.Comments_SendTip());

    /// <summary>
    /// Comments_Count is read like every other property, with no number passed in. Any count shown
    /// with this text comes from the caller.
    /// </summary>
    public static string Comments_Count => Get(ResourceKeys.Comments_Count());

    public static string Comments_Sending => Get(ResourceKeys.Comments_Sending());

    public static string Comments_You => Get(ResourceKeys.Comments_You());

    public static string Comments_SendFailed => Get(ResourceKeys.Comments_SendFailed());

    public static string Comments_Discard => Get(ResourceKeys.Comments_Discard());

    /// <summary>
    /// Comments_Delete, Comments_DeleteMine and Comments_DeleteTheirs resolve through three
    /// separate keys. Merging them would require changing every caller that reads a specific one.
    /// </summary>
    public static string Comments_Delete => Get(ResourceKeys.Comments_Delete());

    public static string Comments_DeleteMine => Get(ResourceKeys.Comments_DeleteMine());

    public static string Comments_DeleteTheirs => Get(ResourceKeys.Comments_DeleteTheirs());

    public static string Comments_Deleted => Get(ResourceKeys.Comments_Deleted());

    public static string Comments_Undo => Get(ResourceKeys.Comments_Undo());

    public static string Comments_Limit => Get(ResourceKeys.Comments_Limit());

    public static string Comments_LimitBody => Get(ResourceKeys.Comments_LimitBody());

    public static string Comments_Column => Get(ResourceKeys.Comments_Column());

    public static string Comments_ColumnMine => Get(ResourceKeys.Comments_ColumnMine());

    public static string Comments_ListLabel => Get(ResourceKeys.Comments_ListLabel());

    public static string Comments_Row => Get(ResourceKeys.Comments_Row());

    public static string Comments_Show => Get(ResourceKeys.Comments_Show());

    public static string Comments_Hide => Get(ResourceKeys.Comments_Hide());

    public static string Comments_Lost => Get(ResourceKeys.Comments_Lost());

    public static string Comments_CopyIt => Get(ResourceKeys.Comments_CopyIt());

    /// <summary>
    /// The Clear and ClearOnly forms for photo and video are four distinct keys. A ClearOnly entry
    /// is not derived from its Clear counterpart.
    /// </summary>
    public static string Comments_ClearPhoto => Get(ResourceKeys.Comments_ClearPhoto());

    public static string Comments_ClearVideo => Get(ResourceKeys.Comments_ClearVideo());

    public static string Comments_ClearPhotoOnly => Get(ResourceKeys.Comments_ClearPhotoOnly());

    public static string Comments_ClearVideoOnly => Get(ResourceKeys.Comments_ClearVideoOnly());

    /// <summary>
    /// The Photo prefix resumes here after other groups. Declaration order inside the class has no
    /// effect on lookup, so members of one prefix may sit anywhere in the class.
    /// </summary>
    public static string Photo_CapMine => Get(ResourceKeys.Photo_CapMine());

    public static string Photo_CapFriend => Get(ResourceKeys.Photo_CapFriend());

    public static string Photo_Remove => Get(ResourceKeys.Photo_Remove());

    public static string Photo_Placeholder => Get(ResourceKeys.Photo_Placeholder());

    public static string Photo_Choose => Get(ResourceKeys.Photo_Choose());

    public static string Photo_Filter => Get(ResourceKeys.Photo_Filter());

    /// <summary>
    /// The Video group starts here and follows the same one-key-per-property rule. No video state
    /// is inspected, so a caller chooses between entries such as Video_Yours and Video_Theirs.
    /// </summary>
    public static string Video_PaneTip => Get(ResourceKeys.Video_PaneTip());

    public static string Video_FormatsTip => Get(ResourceKeys.Video_FormatsTip());

    public static string Video_Pill => Get(ResourceKeys.Video_Pill());

    public static string Video_Premium => Get(ResourceKeys.Video_Premium());

    public static string Video_TooLong => Get(ResourceKeys.Video_TooLong());

    public static string Video_Bad => Get(ResourceKeys.Video_Bad());

    public static string Video_Limit => Get(ResourceKeys.Video_Limit());

    /// <summary>
    /// Video_QrWaitBody and Video_QrWaitBodyOnly are separate keys, so either can be reworded
    /// without touching the other.
    /// </summary>
    public static string Video_QrWaitBody => Get(ResourceKeys.Video_QrWaitBody());

    public static string Video_QrWaitBodyOnly => Get(ResourceKeys.Video_QrWaitBodyOnly());

    public static string Video_QrScannedBody => Get(ResourceKeys.Video_QrScannedBody());

    public static string Video_QrUploadTitle => Get(ResourceKeys.Video_QrUploadTitle());

    public static string Video_QrLabel => Get(ResourceKeys.Video_QrLabel());

    /// <summary>
    /// Video_SizeSmall and Video_SizeBig carry no size values. Any limit or measured size is
    /// supplied and compared by calling code.
    /// </summary>
    public static string Video_SizeSmall => Get(ResourceKeys.Video_SizeSmall());

    public static string Video_SizeBig => Get(ResourceKeys.Video_SizeBig());

    public static string Video_Compressing => Get(ResourceKeys.Video_Compressing());

    public static string Video_PostVideo => Get(ResourceKeys.Video_PostVideo());

    public static string Video_Picked => Get(ResourceKeys.Video_Picked());

    public static string Video_Posted => Get(ResourceKeys.Video_Posted());

    public static string Video_Play => Get(ResourceKeys.Video_Play());

    public static string Video_Yours => Get(ResourceKeys.Video_Yours());

    public static string Video_Theirs => Get(ResourceKeys.Video_Theirs());

    public static string Video_Loading => Get(ResourceKeys.Video_Loading());

    public static string Video_GoneTitle => Get(ResourceKeys.Video_GoneTitle());

    public static string Video_MetaGone => Get(ResourceKeys.Video_MetaGone());

    /// <summary>
    /// The playback labels (play, pause, replay, mute, unmute) are all independent. A player
    /// toggling between them reads a different property each time rather than one that changes with
    /// state.
    /// </summary>
    public static string Video_PlayLabel => Get(ResourceKeys.Video_PlayLabel());

    public static string Video_Pause => Get(ResourceKeys.Video_Pause());

    public static string Video_Replay => Get(ResourceKeys.Video_Replay());

    public static string Video_Mute => Get(ResourceKeys.Video_Mute());

    public static string Video_Unmute => Get(ResourceKeys.Video_Unmute());

    public static string Video_CantPlayTitle => Get(ResourceKeys.Video_CantPlayTitle());

    public static string Video_CantPlayBody => Get(ResourceKeys.Video_CantPlayBody());

    public static string Video_Filter => Get(ResourceKeys.Video_Filter());

    /// <summary>
    /// Dialog_Cancel is its own key, separate from Incense_Cancel and Crop_Close. Editing one does
    /// not change the others even if their text matches.
    /// </summary>
    public static string Dialog_Cancel => Get(ResourceKeys.Dialog_Cancel());

    public static string Friends_Post => Get(ResourceKeys.Friends_Post());

    public static string Friends_PostHint => Get(ResourceKeys.Friends_PostHint());

    public static string Friends_Posting => Get(ResourceKeys.Friends_Posting());

    public static string Friends_Posted => Get(ResourceKeys.Friends_Posted());

    public static string Friends_StatusCleared => Get(ResourceKeys.Friends_StatusCleared());

    public static string Friends_PostFailed => Get(ResourceKeys.Friends_PostFailed());

    /// <summary>
    /// Dialog_Ok sits among the Friends entries, but its position has no effect. Only its name ties
    /// it to ResourceKeys.Dialog_Ok.
    /// </summary>
    public static string Dialog_Ok => Get(ResourceKeys.Dialog_Ok());

    /// <summary>
    /// Friends_CountFree, like the other count-style names, receives no number through this getter.
    /// Values belong to the caller.
    /// </summary>
    public static string Friends_CountFree => Get(ResourceKeys.Friends_CountFree());

    public static string Friends_EmptyTitle => Get(ResourceKeys.Friends_EmptyTitle());

    public static string Friends_EmptyBody => Get(ResourceKeys.Friends_EmptyBody());

    public static string Friends_NoStatus => Get(ResourceKeys.Friends_NoStatus());

    public static string Friends_Muted => Get(ResourceKeys.Friends_Muted());

    public static string Friends_Mute => Get(ResourceKeys.Friends_Mute());

    public static string Friends_Unmute => Get(ResourceKeys.Friends_Unmute());

    public static string Friends_Remove => Get(ResourceKeys.Friends_Remove());

    public static string Friends_RemoveConfirm => Get(ResourceKeys.Friends_RemoveConfirm());

    public static string Friends_RemoveButton => Get(ResourceKeys.Friends_RemoveButton());

    public static string Friends_More => Get(ResourceKeys.Friends_More());

    public static string Friends_ActiveNow => Get(ResourceKeys.Friends_ActiveNow());

    public static string Friends_ShowInvite => Get(ResourceKeys.Friends_ShowInvite());

    public static string Friends_ShowInviteHelp => Get(ResourceKeys.Friends_ShowInviteHelp());

    public static string Friends_ShowActive => Get(ResourceKeys.Friends_ShowActive());

    public static string Friends_ShowActiveHelp => Get(ResourceKeys.Friends_ShowActiveHelp());

    public static string Friends_Unnamed => Get(ResourceKeys.Friends_Unnamed());

    /// <summary>
    /// Friends_JustNow is a different key from Opened_JustNow, and Friends_Minutes and
    /// Friends_Hours are likewise independent. Which one applies for a given elapsed time is
    /// decided outside this class.
    /// </summary>
    public static string Friends_JustNow => Get(ResourceKeys.Friends_JustNow());

    public static string Friends_Minutes => Get(ResourceKeys.Friends_Minutes());

    public static string Friends_Hours => Get(ResourceKeys.Friends_Hours());

    /// <summary>
    /// The sticker names keep lower-case suffixes. C# identifiers are case-sensitive, so each must
    /// match its ResourceKeys method letter for letter, and a differently cased name would be a
    /// separate member.
    /// </summary>
    public static string Sticker_love => Get(ResourceKeys.Sticker_love());

    public static string Sticker_laugh => Get(ResourceKeys.Sticker_laugh());

    public static string Sticker_cry => Get(ResourceKeys.Sticker_cry());

    public static string Sticker_pout => Get(ResourceKeys.Sticker_pout());

    public static string Sticker_surprised => Get(ResourceKeys.Sticker_surprised());

    public static string Sticker_starry => Get(ResourceKeys.Sticker_starry());

    public static string Sticker_cheer => Get(ResourceKeys.Sticker_cheer());

    public static string Sticker_sleepy => Get(ResourceKeys.Sticker_sleepy());

    /// <summary>
    /// Sticker_SentOne and Sticker_SentMany follow the singular and plural split used elsewhere,
    /// again with the choice made by the caller.
    /// </summary>
    public static string Sticker_SentOne => Get(ResourceKeys.Sticker_SentOne());

    public static string Sticker_SentMany => Get(ResourceKeys.Sticker_SentMany());

    public static string Sticker_Burst => Get(ResourceKeys.Sticker_Burst());

    /// <summary>
    /// The Friends prefix resumes here. Because Strings is partial, every property name must be
    /// unique across the whole class, not just within this group, or the build fails.
    /// </summary>
    public static string Friends_StatusPlaceholder => Get(ResourceKeys.Friends_StatusPlaceholder());

    public static string Friends_ClearStatus => Get(ResourceKeys.Friends_ClearStatus());

    public static string Friends_YourStatus => Get(ResourceKeys.Friends_YourStatus());

    public static string Friends_TrayLabel => Get(ResourceKeys.Friends_TrayLabel());

    public static string Friends_SentTo => Get(ResourceKeys.Friends_SentTo());

    public static string Friends_SawIt => Get(ResourceKeys.Friends_SawIt());

    public static string Friends_Away => Get(ResourceKeys.Friends_Away());

    public static string Friends_SlowDown => Get(ResourceKeys.Friends_SlowDown());

    /// <summary>
    /// The Island texts cover offline, sign-in and empty states as separate properties. A caller
    /// shows whichever matches its own state.
    /// </summary>
    public static string Friends_IslandOffline => Get(ResourceKeys.Friends_IslandOffline());

    public static string Friends_IslandSignInTitle => Get(ResourceKeys.Friends_IslandSignInTitle());

    public static string Friends_IslandSignInBody => Get(ResourceKeys.Friends_IslandSignInBody());

    public static string Friends_OpenSettings => Get(ResourceKeys.Friends_OpenSettings());

    public static string Friends_IslandEmptyBody => Get(ResourceKeys.Friends_IslandEmptyBody());

    public static string Friends_SendSticker => Get(ResourceKeys.Friends_SendSticker());

    /// <summary>
    /// Drop_Friend and Drop_FriendHint are plain lookups with no drag-and-drop logic attached. Any
    /// handling lives in the code that reads them.
    /// </summary>
    public static string Drop_Friend => Get(ResourceKeys.Drop_Friend());

    public static string Drop_FriendHint => Get(ResourceKeys.Drop_FriendHint());

    /// <summary>
    /// FriendPick_Send and FriendPick_SendTo are distinct keys. Neither is built from the other.
    /// </summary>
    public static string FriendPick_Title => Get(ResourceKeys.FriendPick_Title());

    public static string FriendPick_Send => Get(ResourceKeys.FriendPick_Send());

    public static string FriendPick_SendTo => Get(ResourceKeys.FriendPick_SendTo());

    /// <summary>
    /// Friends_SentToMany is separate from Friends_SentTo, so the singular and plural wording can
    /// diverge freely.
    /// </summary>
    public static string Friends_SentToMany => Get(ResourceKeys.Friends_SentToMany());

    public static string Friends_FileOffer => Get(ResourceKeys.Friends_FileOffer());

    public static string Friends_FileMeta => Get(ResourceKeys.Friends_FileMeta());

    public static string Friends_SendFile => Get(ResourceKeys.Friends_SendFile());

    /// <summary>
    /// The Account avatar texts start here. If Get throws for a key, the exception surfaces at each
    /// read of that property, because nothing is cached to fall back on.
    /// </summary>
    public static string Account_ChangeAvatar => Get(ResourceKeys.Account_ChangeAvatar());

    public static string Account_ChooseAvatar => Get(ResourceKeys.Account_ChooseAvatar());

    /// <summary>
    /// Account_GoldLocked and Account_GoldUnlocked are both always available. Locked status is not
    /// checked here.
    /// </summary>
    public static string Account_GoldLocked => Get(ResourceKeys.Account_GoldLocked());

    public static string Account_GoldUnlocked => Get(ResourceKeys.Account_GoldUnlocked());

    public static string Account_AvatarInitial => Get(ResourceKeys.Account_AvatarInitial());

    public static string Account_AvatarFailed => Get(ResourceKeys.Account_AvatarFailed());

    public static string Account_FreeWithEmail => Get(ResourceKeys.Account_FreeWithEmail());

    public static string Account_EmailPrivate => Get(ResourceKeys.Account_EmailPrivate());

    public static string Account_AvatarBadPhoto => Get(ResourceKeys.Account_AvatarBadPhoto());

    public static string Account_AvatarPhoto => Get(ResourceKeys.Account_AvatarPhoto());

    /// <summary>
    /// The three UploadAvatar forms (plain, Replace and Locked) are chosen by the caller according
    /// to its own avatar and lock state.
    /// </summary>
    public static string Account_UploadAvatar => Get(ResourceKeys.Account_UploadAvatar());

    public static string Account_UploadAvatarReplace => Get(ResourceKeys.Account_UploadAvatarReplace());

    public static string Account_UploadAvatarLocked => Get(ResourceKeys.Account_UploadAvatarLocked());

    public static string Account_AvatarFoot => Get(ResourceKeys.Account_AvatarFoot());

    public static string Account_AvatarHidden => Get(ResourceKeys.Account_AvatarHidden());

    public static string Account_DropPhoto => Get(ResourceKeys.Account_DropPhoto());

    public static string Account_DropPhotoKinds => Get(ResourceKeys.Account_DropPhotoKinds());

    public static string Account_DropPremium => Get(ResourceKeys.Account_DropPremium());

    /// <summary>
    /// The Crop group follows the same pattern. Each label read by a crop view goes through its own
    /// key and reflects no crop state.
    /// </summary>
    public static string Crop_Title => Get(ResourceKeys.Crop_Title());

    public static string Crop_Hint => Get(ResourceKeys.Crop_Hint());

    public static string Crop_Area => Get(ResourceKeys.Crop_Area());

    public static string Crop_AreaRole => Get(ResourceKeys.Crop_AreaRole());

    public static string Crop_Close => Get(ResourceKeys.Crop_Close());

    public static string Crop_Opening => Get(ResourceKeys.Crop_Opening());

    /// <summary>
    /// Crop_Zoom and Crop_ZoomValue are separate texts. Any zoom number shown with Crop_ZoomValue
    /// is supplied by the caller.
    /// </summary>
    public static string Crop_Zoom => Get(ResourceKeys.Crop_Zoom());

    public static string Crop_ZoomValue => Get(ResourceKeys.Crop_ZoomValue());

    public static string Crop_ZoomOut => Get(ResourceKeys.Crop_ZoomOut());

    public static string Crop_ZoomIn => Get(ResourceKeys.Crop_ZoomIn());

    public static string Crop_Rotate => Get(ResourceKeys.Crop_Rotate());

    public static string Crop_Preview => Get(ResourceKeys.Crop_Preview());

    public static string Crop_PreviewCard => Get(ResourceKeys.Crop_PreviewCard());

    public static string Crop_PreviewStories => Get(ResourceKeys.Crop_PreviewStories());

    public static string Crop_PreviewFriends => Get(ResourceKeys.Crop_PreviewFriends());

    public static string Crop_Small => Get(ResourceKeys.Crop_Small());

    public static string Crop_Clear => Get(ResourceKeys.Crop_Clear());

    public static string Crop_Privacy => Get(ResourceKeys.Crop_Privacy());

    public static string Crop_Save => Get(ResourceKeys.Crop_Save());

    public static string Crop_Saving => Get(ResourceKeys.Crop_Saving());

    public static string Crop_TryAgain => Get(ResourceKeys.Crop_TryAgain());

    public static string Crop_ChooseAnother => Get(ResourceKeys.Crop_ChooseAnother());

    public static string Crop_Moving => Get(ResourceKeys.Crop_Moving());

    /// <summary>
    /// Crop_NeedsHeif and Crop_GetHeif are independent entries with no format detection here.
    /// Detection, if any, happens before a caller picks one of them.
    /// </summary>
    public static string Crop_NeedsHeif => Get(ResourceKeys.Crop_NeedsHeif());

    public static string Crop_GetHeif => Get(ResourceKeys.Crop_GetHeif());

    public static string Crop_Limit => Get(ResourceKeys.Crop_Limit());

    public static string Crop_PremiumOnly => Get(ResourceKeys.Crop_PremiumOnly());

    /// <summary>
    /// Account_AvatarRoyal sits inside the Crop block, but its Account prefix and key name define
    /// it, not its position.
    /// </summary>
    public static string Account_AvatarRoyal => Get(ResourceKeys.Account_AvatarRoyal());

    /// <summary>
    /// The Garden group begins here. Like every entry, these are computed on each read, so they are
    /// never stale with respect to whatever Get returns.
    /// </summary>
    public static string Garden_Tab => Get(ResourceKeys.Garden_Tab());

    public static string Garden_SetupTitle => Get(ResourceKeys.Garden_SetupTitle());

    public static string Garden_SetupBody => Get(ResourceKeys.Garden_SetupBody());

    public static string Garden_Goal => Get(ResourceKeys.Garden_Goal());

    public static string Garden_Weight => Get(ResourceKeys.Garden_Weight());

    public static string Garden_WeightHint => Get(ResourceKeys.Garden_WeightHint());

    public static string Garden_Using => Get(ResourceKeys.Garden_Using());

    public static string Garden_Use => Get(ResourceKeys.Garden_Use());

    public static string Garden_NoWeight => Get(ResourceKeys.Garden_NoWeight());

    public static string Garden_Cup => Get(ResourceKeys.Garden_Cup());

    public static string Garden_Custom => Get(ResourceKeys.Garden_Custom());

    public static string Garden_Start => Get(ResourceKeys.Garden_Start());

    public static string Garden_Drank => Get(ResourceKeys.Garden_Drank());

    public static string Garden_GoalReached => Get(ResourceKeys.Garden_GoalReached());

    /// <summary>
    /// Garden_PlusMl, Garden_Ml and Garden_OfGoal take no amounts. Any quantity shown with them
    /// comes from the caller.
    /// </summary>
    public static string Garden_PlusMl => Get(ResourceKeys.Garden_PlusMl());

    public static string Garden_Ml => Get(ResourceKeys.Garden_Ml());

    public static string Garden_OfGoal => Get(ResourceKeys.Garden_OfGoal());

    public static string Garden_AfterCup => Get(ResourceKeys.Garden_AfterCup());

    /// <summary>
    /// Garden_OnTrack and Garden_Behind are alternatives the caller selects. Progress is not
    /// evaluated in this class.
    /// </summary>
    public static string Garden_OnTrack => Get(ResourceKeys.Garden_OnTrack());

    public static string Garden_Behind => Get(ResourceKeys.Garden_Behind());

    /// <summary>
    /// The Incense snap entries start the Incense prefix, which runs to the end of the class and
    /// follows the same name-to-key rule.
    /// </summary>
    public static string Incense_SnapCopied => Get(ResourceKeys.Incense_SnapCopied());

    public static string Incense_SnapDate => Get(ResourceKeys.Incense_SnapDate());

    public static string Incense_Snap => Get(ResourceKeys.Incense_Snap());

    public static string Incense_SnapFoot => Get(ResourceKeys.Incense_SnapFoot());

    public static string Incense_SnapSaveTitle => Get(ResourceKeys.Incense_SnapSaveTitle());

    public static string Incense_Tab => Get(ResourceKeys.Incense_Tab());

    public static string Incense_Rooms => Get(ResourceKeys.Incense_Rooms());

    public static string Incense_Create => Get(ResourceKeys.Incense_Create());

    public static string Incense_Join => Get(ResourceKeys.Incense_Join());

    public static string Incense_Admin => Get(ResourceKeys.Incense_Admin());

    /// <summary>
    /// Incense_PeopleN and Incense_People1 split plural and singular forms, so a caller maps a
    /// count of 1 to People1 and other counts to PeopleN itself.
    /// </summary>
    public static string Incense_PeopleN => Get(ResourceKeys.Incense_PeopleN());

    public static string Incense_People1 => Get(ResourceKeys.Incense_People1());

    public static string Incense_BurningN => Get(ResourceKeys.Incense_BurningN());

    public static string Incense_NothingBurning => Get(ResourceKeys.Incense_NothingBurning());

    public static string Incense_Yours => Get(ResourceKeys.Incense_Yours());

    public static string Incense_EmptyTitle => Get(ResourceKeys.Incense_EmptyTitle());

    public static string Incense_EmptyBody => Get(ResourceKeys.Incense_EmptyBody());

    public static string Incense_EmptyFoot => Get(ResourceKeys.Incense_EmptyFoot());

    /// <summary>
    /// Incense_Kicked and Incense_Gone are separate keys from the error subtitles further down, so
    /// screen text and error text can be worded independently.
    /// </summary>
    public static string Incense_Kicked => Get(ResourceKeys.Incense_Kicked());

    public static string Incense_Gone => Get(ResourceKeys.Incense_Gone());

    public static string Incense_Back => Get(ResourceKeys.Incense_Back());

    public static string Incense_CreateTitle => Get(ResourceKeys.Incense_CreateTitle());

    public static string Incense_NamePlaceholder => Get(ResourceKeys.Incense_NamePlaceholder());

    public static string Incense_Ideas => Get(ResourceKeys.Incense_Ideas());

    /// <summary>
    /// The three idea entries are fixed, numbered properties. Adding a fourth means adding both a
    /// key method and a property, since nothing here iterates over them.
    /// </summary>
    public static string Incense_Idea1 => Get(ResourceKeys.Incense_Idea1());

    public static string Incense_Idea2 => Get(ResourceKeys.Incense_Idea2());

    public static string Incense_Idea3 => Get(ResourceKeys.Incense_Idea3());

    public static string Incense_CreateNote => Get(ResourceKeys.Incense_CreateNote());

    public static string Incense_Cancel => Get(ResourceKeys.Incense_Cancel());

    public static string Incense_CreateButton => Get(ResourceKeys.Incense_CreateButton());

    public static string Incense_Creating => Get(ResourceKeys.Incense_Creating());

    public static string Incense_Ready => Get(ResourceKeys.Incense_Ready());

    public static string Incense_ReadySub => Get(ResourceKeys.Incense_ReadySub());

    public static string Incense_Copy => Get(ResourceKeys.Incense_Copy());

    public static string Incense_CopyLink => Get(ResourceKeys.Incense_CopyLink());

    public static string Incense_Copied => Get(ResourceKeys.Incense_Copied());

    public static string Incense_OpenRoom => Get(ResourceKeys.Incense_OpenRoom());

    public static string Incense_JoinPlaceholder => Get(ResourceKeys.Incense_JoinPlaceholder());

    public static string Incense_JoinButton => Get(ResourceKeys.Incense_JoinButton());

    public static string Incense_Joining => Get(ResourceKeys.Incense_Joining());

    public static string Incense_LinkOk => Get(ResourceKeys.Incense_LinkOk());

    public static string Incense_JoinNote => Get(ResourceKeys.Incense_JoinNote());

    /// <summary>
    /// The error entries pair titles and Sub lines only where both names exist. Each Sub line is
    /// its own key and is never composed from its title.
    /// </summary>
    public static string Incense_ErrBad => Get(ResourceKeys.Incense_ErrBad());

    public static string Incense_ErrBadSub => Get(ResourceKeys.Incense_ErrBadSub());

    public static string Incense_ErrGoneSub => Get(ResourceKeys.Incense_ErrGoneSub());

    public static string Incense_ErrKickSub => Get(ResourceKeys.Incense_ErrKickSub());

    public static string Incense_ErrOff => Get(ResourceKeys.Incense_ErrOff());

    public static string Incense_ErrOffSub => Get(ResourceKeys.Incense_ErrOffSub());

    public static string Incense_ErrFull => Get(ResourceKeys.Incense_ErrFull());

    public static string Incense_ErrLimit => Get(ResourceKeys.Incense_ErrLimit());

    public static string Incense_ErrSlow => Get(ResourceKeys.Incense_ErrSlow());

    /// <summary>
    /// Incense_LitN, Incense_Lit1 and Incense_LitZero give the count forms, for example 0 to
    /// LitZero, 1 to Lit1 and 5 to LitN, with that mapping done by the caller.
    /// </summary>
    public static string Incense_LitN => Get(ResourceKeys.Incense_LitN());

    public static string Incense_Lit1 => Get(ResourceKeys.Incense_Lit1());

    public static string Incense_LitZero => Get(ResourceKeys.Incense_LitZero());

    public static string Incense_CodeButton => Get(ResourceKeys.Incense_CodeButton());

    public static string Incense_More => Get(ResourceKeys.Incense_More());

    public static string Incense_CenserEmpty => Get(ResourceKeys.Incense_CenserEmpty());

    public static string Incense_CenserEmptySub => Get(ResourceKeys.Incense_CenserEmptySub());

    public static string Incense_MoreBurning => Get(ResourceKeys.Incense_MoreBurning());

    public static string Incense_You => Get(ResourceKeys.Incense_You());

    /// <summary>
    /// Incense_MinLeft and Incense_BurningLeft receive no time values through these getters.
    /// Remaining time is computed elsewhere.
    /// </summary>
    public static string Incense_MinLeft => Get(ResourceKeys.Incense_MinLeft());

    public static string Incense_StickAria => Get(ResourceKeys.Incense_StickAria());

    public static string Incense_WishPlaceholder => Get(ResourceKeys.Incense_WishPlaceholder());

    public static string Incense_Light => Get(ResourceKeys.Incense_Light());

    public static string Incense_LightAgain => Get(ResourceKeys.Incense_LightAgain());

    public static string Incense_BurnsOut => Get(ResourceKeys.Incense_BurnsOut());

    public static string Incense_AlmostOut => Get(ResourceKeys.Incense_AlmostOut());

    public static string Incense_LitNow => Get(ResourceKeys.Incense_LitNow());

    public static string Incense_BurnTip => Get(ResourceKeys.Incense_BurnTip());

    public static string Incense_OffPlaceholder => Get(ResourceKeys.Incense_OffPlaceholder());

    public static string Incense_LitText => Get(ResourceKeys.Incense_LitText());

    public static string Incense_WishEmpty => Get(ResourceKeys.Incense_WishEmpty());

    public static string Incense_NewN => Get(ResourceKeys.Incense_NewN());

    public static string Incense_PeopleTitle => Get(ResourceKeys.Incense_PeopleTitle());

    /// <summary>
    /// Incense_SticksN and Incense_Sticks1 follow the same plural and singular split as the other
    /// count pairs.
    /// </summary>
    public static string Incense_SticksN => Get(ResourceKeys.Incense_SticksN());

    public static string Incense_Sticks1 => Get(ResourceKeys.Incense_Sticks1());

    public static string Incense_LastAgo => Get(ResourceKeys.Incense_LastAgo());

    public static string Incense_BurningLeft => Get(ResourceKeys.Incense_BurningLeft());

    /// <summary>
    /// Incense_Kick, Incense_KickQuestion and Incense_KickBody are three lookups. This class
    /// performs no action, and only the calling code acts on the user's choice.
    /// </summary>
    public static string Incense_Kick => Get(ResourceKeys.Incense_Kick());

    public static string Incense_KickQuestion => Get(ResourceKeys.Incense_KickQuestion());

    public static string Incense_KickBody => Get(ResourceKeys.Incense_KickBody());

    /// <summary>
    /// Incense_CodeTitle is the last entry. New properties can go anywhere in the class as long as
    /// the name is unique and matches a ResourceKeys method.
    /// </summary>
    public static string Incense_CodeTitle => Get(ResourceKeys.Incense_CodeTitle());
}
