namespace MeldeRio.Windows.App.Island;

// Which notification a handle is answering. Decides which icon the gesture carries.
internal enum ConnectivityKind { Wifi, Bluetooth }

// One answer from a notification handle: its kind and whether it claims to be connected.
internal readonly record struct ConnectivityChange(ConnectivityKind Kind, bool Connected);
