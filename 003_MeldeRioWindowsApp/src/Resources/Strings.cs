/*
 * Exposes named text values for the tools, tray, status and unpaired screens as static read-only
 * properties, each returning Get applied to the ToolsAndTrayKeys member with the same name as the
 * property. The properties are expression-bodied, so nothing is stored here: every read calls Get
 * again and returns whatever Get gives for that key at that moment. Two helper methods, PageCount
 * and PicturesToPages, pick between a singular key and a plural key by count. Only the plural path
 * goes through Format with the number. The class is partial, and the members here only read keys
 * and combine them.
 */
namespace MeldeRio.Windows.App.Resources;

internal static partial class Strings
{
    /// <summary>
    /// Each property's name is the same as the ToolsAndTrayKeys member it passes to Get. Renaming
    /// one side without the other leaves either a compile error or a property that reads another
    /// entry. The order of the declarations does not affect any result.
    /// </summary>
    public static string Tools_CompressDescription => Get(ToolsAndTrayKeys.Tools_CompressDescription);
    public static string Tools_SubPicturesSize => Get(ToolsAndTrayKeys.Tools_SubPicturesSize);
    public static string Tools_NeedsHeif => Get(ToolsAndTrayKeys.Tools_NeedsHeif);
    public static string Tools_OpenHeif => Get(ToolsAndTrayKeys.Tools_OpenHeif);
    public static string Tools_CompressPictureDescription => Get(ToolsAndTrayKeys.Tools_CompressPictureDescription);
    public static string Tools_DropPictures => Get(ToolsAndTrayKeys.Tools_DropPictures);
    public static string Tools_ConvertToLabel => Get(ToolsAndTrayKeys.Tools_ConvertToLabel);
    public static string Tools_JpgPictureHint => Get(ToolsAndTrayKeys.Tools_JpgPictureHint);
    public static string Tools_PngPictureHint => Get(ToolsAndTrayKeys.Tools_PngPictureHint);
    public static string Tools_AlreadySkipped => Get(ToolsAndTrayKeys.Tools_AlreadySkipped);
    public static string Tools_TurnsWhite => Get(ToolsAndTrayKeys.Tools_TurnsWhite);
    public static string Tools_SavedAs => Get(ToolsAndTrayKeys.Tools_SavedAs);
    /// <summary>
    /// Tools_HeifTitleOne and Tools_HeifTitle form a One/plural pair. Unlike the page pairs further
    /// down, no helper in this class chooses between them. Both are exposed as separate plain
    /// properties, so whatever reads them must pick one.
    /// </summary>
    public static string Tools_HeifTitleOne => Get(ToolsAndTrayKeys.Tools_HeifTitleOne);
    public static string Tools_HeifTitle => Get(ToolsAndTrayKeys.Tools_HeifTitle);
    public static string Tools_HeifDetail => Get(ToolsAndTrayKeys.Tools_HeifDetail);
    public static string Tools_HeifDetailDone => Get(ToolsAndTrayKeys.Tools_HeifDetailDone);
    public static string Tools_GetHeif => Get(ToolsAndTrayKeys.Tools_GetHeif);
    public static string Tools_HeifRow => Get(ToolsAndTrayKeys.Tools_HeifRow);
    public static string Tools_PictureDamaged => Get(ToolsAndTrayKeys.Tools_PictureDamaged);
    /// <summary>
    /// Three related keys sit side by side here: Tools_AllSameOne, Tools_AllSameTwo and
    /// Tools_AllSame. No method in this class selects among them by count. Each is only a direct
    /// Get of its own key.
    /// </summary>
    public static string Tools_AllSameOne => Get(ToolsAndTrayKeys.Tools_AllSameOne);
    public static string Tools_AllSameTwo => Get(ToolsAndTrayKeys.Tools_AllSameTwo);
    public static string Tools_AllSame => Get(ToolsAndTrayKeys.Tools_AllSame);
    public static string Tools_AllSameDetail => Get(ToolsAndTrayKeys.Tools_AllSameDetail);
    /// <summary>
    /// Tools_PictureCountOne and Tools_PictureCount are another One/plural pair left unselected in
    /// this class. A helper modelled on PageCount further down would compare the count with 1 and
    /// pass the plural text and the number to Format.
    /// </summary>
    public static string Tools_PictureCountOne => Get(ToolsAndTrayKeys.Tools_PictureCountOne);
    public static string Tools_PictureCount => Get(ToolsAndTrayKeys.Tools_PictureCount);
    public static string Tools_ConvertSkipped => Get(ToolsAndTrayKeys.Tools_ConvertSkipped);
    public static string Tools_NothingToConvert => Get(ToolsAndTrayKeys.Tools_NothingToConvert);
    public static string Tools_PdfThere => Get(ToolsAndTrayKeys.Tools_PdfThere);
    public static string Tools_ContinuePicturesPdf => Get(ToolsAndTrayKeys.Tools_ContinuePicturesPdf);
    /// <summary>
    /// Tools_DoneOf, like the other entries, is returned as raw text from Get with no Format call
    /// here. Any values it may need must be inserted by the code that reads it.
    /// </summary>
    public static string Tools_DoneOf => Get(ToolsAndTrayKeys.Tools_DoneOf);
    public static string Tools_ConvertingPictures => Get(ToolsAndTrayKeys.Tools_ConvertingPictures);
    public static string Tools_ConvertedOnly => Get(ToolsAndTrayKeys.Tools_ConvertedOnly);
    public static string Tools_ConvertedSkipped => Get(ToolsAndTrayKeys.Tools_ConvertedSkipped);
    public static string Tools_ConvertFailedSummary => Get(ToolsAndTrayKeys.Tools_ConvertFailedSummary);
    public static string Tools_ConvertNextTo => Get(ToolsAndTrayKeys.Tools_ConvertNextTo);
    public static string Tools_WillSaveJpg => Get(ToolsAndTrayKeys.Tools_WillSaveJpg);
    public static string Tools_SavedJpg => Get(ToolsAndTrayKeys.Tools_SavedJpg);
    public static string Tools_PngSizeOnly => Get(ToolsAndTrayKeys.Tools_PngSizeOnly);
    public static string Tools_PngSizeOnlyDone => Get(ToolsAndTrayKeys.Tools_PngSizeOnlyDone);
    public static string Tools_PngLightHint => Get(ToolsAndTrayKeys.Tools_PngLightHint);
    public static string Tools_PngMediumHint => Get(ToolsAndTrayKeys.Tools_PngMediumHint);
    public static string Tools_PngStrongHint => Get(ToolsAndTrayKeys.Tools_PngStrongHint);
    public static string Tools_PngLightPx => Get(ToolsAndTrayKeys.Tools_PngLightPx);
    public static string Tools_OthersToJpg => Get(ToolsAndTrayKeys.Tools_OthersToJpg);
    public static string Tools_PictureEstimate => Get(ToolsAndTrayKeys.Tools_PictureEstimate);
    /// <summary>
    /// Tools_CompressN is also returned unformatted. In this class only PageCount and
    /// PicturesToPages call Format, and only on their plural keys.
    /// </summary>
    public static string Tools_CompressN => Get(ToolsAndTrayKeys.Tools_CompressN);
    public static string Tools_FromIsland => Get(ToolsAndTrayKeys.Tools_FromIsland);
    public static string Tools_Compressing => Get(ToolsAndTrayKeys.Tools_Compressing);
    public static string Tools_NewFiles => Get(ToolsAndTrayKeys.Tools_NewFiles);
    public static string Tools_PicturesSmaller => Get(ToolsAndTrayKeys.Tools_PicturesSmaller);
    public static string Tools_PicturesSaved => Get(ToolsAndTrayKeys.Tools_PicturesSaved);
    public static string Tools_PicturesKept => Get(ToolsAndTrayKeys.Tools_PicturesKept);
    public static string Tools_KeptRow => Get(ToolsAndTrayKeys.Tools_KeptRow);
    public static string Tools_PictureNoGain => Get(ToolsAndTrayKeys.Tools_PictureNoGain);
    public static string Tools_PictureNoGainDetail => Get(ToolsAndTrayKeys.Tools_PictureNoGainDetail);
    public static string Tools_PictureSaved => Get(ToolsAndTrayKeys.Tools_PictureSaved);
    public static string Tools_PictureSmaller => Get(ToolsAndTrayKeys.Tools_PictureSmaller);
    public static string Tools_QualityLevel => Get(ToolsAndTrayKeys.Tools_QualityLevel);
    public static string Tools_PictureNextTo => Get(ToolsAndTrayKeys.Tools_PictureNextTo);
    public static string Tools_PictureNextToOne => Get(ToolsAndTrayKeys.Tools_PictureNextToOne);
    public static string Tools_PictureMeta => Get(ToolsAndTrayKeys.Tools_PictureMeta);
    public static string Tools_SizeSaved => Get(ToolsAndTrayKeys.Tools_SizeSaved);
    public static string Tools_ConvertPicture => Get(ToolsAndTrayKeys.Tools_ConvertPicture);
    public static string Tools_ConvertPictureHint => Get(ToolsAndTrayKeys.Tools_ConvertPictureHint);
    public static string Tools_ConvertShort => Get(ToolsAndTrayKeys.Tools_ConvertShort);
    public static string Tools_SubConvertPicture => Get(ToolsAndTrayKeys.Tools_SubConvertPicture);
    public static string Tools_CompressPicture => Get(ToolsAndTrayKeys.Tools_CompressPicture);
    public static string Tools_CompressPictureHint => Get(ToolsAndTrayKeys.Tools_CompressPictureHint);
    public static string Tools_HintPicture => Get(ToolsAndTrayKeys.Tools_HintPicture);
    public static string Tools_HintPictures => Get(ToolsAndTrayKeys.Tools_HintPictures);
    public static string Tools_ConvertPictureDescription => Get(ToolsAndTrayKeys.Tools_ConvertPictureDescription);
    public static string Tools_ConvertTo => Get(ToolsAndTrayKeys.Tools_ConvertTo);
    public static string Tools_PdfPictureHint => Get(ToolsAndTrayKeys.Tools_PdfPictureHint);
    public static string Tools_PictureLightHint => Get(ToolsAndTrayKeys.Tools_PictureLightHint);
    public static string Tools_PictureMediumHint => Get(ToolsAndTrayKeys.Tools_PictureMediumHint);
    public static string Tools_PictureStrongHint => Get(ToolsAndTrayKeys.Tools_PictureStrongHint);
    public static string Tools_PngResizeOnly => Get(ToolsAndTrayKeys.Tools_PngResizeOnly);
    /// <summary>
    /// Tools_CompressedSuffix is read through Get like every other entry, so its value is fetched
    /// anew on each access rather than fixed once.
    /// </summary>
    public static string Tools_CompressedSuffix => Get(ToolsAndTrayKeys.Tools_CompressedSuffix);
    public static string Tools_CompressLevel => Get(ToolsAndTrayKeys.Tools_CompressLevel);
    /// <summary>
    /// The three level entries, Tools_CompressLight, Tools_CompressMedium and Tools_CompressStrong,
    /// each have a matching hint entry just below. The pairing is by name only: this class does not
    /// link a level to its hint.
    /// </summary>
    public static string Tools_CompressLight => Get(ToolsAndTrayKeys.Tools_CompressLight);
    public static string Tools_CompressMedium => Get(ToolsAndTrayKeys.Tools_CompressMedium);
    public static string Tools_CompressStrong => Get(ToolsAndTrayKeys.Tools_CompressStrong);
    public static string Tools_CompressLightHint => Get(ToolsAndTrayKeys.Tools_CompressLightHint);
    public static string Tools_CompressMediumHint => Get(ToolsAndTrayKeys.Tools_CompressMediumHint);
    public static string Tools_CompressStrongHint => Get(ToolsAndTrayKeys.Tools_CompressStrongHint);
    public static string Tools_CompressEstimate => Get(ToolsAndTrayKeys.Tools_CompressEstimate);
    public static string Tools_CompressUsed => Get(ToolsAndTrayKeys.Tools_CompressUsed);
    public static string Tools_CompressSmaller => Get(ToolsAndTrayKeys.Tools_CompressSmaller);
    public static string Tools_CompressSize => Get(ToolsAndTrayKeys.Tools_CompressSize);
    public static string Tools_CompressSaved => Get(ToolsAndTrayKeys.Tools_CompressSaved);
    public static string Tools_CompressSavedFolder => Get(ToolsAndTrayKeys.Tools_CompressSavedFolder);
    public static string Tools_CompressNoGain => Get(ToolsAndTrayKeys.Tools_CompressNoGain);
    public static string Tools_CompressNoGainDetail => Get(ToolsAndTrayKeys.Tools_CompressNoGainDetail);
    public static string Tools_CompressNoGainAllDetail => Get(ToolsAndTrayKeys.Tools_CompressNoGainAllDetail);
    public static string Tools_CompressNoGainManyDetail => Get(ToolsAndTrayKeys.Tools_CompressNoGainManyDetail);
    /// <summary>
    /// Tools_CompressTwoLevels and Tools_CompressThreeLevels are independent keys. Nothing here
    /// chooses one of them by a number of levels.
    /// </summary>
    public static string Tools_CompressTwoLevels => Get(ToolsAndTrayKeys.Tools_CompressTwoLevels);
    public static string Tools_CompressThreeLevels => Get(ToolsAndTrayKeys.Tools_CompressThreeLevels);
    /// <summary>
    /// The drawing tool names and the colour names below are plain lookups with no shared state
    /// between them. Adding a new entry takes a property here plus a member of the same name in
    /// ToolsAndTrayKeys.
    /// </summary>
    public static string Tools_Pen => Get(ToolsAndTrayKeys.Tools_Pen);
    public static string Tools_Highlighter => Get(ToolsAndTrayKeys.Tools_Highlighter);
    public static string Tools_Eraser => Get(ToolsAndTrayKeys.Tools_Eraser);
    public static string Tools_Text => Get(ToolsAndTrayKeys.Tools_Text);
    public static string Tools_Rectangle => Get(ToolsAndTrayKeys.Tools_Rectangle);
    public static string Tools_Ellipse => Get(ToolsAndTrayKeys.Tools_Ellipse);
    public static string Tools_Line => Get(ToolsAndTrayKeys.Tools_Line);
    public static string Tools_Arrow => Get(ToolsAndTrayKeys.Tools_Arrow);
    public static string Tools_DrawingTools => Get(ToolsAndTrayKeys.Tools_DrawingTools);
    public static string Tools_DeleteShape => Get(ToolsAndTrayKeys.Tools_DeleteShape);
    public static string Tools_Black => Get(ToolsAndTrayKeys.Tools_Black);
    public static string Tools_Red => Get(ToolsAndTrayKeys.Tools_Red);
    public static string Tools_Blue => Get(ToolsAndTrayKeys.Tools_Blue);
    public static string Tools_Green => Get(ToolsAndTrayKeys.Tools_Green);
    public static string Tools_Yellow => Get(ToolsAndTrayKeys.Tools_Yellow);
    public static string Tools_Purple => Get(ToolsAndTrayKeys.Tools_Purple);
    public static string Tools_Thickness => Get(ToolsAndTrayKeys.Tools_Thickness);
    public static string Tools_Undo => Get(ToolsAndTrayKeys.Tools_Undo);
    public static string Tools_Redo => Get(ToolsAndTrayKeys.Tools_Redo);
    public static string Tools_Edited => Get(ToolsAndTrayKeys.Tools_Edited);
    /// <summary>
    /// The page-organising entries below are read one key at a time. None of them depends on
    /// another property or on a count.
    /// </summary>
    public static string Tools_DeletePages => Get(ToolsAndTrayKeys.Tools_DeletePages);
    public static string Tools_ExtractPages => Get(ToolsAndTrayKeys.Tools_ExtractPages);
    public static string Tools_InsertBlank => Get(ToolsAndTrayKeys.Tools_InsertBlank);
    public static string Tools_PagesDeleted => Get(ToolsAndTrayKeys.Tools_PagesDeleted);
    public static string Tools_PagesSelected => Get(ToolsAndTrayKeys.Tools_PagesSelected);
    public static string Tools_OrganizeHelp => Get(ToolsAndTrayKeys.Tools_OrganizeHelp);
    public static string Tools_UnsavedTitle => Get(ToolsAndTrayKeys.Tools_UnsavedTitle);
    public static string Tools_UnsavedMessage => Get(ToolsAndTrayKeys.Tools_UnsavedMessage);
    public static string Tools_DontSave => Get(ToolsAndTrayKeys.Tools_DontSave);
    public static string Tools_ReplaceTitle => Get(ToolsAndTrayKeys.Tools_ReplaceTitle);
    public static string Tools_ReplaceMessage => Get(ToolsAndTrayKeys.Tools_ReplaceMessage);
    public static string Tools_SignaturesLost => Get(ToolsAndTrayKeys.Tools_SignaturesLost);
    public static string Tools_Replace => Get(ToolsAndTrayKeys.Tools_Replace);
    public static string Tools_KeepPage => Get(ToolsAndTrayKeys.Tools_KeepPage);
    public static string Tools_DragPages => Get(ToolsAndTrayKeys.Tools_DragPages);
    /// <summary>
    /// Each signature state key has a separate sentence key a few entries further down. The two
    /// members of each pair are read independently, and this class never joins a state with its
    /// sentence.
    /// </summary>
    public static string Tools_SigValid => Get(ToolsAndTrayKeys.Tools_SigValid);
    public static string Tools_SigChanged => Get(ToolsAndTrayKeys.Tools_SigChanged);
    public static string Tools_SigInvalid => Get(ToolsAndTrayKeys.Tools_SigInvalid);
    public static string Tools_SigNotTrusted => Get(ToolsAndTrayKeys.Tools_SigNotTrusted);
    public static string Tools_SigNone => Get(ToolsAndTrayKeys.Tools_SigNone);
    public static string Tools_SigChecking => Get(ToolsAndTrayKeys.Tools_SigChecking);
    public static string Tools_SigValidSentence => Get(ToolsAndTrayKeys.Tools_SigValidSentence);
    public static string Tools_SigChangedSentence => Get(ToolsAndTrayKeys.Tools_SigChangedSentence);
    /// <summary>
    /// Tools_SigChangedOneSentence sits beside Tools_SigChangedSentence and
    /// Tools_SigChangedUnknownSentence. As with the other One keys, no method here selects among
    /// the three.
    /// </summary>
    public static string Tools_SigChangedOneSentence => Get(ToolsAndTrayKeys.Tools_SigChangedOneSentence);
    public static string Tools_SigChangedUnknownSentence => Get(ToolsAndTrayKeys.Tools_SigChangedUnknownSentence);
    public static string Tools_SigInvalidSentence => Get(ToolsAndTrayKeys.Tools_SigInvalidSentence);
    public static string Tools_SigNotTrustedSentence => Get(ToolsAndTrayKeys.Tools_SigNotTrustedSentence);
    public static string Tools_SigNoneSentence => Get(ToolsAndTrayKeys.Tools_SigNoneSentence);
    public static string Tools_SigLaterUnknown => Get(ToolsAndTrayKeys.Tools_SigLaterUnknown);
    public static string Tools_SigTimestampProblem => Get(ToolsAndTrayKeys.Tools_SigTimestampProblem);
    /// <summary>
    /// Tools_SlideCountOne/Tools_SlideCount, Tools_SheetCountOne/Tools_SheetCount and
    /// Tools_SigCountOne/Tools_SigCount are One/plural pairs. They are exposed without a selecting
    /// helper, unlike Tools_PagesCountOne/Tools_PagesCount, which PageCount wraps.
    /// </summary>
    public static string Tools_SlideCountOne => Get(ToolsAndTrayKeys.Tools_SlideCountOne);
    public static string Tools_SlideCount => Get(ToolsAndTrayKeys.Tools_SlideCount);
    public static string Tools_SheetCountOne => Get(ToolsAndTrayKeys.Tools_SheetCountOne);
    public static string Tools_SheetCount => Get(ToolsAndTrayKeys.Tools_SheetCount);
    public static string Tools_SigCountOne => Get(ToolsAndTrayKeys.Tools_SigCountOne);
    public static string Tools_SigCount => Get(ToolsAndTrayKeys.Tools_SigCount);
    public static string Tools_SubSizeNow => Get(ToolsAndTrayKeys.Tools_SubSizeNow);
    public static string Tools_SubFilesSize => Get(ToolsAndTrayKeys.Tools_SubFilesSize);
    public static string Tools_SubPicturesPdf => Get(ToolsAndTrayKeys.Tools_SubPicturesPdf);
    public static string Tools_SubWorkbooks => Get(ToolsAndTrayKeys.Tools_SubWorkbooks);
    /// <summary>
    /// Tools_SigPage and Tools_SigPages are a singular/plural pair read as plain text. No helper
    /// decides between them here.
    /// </summary>
    public static string Tools_SigPage => Get(ToolsAndTrayKeys.Tools_SigPage);
    public static string Tools_SigPages => Get(ToolsAndTrayKeys.Tools_SigPages);
    public static string Tools_SigAnd => Get(ToolsAndTrayKeys.Tools_SigAnd);
    public static string Tools_SigSigned => Get(ToolsAndTrayKeys.Tools_SigSigned);
    public static string Tools_SigTimestamp => Get(ToolsAndTrayKeys.Tools_SigTimestamp);
    public static string Tools_SigTimeUnknown => Get(ToolsAndTrayKeys.Tools_SigTimeUnknown);
    public static string Tools_SigShow => Get(ToolsAndTrayKeys.Tools_SigShow);
    public static string Tools_SigTitle => Get(ToolsAndTrayKeys.Tools_SigTitle);
    public static string Tools_SigClose => Get(ToolsAndTrayKeys.Tools_SigClose);
    public static string Tools_SigDetails => Get(ToolsAndTrayKeys.Tools_SigDetails);
    public static string Tools_SigTrust => Get(ToolsAndTrayKeys.Tools_SigTrust);
    public static string Tools_SigIssuedTo => Get(ToolsAndTrayKeys.Tools_SigIssuedTo);
    public static string Tools_SigIssuedBy => Get(ToolsAndTrayKeys.Tools_SigIssuedBy);
    public static string Tools_SigValidity => Get(ToolsAndTrayKeys.Tools_SigValidity);
    public static string Tools_SigSerial => Get(ToolsAndTrayKeys.Tools_SigSerial);
    public static string Tools_SigSignedOn => Get(ToolsAndTrayKeys.Tools_SigSignedOn);
    public static string Tools_SigChain => Get(ToolsAndTrayKeys.Tools_SigChain);
    public static string Tools_SigReason => Get(ToolsAndTrayKeys.Tools_SigReason);
    public static string Tools_SigLocation => Get(ToolsAndTrayKeys.Tools_SigLocation);
    public static string Tools_SigNoArea => Get(ToolsAndTrayKeys.Tools_SigNoArea);
    /// <summary>
    /// The mode, save, sharing and zoom entries below are direct lookups. Their values change only
    /// if what Get returns for their keys changes.
    /// </summary>
    public static string Tools_ViewMode => Get(ToolsAndTrayKeys.Tools_ViewMode);
    public static string Tools_OrganizeMode => Get(ToolsAndTrayKeys.Tools_OrganizeMode);
    public static string Tools_DrawMode => Get(ToolsAndTrayKeys.Tools_DrawMode);
    public static string Tools_Save => Get(ToolsAndTrayKeys.Tools_Save);
    public static string Tools_SaveAs => Get(ToolsAndTrayKeys.Tools_SaveAs);
    public static string Tools_Send => Get(ToolsAndTrayKeys.Tools_Send);
    public static string Tools_ShareLink => Get(ToolsAndTrayKeys.Tools_ShareLink);
    public static string Tools_ShareBusy => Get(ToolsAndTrayKeys.Tools_ShareBusy);
    public static string Tools_OpenPdf => Get(ToolsAndTrayKeys.Tools_OpenPdf);
    public static string Tools_OpenPdfHint => Get(ToolsAndTrayKeys.Tools_OpenPdfHint);
    public static string Tools_FitWidth => Get(ToolsAndTrayKeys.Tools_FitWidth);
    public static string Tools_FitPage => Get(ToolsAndTrayKeys.Tools_FitPage);
    public static string Tools_Zoom => Get(ToolsAndTrayKeys.Tools_Zoom);
    public static string Tools_ZoomIn => Get(ToolsAndTrayKeys.Tools_ZoomIn);
    public static string Tools_ZoomOut => Get(ToolsAndTrayKeys.Tools_ZoomOut);
    public static string Tools_PageNumber => Get(ToolsAndTrayKeys.Tools_PageNumber);
    /// <summary>
    /// Tools_MatchCount is raw text from Get like its neighbours. No number is put into it within
    /// this class.
    /// </summary>
    public static string Tools_Find => Get(ToolsAndTrayKeys.Tools_Find);
    public static string Tools_FindDocument => Get(ToolsAndTrayKeys.Tools_FindDocument);
    public static string Tools_PreviousMatch => Get(ToolsAndTrayKeys.Tools_PreviousMatch);
    public static string Tools_NextMatch => Get(ToolsAndTrayKeys.Tools_NextMatch);
    public static string Tools_CloseFind => Get(ToolsAndTrayKeys.Tools_CloseFind);
    public static string Tools_MatchCount => Get(ToolsAndTrayKeys.Tools_MatchCount);
    public static string Tools_Searching => Get(ToolsAndTrayKeys.Tools_Searching);
    public static string Tools_Copy => Get(ToolsAndTrayKeys.Tools_Copy);
    /// <summary>
    /// Tools_PicturesOutputName and Tools_MergedOutputName come from Get like the labels around
    /// them. If they are used in file names, their value is whatever Get returns for those keys at
    /// the time of the read.
    /// </summary>
    public static string Tools_PicturesOutputName => Get(ToolsAndTrayKeys.Tools_PicturesOutputName);
    public static string Tools_MergedOutputName => Get(ToolsAndTrayKeys.Tools_MergedOutputName);
    public static string Tools_FileNameError => Get(ToolsAndTrayKeys.Tools_FileNameError);
    public static string Tools_NumberError => Get(ToolsAndTrayKeys.Tools_NumberError);
    public static string Tools_RejectedOffice => Get(ToolsAndTrayKeys.Tools_RejectedOffice);
    public static string Tools_PicturesDescription => Get(ToolsAndTrayKeys.Tools_PicturesDescription);
    public static string Tools_PdfPicturesDescription => Get(ToolsAndTrayKeys.Tools_PdfPicturesDescription);
    public static string Tools_MergeDescription => Get(ToolsAndTrayKeys.Tools_MergeDescription);
    public static string Tools_SplitDescription => Get(ToolsAndTrayKeys.Tools_SplitDescription);
    public static string Tools_AddPictures => Get(ToolsAndTrayKeys.Tools_AddPictures);
    public static string Tools_PictureName => Get(ToolsAndTrayKeys.Tools_PictureName);
    public static string Tools_PageName => Get(ToolsAndTrayKeys.Tools_PageName);
    public static string Tools_Selected => Get(ToolsAndTrayKeys.Tools_Selected);
    /// <summary>
    /// Rotation, orientation and margin entries are separate lookups. Tools_Auto and Tools_AutoHint
    /// are two distinct keys, and neither is derived from the other.
    /// </summary>
    public static string Tools_RotateLeft => Get(ToolsAndTrayKeys.Tools_RotateLeft);
    public static string Tools_RotateRight => Get(ToolsAndTrayKeys.Tools_RotateRight);
    public static string Tools_Reorder => Get(ToolsAndTrayKeys.Tools_Reorder);
    public static string Tools_PageSize => Get(ToolsAndTrayKeys.Tools_PageSize);
    public static string Tools_FitPicture => Get(ToolsAndTrayKeys.Tools_FitPicture);
    public static string Tools_FitPictureHint => Get(ToolsAndTrayKeys.Tools_FitPictureHint);
    public static string Tools_Orientation => Get(ToolsAndTrayKeys.Tools_Orientation);
    public static string Tools_Portrait => Get(ToolsAndTrayKeys.Tools_Portrait);
    public static string Tools_Landscape => Get(ToolsAndTrayKeys.Tools_Landscape);
    public static string Tools_Auto => Get(ToolsAndTrayKeys.Tools_Auto);
    public static string Tools_AutoHint => Get(ToolsAndTrayKeys.Tools_AutoHint);
    public static string Tools_Margin => Get(ToolsAndTrayKeys.Tools_Margin);
    public static string Tools_None => Get(ToolsAndTrayKeys.Tools_None);
    public static string Tools_Small => Get(ToolsAndTrayKeys.Tools_Small);
    public static string Tools_Large => Get(ToolsAndTrayKeys.Tools_Large);
    public static string Tools_MakePdf => Get(ToolsAndTrayKeys.Tools_MakePdf);
    public static string Tools_PicturesPages => Get(ToolsAndTrayKeys.Tools_PicturesPages);
    public static string Tools_NextPicture => Get(ToolsAndTrayKeys.Tools_NextPicture);
    public static string Tools_Pages => Get(ToolsAndTrayKeys.Tools_Pages);
    /// <summary>
    /// Tools_PagesCount and Tools_PagesCountOne are read by PageCount, and Tools_PicturesPagesOne
    /// and Tools_PicturesPages by PicturesToPages. Changing either key of a pair changes what those
    /// methods return.
    /// </summary>
    public static string Tools_PagesCount => Get(ToolsAndTrayKeys.Tools_PagesCount);
    public static string Tools_PagesCountOne => Get(ToolsAndTrayKeys.Tools_PagesCountOne);
    public static string Tools_PicturesPagesOne => Get(ToolsAndTrayKeys.Tools_PicturesPagesOne);

