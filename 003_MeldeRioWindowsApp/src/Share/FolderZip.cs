using System.IO;
using System.IO.Compression;

namespace MeldeRio.Windows.App.Share;

/// <summary>
/// Bytes and Files count files only; folders add to neither.
/// </summary>
internal sealed record FolderSize(long Bytes, int Files);

internal static class FolderZip
{
    /// <summary>
    /// Each zip gets its own GUID subfolder under this root, which is what Delete checks.
    /// </summary>
    private static string TempRoot => Path.Combine(Path.GetTempPath(), "easydesk-share");

    /// <summary>
    /// Counts the files under <paramref name="folder"/> and their total size,
    /// by the same traversal <see cref="Create"/> makes.
    /// </summary>
    public static FolderSize Measure(string folder, CancellationToken token = default)
    {
        long bytes = 0;
        var files = 0;
        foreach (var file in Walk(folder, token).OfType<FileInfo>())
        {
            // Sums lengths as reported, so a cloud placeholder counts its full size even if not
            // downloaded.
            bytes += file.Length;
            files++;
        }

        return new(bytes, files);
    }

    /// <summary>
    /// Every entry found under <paramref name="root"/>, depth first, nothing excluded:
    /// the folder is the sender's, hidden files and cloud placeholders included.
    /// Folders come back as themselves, and the zip carries them as empty
    /// entries. Reparse points are listed, never followed - a link out of the
    /// folder would otherwise pull in anything it can reach - except where one
    /// carries no link (OneDrive placeholder), which is a normal file.
    /// </summary>
    private static IEnumerable<FileSystemInfo> Walk(string root, CancellationToken token)
    {
        var pending = new Stack<DirectoryInfo>();
        // A stack makes the traversal depth first; sibling order follows the enumeration order.
        pending.Push(new(root));

        while (pending.Count > 0)
        {
            foreach (var entry in pending.Pop().EnumerateFileSystemInfos("*", Level))
            {
                // Between entries rather than between directories, so a deep
                // tree or a few very large files are interruptible alike.
                token.ThrowIfCancellationRequested();
                if (entry.Attributes.HasFlag(FileAttributes.ReparsePoint) && entry.LinkTarget is not null)
                {
                    continue;
                }

                if (entry is DirectoryInfo directory)
                {
                    pending.Push(directory);
                }

                yield return entry;
            }
        }
    }

    /// <summary>
    /// The name the archive carries, and so the name the receiver is handed: the
    /// folder's own.
    /// </summary>
    public static string Name(string folder)
    {
        var name = Path.GetFileName(Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder)));
        // A drive root such as "C:\" has no file name, so it falls back to "folder".
        return name is { Length: > 0 } ? name : "folder";
    }

    /// <summary>
    /// Build the zip. Compression <see cref="CompressionLevel.Fastest"/>: photos,
    /// video, and pdf do not repay deflate time, and text gains little. One
    /// unreadable file fails the whole send: a zip with a named hole is not what
    /// the user selected.
    /// </summary>
    public static Task<string> CreateAsync(
        string folder,
        long totalBytes,
        IProgress<double>? progress,
        CancellationToken token = default)
    {
        // The whole zip, including file reads, runs off the caller's thread; cancelling before it
        // starts skips it.
        return Task.Run(() => Create(folder, totalBytes, progress, token), token);
    }

    private static string Create(string folder, long totalBytes, IProgress<double>? progress, CancellationToken token)
    {
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        var name = Name(folder);
        // Every entry is prefixed with the folder's name, so unzipping yields one top-level
        // folder.
        var zip = Path.Combine(Directory.CreateDirectory(Path.Combine(TempRoot, Guid.NewGuid().ToString("N"))).FullName,
            name + ".zip");

        try
        {
            using (var output = new FileStream(zip, FileMode.CreateNew, FileAccess.Write))
            using (var archive = new ZipArchive(output, ZipArchiveMode.Create))
            {
                var buffer = new byte[81920];
                long copied = 0;
                // Starts at -1 so the first computed percent is always reported.
                var reported = -1;
                foreach (var entry in Walk(root, token))
                {
                    if (entry is not FileInfo file)
                    {
                        // The trailing slash marks a directory entry, which keeps empty folders in
                        // the archive.
                        archive.CreateEntry(Entry(root, name, entry.FullName) + '/');
                        continue;
                    }

                    // Close to the file's own time, for the receiver's Downloads
                    // and anything that reads the archive; zip times reach 1980
                    // to 2107 only.
                    var entryToCompress = archive.CreateEntry(Entry(root, name, file.FullName), CompressionLevel.Fastest);
                    if (file.LastWriteTime is var modified and { Year: >= 1980 and < 2108 })
                    {
                        entryToCompress.LastWriteTime = modified;
                    }

                    // Opened here rather than through archive.CreateEntryFromFile:
                    // that call accepts no FileShare, and the files a user chooses
                    // are the ones other programs hold.
                    using var input = new FileStream(file.FullName, FileMode.Open, FileAccess.Read,
                        FileShare.ReadWrite | FileShare.Delete);
                    using var destination = entryToCompress.Open();
                    int n;
                    while ((n = input.Read(buffer)) > 0)
                    {
                        token.ThrowIfCancellationRequested();
                        destination.Write(buffer, 0, n);
                        copied += n;
                        // Example: 30 of 120 bytes copied gives 25. Files that grew since Measure
                        // are capped at 100, and an empty total reports 100.
                        var percent = totalBytes == 0 ? 100 : (int)Math.Min(100, copied * 100 / totalBytes);
                        // Reports only when the whole percent changes, at most 101 times per zip
                        // however many reads.
                        if (percent != reported)
                        {
                            reported = percent;
                            progress?.Report(percent / 100.0);
                        }
                    }
                }
            }
        }
        catch
        {
            // A cancelled or failed build leaves no half-written zip or temp folder.
            Delete(zip);
            throw;
        }

        return zip;
    }

    private static string Entry(string root, string name, string path)
    {
        // Zip entry names use forward slashes whatever separator Windows returns.
        return name + '/' + Path.GetRelativePath(root, path).Replace('\\', '/');
    }

    /// <summary>
    /// Removes only what <see cref="Create"/> put in the temporary tree.
    /// </summary>
    public static void Delete(string zip)
    {
        var directory = Path.GetDirectoryName(zip);
        // Deletes only when the parent's parent is TempRoot, so a path outside that tree is left
        // alone.
        if (directory is null || !string.Equals(
            Path.GetDirectoryName(directory),
            TempRoot,
            StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        try
        {
            Directory.Delete(directory, recursive: true);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // A reader still holds an entry open; the rest of the temp tree ages out.
        }
    }

    private static readonly EnumerationOptions Level = new()
    {
        AttributesToSkip = FileAttributes.None,
        IgnoreInaccessible = false,
    };
}
