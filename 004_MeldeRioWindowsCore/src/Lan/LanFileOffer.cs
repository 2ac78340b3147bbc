namespace MeldeRio.Windows.Core.Lan;


/// <summary>An incoming file offer awaiting the user's decision.</summary>
public sealed class LanFileOffer
{
    /// <summary>
    /// Continuations run off the thread that settles the task, so code that calls Accept or Decline
    /// (such as the window) does not run the receiver's continuation inline.
    /// </summary>
    private readonly TaskCompletionSource<bool> _decision = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private readonly TaskCompletionSource<IReadOnlyList<string>> _saved = new(TaskCreationOptions.RunContinuationsAsynchronously);
    private IProgress<double>? _progress;

    internal LanFileOffer(string senderName, IReadOnlyList<LanFile> files, bool viaQr = false)
    {
        SenderName = senderName;
        Files = files;
        // An empty file list gives 0, as with text-only offers.
        TotalBytes = files.Sum(f => f.Size);
        ViaQr = viaQr;
    }

    /// <summary>The offer arrived through the sender's QR.</summary>
    public bool ViaQr { get; }

    /// <summary>The sender is a paired contact.</summary>
    public bool FromFriend { get; init; }

    /// <summary>When the offer's QR stops being accepted.</summary>
    public DateTimeOffset? ExpiresAt { get; internal set; }

    /// <summary>The sender's avatar.</summary>
    public string? SenderAvatar { get; init; }

    /// <summary>Settle the offer once its QR has expired, unless it was answered before.</summary>
    internal async Task SettleAsync()
    {
        // A missing or past expiry becomes a zero wait. WaitAsync then times out at once unless an
        // answer already exists.
        var wait = ExpiresAt is { } at ? at - DateTimeOffset.UtcNow : TimeSpan.Zero;
        await WaitAsync(wait > TimeSpan.Zero ? wait : TimeSpan.Zero, CancellationToken.None).ConfigureAwait(false);
        // An empty list only takes effect if no saved paths were set first. TrySetResult ignores
        // later calls.
        Complete([]);
    }

    /// <summary>A shared string to show and copy rather than save to disk.</summary>
    public string? Text { get; init; }

    /// <summary>The code that goes with the offer, so the window can show it again.</summary>
    public string? Code { get; init; }

    /// <summary>An empty offer carrying a string rather than files; it settles
    /// on its own once <paramref name="expiresAt"/> has passed.</summary>
    public static LanFileOffer ForCode(string senderName, string text, string? code, DateTimeOffset expiresAt)
    {
        var offer = new LanFileOffer(senderName, [], false) { Text = text, Code = code, ExpiresAt = expiresAt };
        // The returned task is not awaited. The offer settles itself in the background.
        _ = offer.SettleAsync();
        return offer;
    }

    /// <summary>The sender's id, when known.</summary>
    public string? SenderId { get; init; }

    /// <summary>Raised once the offer is settled without an answer — its QR expired.</summary>
    public event System.Action? Expired;

    /// <summary>Display name of the sending device.</summary>
    public string SenderName { get; }
    /// <summary>Files offered.</summary>
    public IReadOnlyList<LanFile> Files { get; }
    /// <summary>Sum of file sizes in bytes.</summary>
    public long TotalBytes { get; }

    /// <summary>Accept; report progress as a 0..1 fraction of <see cref="TotalBytes"/>. Returns the saved paths.</summary>
    public Task<IReadOnlyList<string>> AcceptAsync(IProgress<double>? progress = null, Func<string, string>? reserve = null)
    {
        // Progress and Reserve are stored before the decision is set, so a receiver resuming from
        // WaitAsync already sees them.
        _progress = progress;
        Reserve = reserve;
        _decision.TrySetResult(true);
        return _saved.Task;
    }

    /// <summary>Optional per-name path reservation for the save, set with <see cref="AcceptAsync"/>.</summary>
    internal Func<string, string>? Reserve { get; set; }

    /// <summary>Decline the offer.</summary>
    public void Decline() => _decision.TrySetResult(false);

    /// <summary>Await the user's answer; <c>false</c> when none comes within <paramref name="timeout"/>.</summary>
    internal async Task<bool> WaitAsync(TimeSpan timeout, CancellationToken token = default)
    {
        try
        {
            return await _decision.Task.WaitAsync(timeout, token).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            // Let the card know it is no longer live; the second await then
            // settles on whichever answer got there first.
            if (_decision.TrySetResult(false))
                Expired?.Invoke();
            return await _decision.Task.ConfigureAwait(false);
        }
    }

    /// <summary>
    /// An offer with no bytes reports 1 (complete). Otherwise 512 of 2048 bytes reports 0.25.
    /// </summary>
    internal void Report(long done) => _progress?.Report(TotalBytes == 0 ? 1 : (double)done / TotalBytes);

    internal void Complete(IReadOnlyList<string> saved)
    {
        // If an answer already exists, this call changes nothing.
        _decision.TrySetResult(false); // release a sender still waiting, as if declined
        _saved.TrySetResult(saved);
    }
}
