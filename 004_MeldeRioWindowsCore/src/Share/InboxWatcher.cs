using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Lan;

namespace MeldeRio.Windows.Core.Share;

/// <summary>
/// Watches one code-share inbox: every batch a phone uploads into it turns into a
/// <see cref="LanFileOffer"/>. Nothing is downloaded until the offer is accepted; the batch is
/// then dropped as taken, or as declined when the user says no or the batch lapses.
/// </summary>
public sealed class InboxWatcher : IAsyncDisposable
{
    /// <summary>How often the inbox is asked what it holds.</summary>
    private static readonly TimeSpan PollEvery = TimeSpan.FromSeconds(3);

    private readonly ShareClient _share;
    private readonly Func<string, string> _reserve;
    private readonly string _unknownSender;
    private readonly ICompanionLog _log;
    private readonly bool _fromPhone;
    private readonly CancellationTokenSource _stop = new();
    // Batch ids already offered, so a batch still listed on the next poll is not offered twice.
    private readonly HashSet<string> _seen = new(StringComparer.Ordinal);
    private Task? _loop;
    private int _disposed;

    public InboxWatcher(ShareClient share, Inbox inbox, Func<string, string> reserve, string unknownSender,
        ICompanionLog log, bool fromPhone = false)
    {
        _share = share;
        Inbox = inbox;
        _reserve = reserve;
        _unknownSender = unknownSender;
        _log = log;
        _fromPhone = fromPhone;
    }

    public Inbox Inbox { get; }

    /// <summary>A batch arrived. Raised off the UI thread.</summary>
    public event Action<LanFileOffer>? OfferReceived;

    /// <summary>Someone is uploading into the inbox right now; the argument is who.</summary>
    public event Action<string>? Uploading;

    public void Start() => _loop ??= Task.Run(() => WatchAsync(_stop.Token));

    private async Task WatchAsync(CancellationToken token)
    {
        var wasPending = false;
        var offered = false;
        while (!token.IsCancellationRequested)
        {
            try
            {
                var state = await _share.GetInboxAsync(Inbox.Id, token).ConfigureAwait(false);
                // Unknown or lapsed on the server: there is nothing left to watch.
                if (state is null) { _log.Info("inbox closed"); return; }

                // Raised once per upload, when it starts, not on every poll it stays pending.
                var pending = state.Pending > 0;
                if (pending && !wasPending)
                {
                    Uploading?.Invoke(state.PendingFrom.Length > 0 ? state.PendingFrom : _unknownSender);
                }
                wasPending = pending;

                foreach (var batch in state.Batches)
                {
                    if (!_seen.Add(batch.Id)) { continue; }
                    LanFileOffer? offer;
                    try { offer = await OfferAsync(batch, token).ConfigureAwait(false); }
                    catch (ShareException)
                    {
                        // Its text could not be read: the batch is offered again on the next poll.
                        _seen.Remove(batch.Id);
                        throw;
                    }
                    if (offer is null) { continue; }
                    offered = true;
                    OfferReceived?.Invoke(offer);
                }

                // An own-phone inbox carries one send: once it has been offered the watcher ends. Any
                // inbox ends once the server's expiry has passed with nothing still coming in.
                if (!pending && ((_fromPhone && offered) || DateTimeOffset.UtcNow >= state.ExpiresAt))
                {
                    _log.Info("inbox closed");
                    return;
                }
            }
            catch (OperationCanceledException) when (token.IsCancellationRequested)
            {
                return;
            }
            catch (ShareException ex)
            {
                // A failed poll is tried again on the next tick.
                _log.Warn("inbox poll failed", ex);
            }

            try { await Task.Delay(PollEvery, token).ConfigureAwait(false); }
            catch (OperationCanceledException) { return; }
        }
    }

    /// <summary>Builds the offer for one batch and starts waiting for the answer in the background.
    /// Text items are read at once and travel in the offer's text; files wait for the accept.</summary>
    private async Task<LanFileOffer?> OfferAsync(InboxBatch batch, CancellationToken token)
    {
        var files = batch.Files.Where(f => !f.IsText).ToList();
        var texts = new List<string>();
        foreach (var item in batch.Files.Where(f => f.IsText))
        {
            texts.Add(await _share.ReadTextAsync(item.Url, token).ConfigureAwait(false));
        }
        if (files.Count == 0 && texts.Count == 0) { return null; }

        var offer = new LanFileOffer(batch.From.Length > 0 ? batch.From : _unknownSender,
            files.Select(f => new LanFile(f.Name, f.Size)).ToList(), viaQr: !_fromPhone)
        {
            ExpiresAt = batch.ExpiresAt,
            Text = texts.Count > 0 ? string.Join(Environment.NewLine, texts) : null,
        };
        // Fire-and-forget: ReceiveAsync reports its own failures to the log and always completes
        // the offer.
        _ = ReceiveAsync(batch, files, offer);
        return offer;
    }

    private async Task ReceiveAsync(InboxBatch batch, IReadOnlyList<SharedFile> files, LanFileOffer offer)
    {
        var saved = new List<string>();
        bool? declined = null;
        try
        {
            // An expiry already in the past gives a zero wait instead of a negative timeout.
            var wait = batch.ExpiresAt - DateTimeOffset.UtcNow;
            if (!await offer.WaitAsync(wait > TimeSpan.Zero ? wait : TimeSpan.Zero, CancellationToken.None).ConfigureAwait(false))
            {
                declined = true;
            }
            else
            {
                long before = 0;
                foreach (var file in files)
                {
                    saved.Add(await FriendFileReceiver.SaveAsync(_share, file, offer.Reserve ?? _reserve,
                        done => offer.Report(before + done)).ConfigureAwait(false));
                    before += file.Size;
                }
                declined = false;
                _log.Info("inbox batch received");
            }
        }
        catch (Exception ex) when (ex is ShareException or IOException or UnauthorizedAccessException)
        {
            // The batch stays on the server: nothing says it was taken, and the user did not refuse it.
            _log.Warn("inbox batch receive failed", ex);
        }
        finally
        {
            // Only a batch taken whole hands back its paths.
            offer.Complete(declined == false ? saved : []);
        }

        if (declined is not { } refused) { return; }
        try
        {
            await _share.DropInboxBatchAsync(Inbox.Id, batch.Id, refused, CancellationToken.None).ConfigureAwait(false);
        }
        catch (ShareException ex)
        {
            _log.Warn("inbox batch drop failed", ex);
        }
    }

    public async ValueTask DisposeAsync()
    {
        // Safe to call twice: only the first call stops the loop.
        if (Interlocked.Exchange(ref _disposed, 1) != 0) { return; }
        _stop.Cancel();
        if (_loop is { } loop)
        {
            try { await loop.ConfigureAwait(false); }
            catch (OperationCanceledException) { }
        }
        _stop.Dispose();
    }
}
