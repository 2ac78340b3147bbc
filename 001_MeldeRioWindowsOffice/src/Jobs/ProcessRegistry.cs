using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace MeldeRio.Windows.Office.Jobs;

/// <summary>
/// The engine processes this run started, kept in a small file so the next run can end those a
/// crash left behind. Each entry is a pid with its start time, so a reused pid is never taken for
/// one of ours.
/// </summary>
public sealed class ProcessRegistry
{
    internal sealed record Entry(int Pid, long Started, string? Profile);

    private readonly string _file;
    private readonly object _gate = new();
    private readonly List<Entry> _entries = [];

    internal ProcessRegistry(string file) => _file = file;

    internal void Track(Process process, string? profile)
    {
        var entry = new Entry(process.Id, process.StartTime.ToUniversalTime().Ticks, profile);
        lock (_gate)
        {
            _entries.RemoveAll(e => e.Pid == entry.Pid);
            _entries.Add(entry);
            Write();
        }
    }

    public void Forget(Process process)
    {
        lock (_gate)
        {
            if (_entries.RemoveAll(e => e.Pid == process.Id) > 0) Write();
        }
    }

    internal static IReadOnlyList<Entry> Read(string file)
    {
        try { return JsonSerializer.Deserialize<List<Entry>>(File.ReadAllText(file)) ?? []; }
        catch (Exception error) when (error is IOException or UnauthorizedAccessException or JsonException) { return []; }
    }

    private void Write() => File.WriteAllText(_file, JsonSerializer.Serialize(_entries));
}
