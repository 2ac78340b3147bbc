using System.Net;
using System.Net.NetworkInformation;
using System.Windows.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Diagnostics;

namespace MeldeRio.Windows.App.Island;

// Watches two connectivity channels: Wi-Fi and the Bluetooth devices paired with this machine.
// Every settled transition is raised once through Changed.
//
// Network changes arrive as a burst and Bluetooth pairing re-enumerates oddly, so a change is only
// believed once it stops — "settled for a moment". Wi-Fi waits longer than Bluetooth to ride out
// the last burst of an unstable link.
internal sealed class ConnectivityMonitor : IDisposable
{
    /// <summary>
    /// Wi-Fi waits 1500 ms after the last address or radio event before reading state again; every
    /// new event pushes that deadline out.
    /// </summary>
    static readonly TimeSpan WifiSettle = TimeSpan.FromMilliseconds(1500);
    static readonly TimeSpan BluetoothSettle = TimeSpan.FromMilliseconds(700);

    const string ConnectedProperty = "System.Devices.Aep.IsConnected";
    const string WifiKey = "wifi";

    readonly Dispatcher _dispatcher;
    readonly ICompanionLog _log;
    /// <summary>
    /// Per-key last-seen state, so an event only turns into a change when a device's connected
    /// value actually flips.
    /// </summary>
    readonly ConnectivityEdges _wifiEdges = new();
    readonly ConnectivityEdges _bluetoothEdges = new();
    readonly DispatcherTimer _wifiTimer;
    readonly DispatcherTimer _bluetoothTimer;
    readonly List<DeviceWatcher> _watchers = new();
    readonly List<Radio> _radios = new();
    /// <summary>
    /// The direction of the newest Bluetooth edge waiting for its timer; null means nothing is
    /// pending, so a settle with no edge raises nothing.
    /// </summary>
    bool? _pendingBluetooth;
    bool _started;
    bool _disposed;

    public ConnectivityMonitor(Dispatcher dispatcher, ICompanionLog log)
    {
        _dispatcher = dispatcher;
        _log = log;
        // Both timers run on the dispatcher, so their ticks share one thread with every handler
        // posted here and need no locking.
        _wifiTimer = new(WifiSettle, DispatcherPriority.Background, (_, _) => OnWifiSettled(), dispatcher);
        _bluetoothTimer = new(BluetoothSettle, DispatcherPriority.Background, (_, _) => OnBluetoothSettled(), dispatcher);
        // A timer built with a callback starts at once, so both are stopped until a real event
        // arms them.
        _wifiTimer.Stop();
        _bluetoothTimer.Stop();
    }

    // Raised on the dispatcher thread, once per settled transition.
    public event Action<ConnectivityChange>? Changed;

    public void Start()
    {
        // A second Start, or a Start after Dispose, would subscribe everything twice or attach to
        // a dead monitor.
        if (_started || _disposed) return;
        _started = true;

        // Seeds the Wi-Fi baseline, so the first settle only reports a real change and never the
        // state at startup.
        _wifiEdges.Observe(WifiKey, IsWifiUp());
        NetworkChange.NetworkAddressChanged += OnNetworkChanged;
        NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;

        StartBluetooth();
        // Fire-and-forget: radio access is asked for asynchronously, and WatchRadiosAsync catches
        // its own failures.
        _ = WatchRadiosAsync();
        _log.Info("Connectivity monitor started.");
    }

    public void Dispose()
    {
        if (_disposed) return;
        _disposed = true;

        NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
        NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
        _wifiTimer.Stop();
        _bluetoothTimer.Stop();

        foreach (var watcher in _watchers)
        {
            watcher.Added -= OnDeviceAdded;
            watcher.Updated -= OnDeviceUpdated;
            watcher.Removed -= OnDeviceRemoved;
            StopQuietly(watcher);
        }
        _watchers.Clear();

        foreach (var radio in _radios)
            radio.StateChanged -= OnRadioStateChanged;
        _radios.Clear();
    }

    // The adapter radio's state change arrives even when nothing is paired, and when a whole
    // Bluetooth device disconnects with its adapter still on — the case pairing state alone never
    // sees, since the paired entry's state survives it. The Bluetooth radio switching off is
    // treated as every linked device being gone at once.
    async Task WatchRadiosAsync()
    {
        try
        {
            if (await Radio.RequestAccessAsync() != RadioAccessStatus.Allowed) return;

            var radios = await Radio.GetRadiosAsync();
            await _dispatcher.InvokeAsync(() =>
            {
                // The radio lookup can finish after Dispose; handlers attached then would never be
                // detached.
                if (_disposed) return;
                foreach (var radio in radios.Where(r => r.Kind is RadioKind.WiFi or RadioKind.Bluetooth))
                {
                    radio.StateChanged += OnRadioStateChanged;
                    _radios.Add(radio);
                }
            });
        }
        catch (Exception e)
        {
            //  No radio access — the pairing-state watchers still report per device,
            //  so the feature degrades rather than dies.
            _log.Warn("Radio watcher unavailable.", e);
        }
    }

