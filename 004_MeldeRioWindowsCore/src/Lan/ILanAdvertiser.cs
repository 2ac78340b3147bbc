/*
 * Starts and stops LAN advertisement of a named instance on a given port, and is async-disposable.
 */
namespace MeldeRio.Windows.Core.Lan;

public interface ILanAdvertiser : IAsyncDisposable
{
    Task StartAsync(string instanceName, int port, CancellationToken cancellationToken);
    Task StopAsync();
}
