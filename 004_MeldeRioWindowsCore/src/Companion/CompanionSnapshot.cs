using MeldeRio.Windows.Core.Lan;

namespace MeldeRio.Windows.Core.Companion;

/// <summary>
/// Immutable projection of controller state for the UI shell.
/// </summary>
public sealed record CompanionSnapshot(
    CompanionMode Mode,
    ConnectionStatus Connection,
    string? PairedDeviceName,
    IPairingCode? PendingQr,
    PairingFailure? LastPairingFailure,
    bool LastHandoffFailed);
