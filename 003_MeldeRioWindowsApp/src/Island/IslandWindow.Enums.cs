/*
 * Part of the island window that holds the video upload helper and the enums naming its states:
 * views, tabs, panes, load and post progress, and kinds of photo trouble. UploadVideoCoreAsync
 * checks the file size first, then uploads through ShareClient. It turns the expected failures
 * into an UploadFailure value, so callers branch on a result instead of catching.
 */
using System.IO;
using System.Security;
using System.Security.Cryptography;
using System.Threading;
using System.Windows;

using MeldeRio.Windows.App.Notes;
using MeldeRio.Windows.App.Share;
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Island;

// The Island hub: the bar at the top of the screen, which grows into the
// hub with its tabs, and into the smaller pills (recording, sending, water).
internal sealed partial class IslandWindow : Window, INoteHost, IDropHost, IReceivedHost {
    // Videos above this size are refused before anything is sent.
    const long MaxVideoBytes = 500_000_000L;

    // Uploads one video through the share service; a failure comes back as
    // its kind, never as an exception.
    static async Task<(Uri?, UploadFailure)> UploadVideoCoreAsync(
        ShareClient share, string path, IProgress<double>? progress) {
        try {
            // The size check runs before any upload, so a 600,000,000-byte file returns TooLarge
            // at once. A file that cannot be found or read throws here and lands in the
            // IOException catch as Failed.
            if (new FileInfo(path).Length > MaxVideoBytes)
                return (null, UploadFailure.TooLarge);
            // CancellationToken.None means this call cannot be cancelled. The progress reporter,
            // if given, goes straight to the share client.
            var uri = await share.UploadVideoAsync(path, progress, CancellationToken.None);
            return (uri, UploadFailure.None);
        } catch (ShareException ex) {
            // ImageUploads.FailureOf picks the failure kind from the ShareException.
            return (null, ImageUploads.FailureOf(ex));
        } catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                                         or SecurityException or CryptographicException) {
            return (null, UploadFailure.Failed);
        }
    }

    enum CommentsLoad {
        Loading,
        Ready,
        Failed,
    }

    enum IncensePane {
        Wishes,
        People,
        Code,
    }

    enum IncenseScreen {
        List,
        Create,
        Created,
        Join,
        Room,
    }

    enum IslandTab {
        Now,
        Clipboard,
        Notes,
        Bookmarks,
        Friends,
        Garden,
        Incense,
    }

    /// <summary>
    /// IslandView and StatusPost are internal, so other code in the assembly can name them. The
    /// other nested enums are private to the window.
    /// </summary>
    internal enum IslandView {
        Bar,
        Rest,
        Working,
        Needs,
        Done,
        Music,
        Expanded,
        Note,
        Permission,
        Question,
        RecordSetup,
        Countdown,
        Recording,
        Hub,
        Phone,
        Drop,
        Pick,
        Sending,
        Sent,
        Toast,
        Sticker,
        FriendPick,
        Water,
        EditHeif,
    }

    /// <summary>
    /// Fields stay in declaration order, X then Y, each a 32-bit int, under a C# struct's default
    /// sequential layout.
    /// </summary>
    struct NativePoint {
        public int X;
        public int Y;
    }

    enum PhotoTrouble {
        None,
        Limit,
        Bad,
        Offline,
        Premium,
        TooLong,
        BadVideo,
    }

    enum QrState {
        Wait,
        Scanned,
        Uploading,
        Expired,
    }

    enum SkinAnchor {
        Pill,
        Panel,
        Note,
    }

    enum SkinMotion {
        Off,
        Still,
        Pill,
        Panel,
    }

    internal enum StatusPost {
        None,
        Posting,
        Posted,
        Failed,
    }

    enum StorySent {
        None,
        Posted,
        Removed,
        Failed,
    }

    enum VisitView {
        Opening,
        Offline,
        Failed,
        NotShared,
        NoGarden,
        Shown,
    }

    enum WaterPill {
        None,
        Reminder,
        Drinking,
        After,
        Report,
        TurnedOn,
    }
}
