using MeldeRio.Windows.Core.Protocol;

namespace MeldeRio.Windows.Core.Handoff;

/// <summary>
/// Record of already-applied messageIds, each with the time it was applied, plus the
/// newest sender-clock createdAtMs applied so far. Entries past the retention window
/// are pruned, and the store keeps at most the newest 512 entries.
/// </summary>
public sealed class DedupeState
{
    private readonly Dictionary<string, DateTimeOffset> _applied = new(StringComparer.Ordinal);

    /// <summary>The newest sender-clock createdAtMs this pairing has applied so far.</summary>
    public long LastAppliedCreatedAtMs { get; private set; }

    public int Count => _applied.Count;

    public bool Contains(string messageId) => _applied.ContainsKey(messageId);

    /// <summary>Records an applied messageId plus its sender createdAtMs, then prunes entries past <see cref="ProtocolConstants.DedupeRetention"/>.</summary>
    public void RecordApplied(string messageId, long createdAtMs, DateTimeOffset now)
    {
        // Re-applying a known id refreshes its timestamp, which restarts its retention window.
        _applied[messageId] = now;
        // Max keeps the high-water mark monotonic, so an out-of-order older message never moves it
        // backwards.
        LastAppliedCreatedAtMs = Math.Max(LastAppliedCreatedAtMs, createdAtMs);
        Prune(now);
    }

    public void Prune(DateTimeOffset now)
    {
        var cutoff = now - ProtocolConstants.DedupeRetention;
        // The keys are copied with ToList before removal because a Dictionary cannot be modified
        // while it is being enumerated.
        foreach (var stale in _applied.Where(entry => entry.Value < cutoff).Select(static entry => entry.Key).ToList())
        {
            _applied.Remove(stale);
        }

        if (_applied.Count <= ProtocolConstants.DedupeCapacity)
        {
            return;
        }

        // Keep the newest 512 - drop the oldest overflow.
        foreach (var oldest in _applied.OrderBy(static entry => entry.Value).Take(_applied.Count - ProtocolConstants.DedupeCapacity).Select(static entry => entry.Key).ToList())
        {
            _applied.Remove(oldest);
        }
    }

    public void Reset()
    {
        _applied.Clear();
        // Zero is the starting value, so any positive createdAtMs will become the new mark.
        LastAppliedCreatedAtMs = 0;
    }

    public DedupeSnapshot ToSnapshot() => new(
        LastAppliedCreatedAtMs,
        _applied.Select(static entry => new DedupeEntry(entry.Key, entry.Value)).ToList());

    public static DedupeState FromSnapshot(DedupeSnapshot? snapshot, DateTimeOffset now)
    {
        var state = new DedupeState();
        if (snapshot is null)
        {
            return state;
        }

        state.LastAppliedCreatedAtMs = snapshot.LastAppliedCreatedAtMs;
        // Entries with invalid ids are dropped on restore, and the high-water mark is taken as
        // stored.
        foreach (var entry in snapshot.Entries ?? [])
        {
            if (Identifiers.IsValid(entry.MessageId))
            {
                state._applied[entry.MessageId] = entry.AppliedAt;
            }
        }

        // Pruning on load discards entries that expired while the state sat persisted.
        state.Prune(now);
        return state;
    }
}

/// <summary>Persisted shape of one applied-messageId entry.</summary>
public sealed record DedupeEntry(string MessageId, DateTimeOffset AppliedAt);

/// <summary>Persisted shape of <see cref="DedupeState"/>; missing entries restore as an empty set.</summary>
public sealed record DedupeSnapshot(
    long LastAppliedCreatedAtMs,
    IReadOnlyList<DedupeEntry>? Entries);
