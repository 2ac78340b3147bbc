namespace MeldeRio.Windows.App.Island;

/// <summary>The battery of one Bluetooth device, as the strip shows it. Value-equal, so an unchanged list is not shown again.</summary>
/// <param name="Id">The device's container id (or endpoint id when it has none).</param>
/// <param name="Percent">Charge, 0 to 100.</param>
/// <param name="Estimated">The level came from an earbud advertisement, which only knows 10% steps.</param>
internal sealed record BluetoothBattery(string Id, string Name, BluetoothDeviceKind Kind, int Percent, bool Connected, bool Estimated)
{
    /// <summary>The kind for a device's first <c>System.Devices.Aep.Category</c> entry, such as <c>Audio.Headphone</c> or <c>Input.Keyboard</c>.</summary>
    public static BluetoothDeviceKind KindOf(string? aepCategory)
    {
        if (string.IsNullOrEmpty(aepCategory)) return BluetoothDeviceKind.Other;
        bool Has(string part) => aepCategory.Contains(part, StringComparison.OrdinalIgnoreCase);
        return Has("Headset") ? BluetoothDeviceKind.Headset
            : Has("Headphone") || Has("Earbud") ? BluetoothDeviceKind.Headphones
            : Has("Speaker") ? BluetoothDeviceKind.Speaker
            : Has("Keyboard") ? BluetoothDeviceKind.Keyboard
            : Has("Mouse") ? BluetoothDeviceKind.Mouse
            : Has("Gaming") || Has("Gamepad") || Has("Joystick") ? BluetoothDeviceKind.Gamepad
            : Has("Pen") ? BluetoothDeviceKind.Pen
            : Has("Phone") ? BluetoothDeviceKind.Phone
            : Has("Watch") || Has("Wearable") ? BluetoothDeviceKind.Watch
            : BluetoothDeviceKind.Other;
    }
}
