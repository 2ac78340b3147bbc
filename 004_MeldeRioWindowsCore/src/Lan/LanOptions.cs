/*
 * Immutable LAN settings: PreferredPort defaults to LanProtocol.DefaultPort, and BindAddress and
 * DeadAfter default to null.
 */
using System;
using System.Net;

namespace MeldeRio.Windows.Core.Lan;

public sealed record LanOptions(
    string DeviceDisplayName,
    string HostName,
    int PreferredPort = LanProtocol.DefaultPort,
    IPAddress? BindAddress = null,
    TimeSpan? DeadAfter = null);
