namespace MeldeRio.Windows.App.Notes;

/// <summary>
/// メモ編集シートの、訳さない文字列: プリセットの札、日時の書式、リソースのキー。
/// NoteEditor.xaml が x:Static で読むので public。
/// </summary>
public static class UiStrings
{
    public const string PresetQuarterTag = "quarter";
    public const string PresetHourTag = "hour";
    public const string PresetEveningTag = "evening";

    /// <summary>未保存の比較用。カルチャに依らず往復できる形</summary>
    public const string SnapshotTimeFormat = "O";

    /// <summary>月と日 (カルチャの並び)</summary>
    public const string DateFormat = "M";
    /// <summary>
    /// This is the current culture's short time pattern, so the hour layout follows the user's
    /// regional settings.
    /// </summary>
    public const string TimeFormat = "t";
    /// <summary>カレンダーの見出し: 年と月</summary>
    public const string MonthFormat = "Y";
    /// <summary>
    /// This custom format pads to at least two digits: 7 becomes "07" and 12 stays "12".
    /// </summary>
    public const string TwoDigits = "00";
    public const string DateTimeSeparator = " · ";

    /// <summary>16 進 32 字。NoteBook は画像の置き場所にこの形の id しか受けない</summary>
    public const string GuidFormat = "N";

    /// <summary>ファイル選択の絞り込みの後半。ClipImageCodec.IsPictureFile と同じ拡張子</summary>
    public const string PictureFilter = "|*.png;*.jpg;*.jpeg;*.gif;*.bmp;*.tif;*.tiff;*.webp";

    /// <summary>
    /// These resource names are looked up at run time. ActiveForegroundKey and AccentBrushKey both
    /// point to AccentPrimary.
    /// </summary>
    public const string ActiveBackgroundKey = "BackgroundTertiary";
    public const string ActiveForegroundKey = "AccentPrimary";
    public const string MutedForegroundKey = "TextTertiary";
    public const string DayButtonStyleKey = "IconButton";
    public const string AccentBrushKey = "AccentPrimary";
}
