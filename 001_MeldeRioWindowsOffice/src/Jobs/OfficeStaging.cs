using System.IO;
using System.Text.Json;

namespace MeldeRio.Windows.Office.Jobs;

/// <summary>
/// Records a temp save file written beside the user's document in a work folder of its own, so
/// that after a crash <see cref="OfficeTemp.CleanupBefore"/> finds the folder and removes the file.
/// Disposing removes the record once the save is over.
/// </summary>
public sealed class OfficeStaging : IDisposable
{
    private const string RecordName = "staged.json";
    private readonly string _folder;
    private int _disposed;

    private OfficeStaging(string folder) => _folder = folder;

    public static OfficeStaging Track(string tempPath, FileStream file)
    {
        var path = Path.GetFullPath(tempPath);
        if (!string.Equals(path, Path.GetFullPath(file.Name), StringComparison.OrdinalIgnoreCase))
            throw new ArgumentException("The stream must be the staged file.", nameof(file));
        var folder = OfficeTemp.Create();
        try
        {
            File.WriteAllText(Path.Combine(folder, RecordName), JsonSerializer.Serialize(new[] { path }));
            return new OfficeStaging(folder);
        }
        catch { OfficeTemp.Delete(folder); throw; }
    }

    /// <summary>
    /// For an abandoned work folder: deletes the staged files it records that were last written
    /// before the cutoff, and returns true when the folder may go. A staged file written since
    /// then keeps its folder.
    /// </summary>
    public static bool Cleanup(string folder, long cutoffTicks)
    {
        var record = Path.Combine(folder, RecordName);
        if (!File.Exists(record)) return true;
        string[] paths;
        try { paths = JsonSerializer.Deserialize<string[]>(File.ReadAllText(record)) ?? []; }
        catch (JsonException) { return true; }
        var done = true;
        foreach (var path in paths)
        {
            // Only the hidden ".<guid>.pdf" names a save writes are ever deleted.
            var name = Path.GetFileNameWithoutExtension(path);
            if (!File.Exists(path) || !name.StartsWith('.') || !Guid.TryParseExact(name[1..], "N", out _)) continue;
            if (File.GetLastWriteTimeUtc(path).Ticks >= cutoffTicks) { done = false; continue; }
            File.Delete(path);
        }
        return done;
    }

    public void Dispose()
    {
        if (Interlocked.Exchange(ref _disposed, 1) == 0) OfficeTemp.Delete(_folder);
    }
}
