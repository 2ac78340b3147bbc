namespace MeldeRio.Windows.App.Island;

/// <summary>
/// Decides when a device's battery warrants a low-battery toast: once when it drops to
/// <see cref="Threshold"/> or below, and again only after it has been charged above it.
/// </summary>
internal sealed class LowBatteryAlerts
{
    /// <summary>A level at or below this percentage is low.</summary>
    public const int Threshold = 20;

    private readonly HashSet<string> _alerted = new(StringComparer.Ordinal);

    /// <summary>The devices among <paramref name="shown"/> that have just become low. Devices no longer shown are forgotten.</summary>
    public IEnumerable<BluetoothBattery> Due(IReadOnlyList<BluetoothBattery> shown)
    {
        var due = new List<BluetoothBattery>();
        _alerted.IntersectWith(shown.Select(b => b.Id));
        foreach (var battery in shown)
        {
            if (battery.Percent > Threshold) _alerted.Remove(battery.Id);
            else if (_alerted.Add(battery.Id)) due.Add(battery);
        }
        return due;
    }
}
