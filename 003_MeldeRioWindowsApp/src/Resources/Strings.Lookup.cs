/*
 * Turns text keys into display strings in the app's chosen language. Each property passes its own
 * name to Get. Get reads the language from Culture, looks the key up in that language's table,
 * then in the English table, and otherwise returns the key unchanged. Tables are read from
 * embedded JSON resources the first time a language is asked for and then kept in one static
 * concurrent dictionary, absences included, that every thread shares. A few helpers build keys
 * from ids or choose among templates and fill them through Format. No resolved string is stored,
 * so a new Culture applies from the next read on.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;

namespace MeldeRio.Windows.App.Resources;

/// <summary>
/// Every word the app shows, gathered in one place.
/// </summary>
internal static partial class Strings
{
	/// <summary>
	/// Every property here and below hands its own name to Get through nameof, so the property name
	/// is the lookup key. Renaming a property silently changes the key it reads: unless the JSON
	/// tables are renamed to match, readers get the English text or, failing that, the bare name.
	/// Nothing is stored per property; every read runs Get again, which costs two dictionary
	/// lookups at most once the tables are loaded.
	/// </summary>
	public static string Incense_CodeNoteAdmin => Get(nameof(Incense_CodeNoteAdmin));
	public static string Incense_CodeNote => Get(nameof(Incense_CodeNote));
	public static string Incense_DeleteRoom => Get(nameof(Incense_DeleteRoom));
	public static string Incense_LeaveRoom => Get(nameof(Incense_LeaveRoom));
	/// <summary>
	/// The question and body texts for deleting and leaving are separate keys, so each can be
	/// missing from a language on its own. A dialog built from both may then show one line in the
	/// chosen language and the other in English.
	/// </summary>
	public static string Incense_DeleteQuestion => Get(nameof(Incense_DeleteQuestion));
	public static string Incense_DeleteBody => Get(nameof(Incense_DeleteBody));
	public static string Incense_LeaveQuestion => Get(nameof(Incense_LeaveQuestion));
	public static string Incense_LeaveBody => Get(nameof(Incense_LeaveBody));
	/// <summary>
	/// Loading, offline and close texts resolve like every other key. A key that no table holds
	/// comes back as its own name, for example the literal text Incense_Loading, rather than as
	/// null or an empty string, so readers never need a null check.
	/// </summary>
	public static string Incense_Loading => Get(nameof(Incense_Loading));
	public static string Incense_Offline => Get(nameof(Incense_Offline));
	public static string Incense_Close => Get(nameof(Incense_Close));
	/// <summary>
	/// The Ago texts come back exactly as the table holds them. If a language's text carries
	/// placeholders such as {0}, the caller fills them through Format, and a placeholder index
	/// beyond the arguments given makes string.Format throw a FormatException, so every language's
	/// text must use the same indexes as the English one.
	/// </summary>
	public static string Incense_JustNow => Get(nameof(Incense_JustNow));
	public static string Incense_AgoMinutes => Get(nameof(Incense_AgoMinutes));
	public static string Incense_AgoHours => Get(nameof(Incense_AgoHours));
	public static string Incense_AgoDays => Get(nameof(Incense_AgoDays));

	/// <summary>
	/// Fallback works key by key, not table by table: a language table that lacks only one of these
	/// setting texts still supplies the others, so a partly translated table yields a screen mixing
	/// that language with English.
	/// </summary>
	public static string Incense_Setting_Text => Get(nameof(Incense_Setting_Text));
	public static string Incense_Setting_NeedsGoogle => Get(nameof(Incense_Setting_NeedsGoogle));
	public static string Incense_Setting_SignIn => Get(nameof(Incense_Setting_SignIn));
	public static string Incense_Setting_On => Get(nameof(Incense_Setting_On));
	/// <summary>
	/// Garden keys must match the JSON keys exactly. The tables are plain Dictionary instances
	/// built with the default string comparer, which is ordinal and case-sensitive, so a JSON key
	/// spelled garden_NewDay is never found for Garden_NewDay.
	/// </summary>
	public static string Garden_NewDay => Get(nameof(Garden_NewDay));
	/// <summary>
	/// One and Many come as two keys and nothing here picks between them; the caller chooses by
	/// count, the same way FriendsCount below picks between its templates, and passes the number
	/// through Format if the text holds a placeholder.
	/// </summary>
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
	/// Stage0 through Stage5 are six fixed properties. Code that turns a stage number into text has
	/// to map it to one of them or build the key string and call Get itself; a built key such as
	/// Garden_Stage6 is not rejected but comes back unchanged unless some table holds it.
	/// </summary>
	public static string Garden_Stage0 => Get(nameof(Garden_Stage0));
	public static string Garden_Stage1 => Get(nameof(Garden_Stage1));
	public static string Garden_Stage2 => Get(nameof(Garden_Stage2));
	public static string Garden_Stage3 => Get(nameof(Garden_Stage3));
	public static string Garden_Stage4 => Get(nameof(Garden_Stage4));
	public static string Garden_Stage5 => Get(nameof(Garden_Stage5));
	/// <summary>
	/// Stump and the plot texts are ordinary lookups; their order in the class has no bearing on
	/// lookup, which goes only by name.
	/// </summary>
	public static string Garden_Stump => Get(nameof(Garden_Stump));
	public static string Garden_EmptyPlot => Get(nameof(Garden_EmptyPlot));
	public static string Garden_Plot => Get(nameof(Garden_Plot));
	public static string Garden_PlotCurrent => Get(nameof(Garden_PlotCurrent));
	public static string Garden_Page => Get(nameof(Garden_Page));
	public static string Garden_PrevPage => Get(nameof(Garden_PrevPage));
	public static string Garden_NextPage => Get(nameof(Garden_NextPage));
	public static string Garden_Back => Get(nameof(Garden_Back));
	/// <summary>
	/// Reminder texts for the agent and its fallback are separate keys, so each language decides
	/// both wordings independently.
	/// </summary>
	public static string Garden_PotTip => Get(nameof(Garden_PotTip));
	public static string Garden_RemindAgent => Get(nameof(Garden_RemindAgent));
	public static string Garden_RemindFallback => Get(nameof(Garden_RemindFallback));
	public static string Garden_Nudge => Get(nameof(Garden_Nudge));
	/// <summary>
	/// Visit texts appear here and again further down after the photo zoom texts; since lookup is
	/// by name alone, the split has no effect on which text a reader gets.
	/// </summary>
	public static string Visit_Button => Get(nameof(Visit_Button));
	public static string Visit_Tip => Get(nameof(Visit_Tip));
	public static string Visit_TipThirsty => Get(nameof(Visit_TipThirsty));
	/// <summary>
	/// Snap texts, including the brand line, are looked up per language like the rest, so even text
	/// that reads the same everywhere may be overridden by a language table.
	/// </summary>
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
	/// <summary>
	/// The zoom texts come in Mine and Friend pairs for both meta and label, four keys the caller
	/// chooses between by whose photo is shown.
	/// </summary>
	public static string Photo_ZoomOpen => Get(nameof(Photo_ZoomOpen));
	public static string Photo_ZoomTip => Get(nameof(Photo_ZoomTip));
	public static string Photo_ZoomClose => Get(nameof(Photo_ZoomClose));
	public static string Photo_ZoomCloseTip => Get(nameof(Photo_ZoomCloseTip));
	public static string Photo_ZoomMetaMine => Get(nameof(Photo_ZoomMetaMine));
	public static string Photo_ZoomMetaFriend => Get(nameof(Photo_ZoomMetaFriend));
	public static string Photo_ZoomLabelMine => Get(nameof(Photo_ZoomLabelMine));
	public static string Photo_ZoomLabelFriend => Get(nameof(Photo_ZoomLabelFriend));
	/// <summary>
	/// The rest of the Visit texts. Line, chip, headline and sub texts are all separate keys, so a
	/// language lacking a Sub key shows the English sub line beneath a translated headline.
	/// </summary>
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
	/// <summary>
	/// Remind, RemindAway, RemindedAt and AgainAt are returned raw; any time or name they show has
	/// to be filled in by the caller through Format.
	/// </summary>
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
	/// <summary>
	/// Share texts for on, off and signed out are distinct keys; choosing among them by sharing and
	/// sign-in state is left to the caller.
	/// </summary>
	public static string Water_Share => Get(nameof(Water_Share));
	public static string Water_ShareOn => Get(nameof(Water_ShareOn));
	public static string Water_ShareOff => Get(nameof(Water_ShareOff));
	public static string Water_ShareSignedOut => Get(nameof(Water_ShareSignedOut));
	public static string Water_ShareSignIn => Get(nameof(Water_ShareSignIn));
	/// <summary>
	/// Drank, later and undo texts are each a separate key.
	/// </summary>
	public static string Garden_DrankIt => Get(nameof(Garden_DrankIt));
	public static string Garden_Later => Get(nameof(Garden_Later));
	public static string Garden_Undo => Get(nameof(Garden_Undo));
	public static string Garden_ChooseSeed => Get(nameof(Garden_ChooseSeed));
	public static string Garden_PickTitle => Get(nameof(Garden_PickTitle));
	public static string Garden_PickSub => Get(nameof(Garden_PickSub));
	public static string Garden_PickSubSetup => Get(nameof(Garden_PickSubSetup));
	/// <summary>
	/// Step texts are fixed per step, Step1 and Step2; there is no key for a further step.
	/// </summary>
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
	/// The species and plant-name keys end in lower-case ids such as basic, xmas, rose and peach.
	/// Because lookups are case-sensitive, a caller building these keys from an id must keep that
	/// case, and the JSON keys must carry it exactly.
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
	/// Ground names follow the same lower-case id pattern as the species keys, meadow and sunset
	/// here.
	/// </summary>
	public static string Garden_Ground_meadow => Get(nameof(Garden_Ground_meadow));
	public static string Garden_Ground_sunset => Get(nameof(Garden_Ground_sunset));
	public static string Garden_GroundButton => Get(nameof(Garden_GroundButton));
	public static string Garden_GroundLocked => Get(nameof(Garden_GroundLocked));
	public static string Garden_GroundInUse => Get(nameof(Garden_GroundInUse));
	public static string Garden_PlotWaiting => Get(nameof(Garden_PlotWaiting));
	public static string Garden_RemindNoTree => Get(nameof(Garden_RemindNoTree));
	public static string Water_GroundLine => Get(nameof(Water_GroundLine));
	/// <summary>
	/// Report texts for growing, blooming, thirst and death are separate keys returned unformatted.
	/// </summary>
	public static string Garden_ReportGrew => Get(nameof(Garden_ReportGrew));
	public static string Garden_ReportBloom => Get(nameof(Garden_ReportBloom));
	public static string Garden_ReportThirsty => Get(nameof(Garden_ReportThirsty));
	public static string Garden_ReportDied => Get(nameof(Garden_ReportDied));
	/// <summary>
	/// Water texts, including the navigation label, resolve the same way; the setup texts are
	/// separate keys for title, body, the island line and the footer.
	/// </summary>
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
	/// When id ends in the suffix .round, compared ordinally and so case-sensitively, the suffix is
	/// cut off with a range that drops its six characters, the base avatar name is looked up, and
	/// that name is put into the Account_AvatarRoyal template through Format. For fox.round the key
	/// is Avatar.fox, and the result is the template with that name filled in. For cat, with no
	/// suffix, the key is Avatar.cat and the result is that text directly. An unknown id yields the
	/// key itself, such as Avatar.cat, inside or outside the template. A null id throws on
	/// EndsWith.
	/// </summary>
	public static string AvatarName(string id) => id.EndsWith(".round", System.StringComparison.Ordinal)
		? Format(Account_AvatarRoyal, Get("Avatar." + id[..^".round".Length]))
		: Get("Avatar." + id);

	/// <summary>
	/// The face name is appended to Sticker. to make the key, so for a face smile the key is
	/// Sticker.smile. Case must match the table key exactly, and an unknown face comes back as the
	/// built key rather than failing.
	/// </summary>
	public static string Sticker(string face) => Get("Sticker." + face);

	/// <summary>
	/// A non-premium user always gets the Friends_CountFree template, whatever the count; a premium
	/// user gets Friends_CountOne only when count is exactly 1 and Friends_Count otherwise,
	/// including 0 and negative counts. The count is passed as argument {0} either way, so a
	/// template can show it or ignore it. For premium true and count 1 the One template is used;
	/// for premium false and count 1 the Free one is. Format uses CultureInfo.CurrentCulture for
	/// number formatting, which is separate from the Culture property that picks the text.
	/// </summary>
	public static string FriendsCount(bool premium, int count) => Format(
		!premium ? Friends_CountFree : count == 1 ? Friends_CountOne : Friends_Count, count);

	/// <summary>Format with the current culture.</summary>
	public static string Format(string template, params object[] args) =>
		string.Format(CultureInfo.CurrentCulture, template, args);

	/// <summary>The app's language.</summary>
	public static CultureInfo Culture { get; set; }

	/// <summary>
	/// Feature list texts come in name and _Desc pairs, one pair per feature, each key resolved on
	/// its own.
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

	/// <summary>
	/// The ChangesIn and ChangesSpoken texts are raw templates; whatever they show is filled by the
	/// caller.
	/// </summary>
	public static string Features_ChangesIn => Get(nameof(Features_ChangesIn));
	public static string Features_ChangesSpoken => Get(nameof(Features_ChangesSpoken));

	/// <summary>
	/// Only four features have a _Changes key; a caller that builds a _Changes key for any other
	/// feature name gets that key back unchanged unless a table holds it.
	/// </summary>
	public static string Feature_Island_Changes => Get(nameof(Feature_Island_Changes));
	public static string Feature_Files_Changes => Get(nameof(Feature_Files_Changes));
	public static string Feature_Capture_Changes => Get(nameof(Feature_Capture_Changes));
	public static string Feature_Friends_Changes => Get(nameof(Feature_Friends_Changes));

	/// <summary>
	/// Tools texts start here and continue after Get; as everywhere in this class, each key falls
	/// back to English and then to its own name.
	/// </summary>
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
	/// ExcelMoreMissing and ExcelMoreMissingOne are a plural and singular pair; the caller picks
	/// one by count.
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
	/// <summary>
	/// ExcelNameLimit and ExcelPreviewRows come back as table text only; any limit or row count
	/// they show has to be passed through Format by the caller.
	/// </summary>
	public static string Tools_ExcelNameLimit => Get(nameof(Tools_ExcelNameLimit));
	public static string Tools_ExcelPreviewRows => Get(nameof(Tools_ExcelPreviewRows));
	public static string Tools_ExcelMissing => Get(nameof(Tools_ExcelMissing));
	public static string Tools_ExcelSavedAs => Get(nameof(Tools_ExcelSavedAs));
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
	/// <summary>
	/// CantUse and Coming are plain status texts with no built-in formatting.
	/// </summary>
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
	/// <summary>
	/// Job state texts for waiting, converting, done and failed are separate keys; Percent is
	/// returned raw for the caller to fill.
	/// </summary>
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
	/// <summary>
	/// Last of the first Tools block; the remaining Tools keys follow Get.
	/// </summary>
	public static string Tools_Sheets => Get(nameof(Tools_Sheets));
	/// <summary>
	/// The text of a key in the language of Culture. A key the language lacks falls back to the
	/// English text, and a key with no text at all comes back as the key itself.
	/// </summary>
	public static string Get(string key)
	{
		// A null Culture, which is what the static property holds until something sets it, means
		// English. Otherwise only the two-letter language code is used, so vi-VN and vi both
		// select the vi table and region-specific tables are never consulted.
		var language = Culture?.TwoLetterISOLanguageName ?? English;
		// English is skipped here so that it is not looked up twice; for any other language the
		// table is loaded or taken from the cache, and a language with no embedded table yields
		// null and drops to the English lookup below. For Culture vi and key Garden_Back, the vi
		// table's text is returned if it has that key; otherwise the next line tries English.
		if (language != English && Table(language) is { } local && local.TryGetValue(key, out var text))
			return text;
		// The English table is the last source. If it too lacks the key, or no English resource is
		// embedded at all, the key string itself is returned, so Get never returns null for a
		// non-null key.
		return Table(English) is { } english && english.TryGetValue(key, out var fallback) ? fallback : key;
	}

	/// <summary>
	/// Serves both as the default language when Culture is null and as the name part of the
	/// fallback resource, Strings.en.json.
	/// </summary>
	private const string English = "en";

	/// <summary>
	/// Holds one entry per language that has been asked for. Values are nullable so that a language
	/// with no resource is recorded as null and the assembly is not searched again for it. Entries
	/// are never removed, so a table is read once per process.
	/// </summary>
	private static readonly ConcurrentDictionary<string, Dictionary<string, string>?> Tables = new();

	/// <summary>The text table of one language, an embedded "Strings.{language}.json"; null when there is none.</summary>
	private static Dictionary<string, string>? Table(string language) => Tables.GetOrAdd(language, static name =>
	{
		// The resource is found by its exact manifest name, Strings. plus the code plus .json,
		// with no namespace prefix, so the file must be embedded under exactly that logical name.
		// The using declaration disposes the stream once deserialization has finished.
		using var stream = typeof(Strings).Assembly.GetManifestResourceStream("Strings." + name + ".json");
		// A resource that is absent gives null, which is cached. The JSON must be a single object
		// whose values are all strings; other value types make Deserialize throw. When loading
		// throws, GetOrAdd stores nothing, the exception reaches the reader of the property, and
		// the next read for that language tries to load again. If two threads ask for a new
		// language at once the loader can run twice, but only one table is kept and both get it.
		return stream is null ? null : JsonSerializer.Deserialize<Dictionary<string, string>>(stream);
	});

	/// <summary>Texts the rest of the app reads that had no property here.</summary>
	public static string About_ReplayIntro => Get(nameof(About_ReplayIntro));
	/// <summary>
	/// These resolve exactly like the properties above; only their grouping differs.
	/// </summary>
	public static string Activity_LanSendFailed => Get(nameof(Activity_LanSendFailed));
	public static string Activity_SentToPhone => Get(nameof(Activity_SentToPhone));
	public static string Activity_SentUpdate => Get(nameof(Activity_SentUpdate));
	public static string BluetoothMonitorError => Get(nameof(BluetoothMonitorError));
	public static string Clipboard_ErrorTitle => Get(nameof(Clipboard_ErrorTitle));
	/// <summary>
	/// Separators such as Comma, CommaSep, Connector and Dot come from the tables too, so a
	/// language can supply its own punctuation. With no text in any table, the name itself, for
	/// example Comma, is what gets shown, not a punctuation mark.
	/// </summary>
	public static string Comma => Get(nameof(Comma));
	public static string CommaSep => Get(nameof(CommaSep));
	public static string Connector => Get(nameof(Connector));
	public static string Crop_SavingStatus => Get(nameof(Crop_SavingStatus));
	/// <summary>
	/// Format patterns such as DayClockFormat are looked up like display text, so each language may
	/// give its own pattern; a language without one uses the English pattern.
	/// </summary>
	public static string DayClockFormat => Get(nameof(DayClockFormat));
	public static string Delete => Get(nameof(Delete));
	public static string Desk_NamePause => Get(nameof(Desk_NamePause));
	public static string Dot => Get(nameof(Dot));
	public static string Feedback_PictureNotSaved => Get(nameof(Feedback_PictureNotSaved));
	public static string File_Expired => Get(nameof(File_Expired));
	public static string Files_XlsxExtension => Get(nameof(Files_XlsxExtension));
	/// <summary>
	/// Fmt_DateTime and Fmt_TimeOfDay are returned as pattern text; applying them to a date is left
	/// to the caller.
	/// </summary>
	public static string Fmt_DateTime => Get(nameof(Fmt_DateTime));
	public static string Fmt_TimeOfDay => Get(nameof(Fmt_TimeOfDay));
	public static string Folder_All => Get(nameof(Folder_All));
	public static string FreeSpace_ThisDrive => Get(nameof(FreeSpace_ThisDrive));
	public static string Friends_CodeLoading => Get(nameof(Friends_CodeLoading));
	public static string Garden_SecondsShort => Get(nameof(Garden_SecondsShort));
	public static string Garden_Title => Get(nameof(Garden_Title));
	/// <summary>
	/// HourCharacter and MinuteCharacter are per-language unit marks, resolved like any other key.
	/// </summary>
	public static string HourCharacter => Get(nameof(HourCharacter));
	public static string Hub_Downloaded => Get(nameof(Hub_Downloaded));
	public static string Hub_FileBadge => Get(nameof(Hub_FileBadge));
	public static string Hub_TextReceived => Get(nameof(Hub_TextReceived));
	/// <summary>
	/// Icon texts are looked up per language as well, so a table may override an icon glyph or name
	/// for one language only.
	/// </summary>
	public static string Icon_Arrow => Get(nameof(Icon_Arrow));
	public static string Icon_Check => Get(nameof(Icon_Check));
	public static string Icon_Close => Get(nameof(Icon_Close));
	public static string Icon_Down => Get(nameof(Icon_Down));
	public static string Icon_Folder => Get(nameof(Icon_Folder));
	public static string Icon_Info => Get(nameof(Icon_Info));
	public static string Icon_Warning => Get(nameof(Icon_Warning));
	public static string Incense_UnitNameCount => Get(nameof(Incense_UnitNameCount));
	/// <summary>
	/// Intro texts for navigation buttons and the five slides each have their own key; the slide
	/// keys stop at Slide5, so a sixth slide would need new keys.
	/// </summary>
	public static string Intro_Back => Get(nameof(Intro_Back));
	public static string Intro_Close => Get(nameof(Intro_Close));
	public static string Intro_CurrentSlide => Get(nameof(Intro_CurrentSlide));
	public static string Intro_GetStarted => Get(nameof(Intro_GetStarted));
	public static string Intro_GoToSlide => Get(nameof(Intro_GoToSlide));
	public static string Intro_Next => Get(nameof(Intro_Next));
	public static string Intro_Play => Get(nameof(Intro_Play));
	public static string Intro_Skip => Get(nameof(Intro_Skip));
	public static string Intro_Slide1Body => Get(nameof(Intro_Slide1Body));
	public static string Intro_Slide1Title => Get(nameof(Intro_Slide1Title));
	public static string Intro_Slide2Body => Get(nameof(Intro_Slide2Body));
	public static string Intro_Slide2Title => Get(nameof(Intro_Slide2Title));
	public static string Intro_Slide3Body => Get(nameof(Intro_Slide3Body));
	public static string Intro_Slide3Title => Get(nameof(Intro_Slide3Title));
	public static string Intro_Slide4Body => Get(nameof(Intro_Slide4Body));
	public static string Intro_Slide4Title => Get(nameof(Intro_Slide4Title));
	public static string Intro_Slide5Body => Get(nameof(Intro_Slide5Body));
	public static string Intro_Slide5Title => Get(nameof(Intro_Slide5Title));
	/// <summary>
	/// SlideLabel, GoToSlide and CurrentSlide are raw templates; slide numbers are added by the
	/// caller.
	/// </summary>
	public static string Intro_SlideLabel => Get(nameof(Intro_SlideLabel));
	public static string Intro_WindowName => Get(nameof(Intro_WindowName));
	public static string Island_SentStickerDot => Get(nameof(Island_SentStickerDot));
	public static string Label_ReadingFile => Get(nameof(Label_ReadingFile));
	public static string Lan_Received => Get(nameof(Lan_Received));
	/// <summary>
	/// ListSeparator is another per-language separator text, with the same fallback to its own name
	/// when no table has it.
	/// </summary>
	public static string ListSeparator => Get(nameof(ListSeparator));
	public static string Main_FileDrop => Get(nameof(Main_FileDrop));
	public static string MinuteCharacter => Get(nameof(MinuteCharacter));
	public static string Module_PDF => Get(nameof(Module_PDF));
	public static string PackagePage_TrialStraight1 => Get(nameof(PackagePage_TrialStraight1));
	public static string Pdf_TooLargeToEdit => Get(nameof(Pdf_TooLargeToEdit));
	/// <summary>
	/// Percent and PercentSuffix are separate keys, so a language may place the sign differently.
	/// </summary>
	public static string Percent => Get(nameof(Percent));
	public static string PercentSuffix => Get(nameof(PercentSuffix));
	public static string Photo_Busy => Get(nameof(Photo_Busy));
	public static string Photo_MbUnit => Get(nameof(Photo_MbUnit));
	public static string Picker_Selected => Get(nameof(Picker_Selected));
	public static string PixelSuffix => Get(nameof(PixelSuffix));
	public static string QuotedSeparator => Get(nameof(QuotedSeparator));
	public static string ReadyWord => Get(nameof(ReadyWord));
	/// <summary>
	/// Even this value is read per language, so each table can give its own.
	/// </summary>
	public static string RecSetup_PrivacyUri => Get(nameof(RecSetup_PrivacyUri));
	public static string RecSetup_Section => Get(nameof(RecSetup_Section));
	/// <summary>
	/// Each frame rate option has its own key, 24, 30 and 60.
	/// </summary>
	public static string Rec_Fps24 => Get(nameof(Rec_Fps24));
	public static string Rec_Fps30 => Get(nameof(Rec_Fps30));
	public static string Rec_Fps60 => Get(nameof(Rec_Fps60));
	/// <summary>
	/// Keys with the _S suffix resolve like any other; the suffix is part of the key name and must
	/// appear in the tables.
	/// </summary>
	public static string Recalibrate_S => Get(nameof(Recalibrate_S));
	public static string RotateCClockwise_S => Get(nameof(RotateCClockwise_S));
	public static string Rotate_S => Get(nameof(Rotate_S));
	/// <summary>
	/// S_DotSeparator, Sep, Separator and Snap_Sep are distinct keys, each free to differ per
	/// language.
	/// </summary>
	public static string S_DotSeparator => Get(nameof(S_DotSeparator));
	public static string Sample => Get(nameof(Sample));
	public static string Screenshot_Log_CaptureFailed => Get(nameof(Screenshot_Log_CaptureFailed));
	public static string Screenshot_Log_Copied => Get(nameof(Screenshot_Log_Copied));
	public static string Screenshot_Log_HotkeyTaken => Get(nameof(Screenshot_Log_HotkeyTaken));
	public static string Screenshot_Log_LinkCopied => Get(nameof(Screenshot_Log_LinkCopied));
	public static string Screenshot_Log_Pinned => Get(nameof(Screenshot_Log_Pinned));
	public static string Screenshot_Log_SaveFailed => Get(nameof(Screenshot_Log_SaveFailed));
	public static string Screenshot_Log_Saved => Get(nameof(Screenshot_Log_Saved));
	public static string Screenshot_Log_SendFailed => Get(nameof(Screenshot_Log_SendFailed));
	public static string Screenshot_Log_ShareFailed => Get(nameof(Screenshot_Log_ShareFailed));
	public static string Sep => Get(nameof(Sep));
	public static string Separator => Get(nameof(Separator));
	/// <summary>
	/// Language names are themselves translated into the current language, so the English language
	/// name is shown in Vietnamese when Culture is Vietnamese, if the vi table has that key.
	/// </summary>
	public static string Settings_Language_English => Get(nameof(Settings_Language_English));
	public static string Settings_Language_Vietnamese => Get(nameof(Settings_Language_Vietnamese));
	public static string Share_Error_NotSignedIn => Get(nameof(Share_Error_NotSignedIn));
	public static string Share_IncenseAlready => Get(nameof(Share_IncenseAlready));
	public static string Share_IncenseAlreadySelf => Get(nameof(Share_IncenseAlreadySelf));
	/// <summary>
	/// The default screenshot file name is language-dependent, so saved files can get different
	/// names depending on Culture at save time.
	/// </summary>
	public static string Shot_DefaultFileName => Get(nameof(Shot_DefaultFileName));
	public static string Snap_Sep => Get(nameof(Snap_Sep));
	public static string Space => Get(nameof(Space));
	public static string State_Selected => Get(nameof(State_Selected));
	public static string Sticker_Overflow => Get(nameof(Sticker_Overflow));
	/// <summary>
	/// Text sharing texts start here; the Meta, Offer and Phone groups are separate keys the caller
	/// picks among by state.
	/// </summary>
	public static string Text_Characters => Get(nameof(Text_Characters));
	public static string Text_Close => Get(nameof(Text_Close));
	public static string Text_CodeLabel => Get(nameof(Text_CodeLabel));
	public static string Text_Copied => Get(nameof(Text_Copied));
	public static string Text_CopiedBy => Get(nameof(Text_CopiedBy));
	public static string Text_Copy => Get(nameof(Text_Copy));
	public static string Text_CopyTip => Get(nameof(Text_CopyTip));
	public static string Text_DeclinedBy => Get(nameof(Text_DeclinedBy));
	public static string Text_DropHeader => Get(nameof(Text_DropHeader));
	public static string Text_DropHeaderLink => Get(nameof(Text_DropHeaderLink));
	public static string Text_DropHeaderUnknown => Get(nameof(Text_DropHeaderUnknown));
	/// <summary>
	/// Expired, ExpiredAsk and ExpiredAskSender are three separate variants; choosing one is up to
	/// the caller.
	/// </summary>
	public static string Text_Expired => Get(nameof(Text_Expired));
	public static string Text_ExpiredAsk => Get(nameof(Text_ExpiredAsk));
	public static string Text_ExpiredAskSender => Get(nameof(Text_ExpiredAskSender));
	public static string Text_FriendHint => Get(nameof(Text_FriendHint));
	public static string Text_FriendPickLine => Get(nameof(Text_FriendPickLine));
	public static string Text_FromCode => Get(nameof(Text_FromCode));
	public static string Text_FromLabel => Get(nameof(Text_FromLabel));
	public static string Text_Link => Get(nameof(Text_Link));
	public static string Text_LinkLabel => Get(nameof(Text_LinkLabel));
	public static string Text_MetaCode => Get(nameof(Text_MetaCode));
	public static string Text_MetaExpired => Get(nameof(Text_MetaExpired));
	public static string Text_MetaFromCode => Get(nameof(Text_MetaFromCode));
	public static string Text_MetaLines => Get(nameof(Text_MetaLines));
	public static string Text_MetaLink => Get(nameof(Text_MetaLink));
	/// <summary>
	/// MetaOneLine and MetaLines are a singular and plural pair chosen by the caller by line count.
	/// </summary>
	public static string Text_MetaOneLine => Get(nameof(Text_MetaOneLine));
	public static string Text_MoreLines => Get(nameof(Text_MoreLines));
	public static string Text_OfferCode => Get(nameof(Text_OfferCode));
	public static string Text_OfferLabel => Get(nameof(Text_OfferLabel));
	public static string Text_OfferLink => Get(nameof(Text_OfferLink));
	public static string Text_OfferText => Get(nameof(Text_OfferText));
	public static string Text_OpenLink => Get(nameof(Text_OpenLink));
	public static string Text_PhoneMeta => Get(nameof(Text_PhoneMeta));
	public static string Text_PhoneMetaOne => Get(nameof(Text_PhoneMetaOne));
	public static string Text_PhoneOfferMixed => Get(nameof(Text_PhoneOfferMixed));
	public static string Text_PhoneReceived => Get(nameof(Text_PhoneReceived));
	public static string Text_PickLine => Get(nameof(Text_PickLine));
	public static string Text_Ready => Get(nameof(Text_Ready));
	public static string Text_ShareCardHint => Get(nameof(Text_ShareCardHint));
	public static string Text_ShareHint => Get(nameof(Text_ShareHint));
	/// <summary>
	/// TooLong and TooLongDropped are separate keys for the two outcomes.
	/// </summary>
	public static string Text_TooLong => Get(nameof(Text_TooLong));
	public static string Text_TooLongDropped => Get(nameof(Text_TooLongDropped));
	public static string ToPhone_Failed => Get(nameof(ToPhone_Failed));
	/// <summary>
	/// Paper sizes A3, A4, A5, Legal and Letter each have a key, so their labels can be translated
	/// or left as they are per language.
	/// </summary>
	public static string Tools_A3 => Get(nameof(Tools_A3));
	public static string Tools_A4 => Get(nameof(Tools_A4));
	public static string Tools_A5 => Get(nameof(Tools_A5));
	public static string Tools_ActionFailed => Get(nameof(Tools_ActionFailed));
	public static string Tools_ActiveSheet => Get(nameof(Tools_ActiveSheet));
	public static string Tools_AllSlides => Get(nameof(Tools_AllSlides));
	public static string Tools_AnotherFolder => Get(nameof(Tools_AnotherFolder));
	public static string Tools_BatchProgress => Get(nameof(Tools_BatchProgress));
	public static string Tools_CancelAll => Get(nameof(Tools_CancelAll));
	public static string Tools_CancelRest => Get(nameof(Tools_CancelRest));
	public static string Tools_Cancelled => Get(nameof(Tools_Cancelled));
	public static string Tools_CheckAgain => Get(nameof(Tools_CheckAgain));
	public static string Tools_Checking => Get(nameof(Tools_Checking));
	public static string Tools_CheckingFull => Get(nameof(Tools_CheckingFull));
	/// <summary>
	/// Six pen color names, each its own key.
	/// </summary>
	public static string Tools_ColorBlack => Get(nameof(Tools_ColorBlack));
	public static string Tools_ColorBlue => Get(nameof(Tools_ColorBlue));
	public static string Tools_ColorGreen => Get(nameof(Tools_ColorGreen));
	public static string Tools_ColorPurple => Get(nameof(Tools_ColorPurple));
	public static string Tools_ColorRed => Get(nameof(Tools_ColorRed));
	public static string Tools_ColorYellow => Get(nameof(Tools_ColorYellow));
	public static string Tools_CompressPdf_Desc => Get(nameof(Tools_CompressPdf_Desc));
	public static string Tools_CompressPicture_Desc => Get(nameof(Tools_CompressPicture_Desc));
	public static string Tools_ConvertFiles => Get(nameof(Tools_ConvertFiles));
	public static string Tools_ConvertPicture_Desc => Get(nameof(Tools_ConvertPicture_Desc));
	public static string Tools_DiskMessage => Get(nameof(Tools_DiskMessage));
	public static string Tools_DiskTitle => Get(nameof(Tools_DiskTitle));
	public static string Tools_Document => Get(nameof(Tools_Document));
	public static string Tools_DocumentSeparator => Get(nameof(Tools_DocumentSeparator));
	public static string Tools_Draw_Desc => Get(nameof(Tools_Draw_Desc));
	public static string Tools_Ellipsis => Get(nameof(Tools_Ellipsis));
	public static string Tools_Encoding => Get(nameof(Tools_Encoding));
	/// <summary>
	/// Error texts are one key per error kind; a caller turning an error into text has to map the
	/// kind to one of these properties.
	/// </summary>
	public static string Tools_ErrorDamaged => Get(nameof(Tools_ErrorDamaged));
	public static string Tools_ErrorDiskFull => Get(nameof(Tools_ErrorDiskFull));
	public static string Tools_ErrorFileLocked => Get(nameof(Tools_ErrorFileLocked));
	public static string Tools_ErrorPasswordRequired => Get(nameof(Tools_ErrorPasswordRequired));
	public static string Tools_ErrorTimeout => Get(nameof(Tools_ErrorTimeout));
	public static string Tools_ErrorUnknown => Get(nameof(Tools_ErrorUnknown));
	public static string Tools_ErrorUnsupported => Get(nameof(Tools_ErrorUnsupported));
	public static string Tools_ErrorWrongPassword => Get(nameof(Tools_ErrorWrongPassword));
	public static string Tools_EverySheet => Get(nameof(Tools_EverySheet));
	public static string Tools_Excel => Get(nameof(Tools_Excel));
	public static string Tools_ExcelLess => Get(nameof(Tools_ExcelLess));
	public static string Tools_ExcelMore => Get(nameof(Tools_ExcelMore));
	public static string Tools_FileCount => Get(nameof(Tools_FileCount));
	public static string Tools_FitColumns => Get(nameof(Tools_FitColumns));
	public static string Tools_FitExplanation => Get(nameof(Tools_FitExplanation));
	/// <summary>
	/// Quota texts are separate keys for the online, offline, spent and used cases; times and
	/// counts inside them are filled by the caller.
	/// </summary>
	public static string Tools_FreeAgain => Get(nameof(Tools_FreeAgain));
	public static string Tools_FreeAt => Get(nameof(Tools_FreeAt));
	public static string Tools_FreeAtTomorrow => Get(nameof(Tools_FreeAtTomorrow));
	public static string Tools_FreeInMinutes => Get(nameof(Tools_FreeInMinutes));
	public static string Tools_FreeLeft => Get(nameof(Tools_FreeLeft));
	public static string Tools_FreeLegend => Get(nameof(Tools_FreeLegend));
	public static string Tools_FreeOffline => Get(nameof(Tools_FreeOffline));
	public static string Tools_FreeSpent => Get(nameof(Tools_FreeSpent));
	public static string Tools_FreeUsed => Get(nameof(Tools_FreeUsed));
	public static string Tools_GetLibreOffice => Get(nameof(Tools_GetLibreOffice));
	public static string Tools_HiddenSlides => Get(nameof(Tools_HiddenSlides));
	public static string Tools_High => Get(nameof(Tools_High));
	public static string Tools_InviteBody => Get(nameof(Tools_InviteBody));
	public static string Tools_InviteKept => Get(nameof(Tools_InviteKept));
	public static string Tools_InviteKeptMany => Get(nameof(Tools_InviteKeptMany));
	public static string Tools_InviteKeptView => Get(nameof(Tools_InviteKeptView));
	public static string Tools_InviteNext => Get(nameof(Tools_InviteNext));
	public static string Tools_InviteOthers => Get(nameof(Tools_InviteOthers));
	public static string Tools_InviteTitle => Get(nameof(Tools_InviteTitle));
	public static string Tools_ItsCurrent => Get(nameof(Tools_ItsCurrent));
	public static string Tools_Jpeg => Get(nameof(Tools_Jpeg));
	public static string Tools_Legal => Get(nameof(Tools_Legal));
	public static string Tools_Less => Get(nameof(Tools_Less));
	public static string Tools_Letter => Get(nameof(Tools_Letter));
	public static string Tools_MergePdf_Desc => Get(nameof(Tools_MergePdf_Desc));
	public static string Tools_More => Get(nameof(Tools_More));
	public static string Tools_NeedsConnection => Get(nameof(Tools_NeedsConnection));
	public static string Tools_NoEngine => Get(nameof(Tools_NoEngine));
	public static string Tools_NoEngineDetail => Get(nameof(Tools_NoEngineDetail));
	public static string Tools_NotNow => Get(nameof(Tools_NotNow));
	public static string Tools_OfflineBody => Get(nameof(Tools_OfflineBody));
	public static string Tools_OfflinePremium => Get(nameof(Tools_OfflinePremium));
	public static string Tools_OfflineTitle => Get(nameof(Tools_OfflineTitle));
	public static string Tools_OneSlidePerPage => Get(nameof(Tools_OneSlidePerPage));
	public static string Tools_OnlyActive => Get(nameof(Tools_OnlyActive));
	public static string Tools_OrganizeFree => Get(nameof(Tools_OrganizeFree));
	public static string Tools_Organize_Desc => Get(nameof(Tools_Organize_Desc));
	/// <summary>
	/// OthersPrefix and OutputFileName may differ by language, so an output name built from them
	/// depends on Culture when the file is made.
	/// </summary>
	public static string Tools_OthersPrefix => Get(nameof(Tools_OthersPrefix));
	public static string Tools_OutputFileName => Get(nameof(Tools_OutputFileName));
	public static string Tools_PageOf => Get(nameof(Tools_PageOf));
	public static string Tools_PagePrefix => Get(nameof(Tools_PagePrefix));
	/// <summary>
	/// Extension and file filter texts are table text as well, so a language table could change
	/// what the file dialogs show.
	/// </summary>
	public static string Tools_PdfExtension => Get(nameof(Tools_PdfExtension));
	public static string Tools_PdfFilter => Get(nameof(Tools_PdfFilter));
	public static string Tools_PdfSizeLimit => Get(nameof(Tools_PdfSizeLimit));
	public static string Tools_PdfToPictures_Desc => Get(nameof(Tools_PdfToPictures_Desc));
	public static string Tools_PdfToWord_Desc => Get(nameof(Tools_PdfToWord_Desc));
	public static string Tools_Period => Get(nameof(Tools_Period));
	public static string Tools_PicturesToPdf_Desc => Get(nameof(Tools_PicturesToPdf_Desc));
	public static string Tools_PixelRelationSeparator => Get(nameof(Tools_PixelRelationSeparator));
	public static string Tools_Png => Get(nameof(Tools_Png));
	public static string Tools_PopupLeft => Get(nameof(Tools_PopupLeft));
	public static string Tools_PopupLegend => Get(nameof(Tools_PopupLegend));
	public static string Tools_PopupLegendOffline => Get(nameof(Tools_PopupLegendOffline));
	/// <summary>
	/// Office program names have keys like any other text.
	/// </summary>
	public static string Tools_PowerPoint => Get(nameof(Tools_PowerPoint));
	public static string Tools_PremiumDropName => Get(nameof(Tools_PremiumDropName));
	public static string Tools_PremiumLeft => Get(nameof(Tools_PremiumLeft));
	public static string Tools_PremiumLeftName => Get(nameof(Tools_PremiumLeftName));
	public static string Tools_PremiumOfflineName => Get(nameof(Tools_PremiumOfflineName));
	public static string Tools_PremiumUsedName => Get(nameof(Tools_PremiumUsedName));
	public static string Tools_RangeDash => Get(nameof(Tools_RangeDash));
	public static string Tools_RunUsesFree => Get(nameof(Tools_RunUsesFree));
	public static string Tools_SaveFailed => Get(nameof(Tools_SaveFailed));
	public static string Tools_Send_Description => Get(nameof(Tools_Send_Description));
	public static string Tools_Send_EmptyDocument => Get(nameof(Tools_Send_EmptyDocument));
	public static string Tools_ShareLink_Description => Get(nameof(Tools_ShareLink_Description));
	public static string Tools_Signatures_Unavailable => Get(nameof(Tools_Signatures_Unavailable));
	public static string Tools_Slides => Get(nameof(Tools_Slides));
	public static string Tools_SplitPdf_Desc => Get(nameof(Tools_SplitPdf_Desc));
	public static string Tools_Standard => Get(nameof(Tools_Standard));
	public static string Tools_Status => Get(nameof(Tools_Status));
	public static string Tools_StatusAccepted => Get(nameof(Tools_StatusAccepted));
	public static string Tools_StatusImage => Get(nameof(Tools_StatusImage));
	public static string Tools_StatusUnsupported => Get(nameof(Tools_StatusUnsupported));
	public static string Tools_TargetJpg => Get(nameof(Tools_TargetJpg));
	public static string Tools_TargetPdf => Get(nameof(Tools_TargetPdf));
	public static string Tools_TargetPng => Get(nameof(Tools_TargetPng));
	public static string Tools_ToPdf_Desc => Get(nameof(Tools_ToPdf_Desc));
	public static string Tools_TryAgain => Get(nameof(Tools_TryAgain));
	public static string Tools_Unchanged => Get(nameof(Tools_Unchanged));
	public static string Tools_UnchangedSuffix => Get(nameof(Tools_UnchangedSuffix));
	public static string Tools_Upgrade => Get(nameof(Tools_Upgrade));
	/// <summary>
	/// The Verb keys end in lower-case ids joined by underscores, such as compress_pdf; a caller
	/// building them from a tool id must keep that spelling exactly, since lookup is
	/// case-sensitive.
	/// </summary>
	public static string Tools_Verb_compress_pdf => Get(nameof(Tools_Verb_compress_pdf));
	public static string Tools_Verb_merge_pdf => Get(nameof(Tools_Verb_merge_pdf));
	public static string Tools_Verb_organize_pdf => Get(nameof(Tools_Verb_organize_pdf));
	public static string Tools_Verb_pdf_to_pictures => Get(nameof(Tools_Verb_pdf_to_pictures));
	public static string Tools_Verb_pdf_to_word => Get(nameof(Tools_Verb_pdf_to_word));
	public static string Tools_Verb_split_pdf => Get(nameof(Tools_Verb_split_pdf));
	public static string Tools_View_Desc => Get(nameof(Tools_View_Desc));
	public static string Tools_WholeWorkbook => Get(nameof(Tools_WholeWorkbook));
	public static string Tools_WithNotes => Get(nameof(Tools_WithNotes));
	public static string Tools_Word => Get(nameof(Tools_Word));
	public static string Tools_Working => Get(nameof(Tools_Working));
	/// <summary>
	/// Usage and upload texts are raw templates returned unformatted.
	/// </summary>
	public static string Upload_QuotaDaily => Get(nameof(Upload_QuotaDaily));
	public static string Usage_HourUnit => Get(nameof(Usage_HourUnit));
	public static string Usage_MinuteUnit => Get(nameof(Usage_MinuteUnit));
	public static string Usage_ResetDate => Get(nameof(Usage_ResetDate));
	/// <summary>
	/// Video_Busy and Video_Of follow the same per-key fallback.
	/// </summary>
	public static string Video_Busy => Get(nameof(Video_Busy));
	public static string Video_Of => Get(nameof(Video_Of));
	/// <summary>
	/// The What's New texts end the class; Range and TitleSince are templates the caller fills
	/// through Format.
	/// </summary>
	public static string WhatsNew_GotIt => Get(nameof(WhatsNew_GotIt));
	public static string WhatsNew_Range => Get(nameof(WhatsNew_Range));
	public static string WhatsNew_SeeAll => Get(nameof(WhatsNew_SeeAll));
	public static string WhatsNew_Title => Get(nameof(WhatsNew_Title));
	public static string WhatsNew_TitleSince => Get(nameof(WhatsNew_TitleSince));
}
