namespace MeldeRio.Windows.App.Island;

/// <summary>What a Bluetooth device with a battery is; it picks the device's icon. The demo file names these.</summary>
internal enum BluetoothDeviceKind
{
    Other,
    Headphones,
    Headset,
    Speaker,
    Keyboard,
    Mouse,
    Gamepad,
    Pen,
    Phone,
    Watch,
}
