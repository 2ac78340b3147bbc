using System.Globalization;

namespace MeldeRio.Windows.App.Resources;

/// <summary>
/// Every word the app shows, gathered in one place.
/// </summary>
internal static partial class Strings
{
	/// <summary>
	/// Each property reads its text through Get on every access rather than caching it, so a change
	/// of language shows up the next time a property is read. The key is the property's own name
	/// taken with nameof, so renaming a property also renames the key it looks up.
	/// </summary>
	public static string Incense_CodeNoteAdmin => Get(nameof(Incense_CodeNoteAdmin));
	public static string Incense_CodeNote => Get(nameof(Incense_CodeNote));
	public static string Incense_DeleteRoom => Get(nameof(Incense_DeleteRoom));
	public static string Incense_LeaveRoom => Get(nameof(Incense_LeaveRoom));
	public static string Incense_DeleteQuestion => Get(nameof(Incense_DeleteQuestion));
	public static string Incense_DeleteBody => Get(nameof(Incense_DeleteBody));
	public static string Incense_LeaveQuestion => Get(nameof(Incense_LeaveQuestion));
	public static string Incense_LeaveBody => Get(nameof(Incense_LeaveBody));
	public static string Incense_Loading => Get(nameof(Incense_Loading));
	public static string Incense_Offline => Get(nameof(Incense_Offline));
	public static string Incense_Close => Get(nameof(Incense_Close));
	public static string Incense_JustNow => Get(nameof(Incense_JustNow));
	public static string Incense_AgoMinutes => Get(nameof(Incense_AgoMinutes));
	public static string Incense_AgoHours => Get(nameof(Incense_AgoHours));
	public static string Incense_AgoDays => Get(nameof(Incense_AgoDays));

