namespace MeldeRio.Windows.App.Resources;

internal static partial class Strings
{
    /// <summary>
    /// Each property is expression-bodied, so Get runs again on every read and nothing is cached in
    /// this class. Callers that read a property repeatedly pay for a lookup each time.
    /// </summary>
    public static string Tools_CompressDescription => Get(meldeRioRes.Tools_CompressDescription);
    public static string Tools_SubPicturesSize => Get(meldeRioRes.Tools_SubPicturesSize);
    public static string Tools_NeedsHeif => Get(meldeRioRes.Tools_NeedsHeif);
    public static string Tools_OpenHeif => Get(meldeRioRes.Tools_OpenHeif);
    public static string Tools_CompressPictureDescription => Get(meldeRioRes.Tools_CompressPictureDescription);
    public static string Tools_DropPictures => Get(meldeRioRes.Tools_DropPictures);
    public static string Tools_ConvertToLabel => Get(meldeRioRes.Tools_ConvertToLabel);
    public static string Tools_JpgPictureHint => Get(meldeRioRes.Tools_JpgPictureHint);
    public static string Tools_PngPictureHint => Get(meldeRioRes.Tools_PngPictureHint);
    public static string Tools_AlreadySkipped => Get(meldeRioRes.Tools_AlreadySkipped);
    public static string Tools_TurnsWhite => Get(meldeRioRes.Tools_TurnsWhite);
    public static string Tools_SavedAs => Get(meldeRioRes.Tools_SavedAs);
    /// <summary>
    /// Singular and plural titles come as separate keys. The choice between this one and
    /// Tools_HeifTitle is made by the caller, not here.
    /// </summary>
    public static string Tools_HeifTitleOne => Get(meldeRioRes.Tools_HeifTitleOne);
    public static string Tools_HeifTitle => Get(meldeRioRes.Tools_HeifTitle);
    public static string Tools_HeifDetail => Get(meldeRioRes.Tools_HeifDetail);
    public static string Tools_HeifDetailDone => Get(meldeRioRes.Tools_HeifDetailDone);
    public static string Tools_GetHeif => Get(meldeRioRes.Tools_GetHeif);
    public static string Tools_HeifRow => Get(meldeRioRes.Tools_HeifRow);
    public static string Tools_PictureDamaged => Get(meldeRioRes.Tools_PictureDamaged);
    /// <summary>
    /// AllSameOne, AllSameTwo and AllSame are three separate keys, which allows a distinct wording
    /// for two items. Nothing in this class picks between them, so the caller must choose by count.
    /// </summary>
    public static string Tools_AllSameOne => Get(meldeRioRes.Tools_AllSameOne);
    public static string Tools_AllSameTwo => Get(meldeRioRes.Tools_AllSameTwo);
    public static string Tools_AllSame => Get(meldeRioRes.Tools_AllSame);
    public static string Tools_AllSameDetail => Get(meldeRioRes.Tools_AllSameDetail);
    /// <summary>
    /// PictureCountOne and PictureCount form a singular/plural pair with no helper here. Unlike
    /// PageCount, the count test lives with the caller.
    /// </summary>
    public static string Tools_PictureCountOne => Get(meldeRioRes.Tools_PictureCountOne);
    public static string Tools_PictureCount => Get(meldeRioRes.Tools_PictureCount);
    public static string Tools_ConvertSkipped => Get(meldeRioRes.Tools_ConvertSkipped);
    public static string Tools_NothingToConvert => Get(meldeRioRes.Tools_NothingToConvert);
    public static string Tools_PdfThere => Get(meldeRioRes.Tools_PdfThere);
    public static string Tools_ContinuePicturesPdf => Get(meldeRioRes.Tools_ContinuePicturesPdf);
    /// <summary>
    /// This text is read as a property only; any placeholders it holds are filled by the code that
    /// uses it.
    /// </summary>
    public static string Tools_DoneOf => Get(meldeRioRes.Tools_DoneOf);
    public static string Tools_ConvertingPictures => Get(meldeRioRes.Tools_ConvertingPictures);
    public static string Tools_ConvertedOnly => Get(meldeRioRes.Tools_ConvertedOnly);
    public static string Tools_ConvertedSkipped => Get(meldeRioRes.Tools_ConvertedSkipped);
    public static string Tools_ConvertFailedSummary => Get(meldeRioRes.Tools_ConvertFailedSummary);
    public static string Tools_ConvertNextTo => Get(meldeRioRes.Tools_ConvertNextTo);
    public static string Tools_WillSaveJpg => Get(meldeRioRes.Tools_WillSaveJpg);
    public static string Tools_SavedJpg => Get(meldeRioRes.Tools_SavedJpg);
    public static string Tools_PngSizeOnly => Get(meldeRioRes.Tools_PngSizeOnly);
    public static string Tools_PngSizeOnlyDone => Get(meldeRioRes.Tools_PngSizeOnlyDone);
    public static string Tools_PngLightHint => Get(meldeRioRes.Tools_PngLightHint);
    public static string Tools_PngMediumHint => Get(meldeRioRes.Tools_PngMediumHint);
    public static string Tools_PngStrongHint => Get(meldeRioRes.Tools_PngStrongHint);
    public static string Tools_PngLightPx => Get(meldeRioRes.Tools_PngLightPx);
    public static string Tools_OthersToJpg => Get(meldeRioRes.Tools_OthersToJpg);
    public static string Tools_PictureEstimate => Get(meldeRioRes.Tools_PictureEstimate);
    /// <summary>
    /// A text whose name carries N reads as a template for a count. It is returned unformatted, so
    /// the caller must supply the number.
    /// </summary>
    public static string Tools_CompressN => Get(meldeRioRes.Tools_CompressN);
    public static string Tools_FromIsland => Get(meldeRioRes.Tools_FromIsland);
    public static string Tools_Compressing => Get(meldeRioRes.Tools_Compressing);
    public static string Tools_NewFiles => Get(meldeRioRes.Tools_NewFiles);
    public static string Tools_PicturesSmaller => Get(meldeRioRes.Tools_PicturesSmaller);
    public static string Tools_PicturesSaved => Get(meldeRioRes.Tools_PicturesSaved);
    public static string Tools_PicturesKept => Get(meldeRioRes.Tools_PicturesKept);
    public static string Tools_KeptRow => Get(meldeRioRes.Tools_KeptRow);
    public static string Tools_PictureNoGain => Get(meldeRioRes.Tools_PictureNoGain);
    public static string Tools_PictureNoGainDetail => Get(meldeRioRes.Tools_PictureNoGainDetail);
    public static string Tools_PictureSaved => Get(meldeRioRes.Tools_PictureSaved);
    public static string Tools_PictureSmaller => Get(meldeRioRes.Tools_PictureSmaller);
    public static string Tools_QualityLevel => Get(meldeRioRes.Tools_QualityLevel);
    public static string Tools_PictureNextTo => Get(meldeRioRes.Tools_PictureNextTo);
    /// <summary>
    /// PictureNextToOne is the singular partner of PictureNextTo; choosing between them is left to
    /// the caller.
    /// </summary>
    public static string Tools_PictureNextToOne => Get(meldeRioRes.Tools_PictureNextToOne);
    public static string Tools_PictureMeta => Get(meldeRioRes.Tools_PictureMeta);
    public static string Tools_SizeSaved => Get(meldeRioRes.Tools_SizeSaved);
    public static string Tools_ConvertPicture => Get(meldeRioRes.Tools_ConvertPicture);
    public static string Tools_ConvertPictureHint => Get(meldeRioRes.Tools_ConvertPictureHint);
    public static string Tools_ConvertShort => Get(meldeRioRes.Tools_ConvertShort);
    public static string Tools_SubConvertPicture => Get(meldeRioRes.Tools_SubConvertPicture);
    public static string Tools_CompressPicture => Get(meldeRioRes.Tools_CompressPicture);
    public static string Tools_CompressPictureHint => Get(meldeRioRes.Tools_CompressPictureHint);
    public static string Tools_HintPicture => Get(meldeRioRes.Tools_HintPicture);
    public static string Tools_HintPictures => Get(meldeRioRes.Tools_HintPictures);
    public static string Tools_ConvertPictureDescription => Get(meldeRioRes.Tools_ConvertPictureDescription);
    public static string Tools_ConvertTo => Get(meldeRioRes.Tools_ConvertTo);
    public static string Tools_PdfPictureHint => Get(meldeRioRes.Tools_PdfPictureHint);
    public static string Tools_PictureLightHint => Get(meldeRioRes.Tools_PictureLightHint);
    public static string Tools_PictureMediumHint => Get(meldeRioRes.Tools_PictureMediumHint);
    public static string Tools_PictureStrongHint => Get(meldeRioRes.Tools_PictureStrongHint);
    public static string Tools_PngResizeOnly => Get(meldeRioRes.Tools_PngResizeOnly);
    /// <summary>
    /// This suffix is returned as stored. If it becomes part of a file name, its translation
    /// decides that name in each language.
    /// </summary>
    public static string Tools_CompressedSuffix => Get(meldeRioRes.Tools_CompressedSuffix);
    public static string Tools_CompressLevel => Get(meldeRioRes.Tools_CompressLevel);
    public static string Tools_CompressLight => Get(meldeRioRes.Tools_CompressLight);
    public static string Tools_CompressMedium => Get(meldeRioRes.Tools_CompressMedium);
    public static string Tools_CompressStrong => Get(meldeRioRes.Tools_CompressStrong);
    public static string Tools_CompressLightHint => Get(meldeRioRes.Tools_CompressLightHint);
    public static string Tools_CompressMediumHint => Get(meldeRioRes.Tools_CompressMediumHint);
    public static string Tools_CompressStrongHint => Get(meldeRioRes.Tools_CompressStrongHint);
    public static string Tools_CompressEstimate => Get(meldeRioRes.Tools_CompressEstimate);
    public static string Tools_CompressUsed => Get(meldeRioRes.Tools_CompressUsed);
    public static string Tools_CompressSmaller => Get(meldeRioRes.Tools_CompressSmaller);
    public static string Tools_CompressSize => Get(meldeRioRes.Tools_CompressSize);
    public static string Tools_CompressSaved => Get(meldeRioRes.Tools_CompressSaved);
    public static string Tools_CompressSavedFolder => Get(meldeRioRes.Tools_CompressSavedFolder);
    public static string Tools_CompressNoGain => Get(meldeRioRes.Tools_CompressNoGain);
    public static string Tools_CompressNoGainDetail => Get(meldeRioRes.Tools_CompressNoGainDetail);
    public static string Tools_CompressNoGainAllDetail => Get(meldeRioRes.Tools_CompressNoGainAllDetail);
    public static string Tools_CompressNoGainManyDetail => Get(meldeRioRes.Tools_CompressNoGainManyDetail);
    /// <summary>
    /// Two-level and three-level variants are separate keys. The caller chooses one by how many
    /// levels it shows.
    /// </summary>
    public static string Tools_CompressTwoLevels => Get(meldeRioRes.Tools_CompressTwoLevels);
    public static string Tools_CompressThreeLevels => Get(meldeRioRes.Tools_CompressThreeLevels);
    public static string Tools_Pen => Get(meldeRioRes.Tools_Pen);
    public static string Tools_Highlighter => Get(meldeRioRes.Tools_Highlighter);
    public static string Tools_Eraser => Get(meldeRioRes.Tools_Eraser);
    public static string Tools_Text => Get(meldeRioRes.Tools_Text);
    public static string Tools_Rectangle => Get(meldeRioRes.Tools_Rectangle);
    public static string Tools_Ellipse => Get(meldeRioRes.Tools_Ellipse);
    public static string Tools_Line => Get(meldeRioRes.Tools_Line);
    public static string Tools_Arrow => Get(meldeRioRes.Tools_Arrow);
    public static string Tools_DrawingTools => Get(meldeRioRes.Tools_DrawingTools);
    public static string Tools_DeleteShape => Get(meldeRioRes.Tools_DeleteShape);
    public static string Tools_Black => Get(meldeRioRes.Tools_Black);
    public static string Tools_Red => Get(meldeRioRes.Tools_Red);
    public static string Tools_Blue => Get(meldeRioRes.Tools_Blue);
    public static string Tools_Green => Get(meldeRioRes.Tools_Green);
    public static string Tools_Yellow => Get(meldeRioRes.Tools_Yellow);
    public static string Tools_Purple => Get(meldeRioRes.Tools_Purple);
    public static string Tools_Thickness => Get(meldeRioRes.Tools_Thickness);
    public static string Tools_Undo => Get(meldeRioRes.Tools_Undo);
    public static string Tools_Redo => Get(meldeRioRes.Tools_Redo);
    public static string Tools_Edited => Get(meldeRioRes.Tools_Edited);
    public static string Tools_DeletePages => Get(meldeRioRes.Tools_DeletePages);
    public static string Tools_ExtractPages => Get(meldeRioRes.Tools_ExtractPages);
    public static string Tools_InsertBlank => Get(meldeRioRes.Tools_InsertBlank);
    public static string Tools_PagesDeleted => Get(meldeRioRes.Tools_PagesDeleted);
    public static string Tools_PagesSelected => Get(meldeRioRes.Tools_PagesSelected);
    public static string Tools_OrganizeHelp => Get(meldeRioRes.Tools_OrganizeHelp);
    public static string Tools_UnsavedTitle => Get(meldeRioRes.Tools_UnsavedTitle);
    public static string Tools_UnsavedMessage => Get(meldeRioRes.Tools_UnsavedMessage);
    public static string Tools_DontSave => Get(meldeRioRes.Tools_DontSave);
    public static string Tools_ReplaceTitle => Get(meldeRioRes.Tools_ReplaceTitle);
    public static string Tools_ReplaceMessage => Get(meldeRioRes.Tools_ReplaceMessage);
    public static string Tools_SignaturesLost => Get(meldeRioRes.Tools_SignaturesLost);
    public static string Tools_Replace => Get(meldeRioRes.Tools_Replace);
    public static string Tools_KeepPage => Get(meldeRioRes.Tools_KeepPage);
    public static string Tools_DragPages => Get(meldeRioRes.Tools_DragPages);
    public static string Tools_SigValid => Get(meldeRioRes.Tools_SigValid);
    public static string Tools_SigChanged => Get(meldeRioRes.Tools_SigChanged);
    public static string Tools_SigInvalid => Get(meldeRioRes.Tools_SigInvalid);
    public static string Tools_SigNotTrusted => Get(meldeRioRes.Tools_SigNotTrusted);
    public static string Tools_SigNone => Get(meldeRioRes.Tools_SigNone);
    public static string Tools_SigChecking => Get(meldeRioRes.Tools_SigChecking);
    public static string Tools_SigValidSentence => Get(meldeRioRes.Tools_SigValidSentence);
    public static string Tools_SigChangedSentence => Get(meldeRioRes.Tools_SigChangedSentence);
    /// <summary>
    /// The one-signature and unknown-count wordings sit beside the general changed sentence. The
    /// caller picks among the three.
    /// </summary>
    public static string Tools_SigChangedOneSentence => Get(meldeRioRes.Tools_SigChangedOneSentence);
    public static string Tools_SigChangedUnknownSentence => Get(meldeRioRes.Tools_SigChangedUnknownSentence);
    public static string Tools_SigInvalidSentence => Get(meldeRioRes.Tools_SigInvalidSentence);
    public static string Tools_SigNotTrustedSentence => Get(meldeRioRes.Tools_SigNotTrustedSentence);
    public static string Tools_SigNoneSentence => Get(meldeRioRes.Tools_SigNoneSentence);
    public static string Tools_SigLaterUnknown => Get(meldeRioRes.Tools_SigLaterUnknown);
    public static string Tools_SigTimestampProblem => Get(meldeRioRes.Tools_SigTimestampProblem);
    /// <summary>
    /// Slide, sheet and signature counts each have a singular key and a plural key with no helper
    /// here. Only pages and pictures-to-pages get one below.
    /// </summary>
    public static string Tools_SlideCountOne => Get(meldeRioRes.Tools_SlideCountOne);
    public static string Tools_SlideCount => Get(meldeRioRes.Tools_SlideCount);
    public static string Tools_SheetCountOne => Get(meldeRioRes.Tools_SheetCountOne);
    public static string Tools_SheetCount => Get(meldeRioRes.Tools_SheetCount);
    public static string Tools_SigCountOne => Get(meldeRioRes.Tools_SigCountOne);
    public static string Tools_SigCount => Get(meldeRioRes.Tools_SigCount);
    public static string Tools_SubSizeNow => Get(meldeRioRes.Tools_SubSizeNow);
    public static string Tools_SubFilesSize => Get(meldeRioRes.Tools_SubFilesSize);
    public static string Tools_SubPicturesPdf => Get(meldeRioRes.Tools_SubPicturesPdf);
    public static string Tools_SubWorkbooks => Get(meldeRioRes.Tools_SubWorkbooks);
    public static string Tools_SigPage => Get(meldeRioRes.Tools_SigPage);
    public static string Tools_SigPages => Get(meldeRioRes.Tools_SigPages);
    public static string Tools_SigAnd => Get(meldeRioRes.Tools_SigAnd);
    public static string Tools_SigSigned => Get(meldeRioRes.Tools_SigSigned);
    public static string Tools_SigTimestamp => Get(meldeRioRes.Tools_SigTimestamp);
    public static string Tools_SigTimeUnknown => Get(meldeRioRes.Tools_SigTimeUnknown);
    public static string Tools_SigShow => Get(meldeRioRes.Tools_SigShow);
    public static string Tools_SigTitle => Get(meldeRioRes.Tools_SigTitle);
    public static string Tools_SigClose => Get(meldeRioRes.Tools_SigClose);
    public static string Tools_SigDetails => Get(meldeRioRes.Tools_SigDetails);
    public static string Tools_SigTrust => Get(meldeRioRes.Tools_SigTrust);
    public static string Tools_SigIssuedTo => Get(meldeRioRes.Tools_SigIssuedTo);
    public static string Tools_SigIssuedBy => Get(meldeRioRes.Tools_SigIssuedBy);
    public static string Tools_SigValidity => Get(meldeRioRes.Tools_SigValidity);
    public static string Tools_SigSerial => Get(meldeRioRes.Tools_SigSerial);
    public static string Tools_SigSignedOn => Get(meldeRioRes.Tools_SigSignedOn);
    public static string Tools_SigChain => Get(meldeRioRes.Tools_SigChain);
    public static string Tools_SigReason => Get(meldeRioRes.Tools_SigReason);
    public static string Tools_SigLocation => Get(meldeRioRes.Tools_SigLocation);
    public static string Tools_SigNoArea => Get(meldeRioRes.Tools_SigNoArea);
    public static string Tools_ViewMode => Get(meldeRioRes.Tools_ViewMode);
    public static string Tools_OrganizeMode => Get(meldeRioRes.Tools_OrganizeMode);
    public static string Tools_DrawMode => Get(meldeRioRes.Tools_DrawMode);
    public static string Tools_Save => Get(meldeRioRes.Tools_Save);
    public static string Tools_SaveAs => Get(meldeRioRes.Tools_SaveAs);
    public static string Tools_Send => Get(meldeRioRes.Tools_Send);
    public static string Tools_ShareLink => Get(meldeRioRes.Tools_ShareLink);
    public static string Tools_ShareBusy => Get(meldeRioRes.Tools_ShareBusy);
    public static string Tools_OpenPdf => Get(meldeRioRes.Tools_OpenPdf);
    public static string Tools_OpenPdfHint => Get(meldeRioRes.Tools_OpenPdfHint);
    public static string Tools_FitWidth => Get(meldeRioRes.Tools_FitWidth);
    public static string Tools_FitPage => Get(meldeRioRes.Tools_FitPage);
    public static string Tools_Zoom => Get(meldeRioRes.Tools_Zoom);
    public static string Tools_ZoomIn => Get(meldeRioRes.Tools_ZoomIn);
    public static string Tools_ZoomOut => Get(meldeRioRes.Tools_ZoomOut);
    public static string Tools_PageNumber => Get(meldeRioRes.Tools_PageNumber);
    public static string Tools_Find => Get(meldeRioRes.Tools_Find);
    public static string Tools_FindDocument => Get(meldeRioRes.Tools_FindDocument);
    public static string Tools_PreviousMatch => Get(meldeRioRes.Tools_PreviousMatch);
    public static string Tools_NextMatch => Get(meldeRioRes.Tools_NextMatch);
    public static string Tools_CloseFind => Get(meldeRioRes.Tools_CloseFind);
    public static string Tools_MatchCount => Get(meldeRioRes.Tools_MatchCount);
    public static string Tools_Searching => Get(meldeRioRes.Tools_Searching);
    public static string Tools_Copy => Get(meldeRioRes.Tools_Copy);
    /// <summary>
    /// Output names come from the localized table, so a default file name differs by UI language.
    /// </summary>
    public static string Tools_PicturesOutputName => Get(meldeRioRes.Tools_PicturesOutputName);
    public static string Tools_MergedOutputName => Get(meldeRioRes.Tools_MergedOutputName);
    public static string Tools_FileNameError => Get(meldeRioRes.Tools_FileNameError);
    public static string Tools_NumberError => Get(meldeRioRes.Tools_NumberError);
    public static string Tools_RejectedOffice => Get(meldeRioRes.Tools_RejectedOffice);
    public static string Tools_PicturesDescription => Get(meldeRioRes.Tools_PicturesDescription);
    public static string Tools_PdfPicturesDescription => Get(meldeRioRes.Tools_PdfPicturesDescription);
    public static string Tools_MergeDescription => Get(meldeRioRes.Tools_MergeDescription);
    public static string Tools_SplitDescription => Get(meldeRioRes.Tools_SplitDescription);
    public static string Tools_AddPictures => Get(meldeRioRes.Tools_AddPictures);
    public static string Tools_PictureName => Get(meldeRioRes.Tools_PictureName);
    public static string Tools_PageName => Get(meldeRioRes.Tools_PageName);
    public static string Tools_Selected => Get(meldeRioRes.Tools_Selected);
    public static string Tools_RotateLeft => Get(meldeRioRes.Tools_RotateLeft);
    public static string Tools_RotateRight => Get(meldeRioRes.Tools_RotateRight);
    public static string Tools_Reorder => Get(meldeRioRes.Tools_Reorder);
    public static string Tools_PageSize => Get(meldeRioRes.Tools_PageSize);
    public static string Tools_FitPicture => Get(meldeRioRes.Tools_FitPicture);
    public static string Tools_FitPictureHint => Get(meldeRioRes.Tools_FitPictureHint);
    public static string Tools_Orientation => Get(meldeRioRes.Tools_Orientation);
    public static string Tools_Portrait => Get(meldeRioRes.Tools_Portrait);
    public static string Tools_Landscape => Get(meldeRioRes.Tools_Landscape);
    public static string Tools_Auto => Get(meldeRioRes.Tools_Auto);
    public static string Tools_AutoHint => Get(meldeRioRes.Tools_AutoHint);
    public static string Tools_Margin => Get(meldeRioRes.Tools_Margin);
    public static string Tools_None => Get(meldeRioRes.Tools_None);
    public static string Tools_Small => Get(meldeRioRes.Tools_Small);
    public static string Tools_Large => Get(meldeRioRes.Tools_Large);
    public static string Tools_MakePdf => Get(meldeRioRes.Tools_MakePdf);
    public static string Tools_PicturesPages => Get(meldeRioRes.Tools_PicturesPages);
    public static string Tools_NextPicture => Get(meldeRioRes.Tools_NextPicture);
    public static string Tools_Pages => Get(meldeRioRes.Tools_Pages);
    /// <summary>
    /// PagesCount is only formatted through PageCount below. PagesCountOne is returned as it
    /// stands, with no count inserted.
    /// </summary>
    public static string Tools_PagesCount => Get(meldeRioRes.Tools_PagesCount);
    /// <summary>
    /// The singular text is returned without Format, so it must not depend on a placeholder for the
    /// number.
    /// </summary>
    public static string Tools_PagesCountOne => Get(meldeRioRes.Tools_PagesCountOne);
    /// <summary>
    /// PicturesPagesOne is the unformatted singular used by PicturesToPages when count is exactly
    /// 1.
    /// </summary>
    public static string Tools_PicturesPagesOne => Get(meldeRioRes.Tools_PicturesPagesOne);

