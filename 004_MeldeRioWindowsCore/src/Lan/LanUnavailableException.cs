/*
 * Exception that carries only a message; since it derives from InvalidOperationException, handlers
 * for that type also catch it.
 */
using System;

namespace MeldeRio.Windows.Core.Lan;

public sealed class LanUnavailableException : InvalidOperationException
{
    public LanUnavailableException(string message) : base(message)
    {
    }
}
