using System.Windows;
using MeldeRio.Windows.App.Resources;

namespace MeldeRio.Windows.App.Island;

internal sealed partial class IslandWindow
{
    /// <summary>Which card of the personal strip the drag is over.</summary>
    private enum PersonalCard { None, Phone, Story }

    /// <summary>How the island folds after an action taken in it.</summary>
    internal enum IslandOutcome { None, Done }

    /// <summary>The fixed values the window starts from: default skin and colours, the toast icons,
    /// and the system setting whose change re-centres the island.</summary>
    private static class Obscured
    {
        public static string DefaultSkinId() => IslandSkins.NoneId;

        public static string DefaultMusicColors() => MusicColors.Skin;

        public static string ScreenshotIcon() => Icons.Snap;

        public static string RecordingIcon() => Icons.Listen;

        public static string BookmarkIcon() => Icons.Check;

        public static string DefaultToastIcon() => Icons.Copy;

        public static string ToastGlyphBrushKey() => "IslandTextBrush";

        /// <summary>The work area: a taskbar moved or resized changes where top centre is.</summary>
        public static string WatchedParameterName() => nameof(SystemParameters.WorkArea);
    }

    /// <summary>The theme keys of the garden visit chip and note (their brushes live in the theme).</summary>
    private static class VisitKeys
    {
        public const string A31FF9E = nameof(A31FF9E);
        public const string A30D1B2 = nameof(A30D1B2);
        public const string A30D7A2 = nameof(A30D7A2);
        public const string A20F18A = nameof(A20F18A);
        public const string THFIWDB = nameof(THFIWDB);
        public const string THFIWDC = nameof(THFIWDC);
    }
}
