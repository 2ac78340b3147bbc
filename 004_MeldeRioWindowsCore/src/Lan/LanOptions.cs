using System;
using System.Net;

namespace MeldeRio.Windows.Core.Lan;

/// <summary>
/// Settings for the local-network side; BindAddress and DeadAfter default to null.
/// </summary>
public sealed record LanOptions(
    string DeviceDisplayName,
    string HostName,
    int PreferredPort = 47291,
    IPAddress? BindAddress = null,
    TimeSpan? DeadAfter = null);