	public static string Incense_Setting_Text => Get(nameof(Incense_Setting_Text));
	public static string Incense_Setting_NeedsGoogle => Get(nameof(Incense_Setting_NeedsGoogle));
	public static string Incense_Setting_SignIn => Get(nameof(Incense_Setting_SignIn));
	public static string Incense_Setting_On => Get(nameof(Incense_Setting_On));
	/// <summary>
	/// The garden texts come in single and plural pairs, such as Garden_CupsOne and
	/// Garden_CupsMany; callers choose between them by count, as FriendsCount does for friends.
	/// </summary>
	public static string Garden_NewDay => Get(nameof(Garden_NewDay));
	public static string Garden_CupsOne => Get(nameof(Garden_CupsOne));
	public static string Garden_CupsMany => Get(nameof(Garden_CupsMany));
	public static string Garden_LastCup => Get(nameof(Garden_LastCup));
	public static string Garden_NoCupsYet => Get(nameof(Garden_NoCupsYet));
	public static string Garden_CupsHeader => Get(nameof(Garden_CupsHeader));
	public static string Garden_DayEnds => Get(nameof(Garden_DayEnds));
	public static string Garden_NoCups => Get(nameof(Garden_NoCups));
	public static string Garden_RemoveCup => Get(nameof(Garden_RemoveCup));
	public static string Garden_ToBloomOne => Get(nameof(Garden_ToBloomOne));
	public static string Garden_ToBloomMany => Get(nameof(Garden_ToBloomMany));
	public static string Garden_ThirstyLine => Get(nameof(Garden_ThirstyLine));
	public static string Garden_Yellowing => Get(nameof(Garden_Yellowing));
	public static string Garden_Drooping => Get(nameof(Garden_Drooping));
	public static string Garden_HealsLine => Get(nameof(Garden_HealsLine));
	public static string Garden_PagePrefix => Get(nameof(Garden_PagePrefix));
	/// <summary>
	/// The stage keys are numbered from 0 to 5, so a stage value outside that range has no matching
	/// text here.
	/// </summary>
	public static string Garden_Stage0 => Get(nameof(Garden_Stage0));
	public static string Garden_Stage1 => Get(nameof(Garden_Stage1));
	public static string Garden_Stage2 => Get(nameof(Garden_Stage2));
	public static string Garden_Stage3 => Get(nameof(Garden_Stage3));
	public static string Garden_Stage4 => Get(nameof(Garden_Stage4));
	public static string Garden_Stage5 => Get(nameof(Garden_Stage5));
	public static string Garden_Stump => Get(nameof(Garden_Stump));
	public static string Garden_EmptyPlot => Get(nameof(Garden_EmptyPlot));
	public static string Garden_Plot => Get(nameof(Garden_Plot));
	public static string Garden_PlotCurrent => Get(nameof(Garden_PlotCurrent));
	public static string Garden_Page => Get(nameof(Garden_Page));
	public static string Garden_PrevPage => Get(nameof(Garden_PrevPage));
	public static string Garden_NextPage => Get(nameof(Garden_NextPage));
	public static string Garden_Back => Get(nameof(Garden_Back));
	public static string Garden_PotTip => Get(nameof(Garden_PotTip));
	public static string Garden_RemindAgent => Get(nameof(Garden_RemindAgent));
	public static string Garden_RemindFallback => Get(nameof(Garden_RemindFallback));
	public static string Garden_Nudge => Get(nameof(Garden_Nudge));
	public static string Visit_Button => Get(nameof(Visit_Button));
	public static string Visit_Tip => Get(nameof(Visit_Tip));
	public static string Visit_TipThirsty => Get(nameof(Visit_TipThirsty));
	public static string Snap_Tip => Get(nameof(Snap_Tip));
	public static string Snap_Tooltip => Get(nameof(Snap_Tooltip));
	public static string Snap_Mine => Get(nameof(Snap_Mine));
	public static string Snap_Theirs => Get(nameof(Snap_Theirs));
	public static string Snap_Copied => Get(nameof(Snap_Copied));
	public static string Snap_CopyFailed => Get(nameof(Snap_CopyFailed));
	public static string Snap_Save => Get(nameof(Snap_Save));
	public static string Snap_SaveTitle => Get(nameof(Snap_SaveTitle));
	public static string Snap_Filter => Get(nameof(Snap_Filter));
	public static string Snap_MyGarden => Get(nameof(Snap_MyGarden));
	public static string Snap_OneGoodDay => Get(nameof(Snap_OneGoodDay));
	public static string Snap_GoodDays => Get(nameof(Snap_GoodDays));
	public static string Snap_Visited => Get(nameof(Snap_Visited));
	public static string Snap_Brand => Get(nameof(Snap_Brand));
	public static string Photo_ZoomOpen => Get(nameof(Photo_ZoomOpen));
	public static string Photo_ZoomTip => Get(nameof(Photo_ZoomTip));
	public static string Photo_ZoomClose => Get(nameof(Photo_ZoomClose));
	public static string Photo_ZoomCloseTip => Get(nameof(Photo_ZoomCloseTip));
	public static string Photo_ZoomMetaMine => Get(nameof(Photo_ZoomMetaMine));
	public static string Photo_ZoomMetaFriend => Get(nameof(Photo_ZoomMetaFriend));
	public static string Photo_ZoomLabelMine => Get(nameof(Photo_ZoomLabelMine));
	public static string Photo_ZoomLabelFriend => Get(nameof(Photo_ZoomLabelFriend));
	public static string Visit_Title => Get(nameof(Visit_Title));
	public static string Visit_Updated => Get(nameof(Visit_Updated));
	public static string Visit_LineOpening => Get(nameof(Visit_LineOpening));
	public static string Visit_LineNotShared => Get(nameof(Visit_LineNotShared));
	public static string Visit_LineNoGarden => Get(nameof(Visit_LineNoGarden));
	public static string Visit_LineOffline => Get(nameof(Visit_LineOffline));
	public static string Visit_LineFailed => Get(nameof(Visit_LineFailed));
	public static string Visit_Back => Get(nameof(Visit_Back));
	public static string Visit_ChipOnTrack => Get(nameof(Visit_ChipOnTrack));
	public static string Visit_ChipThirsty => Get(nameof(Visit_ChipThirsty));
	public static string Visit_ChipGoal => Get(nameof(Visit_ChipGoal));
	public static string Visit_Fine => Get(nameof(Visit_Fine));
	public static string Visit_FineSub => Get(nameof(Visit_FineSub));
	public static string Visit_Thirsty => Get(nameof(Visit_Thirsty));
	public static string Visit_Drooping => Get(nameof(Visit_Drooping));
	public static string Visit_Goal => Get(nameof(Visit_Goal));
	public static string Visit_GoalSub => Get(nameof(Visit_GoalSub));
	public static string Visit_New => Get(nameof(Visit_New));
	public static string Visit_NewSub => Get(nameof(Visit_NewSub));
	public static string Visit_GrowingNow => Get(nameof(Visit_GrowingNow));
	public static string Visit_Yellowing => Get(nameof(Visit_Yellowing));
	public static string Visit_DroopingStage => Get(nameof(Visit_DroopingStage));
	public static string Visit_Remind => Get(nameof(Visit_Remind));
	public static string Visit_RemindAway => Get(nameof(Visit_RemindAway));
	public static string Visit_RemindedAt => Get(nameof(Visit_RemindedAt));
	public static string Visit_AgainAt => Get(nameof(Visit_AgainAt));
	public static string Visit_Loading => Get(nameof(Visit_Loading));
	public static string Visit_NotShared => Get(nameof(Visit_NotShared));
	public static string Visit_NotSharedSub => Get(nameof(Visit_NotSharedSub));
	public static string Visit_NoGarden => Get(nameof(Visit_NoGarden));
	public static string Visit_Offline => Get(nameof(Visit_Offline));
	public static string Visit_Failed => Get(nameof(Visit_Failed));
	public static string Visit_TryAgain => Get(nameof(Visit_TryAgain));
	public static string Garden_NudgeDone => Get(nameof(Garden_NudgeDone));
	public static string Water_Share => Get(nameof(Water_Share));
	public static string Water_ShareOn => Get(nameof(Water_ShareOn));
	public static string Water_ShareOff => Get(nameof(Water_ShareOff));
	public static string Water_ShareSignedOut => Get(nameof(Water_ShareSignedOut));
	public static string Water_ShareSignIn => Get(nameof(Water_ShareSignIn));
	public static string Garden_DrankIt => Get(nameof(Garden_DrankIt));
	public static string Garden_Later => Get(nameof(Garden_Later));
	public static string Garden_Undo => Get(nameof(Garden_Undo));
	public static string Garden_ChooseSeed => Get(nameof(Garden_ChooseSeed));
	public static string Garden_PickTitle => Get(nameof(Garden_PickTitle));
	public static string Garden_PickSub => Get(nameof(Garden_PickSub));
	public static string Garden_PickSubSetup => Get(nameof(Garden_PickSubSetup));
	public static string Garden_Step1 => Get(nameof(Garden_Step1));
	public static string Garden_Step2 => Get(nameof(Garden_Step2));
	public static string Garden_NoTree => Get(nameof(Garden_NoTree));
	public static string Garden_PlotEmpty => Get(nameof(Garden_PlotEmpty));
	public static string Garden_Plant => Get(nameof(Garden_Plant));
	public static string Garden_SpeciesLine => Get(nameof(Garden_SpeciesLine));
	public static string Garden_PickKeys => Get(nameof(Garden_PickKeys));
	public static string Garden_Cancel => Get(nameof(Garden_Cancel));
	public static string Garden_BackStep => Get(nameof(Garden_BackStep));
	public static string Garden_Close => Get(nameof(Garden_Close));
	/// <summary>
	/// The species and plant name keys end in lowercase ids, so the text can be found by joining a
	/// prefix and the id; the ids used must match these casings exactly.
	/// </summary>
	public static string Garden_Species_basic => Get(nameof(Garden_Species_basic));
	public static string Garden_Species_xmas => Get(nameof(Garden_Species_xmas));
	public static string Garden_Species_rose => Get(nameof(Garden_Species_rose));
	public static string Garden_Species_peach => Get(nameof(Garden_Species_peach));
	public static string Garden_PlantName_basic => Get(nameof(Garden_PlantName_basic));
	public static string Garden_PlantName_xmas => Get(nameof(Garden_PlantName_xmas));
	public static string Garden_PlantName_rose => Get(nameof(Garden_PlantName_rose));
	public static string Garden_PlantName_peach => Get(nameof(Garden_PlantName_peach));
	public static string Garden_Free => Get(nameof(Garden_Free));
	public static string Garden_PremiumTag => Get(nameof(Garden_PremiumTag));
	public static string Garden_LockedSeed => Get(nameof(Garden_LockedSeed));
	public static string Garden_Selected => Get(nameof(Garden_Selected));
	public static string Garden_Ground => Get(nameof(Garden_Ground));
	public static string Garden_GroundSub => Get(nameof(Garden_GroundSub));
	/// <summary>
	/// The ground keys also end in lowercase ids, like the species keys above.
	/// </summary>
	public static string Garden_Ground_meadow => Get(nameof(Garden_Ground_meadow));
	public static string Garden_Ground_sunset => Get(nameof(Garden_Ground_sunset));
	public static string Garden_GroundButton => Get(nameof(Garden_GroundButton));
	public static string Garden_GroundLocked => Get(nameof(Garden_GroundLocked));
	public static string Garden_GroundInUse => Get(nameof(Garden_GroundInUse));
	public static string Garden_PlotWaiting => Get(nameof(Garden_PlotWaiting));
	public static string Garden_RemindNoTree => Get(nameof(Garden_RemindNoTree));
	public static string Water_GroundLine => Get(nameof(Water_GroundLine));
	public static string Garden_ReportGrew => Get(nameof(Garden_ReportGrew));
	public static string Garden_ReportBloom => Get(nameof(Garden_ReportBloom));
	public static string Garden_ReportThirsty => Get(nameof(Garden_ReportThirsty));
	public static string Garden_ReportDied => Get(nameof(Garden_ReportDied));
	public static string Nav_Water => Get(nameof(Nav_Water));
	public static string Water_Subtitle => Get(nameof(Water_Subtitle));
	public static string Water_Garden => Get(nameof(Water_Garden));
	public static string Water_GardenOn => Get(nameof(Water_GardenOn));
	public static string Water_GardenOff => Get(nameof(Water_GardenOff));
	public static string Water_Reminders => Get(nameof(Water_Reminders));
	public static string Water_RemindersText => Get(nameof(Water_RemindersText));
	public static string Water_RemindersNeed => Get(nameof(Water_RemindersNeed));
	public static string Water_YourDay => Get(nameof(Water_YourDay));
	public static string Water_Suggested => Get(nameof(Water_Suggested));
	public static string Water_CupHelp => Get(nameof(Water_CupHelp));
	public static string Water_DayStart => Get(nameof(Water_DayStart));
	public static string Water_DayStartHelp => Get(nameof(Water_DayStartHelp));
	public static string Water_YourGarden => Get(nameof(Water_YourGarden));
	public static string Water_Pages => Get(nameof(Water_Pages));
	public static string Water_NewGarden => Get(nameof(Water_NewGarden));
	public static string Water_NewGardenTitle => Get(nameof(Water_NewGardenTitle));
	public static string Water_NewGardenBody => Get(nameof(Water_NewGardenBody));
	public static string Water_SetupTitle => Get(nameof(Water_SetupTitle));
	public static string Water_SetupBody => Get(nameof(Water_SetupBody));
	public static string Water_SetupInIsland => Get(nameof(Water_SetupInIsland));
	public static string Water_SetupFoot => Get(nameof(Water_SetupFoot));

