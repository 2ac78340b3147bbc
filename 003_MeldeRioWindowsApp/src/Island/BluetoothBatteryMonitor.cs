/*
 * Tracks paired classic and LE Bluetooth endpoints and publishes a sorted list of battery
 * readings, one entry per device container, through Devices and the Changed event. Device
 * watchers, radio events, LE advertisements and GATT notifications each marshal onto the
 * dispatcher, where they update the shared dictionaries and call Publish. Publish merges three
 * level sources in priority order: a live GATT Battery Level characteristic, a level decoded from
 * advertisements carrying company id 0x004c, and the battery property Windows reports for the
 * device node. Start must be called before anything is tracked, and Dispose stops every watcher,
 * timer and GATT subscription.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using System.Windows.Threading;
using MeldeRio.Windows.Core.Diagnostics;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Devices.Radios;
using Windows.Storage.Streams;

namespace MeldeRio.Windows.App.Island
{
    // Follows paired Bluetooth endpoints and publishes connected audio mates.
    internal sealed class BluetoothBatteryMonitor : IDisposable
    {
        /// <summary>
        /// Normal interval for re-reading the Windows battery property while anything is connected.
        /// </summary>
        private static readonly TimeSpan Poll = TimeSpan.FromMinutes(1);
        /// <summary>
        /// Shorter one-off interval used right after a device connects; OnPoll restores Poll after
        /// it fires.
        /// </summary>
        private static readonly TimeSpan AfterConnect = TimeSpan.FromSeconds(5);
        /// <summary>
        /// Applied separately to each awaited GATT step, so opening a battery can take several
        /// multiples of this.
        /// </summary>
        private static readonly TimeSpan GattTimeout = TimeSpan.FromSeconds(10);

        private readonly Dispatcher _dispatcher;
        private readonly ICompanionLog _log;
        /// <summary>
        /// Created through the constructor that starts the timer immediately, which is why the
        /// constructor stops it until Start.
        /// </summary>
        private readonly DispatcherTimer _poll;
        private readonly List<DeviceWatcher> _watchers = new();
        /// <summary>
        /// Endpoint id to its latest DeviceInformation, merged from watcher Added and Updated
        /// events.
        /// </summary>
        private readonly Dictionary<string, DeviceInformation> _endpoints = new(StringComparer.Ordinal);
        /// <summary>
        /// Container id string to the level read from the Windows battery property; rebuilt on
        /// every refresh.
        /// </summary>
        private readonly Dictionary<string, int> _windowsLevels = new(StringComparer.Ordinal);
        /// <summary>
        /// Container id to the hex model parsed from the device instance id; entries are added but
        /// never cleared.
        /// </summary>
        private readonly Dictionary<string, int> _appleModels = new(StringComparer.Ordinal);
        /// <summary>
        /// Model to its last advertised level, so every device sharing a model shows the same
        /// advertised level.
        /// </summary>
        private readonly Dictionary<int, int> _appleLevels = new();
        /// <summary>
        /// Endpoint id to its GATT battery; a null value marks an open in progress or an LE device
        /// with no usable battery service.
        /// </summary>
        private readonly Dictionary<string, GattBattery> _gatt = new(StringComparer.Ordinal);
        /// <summary>
        /// Path of a demo file; when it is set, its entries are merged into every publish.
        /// </summary>
        private readonly string _demoFile = Environment.GetEnvironmentVariable("MELDERIO_BATTERY_DEMO");
        private List<BluetoothBattery> _demo = new();
        private DispatcherTimer _demoTimer;
        private bool _refreshing;
        private bool _disposed;

        public BluetoothBatteryMonitor(Dispatcher dispatcher, ICompanionLog log)
        {
            _dispatcher = dispatcher;
            _log = log;
            _poll = new DispatcherTimer(Poll, DispatcherPriority.Background,
                delegate { OnPoll(); }, dispatcher);
            _poll.Stop();
        }

        // Windows keeps battery in this DEVPKEY
        private const string BatteryProperty = "{104EA319-6EE2-4701-BD47-8DDBF425BBE5} 2";
        private const string ContainerProperty = "System.Devices.ContainerId";
        private const string EndpointContainer = "System.Devices.Aep.ContainerId";
        private const string EndpointConnected = "System.Devices.Aep.IsConnected";
        private const string EndpointCategory = "System.Devices.Aep.Category";

        // System.Devices.DeviceInstanceId BTH
        private const string BluetoothNodes = "System.Devices.DeviceInstanceId:~<\"BTH\"";

        public IReadOnlyList<BluetoothBattery> Devices { get; private set; } = Array.Empty<BluetoothBattery>();

        public event Action Changed;

        public void Start()
        {
            // A second call is ignored once any watcher exists; if both watcher creations failed,
            // Start can run again.
            if (_disposed || _watchers.Count > 0) return;
            foreach (var select in new Func<string>[]
            {
                () => BluetoothDevice.GetDeviceSelectorFromPairingState(true),
                () => BluetoothLEDevice.GetDeviceSelectorFromPairingState(true)
            })
            {
                try
                {
                    // Watches association endpoints of paired classic devices on the first pass
                    // and paired LE devices on the second, asking for connection state, container
                    // and category.
                    var watcher = DeviceInformation.CreateWatcher(select(), new[]
                    {
                        EndpointConnected, EndpointContainer, EndpointCategory
                    }, DeviceInformationKind.AssociationEndpoint);
                    // Watcher events arrive on a background thread, so each is posted to the
                    // dispatcher before it touches the dictionaries.
                    watcher.Added += (_, info) => _dispatcher.BeginInvoke(new Action(
                        () => OnEndpoint(info.Id, info, null)));
                    watcher.Updated += (_, update) => _dispatcher.BeginInvoke(new Action(
                        () => OnEndpoint(update.Id, null, update)));
                    watcher.Removed += (_, update) => _dispatcher.BeginInvoke(new Action(
                        () => OnEndpointRemoved(update.Id)));
                    watcher.Start();
                    _watchers.Add(watcher);
                }
                catch (Exception ex)
                {
                    // A failure here skips only this watcher; the loop still tries the other
                    // selector.
                    _log.Warn("battery", ex);
                }
            }

            // Both tasks are started without awaiting; each catches and logs its own exceptions.
            WatchRadioAsync();
            RefreshWindowsLevelsAsync();
            _poll.Start();
            if (!string.IsNullOrEmpty(_demoFile))
            {
                // This constructor starts the timer, so the file is re-read every two seconds.
                _demoTimer = new DispatcherTimer(TimeSpan.FromSeconds(2), DispatcherPriority.Background,
                    delegate { ReadDemo(); }, _dispatcher);
                ReadDemo();
            }
        }

        private void ReadDemo()
        {
            try
            {
                // Each line is name:level:kind with an optional fourth field; lines with fewer
                // than three fields or a non-integer level are dropped. A kind that does not parse
                // becomes Other, and a fourth field of exactly "off" marks the entry disconnected,
                // so "Buds:80:X:off" gives id "demo:Buds", level 80, kind Other, not connected.
                _demo = File.ReadAllLines(_demoFile)
                    .Select(line => line.Split(':'))
                    .Where(parts => parts.Length >= 3 && int.TryParse(parts[1], out _))
                    .Select(parts => new BluetoothBattery(
                        "demo:" + parts[0], parts[0],
                        Enum.TryParse(parts[2], out BluetoothDeviceKind kind) ? kind : BluetoothDeviceKind.Other,
                        int.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture),
                        parts.Length < 4 || parts[3] != "off", false))
                    .ToList();
            }
            catch (IOException) { }
            // An IOException keeps the previous demo list, and Publish still runs.
            Publish();
        }

        public void Dispose()
        {
            // Disposal runs once; later calls and any queued dispatcher work see _disposed and
            // return.
            if (_disposed) return;
            _disposed = true;
            _poll.Stop();
            _demoTimer?.Stop();
            foreach (var watcher in _watchers)
                try
                {
                    // Stop is only called in the Started or EnumerationCompleted states, and any
                    // exception is swallowed so the rest of disposal still runs.
                    if (watcher.Status is DeviceWatcherStatus.Started
                        or DeviceWatcherStatus.EnumerationCompleted)
                        watcher.Stop();
                }
                catch (Exception) { }
            _watchers.Clear();
            var radio = _radio;
            if (radio != null) radio.StateChanged -= OnRadioStateChanged;
            // Null placeholders for pending or missing GATT batteries are skipped by the
            // conditional call.
            foreach (var (_, gatt) in _gatt) gatt?.Dispose();
            _gatt.Clear();
            var adverts = _adverts;
            if (adverts != null)
            {
                _adverts = null;
                adverts.Received -= OnAdvert;
                adverts.Stop();
            }
        }

        private void OnEndpoint(string id, DeviceInformation added, DeviceInformationUpdate update)
        {
            if (_disposed) return;
            // Connection state is read before the merge so a change can be detected afterwards.
            var wasConnected = _endpoints.TryGetValue(id, out var held) && IsConnected(held);
            // Added replaces any stored entry, an update merges into the stored one, and an update
            // for an unknown id is ignored.
            if (added != null) _endpoints[id] = added;
            else if (held != null && update != null) held.Update(update);
            else return;
            var connected = IsConnected(_endpoints[id]);
            if (connected != wasConnected)
            {
                // On connect the poll is rescheduled to fire in five seconds so the Windows level
                // is re-read soon, and a GATT subscription is attempted; on disconnect the
                // subscription is released.
                if (connected)
                {
                    _poll.Stop();
                    _poll.Interval = AfterConnect;
                    _poll.Start();
                    FollowGattAsync(id);
                }
                else StopGatt(id);
            }
            Publish();
        }

        private void OnEndpointRemoved(string id)
        {
            _endpoints.Remove(id);
            StopGatt(id);
            Publish();
        }

        private bool IsConnected(DeviceInformation endpoint)
        {
            // Every endpoint counts as disconnected while the radio is off, whatever the stored
            // property says.
            return !_radioOff &&
                   endpoint.Properties.TryGetValue(EndpointConnected, out var connected) &&
                   connected is true;
        }

        private Radio _radio;
        private bool _radioOff;

        private static string ContainerOf(DeviceInformation endpoint, string property)
        {
            // Returns the container as a string only for a non-empty Guid; Publish then falls back
            // to the endpoint id for grouping.
            return endpoint.Properties.TryGetValue(property, out var container) &&
                   container is Guid guid && guid != Guid.Empty
                ? guid.ToString()
                : null;
        }

        private void OnPoll()
        {
            // Restarting resets the interval to one minute, undoing the short AfterConnect
            // interval.
            _poll.Stop();
            _poll.Interval = Poll;
            _poll.Start();
            if (_endpoints.Values.Any(IsConnected)) RefreshWindowsLevelsAsync();
        }

        private async Task RefreshWindowsLevelsAsync()
        {
            // Guards against overlapping queries when polls and Start coincide; the flag is
            // cleared in finally even on failure.
            if (_refreshing) return;
            _refreshing = true;
            try
            {
                // Queries device nodes whose instance id starts with BTH, asking for the battery
                // and container properties.
                var endpoints = await DeviceInformation.FindAllAsync(BluetoothNodes,
                    new[] { BatteryProperty, ContainerProperty },
                    DeviceInformationKind.Device);
                if (_disposed) return;
                // Cleared before refilling, so a device that no longer reports a level drops its
                // Windows-sourced level.
                _windowsLevels.Clear();
                foreach (var endpoint in endpoints)
                {
                    var container = ContainerOf(endpoint, ContainerProperty);
                    if (container == null) continue;
                    // Only a byte value of 0 to 100 is kept; other types or larger values are
                    // ignored.
                    if (endpoint.Properties.TryGetValue(BatteryProperty, out var level) && level is byte b && b <= 100)
                        _windowsLevels[container] = b;
                    if (AppleModelOf(endpoint.Id) is int model) _appleModels[container] = model;
                }
                Publish();
            }
            catch (Exception ex)
            {
                _log.Warn("Windows battery", ex);
            }
            finally
            {
                _refreshing = false;
            }
        }

        private async Task FollowGattAsync(string id)
        {
            // Only LE endpoint ids are followed, and the null placeholder added by TryAdd makes a
            // second call for the same id return while one is pending or done.
            if (!id.StartsWith("BluetoothLE#BluetoothLE", StringComparison.OrdinalIgnoreCase) ||
                !_gatt.TryAdd(id, null)) return;
            try
            {
                var battery = await GattBattery.OpenAsync(id, GattTimeout,
                    level => _dispatcher.BeginInvoke(new Action(() => OnGattLevel(id, level))));
                // The device may have disconnected, been removed, or had StopGatt remove the
                // placeholder while the open was awaited; in each case the new battery is released
                // instead of stored.
                if (_disposed || !_gatt.ContainsKey(id) ||
                    !_endpoints.TryGetValue(id, out var endpoint) || !IsConnected(endpoint))
                {
                    battery?.Dispose();
                    return;
                }
                // A null result is stored too, so the device is not retried until StopGatt clears
                // it.
                _gatt[id] = battery;
                _log.Info(battery == null ? "GATT battery none" : $"GATT battery {battery.Level?.ToString() ?? "-"}");
                Publish();
            }
            catch (Exception ex)
            {
                // The null placeholder stays, so Publish falls back to the advertisement or
                // Windows level.
                _log.Warn("GATT battery failed; keeping advertisement level", ex);
            }
        }

        private void OnGattLevel(string id, int level)
        {
            // Notifications are ignored unless a real battery is stored for this id.
            if (_disposed || !_gatt.TryGetValue(id, out var gatt) || gatt == null) return;
            gatt.Level = level;
            Publish();
        }

        private void StopGatt(string id)
        {
            if (_gatt.Remove(id, out var gatt)) gatt?.Dispose();
        }

        internal static int? AppleModelOf(string instanceId)
        {
            var index = instanceId.IndexOf(
                "Dev_004C_Product_",
                StringComparison.OrdinalIgnoreCase);
            // The marker is 17 characters and four hex digits must follow, hence index + 21; for
            // example "...Dev_004C_Product_1234..." gives model 0x1234, that is 4660.
            return index < 0 || index + 21 > instanceId.Length ||
                   !int.TryParse(instanceId.AsSpan(index + 17, 4),
                           System.Globalization.NumberStyles.HexNumber, null, out var model)
                ? null
                : model;
        }

        internal static (int Model, int Level)? AppleLevelOf(byte[] data)
        {
            // Requires at least eight bytes and a first byte of 7.
            if (data.Length < 8 || data[0] != 7) return null;
            // Model is read little-endian from bytes 3 and 4.
            var model = data[3] | (data[4] << 8);
            // Byte 6 holds two four-bit levels in tenths; values above 10 are discarded and the
            // lowest remaining one is used. For example 0x9A gives 9 and 10, so 90, and 0xF8 gives
            // only 8, so 80.
            var bits = new[] { data[6] >> 4, data[6] & 0x0f };
            var levels = bits.Where(b => b <= 10).ToList();
            return levels.Count == 0 ? null : (model, levels.Min() * 10);
        }

        private BluetoothLEAdvertisementWatcher _adverts;

        private void FollowAdverts()
        {
            // Scanning is wanted only while the radio is on and some connected endpoint's
            // container has a known model.
            var want = !_radioOff && _endpoints.Any(e => IsConnected(e.Value) &&
                ContainerOf(e.Value, EndpointContainer) is var container &&
                container != null && _appleModels.ContainsKey(container));
            try
            {
                if (want && _adverts == null)
                {
                    // Passive scanning listens without sending scan requests.
                    _adverts = new BluetoothLEAdvertisementWatcher
                    {
                        ScanningMode = BluetoothLEScanningMode.Passive
                    };
                    _adverts.Received += OnAdvert;
                    _adverts.Start();
                }
                else if (!want && _adverts is { } adverts)
                {
                    _adverts = null;
                    adverts.Received -= OnAdvert;
                    adverts.Stop();
                }
            }
            catch (Exception ex)
            {
                // Clearing the field lets the next Publish try to start the watcher again.
                _adverts = null;
                _log.Warn("Apple battery", ex);
            }
        }

        private void OnAdvert(BluetoothLEAdvertisementWatcher sender,
            BluetoothLEAdvertisementReceivedEventArgs args)
        {
            // Advertisements weaker than -70 dBm are ignored.
            if (args.RawSignalStrengthInDBm < -70) return;
            foreach (var data in args.Advertisement.ManufacturerData)
            {
                if (data.CompanyId != 0x004c || data.Data.Length < 8) continue;
                // The buffer is copied into a byte array so AppleLevelOf can index it.
                var bytes = new byte[data.Data.Length];
                using (var reader = DataReader.FromBuffer(data.Data)) reader.ReadBytes(bytes);
                if (AppleLevelOf(bytes) is not {} heard) continue;
                _dispatcher.BeginInvoke(new Action(() =>
                {
                    // Runs on the dispatcher; an unchanged level for the model skips Publish.
                    if (_disposed ||
                        _appleLevels.GetValueOrDefault(heard.Model, -1) == heard.Level) return;
                    _appleLevels[heard.Model] = heard.Level;
                    Publish();
                }));
            }
        }

        private async Task WatchRadioAsync()
        {
            try
            {
                // Without radio access, _radioOff stays false and connection state comes from
                // endpoint properties alone.
                if (await Radio.RequestAccessAsync() != RadioAccessStatus.Allowed) return;
                var radio = (await Radio.GetRadiosAsync()).FirstOrDefault(
                    r => r.Kind == RadioKind.Bluetooth);
                if (radio == null || _disposed) return;
                _radio = radio;
                radio.StateChanged += OnRadioStateChanged;
                // Applies the current state at once instead of waiting for the first change.
                OnRadioState(radio.State);
            }
            catch (Exception ex)
            {
                _log.Warn("Bluetooth radio", ex);
            }
        }

        private void OnRadioStateChanged(Radio radio, object args)
        {
            // State is read on the event thread, and only the value is posted to the dispatcher.
            var state = radio.State;
            _dispatcher.BeginInvoke(new Action(() => OnRadioState(state)));
        }

        private void OnRadioState(RadioState state)
        {
            // Both Off and Disabled count as off; any other state counts as on.
            var off = state is RadioState.Off or RadioState.Disabled;
            if (_disposed || off == _radioOff) return;
            _radioOff = off;
            // Turning off releases every GATT subscription; turning on retries GATT for each
            // endpoint that is still connected.
            foreach (var id in off ? _gatt.Keys.ToList() : new List<string>()) StopGatt(id);
            foreach (var (id, endpoint) in off ? new List<KeyValuePair<string, DeviceInformation>>()
                         : _endpoints.ToList())
                if (IsConnected(endpoint)) FollowGattAsync(id);
            Publish();
        }

        private void Publish()
        {
            if (_disposed) return;
            // Endpoints of one physical device share a container id, so classic and LE endpoints
            // collapse into one entry.
            var groups = _endpoints.GroupBy(e => ContainerOf(e.Value, EndpointContainer) ?? e.Key);
            var found = new List<BluetoothBattery>();
            foreach (var group in groups)
            {
                var connected = group.Any(e => IsConnected(e.Value));
                // Despite its name, this holds the first non-null GATT level in the group, and
                // only while the group is connected.
                int? advert = connected
                    ? group.Select(e => _gatt.GetValueOrDefault(e.Key)?.Level).FirstOrDefault(l => l.HasValue)
                    : null;
                int? apple = _appleModels.TryGetValue(group.Key, out var model) &&
                             _appleLevels.TryGetValue(model, out var ready)
                    ? ready
                    : null;
                // Priority is GATT, then advertised, then Windows; a group with none of them is
                // left out of the list.
                int? level = advert ?? apple ?? (_windowsLevels.TryGetValue(group.Key, out var b) ? b : null);
                if (level is { } value)
                {
                    var representative = group.First().Value;
                    // Uses the first category string found on any endpoint in the group to choose
                    // the kind.
                    var audio = group.SelectMany(e => e.Value.Properties.TryGetValue(EndpointCategory, out var c)
                        ? c as string[] ?? Array.Empty<string>() : Array.Empty<string>()).FirstOrDefault();
                    // The last argument is true only when the level came from advertisements
                    // rather than GATT.
                    found.Add(new BluetoothBattery(group.Key, representative.Name,
                        BluetoothBattery.KindOf(audio), value, connected, !advert.HasValue && apple.HasValue));
                }
            }

            // Each publish re-evaluates whether advertisement scanning is needed after the
            // connection changes.
            FollowAdverts();
            found.AddRange(_demo);
            found.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));
            // Changed fires only when the sorted list differs element by element from the
            // published one.
            if (!found.SequenceEqual(Devices))
            {
                Devices = found;
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Owns an LE device, its battery service and a Battery Level notification subscription;
        /// Dispose releases all three.
        /// </summary>
        private sealed class GattBattery : IDisposable
        {
            private readonly BluetoothLEDevice _device;
            private readonly GattDeviceService _service;
            private readonly GattCharacteristic _characteristic;
            private readonly Action<int> _onLevel;

            private GattBattery(BluetoothLEDevice device, GattDeviceService service,
                GattCharacteristic characteristic, Action<int> onLevel)
            {
                (_device, _service, _characteristic, _onLevel) = (device, service, characteristic, onLevel);
                _characteristic.ValueChanged += OnValueChanged;
            }

            public int? Level { get; set; }

            /// <summary>
            /// Returns null when the device or battery characteristic is not found; on any
            /// exception it releases what it opened and rethrows to FollowGattAsync.
            /// </summary>
            public static async Task<GattBattery> OpenAsync(string endpointId, TimeSpan timeout, Action<int> onLevel)
            {
                var device = await Within(BluetoothLEDevice.FromIdAsync(endpointId), timeout);
                if (device == null) return null;
                GattDeviceService service = null;
                try
                {
                    service = await FirstAsync(mode => device.GetGattServicesForUuidAsync(
                            GattServiceUuids.Battery, mode),
                        r => r.Status == GattCommunicationStatus.Success ? r.Services : null, timeout);
                    var characteristic = service == null ? null : await FirstAsync(mode =>
                            service.GetCharacteristicsForUuidAsync(GattCharacteristicUuids.BatteryLevel, mode),
                        r => r.Status == GattCommunicationStatus.Success ? r.Characteristics : null,
                        timeout);
                    if (service == null || characteristic == null)
                    {
                        service?.Dispose();
                        device.Dispose();
                        return null;
                    }

                    var battery = new GattBattery(device, service, characteristic, onLevel);
                    // Notifications are enabled only when the characteristic supports them;
                    // otherwise only the initial read supplies a level.
                    if (characteristic.CharacteristicProperties
                        .HasFlag(GattCharacteristicProperties.Notify))
                        await Within(characteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                            GattClientCharacteristicConfigurationDescriptorValue.Notify), timeout);
                    // An uncached read gives the starting level; a failed status or invalid value
                    // leaves Level null until a notification arrives.
                    var value = await Within(characteristic.ReadValueAsync(BluetoothCacheMode.Uncached), timeout);
                    if (value.Status == GattCommunicationStatus.Success && LevelOf(value.Value) is { } level)
                        battery.Level = level;
                    return battery;
                }
                catch
                {
                    service?.Dispose();
                    device.Dispose();
                    throw;
                }
            }

            public void Dispose()
            {
                _characteristic.ValueChanged -= OnValueChanged;
                _service.Dispose();
                _device.Dispose();
            }

            private void OnValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
            {
                // Invalid values are dropped; valid ones go to the callback, which posts them to
                // the dispatcher.
                if (LevelOf(args.CharacteristicValue) is { } level) _onLevel(level);
            }

            private static int? LevelOf(IBuffer buffer)
            {
                if (buffer.Length < 1) return null;
                using var reader = DataReader.FromBuffer(buffer);
                var level = reader.ReadByte();
                // Only the first byte is read, and values above 100 are treated as invalid.
                return level <= 100 ? level : null;
            }

            private static async Task<T> FirstAsync<TResult, T>(
                Func<BluetoothCacheMode, global::Windows.Foundation.IAsyncOperation<TResult>> ask,
                Func<TResult, IReadOnlyList<T>> items, TimeSpan timeout) where T : class
            {
                // Tries the system cache first and asks the device only when the cached result is
                // unsuccessful or empty, returning the first item.
                foreach (var mode in new[] { BluetoothCacheMode.Cached, BluetoothCacheMode.Uncached })
                {
                    var result = await Within(ask(mode), timeout);
                    if (items(result) is { Count: >= 1 } list) return list[0];
                }
                return null;
            }

            private static Task<T> Within<T>(global::Windows.Foundation.IAsyncOperation<T> operation, TimeSpan timeout)
            {
                // WaitAsync throws TimeoutException if the operation has not finished within the
                // timeout.
                return operation.AsTask().WaitAsync(timeout);
            }
        }
    }
}
