using System;
using System.IO;
using System.Linq;

namespace MeldeRio.Windows.Core.Storage;

/// <summary>Per-user companion-state directory. Default location resolves through LocalApplicationData,
/// optionally suffixed with a short profile name.</summary>
public sealed class LocalFiles
{
    /// <summary>
    /// These names are the on-disk contract; renaming one orphans state already saved under it.
    /// </summary>
    public const string PairingFileName = "pairing.bin";
    public const string DeviceKeyFileName = "device-key.bin";
    public const string DedupeFileName = "dedupe.json";
    public const string SettingsFileName = "settings.json";

    // LAN peer-to-peer companion state (local-first; kept separate from the relay pairing above).
    public const string LanPairingFileName = "lan-pairing.bin";
    public const string LanDedupeFileName = "lan-dedupe.json";

    // Profile names become an NTFS path component, so reject anything that is not a short
    // alphanumeric slug (length cap, legal characters only).
    internal static string? ProfileName(string? value) =>
        value is { Length: > 0 and <= 16 } && value.All(char.IsAsciiLetterOrDigit)
            ? value.ToLowerInvariant() : null;

    // Undefined => default dir. Defined => isolated per-profile state dir so two companions can pair
    // independently.
    public static string? Profile { get; } = ProfileName(Environment.GetEnvironmentVariable("MELDERIO_COMPANION_PROFILE"));

    public static LocalFiles ForCurrentUser()
    {
        var appData = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        // The profile is already lowercased, so "Work" and "work" share the folder
        // "Companion-work".
        return new LocalFiles(Path.Combine(appData, "MeldeRio", Profile is null ? "Companion" : "Companion-" + Profile));
    }

    public LocalFiles(string rootDirectory)
    {
        RootDirectory = rootDirectory;
    }

    public string RootDirectory { get; }

    public string PathFor(string fileName) => Path.Combine(RootDirectory, fileName);

    public byte[]? ReadAllBytesOrNull(string fileName)
    {
        var path = PathFor(fileName);
        // A missing file gives null rather than an exception; before the first write the root
        // directory may not exist either.
        return File.Exists(path) ? File.ReadAllBytes(path) : null;
    }

    public void WriteAllBytesAtomic(string fileName, byte[] data)
    {
        Directory.CreateDirectory(RootDirectory);
        var dest = PathFor(fileName);
        // The temp name is fixed per file, so a leftover from an interrupted write is simply
        // overwritten next time.
        var temp = dest + ".tmp";

        File.WriteAllBytes(temp, data);
        // The move replaces the destination in one step, so readers see the old file or the new
        // one, never a partial write.
        File.Move(temp, dest, overwrite: true);
    }

    public void Delete(string fileName)
    {
        var path = PathFor(fileName);
        // Deleting a file that is absent is a no-op.
        if (File.Exists(path)) File.Delete(path);
    }
}
