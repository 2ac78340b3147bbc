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
    private static class IslandDefaults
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
        public const string ThirstyChipFill = "A31FF9E";
        public const string ThirstyChipInk = "A30D1B2";
        public const string OnTrackChipInk = "A30D7A2";
        public const string GrowInk = "A20F18A";
        public const string NoteFill = "THFIWDB";
        public const string QuietNoteInk = "THFIWDC";
    }

    /// <summary>The names of the activities the island reports through <see cref="ActivityCompleted"/>.</summary>
    private static class ActivityName
    {
        public const string CopyToClipboard = "island.copy";
        public const string IslandCloud = "island.cloud";
        public const string IslandCloudVideo = "island.cloud.video";
        public const string IslandQuickSend = "island.quicksend";
        public const string TextSent = "island.text.sent";
        public const string LanFileSent = "island.lan.sent";
    }

    /// <summary>The app's id, as temporary file names carry it.</summary>
    private static class AppIdentity
    {
        public const string AppId = "MeldeRio";
    }

    /// <summary>The separator between parts of one line.</summary>
    private static class Separators
    {
        public const string Bullet = " · ";
    }

    /// <summary>The picture and video formats a story can be posted from.</summary>
    private static class Formats
    {
        public static string SupportedList() => "JPG, PNG, GIF, HEIC, MP4, MOV";
    }

    /// <summary>The video bar's icons, as path data.</summary>
    private static class IslandPlayer
    {
        public const string PlayIcon = "M 4,2 L 14,8 L 4,14 Z";
        public const string PauseIcon = "M 3,2 H 6 V 14 H 3 Z M 10,2 H 13 V 14 H 10 Z";
        public const string ReplayIcon = "M 8,3 A 5,5 0 1 1 3,8 M 8,3 L 6,1 M 8,3 L 6,5";
        public const string MutedGeometry = "M 2,6 H 5 L 9,2 V 14 L 5,10 H 2 Z M 11,6 L 15,10 M 15,6 L 11,10";
        public const string UnmutedGeometry = "M 2,6 H 5 L 9,2 V 14 L 5,10 H 2 Z M 11,5 Q 13,8 11,11";
    }
}