	/// <summary>
	/// A ".round" suffix marks the royal variant of an avatar: the suffix is cut off and the base
	/// name is looked up, then wrapped in the Account_AvatarRoyal template. For example "fox.round"
	/// looks up "Avatar.fox" and formats it into the royal template, while plain "fox" returns
	/// "Avatar.fox" as is. The suffix test is ordinal, so "fox.ROUND" is not treated as royal and
	/// is looked up whole.
	/// </summary>
	public static string AvatarName(string id) => id.EndsWith(".round", System.StringComparison.Ordinal)
		? Format(Account_AvatarRoyal, Get("Avatar." + id[..^".round".Length]))
		: Get("Avatar." + id);

	/// <summary>
	/// The key is built from the face with a "Sticker." prefix, so a face with no matching entry
	/// falls through to whatever Get returns for an unknown key.
	/// </summary>
	public static string Sticker(string face) => Get("Sticker." + face);

	/// <summary>
	/// Free users always get Friends_CountFree whatever the count, so the one-or-many split applies
	/// only to premium users. With premium, exactly 1 picks Friends_CountOne and every other value,
	/// zero included, picks Friends_Count. The count is passed as the format argument in every
	/// case, so each of the three templates may use it.
	/// </summary>
	public static string FriendsCount(bool premium, int count) => Format(
		!premium ? Friends_CountFree : count == 1 ? Friends_CountOne : Friends_Count, count);

