using Velopack.Sources;

namespace MeldeRio.Windows.App.Infrastructure;

/// <summary>
/// Fetches the update feed and packages like Velopack's own downloader, handing the feed
/// credential along as a bearer token when there is one.
/// </summary>
internal sealed class UpdateFeedDownloader(string? password) : IFileDownloader
{
    private readonly HttpClientFileDownloader _inner = new();

    public Task DownloadFile(string url, string targetFile, Action<int> progress,
        IDictionary<string, string>? headers = null, double timeout = 30, CancellationToken cancelToken = default)
        => _inner.DownloadFile(url, targetFile, progress, With(headers), timeout, cancelToken);

    public Task<byte[]> DownloadBytes(string url, IDictionary<string, string>? headers = null, double timeout = 30)
        => _inner.DownloadBytes(url, With(headers), timeout);

    public Task<string> DownloadString(string url, IDictionary<string, string>? headers = null, double timeout = 30)
        => _inner.DownloadString(url, With(headers), timeout);

    private IDictionary<string, string>? With(IDictionary<string, string>? headers)
    {
        if (string.IsNullOrEmpty(password)) return headers;
        var all = headers is null ? new Dictionary<string, string>() : new Dictionary<string, string>(headers);
        all["Authorization"] = "Bearer " + password;
        return all;
    }
}
