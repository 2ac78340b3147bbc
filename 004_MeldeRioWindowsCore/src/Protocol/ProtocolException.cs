/*
 * Exception that carries only a message; PairingQrPayload.FromJson throws it for an unsupported QR
 * version.
 */
using System;

namespace MeldeRio.Windows.Core.Protocol;

public sealed class ProtocolException : Exception
{
    public ProtocolException(string message) : base(message)
    {
    }
}