    /// <summary>"5 pages" / "1 page".</summary>
    public static string PageCount(int count) =>
        count == 1 ? Tools_PagesCountOne : Format(Tools_PagesCount, count);

    /// <summary>
    /// Only a count of exactly 1 takes the singular text. Zero, negative and every other count go
    /// through Format with the plural template, so 0 yields the plural wording (for example "0
    /// pages") and 3 fills the template with 3. The rule is the same one PageCount uses.
    /// </summary>
    public static string PicturesToPages(int count) =>
        count == 1 ? Tools_PicturesPagesOne : Format(Tools_PicturesPages, count);
    /// <summary>
    /// Pages formatting helpers end above; from here the section returns to plain lookups.
    /// </summary>
    public static string Tools_All => Get(meldeRioRes.Tools_All);
    public static string Tools_ChoosePages => Get(meldeRioRes.Tools_ChoosePages);
    public static string Tools_Range => Get(meldeRioRes.Tools_Range);
    public static string Tools_RangeError => Get(meldeRioRes.Tools_RangeError);
    /// <summary>
    /// Selection count is returned unformatted; the caller inserts the number.
    /// </summary>
    public static string Tools_SelectionCount => Get(meldeRioRes.Tools_SelectionCount);
    public static string Tools_Format => Get(meldeRioRes.Tools_Format);
    public static string Tools_PngHint => Get(meldeRioRes.Tools_PngHint);
    public static string Tools_JpgHint => Get(meldeRioRes.Tools_JpgHint);
    public static string Tools_Sharpness => Get(meldeRioRes.Tools_Sharpness);
    /// <summary>
    /// The DPI labels are fixed texts, one per key. The number a caller renders at is chosen
    /// elsewhere, not derived from these strings.
    /// </summary>
    public static string Tools_Dpi72 => Get(meldeRioRes.Tools_Dpi72);
    public static string Tools_Dpi150 => Get(meldeRioRes.Tools_Dpi150);
    public static string Tools_Dpi300 => Get(meldeRioRes.Tools_Dpi300);
    public static string Tools_SavePictures => Get(meldeRioRes.Tools_SavePictures);
    public static string Tools_PicturesSummary => Get(meldeRioRes.Tools_PicturesSummary);
    public static string Tools_PicturesFolder => Get(meldeRioRes.Tools_PicturesFolder);
    public static string Tools_MergeFiles => Get(meldeRioRes.Tools_MergeFiles);
    public static string Tools_FilesPages => Get(meldeRioRes.Tools_FilesPages);
    public static string Tools_SplitMode => Get(meldeRioRes.Tools_SplitMode);
    public static string Tools_EveryN => Get(meldeRioRes.Tools_EveryN);
    public static string Tools_ByRanges => Get(meldeRioRes.Tools_ByRanges);
    public static string Tools_EachPage => Get(meldeRioRes.Tools_EachPage);
    public static string Tools_PagesPerFile => Get(meldeRioRes.Tools_PagesPerFile);
    public static string Tools_Ranges => Get(meldeRioRes.Tools_Ranges);
    public static string Tools_MakesFiles => Get(meldeRioRes.Tools_MakesFiles);
    public static string Tools_SplitAction => Get(meldeRioRes.Tools_SplitAction);
    /// <summary>
    /// FilesCount has no singular partner here, so one wording covers every count unless the caller
    /// adds its own choice.
    /// </summary>
    public static string Tools_FilesCount => Get(meldeRioRes.Tools_FilesCount);
    public static string Tools_CodecNeeded => Get(meldeRioRes.Tools_CodecNeeded);
    public static string Tools_PasswordTitle => Get(meldeRioRes.Tools_PasswordTitle);
    public static string Tools_PasswordMessage => Get(meldeRioRes.Tools_PasswordMessage);
    public static string Tools_Password => Get(meldeRioRes.Tools_Password);
    public static string Tools_PasswordWrong => Get(meldeRioRes.Tools_PasswordWrong);
    public static string Tools_PasswordHint => Get(meldeRioRes.Tools_PasswordHint);
    public static string Tools_Loading => Get(meldeRioRes.Tools_Loading);
    public static string Tools_FileName => Get(meldeRioRes.Tools_FileName);
    public static string Tools_NextFirst => Get(meldeRioRes.Tools_NextFirst);
    public static string Tools_HintMerge => Get(meldeRioRes.Tools_HintMerge);
    public static string Tools_HintPdf => Get(meldeRioRes.Tools_HintPdf);
    public static string Tools_HintPdfs => Get(meldeRioRes.Tools_HintPdfs);
    public static string Tools_AllTools => Get(meldeRioRes.Tools_AllTools);
    public static string Tools_DropOnOne => Get(meldeRioRes.Tools_DropOnOne);
    public static string Tools_OpensInWindow => Get(meldeRioRes.Tools_OpensInWindow);
    public static string Tools_Compress => Get(meldeRioRes.Tools_Compress);
    public static string Tools_OpenInTools => Get(meldeRioRes.Tools_OpenInTools);
    public static string Tools_NextToOriginal => Get(meldeRioRes.Tools_NextToOriginal);
    public static string Tools_NextToOriginals => Get(meldeRioRes.Tools_NextToOriginals);
    public static string Tools_PickOrder => Get(meldeRioRes.Tools_PickOrder);
    public static string Tools_PickHow => Get(meldeRioRes.Tools_PickHow);
    public static string Tools_AllForFile => Get(meldeRioRes.Tools_AllForFile);
    public static string Tools_MorePdf => Get(meldeRioRes.Tools_MorePdf);
    public static string Tools_NeedsEngine => Get(meldeRioRes.Tools_NeedsEngine);
    public static string Tools_OpenedIn => Get(meldeRioRes.Tools_OpenedIn);
    public static string Tools_BarTip => Get(meldeRioRes.Tools_BarTip);
    public static string Tools_PopupNeedsEngine => Get(meldeRioRes.Tools_PopupNeedsEngine);
    public static string Tools_OpenTools => Get(meldeRioRes.Tools_OpenTools);
    public static string Tools_ZoneName => Get(meldeRioRes.Tools_ZoneName);
    public static string Tools_Options => Get(meldeRioRes.Tools_Options);
    public static string Tools_StartsNow => Get(meldeRioRes.Tools_StartsNow);
    public static string Tools_Unavailable => Get(meldeRioRes.Tools_Unavailable);
    public static string Tools_SetupHelp => Get(meldeRioRes.Tools_SetupHelp);

