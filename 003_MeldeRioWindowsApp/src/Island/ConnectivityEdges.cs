// Edge state for connectivity notifications.
//
// A connectivity notification can be re-sent even when nothing about connectivity has changed.
// Observing what each notification claims and speaking only when a claim *changes* collapses
// repeats to nothing while keeping a real transition.
//
// One entry per handle.

namespace MeldeRio.Windows.App.Island;

internal sealed class ConnectivityEdges
{
    private readonly Dictionary<string, bool> _state = new(StringComparer.Ordinal);

    /// <summary>
    /// Records what a notification claims for one handle, and returns the new state when that
    /// is a transition worth playing: the handle is already known and it now says something
    /// different from what it said last. A handle seen for the first time returns null.
    /// </summary>
    public bool? Observe(string key, bool connected)
    {
        // A first sighting only records state and returns null. Only a later differing claim
        // counts.
        var known = _state.TryGetValue(key, out var previous);
        // The claim is stored even when unchanged, so the latest value always wins.
        _state[key] = connected;
        return known && previous != connected ? connected : null;
    }

    /// <summary>
    /// Drops a handle, so its next notification reads as a first read.
    /// </summary>
    public void Forget(string key) => _state.Remove(key);

    /// <summary>
    /// Marks every handle disconnected and returns whether any of them had been connected.
    /// </summary>
    public bool DisconnectAll()
    {
        var connected = false;
        // The keys are copied first because writing to the dictionary while enumerating Keys would
        // throw.
        foreach (var key in _state.Keys.ToList())
        {
            // Only handles already seen are affected. After this, a handle's next connected claim
            // reads as a transition.
            connected |= _state[key];
            _state[key] = false;
        }
        return connected;
    }
}