	/// <summary>Format with the current culture.</summary>
	public static string Format(string template, params object[] args) =>
		string.Format(CultureInfo.CurrentCulture, template, args);

	/// <summary>The app's language.</summary>
	public static CultureInfo Culture { get; set; }

	/// <summary>
	/// The feature overview texts pair a title with a _Desc entry, and some features also carry a
	/// _Changes entry.
	/// </summary>
	public static string Features_Group => Get(nameof(Features_Group));
	public static string Features_Version => Get(nameof(Features_Version));
	public static string Features_NewCount => Get(nameof(Features_NewCount));
	public static string Features_UpdatedCount => Get(nameof(Features_UpdatedCount));
	public static string Features_New => Get(nameof(Features_New));
	public static string Features_Updated => Get(nameof(Features_Updated));
	public static string Features_ListName => Get(nameof(Features_ListName));
	public static string Feature_Island => Get(nameof(Feature_Island));
	public static string Feature_Island_Desc => Get(nameof(Feature_Island_Desc));
	public static string Feature_Clipboard => Get(nameof(Feature_Clipboard));
	public static string Feature_Clipboard_Desc => Get(nameof(Feature_Clipboard_Desc));
	public static string Feature_Files => Get(nameof(Feature_Files));
	public static string Feature_Files_Desc => Get(nameof(Feature_Files_Desc));
	public static string Feature_Text => Get(nameof(Feature_Text));
	public static string Feature_Text_Desc => Get(nameof(Feature_Text_Desc));
	public static string Feature_Capture => Get(nameof(Feature_Capture));
	public static string Feature_Capture_Desc => Get(nameof(Feature_Capture_Desc));
	public static string Feature_Friends => Get(nameof(Feature_Friends));
	public static string Feature_Friends_Desc => Get(nameof(Feature_Friends_Desc));
	public static string Feature_Notes => Get(nameof(Feature_Notes));
	public static string Feature_Notes_Desc => Get(nameof(Feature_Notes_Desc));
	public static string Feature_Pets => Get(nameof(Feature_Pets));
	public static string Feature_Pets_Desc => Get(nameof(Feature_Pets_Desc));
	public static string Feature_Garden => Get(nameof(Feature_Garden));
	public static string Feature_Garden_Desc => Get(nameof(Feature_Garden_Desc));
	public static string Feature_Incense => Get(nameof(Feature_Incense));
	public static string Feature_Incense_Desc => Get(nameof(Feature_Incense_Desc));