    /// <summary>"5 pages" / "1 page".</summary>
    public static string PageCount(int count) =>
        count == 1 ? Tools_PagesCountOne : Format(Tools_PagesCount, count);

    /// <summary>
    /// Works like PageCount but on the picture keys. A count of exactly 1 returns
    /// Tools_PicturesPagesOne with no formatting. Any other count, including 0 and negative values,
    /// goes to Format with Tools_PicturesPages and the number. For example, 1 yields the singular
    /// text as is, while 4 yields Format(Tools_PicturesPages, 4) and 0 yields
    /// Format(Tools_PicturesPages, 0). No range check is done on count.
    /// </summary>
    public static string PicturesToPages(int count) =>
        count == 1 ? Tools_PicturesPagesOne : Format(Tools_PicturesPages, count);
    /// <summary>
    /// The entries from here on are again plain lookups. Declaring them after the two methods makes
    /// no difference to how they are evaluated.
    /// </summary>
    public static string Tools_All => Get(ToolsAndTrayKeys.Tools_All);
    public static string Tools_ChoosePages => Get(ToolsAndTrayKeys.Tools_ChoosePages);
    public static string Tools_Range => Get(ToolsAndTrayKeys.Tools_Range);
    public static string Tools_RangeError => Get(ToolsAndTrayKeys.Tools_RangeError);
    /// <summary>
    /// Tools_SelectionCount, Tools_FilesCount and Tools_MakesFiles are returned unformatted. Only
    /// PageCount and PicturesToPages combine a key with a number here.
    /// </summary>
    public static string Tools_SelectionCount => Get(ToolsAndTrayKeys.Tools_SelectionCount);
    public static string Tools_Format => Get(ToolsAndTrayKeys.Tools_Format);
    public static string Tools_PngHint => Get(ToolsAndTrayKeys.Tools_PngHint);
    public static string Tools_JpgHint => Get(ToolsAndTrayKeys.Tools_JpgHint);
    public static string Tools_Sharpness => Get(ToolsAndTrayKeys.Tools_Sharpness);
    /// <summary>
    /// Tools_Dpi72, Tools_Dpi150 and Tools_Dpi300 are three separate keys. Their text is not
    /// computed from any number in this class.
    /// </summary>
    public static string Tools_Dpi72 => Get(ToolsAndTrayKeys.Tools_Dpi72);
    public static string Tools_Dpi150 => Get(ToolsAndTrayKeys.Tools_Dpi150);
    public static string Tools_Dpi300 => Get(ToolsAndTrayKeys.Tools_Dpi300);
    public static string Tools_SavePictures => Get(ToolsAndTrayKeys.Tools_SavePictures);
    public static string Tools_PicturesSummary => Get(ToolsAndTrayKeys.Tools_PicturesSummary);
    public static string Tools_PicturesFolder => Get(ToolsAndTrayKeys.Tools_PicturesFolder);
    public static string Tools_MergeFiles => Get(ToolsAndTrayKeys.Tools_MergeFiles);
    public static string Tools_FilesPages => Get(ToolsAndTrayKeys.Tools_FilesPages);
    /// <summary>
    /// The split mode entries, Tools_EveryN, Tools_ByRanges and Tools_EachPage, are independent.
    /// Nothing here ties a selected mode to Tools_PagesPerFile or Tools_Ranges.
    /// </summary>
    public static string Tools_SplitMode => Get(ToolsAndTrayKeys.Tools_SplitMode);
    public static string Tools_EveryN => Get(ToolsAndTrayKeys.Tools_EveryN);
    public static string Tools_ByRanges => Get(ToolsAndTrayKeys.Tools_ByRanges);
    public static string Tools_EachPage => Get(ToolsAndTrayKeys.Tools_EachPage);
    public static string Tools_PagesPerFile => Get(ToolsAndTrayKeys.Tools_PagesPerFile);
    public static string Tools_Ranges => Get(ToolsAndTrayKeys.Tools_Ranges);
    public static string Tools_MakesFiles => Get(ToolsAndTrayKeys.Tools_MakesFiles);
    public static string Tools_SplitAction => Get(ToolsAndTrayKeys.Tools_SplitAction);
    public static string Tools_FilesCount => Get(ToolsAndTrayKeys.Tools_FilesCount);
    public static string Tools_CodecNeeded => Get(ToolsAndTrayKeys.Tools_CodecNeeded);
    /// <summary>
    /// The password entries are plain label and message lookups. This class holds no password value
    /// or any other state.
    /// </summary>
    public static string Tools_PasswordTitle => Get(ToolsAndTrayKeys.Tools_PasswordTitle);
    public static string Tools_PasswordMessage => Get(ToolsAndTrayKeys.Tools_PasswordMessage);
    public static string Tools_Password => Get(ToolsAndTrayKeys.Tools_Password);
    public static string Tools_PasswordWrong => Get(ToolsAndTrayKeys.Tools_PasswordWrong);
    public static string Tools_PasswordHint => Get(ToolsAndTrayKeys.Tools_PasswordHint);
    public static string Tools_Loading => Get(ToolsAndTrayKeys.Tools_Loading);
    public static string Tools_FileName => Get(ToolsAndTrayKeys.Tools_FileName);
    public static string Tools_NextFirst => Get(ToolsAndTrayKeys.Tools_NextFirst);
    public static string Tools_HintMerge => Get(ToolsAndTrayKeys.Tools_HintMerge);
    public static string Tools_HintPdf => Get(ToolsAndTrayKeys.Tools_HintPdf);
    public static string Tools_HintPdfs => Get(ToolsAndTrayKeys.Tools_HintPdfs);
    public static string Tools_AllTools => Get(ToolsAndTrayKeys.Tools_AllTools);
    public static string Tools_DropOnOne => Get(ToolsAndTrayKeys.Tools_DropOnOne);
    public static string Tools_OpensInWindow => Get(ToolsAndTrayKeys.Tools_OpensInWindow);
    public static string Tools_Compress => Get(ToolsAndTrayKeys.Tools_Compress);
    public static string Tools_OpenInTools => Get(ToolsAndTrayKeys.Tools_OpenInTools);
    public static string Tools_NextToOriginal => Get(ToolsAndTrayKeys.Tools_NextToOriginal);
    public static string Tools_NextToOriginals => Get(ToolsAndTrayKeys.Tools_NextToOriginals);
    public static string Tools_PickOrder => Get(ToolsAndTrayKeys.Tools_PickOrder);
    public static string Tools_PickHow => Get(ToolsAndTrayKeys.Tools_PickHow);
    public static string Tools_AllForFile => Get(ToolsAndTrayKeys.Tools_AllForFile);
    public static string Tools_MorePdf => Get(ToolsAndTrayKeys.Tools_MorePdf);
    /// <summary>
    /// Tools_NeedsEngine and Tools_PopupNeedsEngine are distinct keys, so each can hold its own
    /// text while Get returns them separately.
    /// </summary>
    public static string Tools_NeedsEngine => Get(ToolsAndTrayKeys.Tools_NeedsEngine);
    public static string Tools_OpenedIn => Get(ToolsAndTrayKeys.Tools_OpenedIn);
    public static string Tools_BarTip => Get(ToolsAndTrayKeys.Tools_BarTip);
    public static string Tools_PopupNeedsEngine => Get(ToolsAndTrayKeys.Tools_PopupNeedsEngine);
    public static string Tools_OpenTools => Get(ToolsAndTrayKeys.Tools_OpenTools);
    public static string Tools_ZoneName => Get(ToolsAndTrayKeys.Tools_ZoneName);
    public static string Tools_Options => Get(ToolsAndTrayKeys.Tools_Options);
    public static string Tools_StartsNow => Get(ToolsAndTrayKeys.Tools_StartsNow);
    public static string Tools_Unavailable => Get(ToolsAndTrayKeys.Tools_Unavailable);
    public static string Tools_SetupHelp => Get(ToolsAndTrayKeys.Tools_SetupHelp);

