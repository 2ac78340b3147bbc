/*
 * Async text socket for LAN traffic that sends JSON strings, receives strings and closes
 * asynchronously.
 */
namespace MeldeRio.Windows.Core.Lan;

public interface ILanSocket : IAsyncDisposable
{
    Task SendAsync(string json, CancellationToken cancellationToken);
    Task<string> ReceiveAsync(CancellationToken cancellationToken);
    Task CloseAsync();
}