	public static string Features_ChangesIn => Get(nameof(Features_ChangesIn));
	public static string Features_ChangesSpoken => Get(nameof(Features_ChangesSpoken));

	public static string Feature_Island_Changes => Get(nameof(Feature_Island_Changes));
	public static string Feature_Files_Changes => Get(nameof(Feature_Files_Changes));
	public static string Feature_Capture_Changes => Get(nameof(Feature_Capture_Changes));
	public static string Feature_Friends_Changes => Get(nameof(Feature_Friends_Changes));

	public static string Tools_Title => Get(nameof(Tools_Title));
	public static string Tools_Settings => Get(nameof(Tools_Settings));
	public static string Tools_CurrentPage => Get(nameof(Tools_CurrentPage));
	public static string Tools_HomeDescription => Get(nameof(Tools_HomeDescription));
	public static string Tools_Drop => Get(nameof(Tools_Drop));
	public static string Tools_Choose => Get(nameof(Tools_Choose));
	public static string Tools_Formats => Get(nameof(Tools_Formats));
	public static string Tools_Local => Get(nameof(Tools_Local));
	public static string Tools_PickTool => Get(nameof(Tools_PickTool));
	public static string Tools_PickToolMany => Get(nameof(Tools_PickToolMany));
	public static string Tools_Recent => Get(nameof(Tools_Recent));
	public static string Tools_Empty => Get(nameof(Tools_Empty));
	public static string Tools_Convert => Get(nameof(Tools_Convert));
	public static string Tools_ToPdf => Get(nameof(Tools_ToPdf));
	public static string Tools_ToPdfHint => Get(nameof(Tools_ToPdfHint));
	public static string Tools_ToPdfDescription => Get(nameof(Tools_ToPdfDescription));
	public static string Tools_PicturesToPdf => Get(nameof(Tools_PicturesToPdf));
	public static string Tools_PicturesHint => Get(nameof(Tools_PicturesHint));
	public static string Tools_PdfToPictures => Get(nameof(Tools_PdfToPictures));
	public static string Tools_PdfPicturesHint => Get(nameof(Tools_PdfPicturesHint));
	public static string Tools_View => Get(nameof(Tools_View));
	public static string Tools_ViewHint => Get(nameof(Tools_ViewHint));
	public static string Tools_Organize => Get(nameof(Tools_Organize));
	public static string Tools_OrganizeHint => Get(nameof(Tools_OrganizeHint));
	public static string Tools_Draw => Get(nameof(Tools_Draw));
	public static string Tools_DrawHint => Get(nameof(Tools_DrawHint));
	public static string Tools_MergePdf => Get(nameof(Tools_MergePdf));
	public static string Tools_MergePdfHint => Get(nameof(Tools_MergePdfHint));
	public static string Tools_SplitPdf => Get(nameof(Tools_SplitPdf));
	public static string Tools_SplitHint => Get(nameof(Tools_SplitHint));
	public static string Tools_CompressPdf => Get(nameof(Tools_CompressPdf));
	public static string Tools_CompressHint => Get(nameof(Tools_CompressHint));
	public static string Tools_MergeReady => Get(nameof(Tools_MergeReady));
	public static string Tools_MergeSaved => Get(nameof(Tools_MergeSaved));
	/// <summary>
	/// The Excel missing texts come as a one and a many pair, to be chosen by count.
	/// </summary>
	public static string Tools_ExcelMoreMissing => Get(nameof(Tools_ExcelMoreMissing));
	public static string Tools_ExcelMoreMissingOne => Get(nameof(Tools_ExcelMoreMissingOne));
	public static string Tools_ExcelDescription => Get(nameof(Tools_ExcelDescription));
	public static string Tools_ExcelHow => Get(nameof(Tools_ExcelHow));
	public static string Tools_ExcelKeep => Get(nameof(Tools_ExcelKeep));
	public static string Tools_ExcelKeepHint => Get(nameof(Tools_ExcelKeepHint));
	public static string Tools_ExcelStack => Get(nameof(Tools_ExcelStack));
	public static string Tools_ExcelStackHint => Get(nameof(Tools_ExcelStackHint));
	public static string Tools_ExcelHeader => Get(nameof(Tools_ExcelHeader));
	public static string Tools_ExcelHeaderHint => Get(nameof(Tools_ExcelHeaderHint));
	public static string Tools_ExcelAddSource => Get(nameof(Tools_ExcelAddSource));
	public static string Tools_ExcelSourceHint => Get(nameof(Tools_ExcelSourceHint));
	public static string Tools_ExcelSource => Get(nameof(Tools_ExcelSource));
	public static string Tools_ExcelGetSheets => Get(nameof(Tools_ExcelGetSheets));
	public static string Tools_ExcelNameLimit => Get(nameof(Tools_ExcelNameLimit));
	public static string Tools_ExcelPreviewRows => Get(nameof(Tools_ExcelPreviewRows));
	public static string Tools_ExcelMissing => Get(nameof(Tools_ExcelMissing));
	public static string Tools_ExcelSavedAs => Get(nameof(Tools_ExcelSavedAs));
	/// <summary>
	/// Tools_ExcelOneSheet and Tools_ExcelSheets are the single and plural pair for a sheet count.
	/// </summary>
	public static string Tools_ExcelOneSheet => Get(nameof(Tools_ExcelOneSheet));
	public static string Tools_ExcelSheets => Get(nameof(Tools_ExcelSheets));
	public static string Tools_MergeExcel => Get(nameof(Tools_MergeExcel));
	public static string Tools_MergeExcelHint => Get(nameof(Tools_MergeExcelHint));
	public static string Tools_MergeWord => Get(nameof(Tools_MergeWord));
	public static string Tools_MergeWordHint => Get(nameof(Tools_MergeWordHint));
	public static string Tools_WordDescription => Get(nameof(Tools_WordDescription));
	public static string Tools_PdfToWord => Get(nameof(Tools_PdfToWord));
	public static string Tools_PdfToWordHint => Get(nameof(Tools_PdfToWordHint));
	public static string Tools_PdfToWordDescription => Get(nameof(Tools_PdfToWordDescription));
	public static string Tools_ToWord => Get(nameof(Tools_ToWord));
	public static string Tools_NeedsWord => Get(nameof(Tools_NeedsWord));
	public static string Tools_ErrorNoText => Get(nameof(Tools_ErrorNoText));
	public static string Tools_WordBetween => Get(nameof(Tools_WordBetween));
	public static string Tools_WordPage => Get(nameof(Tools_WordPage));
	public static string Tools_WordSection => Get(nameof(Tools_WordSection));
	public static string Tools_WordPageHint => Get(nameof(Tools_WordPageHint));
	public static string Tools_WordSectionHint => Get(nameof(Tools_WordSectionHint));
	public static string Tools_WordOldFormat => Get(nameof(Tools_WordOldFormat));
	public static string Tools_CantUse => Get(nameof(Tools_CantUse));
	public static string Tools_Coming => Get(nameof(Tools_Coming));
	public static string Tools_Jobs => Get(nameof(Tools_Jobs));
	public static string Tools_JobsRunning => Get(nameof(Tools_JobsRunning));
	public static string Tools_Open => Get(nameof(Tools_Open));
	public static string Tools_ShowFolder => Get(nameof(Tools_ShowFolder));
	public static string Tools_Cancel => Get(nameof(Tools_Cancel));
	public static string Tools_Retry => Get(nameof(Tools_Retry));
	public static string Tools_Remove => Get(nameof(Tools_Remove));
	public static string Tools_Clear => Get(nameof(Tools_Clear));
	public static string Tools_Close => Get(nameof(Tools_Close));
	public static string Tools_Waiting => Get(nameof(Tools_Waiting));
	public static string Tools_Converting => Get(nameof(Tools_Converting));
	public static string Tools_Done => Get(nameof(Tools_Done));
	public static string Tools_Failed => Get(nameof(Tools_Failed));
	public static string Tools_Percent => Get(nameof(Tools_Percent));
	public static string Tools_Ready => Get(nameof(Tools_Ready));
	public static string Tools_Add => Get(nameof(Tools_Add));
	public static string Tools_OrDrop => Get(nameof(Tools_OrDrop));
	public static string Tools_SaveTo => Get(nameof(Tools_SaveTo));
	public static string Tools_NextTo => Get(nameof(Tools_NextTo));
	public static string Tools_ChooseFolder => Get(nameof(Tools_ChooseFolder));
	public static string Tools_SaveExplanation => Get(nameof(Tools_SaveExplanation));
	public static string Tools_Sheets => Get(nameof(Tools_Sheets));
}
