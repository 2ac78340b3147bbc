using MeldeRio.Windows.App.Friends;
using MeldeRio.Windows.App.Notes;

namespace MeldeRio.Windows.App.Island;

/// <summary>
/// The connectivity bubble beside the pet, one change at a time.
/// </summary>
internal sealed partial class IslandWindow : INoteHost
{
    public bool NotifyUpdate()
    {
        // Returns false when nothing can show, so the caller knows the update was not surfaced.
        if (!IsVisible || _mode == IslandMode.Hidden) return false;
        var bubble = EnsureBubble();
        // Play() ignores a new update, so one heard during a delivery or a Snap is
        // saved and played once the current bubble clears.
        if (bubble.IsPlaying) _updateDropQueued = true;
        else
        {
            bubble.PlayUpdate();
            Render();
        }
        return true;
    }

    public void NotifyConnectivity(ConnectivityChange change)
    {
        if (!IsVisible || _mode == IslandMode.Hidden) return;
        var bubble = EnsureBubble();
        if (bubble.IsPlaying)
        {
            // Only the newest change of each kind waits; an older one of the same kind is replaced
            // and the new one moves to the back.
            _bubbleQueue.RemoveAll(queued => queued.Kind == change.Kind);
            _bubbleQueue.Add(change);
            return;
        }
        bubble.Play(change);
        Render();
    }

    private ConnectivityBubbleWindow EnsureBubble()
    {
        // Created once and reused, so the handlers are attached only one time.
        if (_bubble is null)
        {
            _bubble = new ConnectivityBubbleWindow(PetAnchorNow);
            _bubble.Touched += Gulp;
            _bubble.Snapped += Recoil;
            // Each finished bubble pulls the next one, which keeps bubbles strictly one at a time.
            _bubble.Finished += PlayNextConnectivity;
        }
        return _bubble;
    }

    /// <summary>A held update goes first, then the oldest queued change.</summary>
    private void PlayNextConnectivity()
    {
        if (_updateDropQueued)
        {
            _updateDropQueued = false;
            // NotifyUpdate is called again with the bubble now idle, so it plays instead of being
            // held again.
            NotifyUpdate();
            return;
        }
        if (_bubbleQueue.Count == 0) return;
        var next = _bubbleQueue[0];
        _bubbleQueue.RemoveAt(0);
        // A change may arrive after the bubble has stopped playing, so it goes back through
        // NotifyConnectivity and can be queued again.
        NotifyConnectivity(next);
    }

    private void StopConnectivityBubble()
    {
        // Both the queue and the held update are cleared before Cancel, so a Finished raised by
        // Cancel finds nothing left to play.
        _bubbleQueue.Clear();
        _updateDropQueued = false;
        _bubble?.Cancel();
    }
}
