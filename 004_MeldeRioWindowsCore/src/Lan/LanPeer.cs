namespace MeldeRio.Windows.Core.Lan;

using System.Net;

/// <summary>A peer discovered on the LAN.</summary>
/// <param name="Id">Stable device id.</param>
/// <param name="Name">Display name.</param>
/// <param name="EndPoint">Where to reach it.</param>
public sealed record LanPeer(string Id, string Name, IPEndPoint EndPoint, string? CertHash = null, string? Avatar = null);
/// <summary>One file in an offer.</summary>
public sealed record LanFile(string Name, long Size);
