/*
 * Loads, saves and deletes a DedupeSnapshot as JSON in one file through LocalFiles. A missing or
 * corrupt file loads as null, and each save serializes the whole snapshot.
 */
using System.Text.Json;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Handoff;

namespace MeldeRio.Windows.Core.Storage;

/// <summary>
/// File-backed dedupe persistence, stored as JSON.
/// </summary>
public sealed class FileDedupeStateStore : IDedupeStateStore
{
    private readonly LocalFiles files;
    private readonly ICompanionLog log;
    private readonly string fileName;

    public FileDedupeStateStore(LocalFiles files, ICompanionLog log, string fileName = "dedupe.json")
    {
        this.files = files;
        this.log = log;
        this.fileName = fileName;
    }

    public DedupeSnapshot? Load()
    {
        var bytes = files.ReadAllBytesOrNull(fileName);
        if (bytes is null) { return null; }
        try
        {
            // This can also return null when the file holds the JSON literal null.
            return JsonSerializer.Deserialize<DedupeSnapshot>(bytes);
        }
        catch (JsonException ex)
        {
            // Corrupt state: start fresh.
            log.Warn("Dedupe state unreadable; starting fresh", ex);
            return null;
        }
    }

    public void Save(DedupeSnapshot snapshot)
        => files.WriteAllBytesAtomic(fileName, JsonSerializer.SerializeToUtf8Bytes(snapshot));

    public void Delete() => files.Delete(fileName);
}