    // ─── Shell (tray / status / unpaired) ───────────────
    public static string AppTitle => Get(ToolsAndTrayKeys.AppTitle);
    /// <summary>
    /// The tray entries use the same key-of-the-same-name rule as the tool entries above, just with
    /// the Tray_ prefix on both sides.
    /// </summary>
    public static string Tray_Open => Get(ToolsAndTrayKeys.Tray_Open);
    public static string Tray_Screenshot => Get(ToolsAndTrayKeys.Tray_Screenshot);
    public static string Tray_Pair => Get(ToolsAndTrayKeys.Tray_Pair);
    public static string Tray_Repair => Get(ToolsAndTrayKeys.Tray_Repair);
    public static string Tray_StartWithWindows => Get(ToolsAndTrayKeys.Tray_StartWithWindows);
    public static string Tray_Exit => Get(ToolsAndTrayKeys.Tray_Exit);
    /// <summary>
    /// Each status property maps to one key. This class only supplies the text and holds no
    /// connection state.
    /// </summary>
    public static string Status_Connected => Get(ToolsAndTrayKeys.Status_Connected);
    public static string Status_Connecting => Get(ToolsAndTrayKeys.Status_Connecting);
    public static string Status_Reconnecting => Get(ToolsAndTrayKeys.Status_Reconnecting);
    public static string Status_Disconnected => Get(ToolsAndTrayKeys.Status_Disconnected);
    public static string Status_Revoked => Get(ToolsAndTrayKeys.Status_Revoked);
    public static string Status_NotPaired => Get(ToolsAndTrayKeys.Status_NotPaired);
    public static string Status_Pairing => Get(ToolsAndTrayKeys.Status_Pairing);
    /// <summary>
    /// The unpaired entries close the class. They follow the same pattern: one Get per read with
    /// the same-named key.
    /// </summary>
    public static string Unpaired_Title => Get(ToolsAndTrayKeys.Unpaired_Title);
    public static string Unpaired_Body => Get(ToolsAndTrayKeys.Unpaired_Body);
    public static string Unpaired_ShowQr => Get(ToolsAndTrayKeys.Unpaired_ShowQr);
}
