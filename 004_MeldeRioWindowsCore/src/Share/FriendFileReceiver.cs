using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Lan;
using MeldeRio.Windows.Core.Storage;

namespace MeldeRio.Windows.Core.Share;

/// <summary>File/text sent by a trusted friend: turned into a <b>pullable</b> offer.</summary>
public static class FriendFileReceiver
{
    /// <summary>
    /// Build the offer and start receiving the file in the background. Nothing is downloaded
    /// until the offer's wait completes successfully.
    /// </summary>
    public static LanFileOffer Offer(ShareClient share, FriendFileOffer file, string senderName,
        string? senderAvatar, Func<string, string> reserve, ICompanionLog log)
    {
        var offer = new LanFileOffer(senderName, [new LanFile(file.Name, file.Size)]) { FromFriend = true, ExpiresAt = file.ExpiresAt, SenderAvatar = senderAvatar, SenderId = file.From };
        // Fire-and-forget: Receive reports its own failures to the log and always completes the
        // offer.
        _ = Receive(share, file, offer, reserve, log);
        return offer;
    }

    /// <summary>
    /// Text is read right away, so there is nothing to download later: the offer is built
    /// with the text and settled at once.
    /// </summary>
    public static async Task<LanFileOffer?> OfferTextAsync(ShareClient share, FriendFileOffer file,
        string senderName, string? senderAvatar, ICompanionLog log)
    {
        try
        {
            var found = await share.FindFileAsync(file.Code).ConfigureAwait(false);
            if (found is not { IsText: true }) { return null; }

            var text = await share.ReadTextAsync(found.Url).ConfigureAwait(false);
            var offer = new LanFileOffer(senderName, [])
            {
                FromFriend = true, ExpiresAt = file.ExpiresAt,
                SenderAvatar = senderAvatar, SenderId = file.From, Text = text,
            };
            // Settling at once marks the text offer as already resolved, since no download
            // follows.
            _ = offer.SettleAsync();
            return offer;
        }
        catch (ShareException ex)
        {
            log.Warn("Could not read shared text", ex);
            return null;
        }
    }

    private static async Task Receive(ShareClient share, FriendFileOffer file, LanFileOffer offer,
        Func<string, string> reserve, ICompanionLog log)
    {
        IReadOnlyList<string>? saved = null;
        try
        {
            // An expiry already in the past gives a zero wait instead of a negative timeout.
            var wait = file.ExpiresAt - DateTimeOffset.UtcNow;
            if (!await offer.WaitAsync(wait > TimeSpan.Zero ? wait : TimeSpan.Zero).ConfigureAwait(false)) { return; }

            var found = await share.FindFileAsync(file.Code).ConfigureAwait(false);
            // A name mismatch means the code now points at a different file, so it is treated as
            // gone.
            if (found is null || found.Name != file.Name)
            {
                throw new ShareException("File no longer available", null, null);
            }

            saved = [await SaveAsync(share, found, offer.Reserve ?? reserve, offer.Report).ConfigureAwait(false)];
            log.Info("File received");
        }
        catch (Exception ex) when (ex is ShareException or IOException or UnauthorizedAccessException)
        {
            log.Warn("Friend file receive failed", ex);
        }
        finally
        {
            // Completes the offer on every path; nothing is saved unless the file was moved into
            // place.
            offer.Complete(saved ?? []);
        }
    }

    /// <summary>
    /// Downloads a served file under a name from <paramref name="reserve"/> and marks it as from
    /// the web; returns where it was saved.
    /// </summary>
    internal static async Task<string> SaveAsync(ShareClient share, SharedFile found, Func<string, string> reserve,
        Action<long> received)
    {
        var target = reserve(found.Name);
        // Downloading into a ".part" file keeps a half-written file from showing up under the
        // final name.
        var partial = target + ".part";
        try
        {
            // CreateNew throws if a leftover ".part" exists, rather than overwriting it.
            await using (var output = new FileStream(partial, FileMode.CreateNew, FileAccess.Write,
                               FileShare.None, 81920, useAsync: true))
            {
                await share.DownloadAsync(found.Url, output, CancellationToken.None, received)
                    .ConfigureAwait(false);
            }

            // If the target appeared in the meantime, reserve a fresh name.
            if (File.Exists(target)) { target = reserve(found.Name); }
            File.Move(partial, target);
            MarkOfTheWeb.Apply(target, found.Url);
            return target;
        }
        catch
        {
            // Deleting the partial file is best effort; the original exception is rethrown
            // either way.
            try { File.Delete(partial); }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException) { }
            throw;
        }
    }
}
