/*
 * Registers a DNS-SD service instance for the given instance name and port on this machine's
 * `.local` host name, with an `http` scheme text attribute, through a datagram socket bound to
 * that port. The socket stays open for as long as the registration is kept. A one-slot semaphore
 * serialises `StartAsync` and `StopAsync`, so the held socket and instance are replaced or
 * released one caller at a time. Stopping or disposing drops the instance reference and disposes
 * the socket.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using MeldeRio.Windows.Core.Diagnostics;
using MeldeRio.Windows.Core.Lan;
using Windows.Networking;
using Windows.Networking.ServiceDiscovery.Dnssd;
using Windows.Networking.Sockets;

namespace MeldeRio.Windows.App.Lan;

/// <summary>
/// Announces the companion over DNS-SD so that LAN discovery finds it. Advertise-only.
/// </summary>
internal sealed class DnssdAdvertiser : ILanAdvertiser, IAsyncDisposable
{
    private readonly ICompanionLog _log;
    /// <summary>
    /// One slot: at most one start or stop touches `_instance` and `_portHolder` at a time.
    /// </summary>
    private readonly SemaphoreSlim _gate;
    private DnssdServiceInstance? _instance;
    private DatagramSocket? _portHolder;

    public DnssdAdvertiser(ICompanionLog log)
    {
        _log = log;
        _gate = new SemaphoreSlim(1, 1);
    }

    public async Task StartAsync(string instanceName, int port, CancellationToken cancellationToken)
    {
        await _gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // For example, machine "PC1" becomes host "pc1.local".
            var hostName = new HostName(Environment.MachineName.ToLowerInvariant() + ".local");
            // The full name is the instance name followed by the `_melderio._tcp.local` service
            // type.
            var instance = new DnssdServiceInstance(instanceName + ".\u005F" + "melderio.\u005F" + "tcp.local", hostName, (ushort)port);
            instance.TextAttributes["scheme"] = "http";

            var socket = new DatagramSocket();
            // The port is passed as an invariant-culture string, so 8080 binds service name
            // "8080".
            await socket.BindServiceNameAsync(port.ToString(CultureInfo.InvariantCulture));

            var result = await instance.RegisterDatagramSocketAsync(socket);
            if (result.Status == DnssdRegistrationStatus.Success)
            {
                // The earlier socket is disposed only after the new registration succeeds, so a
                // failed restart keeps the previous one.
                _portHolder?.Dispose();
                _portHolder = socket;
                _instance = instance;
                _log.Info("DNSSD advertiser registered (_melderio)");
            }
            else
            {
                // On failure only the new socket is discarded; any earlier registration state
                // stays.
                socket.Dispose();
                _log.Warn("DNSSD advertiser registration failed", null);
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    public async Task StopAsync()
    {
        await _gate.WaitAsync().ConfigureAwait(false);
        try
        {
            _instance = null;
            _portHolder?.Dispose();
            _portHolder = null;
        }
        finally
        {
            _gate.Release();
        }
    }

    public ValueTask DisposeAsync()
    {
        _instance = null;
        _portHolder?.Dispose();
        _gate.Dispose();
        return ValueTask.CompletedTask;
    }
}
