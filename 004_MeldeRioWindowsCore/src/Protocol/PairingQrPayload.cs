using System;
using System.Text.Json;
using MeldeRio.Windows.Core.Lan;

namespace MeldeRio.Windows.Core.Protocol;

public sealed partial record PairingQrPayload(
    string Origin,
    string PairId,
    string ClaimSecret,
    byte[] PairingKey,
    byte[] ReceiverPublicKey,
    DateTimeOffset ExpiresAt) : IPairingCode;
