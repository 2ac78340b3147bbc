/*
 * Prepares and uploads up to MaxPerDrop dropped files, with at most InFlight files held at once
 * between preparation and upload finishing. Preparation runs on the thread pool but is awaited
 * inside the loop, so files are prepared one after another while uploads overlap. Each path gets
 * one UploadResult at its own index. The results are returned after all uploads finish.
 */
using MeldeRio.Windows.Core.Share;

namespace MeldeRio.Windows.App.Share;

internal sealed record UploadResult(string Name, Uri? Url, UploadFailure Failure, bool Video = false);

internal static class ImageUploads
{
    /// <summary>
    /// Paths beyond this count are reported as TooMany without being read.
    /// </summary>
    public const int MaxPerDrop = 20;
    /// <summary>
    /// Number of semaphore slots. A slot is held from preparing a file until its upload ends.
    /// </summary>
    private const int InFlight = 3;

    /// <param name="progress">Called with the running count of finished uploads, success or failure.</param>
    public static async Task<IReadOnlyList<UploadResult>> RunAsync(
        IReadOnlyList<string> paths, Func<byte[], string, Task<Uri>> upload, Action<int> progress)
    {
        var results = new UploadResult[paths.Count];
        // These entries are filled in right away and are not counted by progress.
        for (var i = MaxPerDrop; i < paths.Count; i++)
            results[i] = new UploadResult(Path.GetFileName(paths[i]), null, UploadFailure.TooMany);

        using var slots = new SemaphoreSlim(InFlight);
        var uploads = new List<Task>();
        var done = 0;
        for (var i = 0; i < Math.Min(paths.Count, MaxPerDrop); i++)
        {
            await slots.WaitAsync();
            // The loop variable is copied because UploadOne may run after i has moved on.
            var index = i;
            var path = paths[i];
            var name = Path.GetFileName(path);
            var (image, failure) = await Task.Run(() => ImagePreparer.FromFile(path));
            if (image is null)
            {
                results[index] = new UploadResult(name, null, failure);
                // A file that failed preparation frees its slot at once and still counts toward
                // progress.
                slots.Release();
                progress(Interlocked.Increment(ref done));
                continue;
            }
            uploads.Add(UploadOne());

            async Task UploadOne()
            {
                try
                {
                    // Each task writes only its own index, so the array needs no lock.
                    results[index] = new UploadResult(name, await upload(image.Bytes, image.ContentType), UploadFailure.None);
                }
                catch (ShareException ex)
                {
                    results[index] = new UploadResult(name, null, FailureOf(ex));
                }
                catch (Exception ex) when (ex is IOException or UnauthorizedAccessException
                    or System.Security.Cryptography.CryptographicException)
                {
                    results[index] = new UploadResult(name, null, UploadFailure.Failed);
                }
                finally
                {
                    slots.Release();
                    // Runs whether the upload succeeded or failed, so the slot is always returned
                    // and the count advances.
                    progress(Interlocked.Increment(ref done));
                }
            }
        }
        await Task.WhenAll(uploads);
        return results;
    }

    /// <summary>
    /// Maps HTTP statuses to failures. A 429 counts as DailyLimit only when the message equals
    /// ShareClient.DailyLimit. Unlisted statuses become Failed.
    /// </summary>
    public static UploadFailure FailureOf(ShareException ex) => ex.StatusCode switch
    {
        System.Net.HttpStatusCode.TooManyRequests =>
            ex.Message == ShareClient.DailyLimit ? UploadFailure.DailyLimit : UploadFailure.RateLimited,
        System.Net.HttpStatusCode.RequestEntityTooLarge => UploadFailure.TooLarge,
        System.Net.HttpStatusCode.UnsupportedMediaType => UploadFailure.Unreadable,
        System.Net.HttpStatusCode.Forbidden => UploadFailure.PremiumOnly,
        _ => UploadFailure.Failed,
    };
}