    // ─── Shell (tray / status / unpaired) ───────────────
    public static string AppTitle => Get(meldeRioRes.AppTitle);
    public static string Tray_Open => Get(meldeRioRes.Tray_Open);
    public static string Tray_Screenshot => Get(meldeRioRes.Tray_Screenshot);
    public static string Tray_Pair => Get(meldeRioRes.Tray_Pair);
    public static string Tray_Repair => Get(meldeRioRes.Tray_Repair);
    public static string Tray_StartWithWindows => Get(meldeRioRes.Tray_StartWithWindows);
    public static string Tray_Exit => Get(meldeRioRes.Tray_Exit);
    /// <summary>
    /// Each connection state has one key. The mapping from a state to its text is kept by the code
    /// that shows the status.
    /// </summary>
    public static string Status_Connected => Get(meldeRioRes.Status_Connected);
    public static string Status_Connecting => Get(meldeRioRes.Status_Connecting);
    public static string Status_Reconnecting => Get(meldeRioRes.Status_Reconnecting);
    public static string Status_Disconnected => Get(meldeRioRes.Status_Disconnected);
    public static string Status_Revoked => Get(meldeRioRes.Status_Revoked);
    public static string Status_NotPaired => Get(meldeRioRes.Status_NotPaired);
    public static string Status_Pairing => Get(meldeRioRes.Status_Pairing);
    /// <summary>
    /// The unpaired texts share the Get lookup with the tool strings, so they follow the same
    /// language selection.
    /// </summary>
    public static string Unpaired_Title => Get(meldeRioRes.Unpaired_Title);
    public static string Unpaired_Body => Get(meldeRioRes.Unpaired_Body);
    public static string Unpaired_ShowQr => Get(meldeRioRes.Unpaired_ShowQr);
}
