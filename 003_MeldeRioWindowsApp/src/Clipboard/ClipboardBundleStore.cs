/*
 * Keeps user-saved clipboard bundles on disk, one JSON file per bundle, protected through
 * DpapiProtector and named by a 32-hex-digit id. Save flattens a ClipboardEntry into the private
 * StoredBundle shape, serialises and protects it, then writes a temp file and moves it over the
 * target. LoadAll reverses those steps for every matching file and rebuilds entries through
 * ToEntry. One lock object serialises all directory work across LoadAll, Save and Delete, and ids
 * are checked on write, on delete and again on read.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.App.Clipboard;

/// <summary>Local durable store for clipboard bundles.</summary>
/// <remarks>Bundles live in a machine-local companion data directory, one encrypted file per bundle.</remarks>
internal sealed class ClipboardBundleStore
{
    public const string DirectoryName = "bundles";
    private const string Extension = ".bundle";
    /// <summary>
    /// The same purpose value is passed to Protect in Save and to Unprotect in LoadAll.
    /// </summary>
    private const string Purpose = "clipboard-bundle";
    /// <summary>
    /// Written into each saved file's "v" field; neither LoadAll nor ToEntry reads it back.
    /// </summary>
    private const int Version = 1;

    private readonly ICompanionLog _log;
    private readonly object _gate = new();

    public ClipboardBundleStore(string directory, ICompanionLog log)
    {
        _log = log;
        Directory = directory;
    }

    /// <summary>Directory that holds one encrypted file per saved bundle.</summary>
    public string Directory { get; }

    /// <summary>Reads every readable saved bundle. Corrupt or unreadable files are skipped,
    /// logged and never cause the remaining bundles to be lost.</summary>
    public IReadOnlyList<ClipboardEntry> LoadAll()
    {
        lock (_gate)
        {
            if (!System.IO.Directory.Exists(Directory))
            {
                // A missing directory just means nothing has been saved yet; Save creates it on
                // the first write.
                return Array.Empty<ClipboardEntry>();
            }

            var entries = new List<ClipboardEntry>();
            // The pattern matches only names ending in ".bundle", so a leftover "id.bundle.tmp"
            // from an interrupted Save is not picked up.
            foreach (var file in System.IO.Directory.EnumerateFiles(Directory, "*" + Extension))
            {
                try
                {
                    var plain = DpapiProtector.Unprotect(File.ReadAllBytes(file), Purpose);
                    var stored = JsonSerializer.Deserialize<StoredBundle>(plain);
                    if (stored is null)
                    {
                        // A file whose JSON is the literal null deserialises to null and is
                        // skipped without a log entry.
                        continue;
                    }

                    // The id comes from the file name, not the file content; a name that is not 32
                    // hex digits makes ToEntry return null.
                    var entry = ToEntry(stored, Path.GetFileNameWithoutExtension(file));
                    if (entry is not null)
                    {
                        entries.Add(entry);
                    }
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                    or System.Security.Cryptography.CryptographicException or JsonException)
                {
                    // Only these four exception types are caught per file; any other exception
                    // leaves LoadAll.
                    _log.Warn("bundle-load.skipped", ex);
                }
            }

            return entries;
        }
    }

    /// <summary>Persists <paramref name="entry"/> under its <see cref="ClipboardEntry.BundleId"/>.</summary>
    public void Save(ClipboardEntry entry)
    {
        // Entries with no BundleId, or with an id that is not 32 hex digits, return without being
        // written. The check also keeps path separators out of PathFor.
        if (entry.BundleId is not { } id || !IsValidId(id))
        {
            return;
        }

        // A null Text becomes an empty string and null lists become empty lists. The link is
        // stored as its absolute URI string, with its expiry in a separate field.
        var stored = new StoredBundle
        {
            Version = Version,
            SavedAt = entry.CopiedAt,
            SourceApp = entry.SourceApp,
            Pinned = entry.Pinned,
            FolderId = entry.FolderId,
            Text = entry.Text ?? string.Empty,
            Files = entry.Files?.ToList() ?? [],
            Images = entry.Images?.Select(image => new StoredImage
            {
                Png = image.Png,
                Width = image.PixelWidth,
                Height = image.PixelHeight
            }).ToList() ?? [],
            Link = entry.Link?.Url.AbsoluteUri,
            LinkExpiresAt = entry.Link?.ExpiresAt
        };

        // Serialise/encrypt outside the lock so a slow payload never blocks enumeration.
        var protectedBytes = DpapiProtector.Protect(JsonSerializer.SerializeToUtf8Bytes(stored), Purpose);

        lock (_gate)
        {
            System.IO.Directory.CreateDirectory(Directory);
            var target = PathFor(id);
            var temp = target + ".tmp";
            // A failure while writing leaves only the .tmp file, which LoadAll ignores, and the
            // previous .bundle stays in place until the move replaces it.
            File.WriteAllBytes(temp, protectedBytes);
            File.Move(temp, target, overwrite: true);
        }
    }

    /// <summary>Removes a saved bundle. Unknown ids are a no-op.</summary>
    public void Delete(string bundleId)
    {
        if (!IsValidId(bundleId))
        {
            return;
        }

        lock (_gate)
        {
            var path = PathFor(bundleId);
            if (File.Exists(path))
            {
                // The existence check makes unknown ids a no-op.
                File.Delete(path);
            }
        }
    }

    private string PathFor(string id) => Path.Combine(Directory, id + Extension);

    /// <summary>
    /// Uri.IsHexDigit accepts both cases, so "0123456789abcdef0123456789ABCDEF" passes, while a
    /// hyphenated 36-character GUID fails the length test.
    /// </summary>
    private static bool IsValidId(string id) => id.Length == 32 && id.All(Uri.IsHexDigit);

    private static ClipboardEntry? ToEntry(StoredBundle stored, string id)
    {
        if (!IsValidId(id))
        {
            return null;
        }

        // Images with missing or empty PNG bytes are dropped, and OfType removes any Decode result
        // that is not a ClipImage.
        var images = (stored.Images ?? [])
            .Where(image => image.Png is { Length: > 0 })
            .Select(image => ClipImageCodec.Decode(image.Png!))
            .OfType<ClipImage>()
            .ToList();

        var content = new BundleContent(
            stored.Text ?? string.Empty,
            images,
            (stored.Files ?? []).Where(f => !string.IsNullOrWhiteSpace(f)).ToList());

        // When BundleContent reports IsEmpty, the file produces no entry at all.
        if (content.IsEmpty)
        {
            return null;
        }

        // Id is 0 because no session id is stored. Hash is the bundle prefix plus the file id, and
        // the thumbnail and dimensions come from the first decoded image, with 0 used when there
        // is none. A link is restored only when the URL parses as absolute and an expiry is
        // present.
        return new ClipboardEntry
        {
            Id = 0,
            Kind = ClipboardKind.Bundle,
            Hash = ClipboardDeduplicator.BundleKeyPrefix + id,
            CopiedAt = stored.SavedAt,
            SourceApp = stored.SourceApp,
            Text = content.Text,
            Files = content.Files,
            Images = images,
            Thumbnail = images.FirstOrDefault()?.Thumbnail,
            PixelWidth = images.FirstOrDefault()?.PixelWidth ?? 0,
            PixelHeight = images.FirstOrDefault()?.PixelHeight ?? 0,
            Pinned = stored.Pinned,
            FolderId = stored.FolderId,
            BundleId = id,
            Link = Uri.TryCreate(stored.Link, UriKind.Absolute, out var linkUrl)
                && stored.LinkExpiresAt is { } expiresAt
                    ? new CloudLink(linkUrl, expiresAt)
                    : null
        };
    }

    /// <summary>On-disk shape.</summary>
    private sealed class StoredBundle
    {
        /// <summary>
        /// These JSON names define the format of files already on disk; a renamed property reads
        /// back as its default from existing files.
        /// </summary>
        [JsonPropertyName("v")] public int Version { get; set; }
        [JsonPropertyName("savedAt")] public DateTimeOffset SavedAt { get; set; }
        [JsonPropertyName("sourceApp")] public string? SourceApp { get; set; }
        [JsonPropertyName("pinned")] public bool Pinned { get; set; }
        [JsonPropertyName("folderId")] public string? FolderId { get; set; }
        [JsonPropertyName("text")] public string? Text { get; set; }
        [JsonPropertyName("files")] public List<string>? Files { get; set; }
        [JsonPropertyName("images")] public List<StoredImage>? Images { get; set; }
        [JsonPropertyName("link")] public string? Link { get; set; }
        [JsonPropertyName("linkExpiresAt")] public DateTimeOffset? LinkExpiresAt { get; set; }
    }

    private sealed class StoredImage
    {
        /// <summary>
        /// System.Text.Json writes the byte array as a base64 string. The stored w and h are not
        /// used on load, where dimensions come from the decoded image instead.
        /// </summary>
        [JsonPropertyName("png")] public byte[]? Png { get; set; }
        [JsonPropertyName("w")] public int Width { get; set; }
        [JsonPropertyName("h")] public int Height { get; set; }
    }
}
