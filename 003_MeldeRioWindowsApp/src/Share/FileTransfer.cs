using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using MeldeRio.Windows.Core.Protocol;
using MeldeRio.Windows.Core.Share;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.App.Share;

/// <summary>
/// Picks which dropped paths can go out as plain files, turns a typed code into six digits, and
/// saves received files into Downloads without clobbering anything already there.
/// </summary>
internal static class FileTransfer
{
    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern int SHGetKnownFolderPath(
        [MarshalAs(UnmanagedType.LPStruct)] Guid id,
        uint flags,
        nint token,
        out nint path);

    /// <summary>
    /// Matched on extension alone, case-insensitively; a ".mp4" that is not really a video still
    /// counts.
    /// </summary>
    private static readonly HashSet<string> VideoExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".mp4", ".m4v", ".mov", ".mkv", ".webm", ".avi", ".wmv",
        ".mpg", ".mpeg", ".ts", ".m2ts", ".3gp", ".mts",
    };

    public static string? FirstSendable(IEnumerable<string> paths)
    {
        return paths.FirstOrDefault(IsSendable);
    }

    public static string? FirstSendableOrFolder(IEnumerable<string> paths)
    {
        return paths.FirstOrDefault(p => Directory.Exists(p) || IsSendable(p));
    }

    public static string? FirstVideo(IEnumerable<string> paths)
    {
        return paths.FirstOrDefault(p => IsVideo(p) && File.Exists(p));
    }

    public static bool IsVideo(string path)
    {
        return VideoExtensions.Contains(Path.GetExtension(path));
    }

    internal static bool IsSendable(string path)
    {
        // Images, videos and folders are excluded here, so only what remains travels as a plain
        // file.
        return !ImagePreparer.LooksLikeImage(path) && !IsVideo(path) && !Directory.Exists(path);
    }

    public static string? NormalizeCode(string text)
    {
        // Only ASCII digits count, so "123 456" and "123-456" both give "123456"; other Unicode
        // digits are dropped.
        var digits = new string(text.Where(char.IsAsciiDigit).ToArray());
        // Anything but exactly six digits, including empty text, yields null.
        return digits.Length == 6 ? digits : null;
    }

    /// <summary>
    /// Fetch the file for <paramref name="code"/> and save it into the
    /// Downloads folder. <paramref name="found"/> fires as soon as the
    /// announcement exists, before the transfer starts. Returns the saved
    /// path, or why the file could not be had.
    /// </summary>
    public static async Task<(string? Path, ReceiveFailure Failure)> ReceiveAsync(
        Windows.Core.Share.ShareClient share,
        string code,
        Action<SharedFile> found)
    {
        var (file, found_result) = await FindAsync(share, code);
        if (file is null)
        {
            return (null, found_result);
        }

        // Runs before the download, so the caller can show what is coming while it streams.
        found(file);
        return await SaveAsync(share, file);
    }

    /// <summary>
    /// Resolve a code without taking anything.
    /// </summary>
    public static async Task<(SharedFile? File, ReceiveFailure Failure)> FindAsync(
        Windows.Core.Share.ShareClient share,
        string code)
    {
        try
        {
            var file = await share.FindFileAsync(code, CancellationToken.None);
            // A null from the lookup means the code matched nothing, which is not a network fault.
            return (file, file is null ? ReceiveFailure.NotFound : ReceiveFailure.None);
        }
        catch (ShareException ex)
        {
            // A 429 is told apart so the user is asked to wait rather than shown a connection
            // error.
            return (null, ex.StatusCode == System.Net.HttpStatusCode.TooManyRequests
                ? ReceiveFailure.RateLimited
                : ReceiveFailure.Network);
        }
    }

    /// <summary>
    /// Stream a resolved file to Downloads. Downloads through a partial file and
    /// renames at the end: an interruption then leaves nothing that looks like a
    /// real file, and an existing file of that name is not opened for writing and
    /// destroyed en route.
    /// </summary>
    public static async Task<(string? Path, ReceiveFailure Failure)> SaveAsync(
        Windows.Core.Share.ShareClient share,
        SharedFile file)
    {
        string target;
        string partial;
        FileStream output;
        try
        {
            target = FreePath(DownloadsFolder(), file.Name);
            // FreePath also skips names whose ".part" exists, so CreateNew here fails only in a
            // race.
            partial = target + ".part";
            output = new FileStream(partial, FileMode.CreateNew, FileAccess.Write, FileShare.None,
                81920, useAsync: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return (null, ReceiveFailure.SaveFailed);
        }

        var failure = ReceiveFailure.None;
        // The stream is closed before the move or delete below, since an open handle would block
        // both.
        await using (output)
        {
            try
            {
                await share.DownloadAsync(file.Url, output, CancellationToken.None);
            }
            catch (ShareException ex)
            {
                // A 404 at download time, after the lookup succeeded, is treated as another
                // receiver having taken the file.
                failure = ex.StatusCode == System.Net.HttpStatusCode.NotFound
                    ? ReceiveFailure.TakenByAnotherReceiver
                    : ReceiveFailure.Network;
            }
            catch (IOException)
            {
                failure = ReceiveFailure.SaveFailed;
            }
        }

        try
        {
            if (failure == ReceiveFailure.None)
            {
                // Re-choose at the last moment: a same-named file can appear while
                // the download runs, and File.Move will not overwrite.
                target = File.Exists(target)
                    ? FreePath(Path.GetDirectoryName(target)!, file.Name)
                    : target;
                File.Move(partial, target);
                MarkOfTheWeb.Apply(target, file.Url);
                return (target, ReceiveFailure.None);
            }

            // A failed or partial download leaves no trace in Downloads.
            File.Delete(partial);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A cleanup failure keeps the download's own reason; only a failed move reports
            // SaveFailed.
            return (null, failure == ReceiveFailure.None ? ReceiveFailure.SaveFailed : failure);
        }

        return (null, failure);
    }

    /// <summary>
    /// Reveal the saved file in Explorer with it selected.
    /// </summary>
    public static void ShowInFolder(string path)
    {
        try
        {
            // Quoted so a path with spaces or commas stays one argument to /select.
            Process.Start(new ProcessStartInfo("explorer.exe", $"/select,\"{path}\"")
            {
                UseShellExecute = true,
            });
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            // Explorer is gone or refused; the transfer has still succeeded.
        }
    }

    /// <summary>
    /// The Downloads folder, found rather than constructed: it is commonly
    /// redirected - OneDrive Known Folder Move, a network share - and
    /// UserProfile + "Downloads" lands somewhere else. SpecialFolder has no
    /// Downloads member; the known-folder GUID is {374DE290-123F-4565-9164-39C4925E467B}.
    /// </summary>
    internal static string DownloadsFolder()
    {
        // Zero is S_OK; the returned buffer belongs to the caller and must be freed even if the
        // string is empty.
        if (SHGetKnownFolderPath(new Guid("374DE290-123F-4565-9164-39C4925E467B"), 0, 0, out var path) == 0)
        {
            try
            {
                var result = Marshal.PtrToStringUni(path);
                if (result is { Length: > 0 })
                {
                    return result;
                }
            }
            finally
            {
                Marshal.FreeCoTaskMem(path);
            }
        }

        // Used only when the shell call fails or returns an empty path.
        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads");
    }

    internal static string FreePath(string folder, string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        // Trailing dots and spaces are removed because Windows drops them silently, which would
        // make the checked name differ from the created one.
        var cleaned = new string(DisplayNames.WithoutFormatCharacters(name).Select(c => invalid.Contains(c) ? '_' : c).ToArray()).Trim().TrimEnd('.');
        if (cleaned.Length == 0)
        {
            // A name made only of invalid characters, dots or spaces still gets a usable file
            // name.
            cleaned = "shared";
        }

        var stem = Path.GetFileNameWithoutExtension(cleaned);
        var ext = Path.GetExtension(cleaned);

        // Reserved device stems are rejected before NTFS sees them; otherwise
        // the move at the end would fail and the download would be lost.
        if (IsReserved(stem))
        {
            stem = "_" + stem;
        }

        var path = Path.Combine(folder, stem + ext);
        var n = 1;
        // Example: with "a.txt" and "a (1).txt.part" present, the result is "a (2).txt"; n keeps
        // rising until both names are free.
        while (File.Exists(path) || File.Exists(path + ".part"))
        {
            path = Path.Combine(folder, $"{stem} ({n}){ext}");
            n++;
        }

        return path;
    }

    private static bool IsReserved(string stem)
    {
        var upper = stem.ToUpperInvariant();
        if (upper is "CON" or "PRN" or "AUX" or "NUL")
        {
            return true;
        }

        // COM and LPT count as reserved only when followed by one ASCII digit, such as "COM1" or
        // "lpt9", not "COM10".
        return stem.Length == 4 && (stem.StartsWith("COM", StringComparison.OrdinalIgnoreCase)
            || stem.StartsWith("LPT", StringComparison.OrdinalIgnoreCase))
            && char.IsAsciiDigit(stem[3]);
    }
}
