/*
 * Declares persistence for deduplication snapshots through load, save and delete, and the four
 * outcomes a handoff can end with.
 */
using System.Text.Json;
using MeldeRio.Windows.Core.Protocol;

namespace MeldeRio.Windows.Core.Handoff;

public interface IDedupeStateStore
{
    /// <summary>
    /// The return type is nullable, so callers must handle an absent snapshot.
    /// </summary>
    DedupeSnapshot? Load();
    void Save(DedupeSnapshot snapshot);
    void Delete();
}

public enum HandoffOutcome
{
    Applied,
    Duplicate,
    Discarded,
    Failed,
}