    void OnRadioStateChanged(Radio radio, object? args)
    {
        // Kind and state are read on the radio's callback thread before crossing to the
        // dispatcher.
        var kind = radio.Kind;
        var off = radio.State is RadioState.Off or RadioState.Disabled;
        _dispatcher.BeginInvoke(new Action(() =>
        {
            if (_disposed) return;

            if (kind == RadioKind.WiFi)
            {
                //  The adapter state says nothing about which network it reached — that is the address
                //  probe's business, so both paths set wifi state through the same debounce.
                RestartWifiTimer();
                return;
            }

            // DisconnectAll reports whether anything was connected, so switching off with nothing
            // linked raises no event.
            if (off && _bluetoothEdges.DisconnectAll())
            {
                // An off radio always settles as a disconnect, replacing any connect edge still
                // waiting on the timer.
                _pendingBluetooth = false;
                _bluetoothTimer.Stop();
                _bluetoothTimer.Start();
            }
        }));
    }

    void OnNetworkChanged(object? sender, EventArgs e) =>
        _dispatcher.BeginInvoke(new Action(() =>
        {
            if (!_disposed) RestartWifiTimer();
        }));

    void RestartWifiTimer()
    {
        // Stop then Start pushes the deadline out again, so only the quiet after the last event in
        // a burst counts.
        _wifiTimer.Stop();
        _wifiTimer.Start();
    }

    void OnWifiSettled()
    {
        _wifiTimer.Stop();
        if (_disposed) return;

        // Observe gives a value only when the state differs from the last one seen; an unchanged
        // read stays silent.
        if (_wifiEdges.Observe(WifiKey, IsWifiUp()) is { } connected)
            Changed?.Invoke(new ConnectivityChange(ConnectivityKind.Wifi, connected));
    }

    static bool IsWifiUp()
    {
        try
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.NetworkInterfaceType == NetworkInterfaceType.Wireless80211
                            && i.OperationalStatus == OperationalStatus.Up
                            && !i.Description.Contains("Virtual", StringComparison.OrdinalIgnoreCase))
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Any(a => IsUsable(a.Address));
        }
        catch (NetworkInformationException)
        {
            // If the interface list can't be read, Wi-Fi counts as down.
            return false;
        }
    }

    //  Only IPv4 counts, and link-local is not a connection — a misconfigured driver still shows Up.
    static bool IsUsable(IPAddress address) =>
        address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
        && !address.ToString().StartsWith("169.254.", StringComparison.Ordinal);

    void StartBluetooth()
    {
        //  Paired devices only. "Present now" makes every device the adapter has ever seen an
        //  event, on or off — and every event here means something (turning Bluetooth off does
        //  not remove devices from the watcher).
        Func<string>[] selectors =
        [
            () => BluetoothDevice.GetDeviceSelectorFromPairingState(true),
            () => BluetoothLEDevice.GetDeviceSelectorFromPairingState(true),
        ];
        // Classic and LE devices each get their own watcher; one failing leaves the other running.
        foreach (var selector in selectors)
        {
            try
            {
                var watcher = DeviceInformation.CreateWatcher(selector(),
                    [ConnectedProperty],
                    DeviceInformationKind.AssociationEndpoint);
                watcher.Added += OnDeviceAdded;
                watcher.Updated += OnDeviceUpdated;
                watcher.Removed += OnDeviceRemoved;
                watcher.Start();
                _watchers.Add(watcher);
            }
            catch (Exception e)
            {
                //  A machine without a Bluetooth adapter refuses the watcher — the feature
                //  degrades instead of crashing the app's startup.
                _log.Warn(Strings.BluetoothMonitorError, e);
            }
        }
    }

    static void StopQuietly(DeviceWatcher watcher)
    {
        try
        {
            // Stop is only called from these two states; the catch soaks up anything a stopping
            // watcher throws during Dispose.
            if (watcher.Status is DeviceWatcherStatus.Started or DeviceWatcherStatus.EnumerationCompleted)
                watcher.Stop();
        }
        catch (Exception)
        {
        }
    }

    void OnDeviceAdded(DeviceWatcher sender, DeviceInformation device)
    {
        if (ReadConnected(device.Properties) is { } connected)
            Post(device.Id, connected);
    }

    void OnDeviceUpdated(DeviceWatcher sender, DeviceInformationUpdate update)
    {
        if (ReadConnected(update.Properties) is { } connected)
            Post(update.Id, connected);
    }

    void OnDeviceRemoved(DeviceWatcher sender, DeviceInformationUpdate update)
    {
        var id = update.Id;
        // A removed device loses its stored state, so a later re-add starts fresh instead of being
        // compared with old state.
        _dispatcher.BeginInvoke(new Action(() => _bluetoothEdges.Forget(id)));
    }

    static bool? ReadConnected(IReadOnlyDictionary<string, object?> properties) =>
        properties.TryGetValue(ConnectedProperty, out var value) && value is bool b ? b : null;

    //  Every reading crosses to the dispatcher for its per-device edge — the same one
    //  serialization point everything else here runs on.
    void Post(string id, bool connected)
    {
        _dispatcher.BeginInvoke(new Action(() =>
        {
            if (_disposed || _bluetoothEdges.Observe(id, connected) is not { } edge) return;

            // Only the latest edge survives: several devices flipping within 700 ms settle as one
            // event with the last direction.
            _pendingBluetooth = edge;
            _bluetoothTimer.Stop();
            _bluetoothTimer.Start();
        }));
    }

    void OnBluetoothSettled()
    {
        // The timer repeats, so each tick stops it; it fires once per armed burst.
        _bluetoothTimer.Stop();
        if (_disposed) return;

        if (_pendingBluetooth is not { } connected) return;
        _pendingBluetooth = null;

        Changed?.Invoke(new ConnectivityChange(ConnectivityKind.Bluetooth, connected));
    }
}
