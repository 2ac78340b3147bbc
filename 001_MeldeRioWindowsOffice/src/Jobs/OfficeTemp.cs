/*
 * Manages per-job temporary folders under one shared root and picks unused output file names.
 * Create makes a GUID-named folder holding an owner file with the process id and UTC start ticks.
 * CleanupBefore later skips folders whose owner is still alive and deletes older ones once
 * OfficeStaging.Cleanup agrees. Every folder path passes through Validate, which requires it to
 * lie strictly inside Root with no reparse point between it and the root. DeleteTree removes
 * reparse points without following them. OutputPath.Next builds a sanitized, length-limited name
 * and adds " (n)" counters until the name is free.
 */
using System.IO;
using System.Diagnostics;
using System.Text.Json;

namespace MeldeRio.Windows.Office.Jobs;

public static class OfficeTemp
{
    internal static string Root { get; set; } = Path.Combine(Path.GetTempPath(), "Galmelin-office");
    internal const string OwnerFileName = "owner.json";
    internal sealed record Owner(int Pid, long Started);

    public static string Create()
    {
        Directory.CreateDirectory(Root);
        var folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
        // Validation runs before creation, so a new folder is never created through a reparse
        // point in the path.
        Validate(folder);
        Directory.CreateDirectory(folder);
        try
        {
            using var process = Process.GetCurrentProcess();
            // CreateNew fails rather than overwrite. WriteThrough and Flush(true) put the marker
            // on disk before the folder is handed out.
            using var owner = new FileStream(Path.Combine(folder, OwnerFileName), FileMode.CreateNew, FileAccess.Write, FileShare.Read, 4096, FileOptions.WriteThrough);
            JsonSerializer.Serialize(owner, new Owner(process.Id, process.StartTime.ToUniversalTime().Ticks));
            owner.Flush(true);
            return folder;
        }
        catch
        {
            // A partly created folder is removed before the error is rethrown.
            Delete(folder);
            throw;
        }
    }

    public static void Delete(string folder)
    {
        var path = Validate(folder);
        if (Directory.Exists(path))
        {
            DeleteTree(new DirectoryInfo(path));
        }
    }

