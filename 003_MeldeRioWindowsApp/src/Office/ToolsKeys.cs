using InkKeys = MeldeRio.Windows.App.Ink;

namespace MeldeRio.Windows.App.Office;

/// <summary>
/// The resource keys (brushes and styles), icon names and text pieces the Tools screens use. An
/// icon name is looked up in <see cref="Icons"/>; the art is not in the source.
/// </summary>
internal static class ToolsKeys
{
	// Brushes.
	public const string Accent = "Template.Fg.Accent.Color";
	public const string AccentFillBrush = TokenKeys.AccentFill;
	public const string AccentPrimary = TokenKeys.AccentPrimary;
	public const string Amber = "Tools.Amber";
	public const string AmberDark = "Tools.AmberDark";
	public const string Blue = InkKeys.Blue;
	public const string Danger = "Tools.Danger";
	public const string Divider = "Template.Bg.Stroke.Color";
	public const string Green = "Tools.Green";
	public const string Ink = InkKeys.Ink1;
	public const string Muted = InkKeys.Ink2;
	public const string NeutralLight = "Tools.NeutralLight";
	public const string Paper = "Template.Bg.Page.Color";
	public const string ProgressTrack = "Tools.ProgressTrack";
	public const string Success = Green;
	public const string SurfaceAction = "Template.Bg.Card.Color";
	public const string Text = TokenKeys.PrimaryText;
	public const string TextBox = "Tools.TextBox";
	public const string TextDark = InkKeys.TextPrimary;
	public const string TextFaint = "Tools.TextFaint";
	public const string TextGray = InkKeys.TextTertiary;
	public const string TextPrimary = InkKeys.TextPrimary;
	public const string TextSecondary = InkKeys.TextSecondary;
	public const string TextTertiary = InkKeys.TextTertiary;
	public const string Viewer = "Tools.Viewer";

	// Styles.
	public const string ButtonSecondary = "Tools.SecondaryButton";
	public const string DangerButton = "Tools.DangerButton";
	public const string FocusVisual = "Tools.FocusVisual";
	public const string SignatureBadge = "Tools.SignatureBadge";
	public const string SelectedTextboxStyle = "Tools.TextBoxStyle";
	public const string TileToggleStyle = "Tools.TileToggle";

	// Icons.
	public const string Arrow = "ArrowRight";
	public const string Check = "Check";
	public const string CheckCircleOutline = "CheckCircle";
	public const string CheckHollow = "CheckHollow";
	public const string Clock = IconName.Clock;
	public const string Close = "Close";
	public const string CloudOff = "CloudOff";
	public const string DownloadArrow = "Download";
	public const string ExcelSheet = "ExcelSheet";
	public const string Folder = "Folder";
	public const string FolderOpen = "FolderOpen";
	public const string Info = "Info";
	public const string Plus = "Plus";
	public const string RotateCw = "RotateCw";
	public const string Warning = "Warning";

	/// <summary>The automation id of the merge result card.</summary>
	public const string MergeResultId = "ToolMergeResult";

	// Text pieces.
	public const string Empty = "";
	public const string Space = " ";
	public const string MessageSeparator = ", ";
	public const string SentenceSeparator = ". ";

	/// <summary>Between the certificates of a signature's chain.</summary>
	public const string ChainSeparator = " › ";

	/// <summary>The automation class of a job row.</summary>
	public const string ListItemClass = "ListItem";
}