    internal static void CleanupBefore(DateTime cutoff, Func<int, long, bool>? ownerAlive = null)
    {
        var root = new DirectoryInfo(Root);
        // Nothing is swept if the root is missing or is itself a reparse point.
        if (!Directory.Exists(Root) || (File.GetAttributes(Root) & FileAttributes.ReparsePoint) != 0) return;

        foreach (var folder in root.EnumerateDirectories())
        {
            // Only GUID-named folders created before the cutoff are considered. Other entries and
            // reparse points are left alone.
            if (!Guid.TryParseExact(folder.Name, "N", out _)) continue;
            if (folder.CreationTimeUtc >= cutoff || (folder.Attributes & FileAttributes.ReparsePoint) != 0) continue;
            try
            {
                // The callback gets the stored pid and start ticks; pairing them keeps a reused
                // process id from counting as the owner.
                if (HasLiveOwner(folder, ownerAlive ?? OfficeRecovery.OwnerAlive))
                {
                    continue;
                }
                // The folder is deleted only when OfficeStaging.Cleanup returns true. I/O and
                // access errors skip just that folder and the sweep continues.
                if (OfficeStaging.Cleanup(folder.FullName, cutoff.Ticks))
                {
                    Delete(folder.FullName);
                }
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }

    private static bool HasLiveOwner(DirectoryInfo folder, Func<int, long, bool> ownerAlive)
    {
        try
        {
            var owner = Path.Combine(folder.FullName, OwnerFileName);
            // The marker must be a regular file of at most 1,024 bytes with a positive pid and
            // start time; anything else falls through to the age check.
            if ((File.GetAttributes(owner) & FileAttributes.ReparsePoint) == 0 &&
                new FileInfo(owner).Length <= 1024 &&
                JsonSerializer.Deserialize<Owner>(File.ReadAllText(owner)) is { Pid: > 0, Started: > 0 } marker)
            {
                return ownerAlive(marker.Pid, marker.Started);
            }
        }
        catch (IOException) { }
        catch (UnauthorizedAccessException) { }
        catch (JsonException) { }

        // The owner file is published before any work begins; newly created
        // unmarked folders may race with Create, while stale unmarked folders
        // are recovered by the normal age policy.
        return folder.CreationTimeUtc > DateTime.UtcNow.AddSeconds(-5);
    }

    private static string Validate(string folder)
    {
        var root = Path.TrimEndingDirectorySeparator(Path.GetFullPath(Root));
        var target = Path.TrimEndingDirectorySeparator(Path.GetFullPath(folder));
        // The separator in the prefix rejects the root itself and siblings; with root C:\T\G,
        // C:\T\G2\x fails.
        if (!target.StartsWith(root + Path.DirectorySeparatorChar, StringComparison.OrdinalIgnoreCase))
        {
            throw new ArgumentException("The folder must be strictly inside the Office temp root.", nameof(folder));
        }

        // Walks from the target up to and including the root, checking every component that
        // already exists.
        var current = target;
        while (true)
        {
            if ((Directory.Exists(current) || File.Exists(current)) &&
                (File.GetAttributes(current) & FileAttributes.ReparsePoint) != 0)
            {
                throw new ArgumentException("Office temp paths must not traverse reparse points.", nameof(folder));
            }
            if (string.Equals(current, root, StringComparison.OrdinalIgnoreCase)) break;
            current = Path.GetDirectoryName(current)!;
        }
        return target;
    }

    /// <summary>
    /// Only real subdirectories are recursed into; a junction or symlink is deleted as an entry,
    /// leaving its target untouched.
    /// </summary>
    private static void DeleteTree(DirectoryInfo folder)
    {
        foreach (var child in folder.EnumerateFileSystemInfos())
        {
            if (child is DirectoryInfo directory && (child.Attributes & FileAttributes.ReparsePoint) == 0)
            {
                DeleteTree(directory);
            }
            else
            {
                // Read-only is cleared only on non-reparse entries, so the delete can proceed.
                if ((child.Attributes & (FileAttributes.ReadOnly | FileAttributes.ReparsePoint)) == FileAttributes.ReadOnly)
                {
                    child.Attributes &= ~FileAttributes.ReadOnly;
                }
                child.Delete();
            }
        }
        folder.Delete();
    }
}

public static class OutputPath
{
    public static string Next(string folder, string baseName, string extension)
    {
        folder = Path.GetFullPath(folder);
        // The extension gets a leading dot unless it is empty or already has one.
        extension = extension.Length == 0 || extension.StartsWith('.')
            ? extension : "." + extension;
        if (extension.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
        {
            throw new OfficeException(OfficeErrorKind.Unsupported);
        }

        var invalid = Path.GetInvalidFileNameChars();
        // Invalid characters become underscores and trailing spaces and dots are dropped; an empty
        // result becomes "_".
        var safeBase = new string(baseName.Select(c => invalid.Contains(c) ? '_' : c).ToArray()).TrimEnd(' ', '.');
        if (safeBase.Length == 0) safeBase = "_";
        // Device names get an underscore before the first dot: "con.txt" becomes "con_.txt".
        if (IsDeviceName(safeBase))
        {
            var dot = safeBase.IndexOf('.');
            safeBase = dot < 0 ? safeBase + "_" : safeBase.Insert(dot, "_");
        }

        for (long counter = 0; ; counter++)
        {
            var suffix = counter == 0 ? "" : " (" + counter.ToString(System.Globalization.CultureInfo.InvariantCulture) + ")";
            // The whole path stays within 259 characters and the name within 255; for folder
            // C:\out, Combine gives 8 characters, so the name budget is 252.
            var maxUtf16 = Math.Min(255, 259 - Path.Combine(folder, "_").Length + 1);
            var componentBudget = maxUtf16 - suffix.Length - extension.Length;
            if (componentBudget < 1) throw new OfficeException(OfficeErrorKind.Unsupported);
            var length = Math.Min(componentBudget, safeBase.Length);
            // Never split a surrogate pair.
            if (length < safeBase.Length && char.IsHighSurrogate(safeBase[length - 1])) length--;
            if (length == 0) throw new OfficeException(OfficeErrorKind.Unsupported);
            // Truncation can expose trailing spaces or dots, or a device name, so both are handled
            // again.
            var stem = safeBase[..length].TrimEnd(' ', '.');
            if (IsDeviceName(stem))
            {
                // If the stem already fills the budget, its last character is replaced instead of
                // appending one.
                stem = length >= componentBudget ? stem[..^1] + "_" : stem + "_";
            }
            var path = Path.Combine(folder, stem + suffix + extension);
            // Counters start at " (1)" after the plain name, and the first name not present as a
            // file or directory is returned.
            if (!File.Exists(path) && !Directory.Exists(path)) return path;
        }
    }

    private static bool IsDeviceName(string name)
    {
        // Only the part before the first dot matters, matched case-insensitively against CON, PRN,
        // AUX, NUL, COM1–COM9 and LPT1–LPT9.
        name = name.Split('.')[0].TrimEnd(' ', '.');
        return name.Equals("CON", StringComparison.OrdinalIgnoreCase) ||
               name.Equals("PRN", StringComparison.OrdinalIgnoreCase) ||
               name.Equals("AUX", StringComparison.OrdinalIgnoreCase) ||
               name.Equals("NUL", StringComparison.OrdinalIgnoreCase) ||
               ((name.Length == 4) && (name[3] is >= '1' and <= '9') &&
                (name.StartsWith("COM", StringComparison.OrdinalIgnoreCase) || name.StartsWith("LPT", StringComparison.OrdinalIgnoreCase)));
    }
}
