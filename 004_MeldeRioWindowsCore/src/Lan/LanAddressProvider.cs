namespace MeldeRio.Windows.Core.Lan;

/// <summary>
/// An advertiser that does nothing: every call completes immediately.
/// </summary>
public sealed class NullLanAdvertiser : ILanAdvertiser
{
    /// <summary>
    /// Nothing is ever started, so StopAsync and DisposeAsync may come in any order and any number
    /// of times.
    /// </summary>
    public Task StartAsync(string instanceName, int port, CancellationToken cancellationToken) => Task.CompletedTask;
    public Task StopAsync() => Task.CompletedTask;
    public ValueTask DisposeAsync() => ValueTask.CompletedTask;
}

/// <summary>
/// Enumerates the IPv4 addresses worth offering a sender in a LAN pairing code.
///
/// Listing several hosts is how VPN and container coexistence is solved without guessing which
/// interface the user wants: <see cref="LanQrPayload"/> carries at most four hosts and the sender
/// tries them in order. This type decides which addresses are worth
/// spending one of those four slots on and in what order.
/// </summary>
public sealed partial class LanAddressProvider : ILanAddressProvider
{
    public IReadOnlyList<string> GetHosts() => Rank(Enumerate());

    /// <summary>RFC 1918 private ranges only: the share is for a user's own network, never for
    /// carrier-grade NAT (100.64/10), link-local, loopback, or a globally routable address.</summary>
    public static bool IsPrivateIPv4(System.Net.IPAddress address)
    {
        // IPv6 addresses, including IPv4-mapped ones, report InterNetworkV6 and are rejected here.
        if (address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork)
            return false;

        var b = address.GetAddressBytes();
        return b[0] == 10
            || (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
            || (b[0] == 192 && b[1] == 168);
    }

    /// <summary>
    /// Adapters that virtualisation and VPN software names in their description. A link on one of
    /// these is almost always the route *to* the software rather than the network a phone is on, so
    /// it is demoted, not excluded: on some machines this really is the only path that works.
    /// </summary>
    [System.Text.RegularExpressions.GeneratedRegex("vEthernet|VMware|VirtualBox|Hyper-V|WSL|Docker|Tailscale|ZeroTier|Bluetooth|TAP-|OpenVPN|WireGuard|Loopback|Virtual", System.Text.RegularExpressions.RegexOptions.IgnoreCase)]
    private static partial System.Text.RegularExpressions.Regex VirtualAdapter();

    /// <summary>Pure ranking, so the order the sender sees is testable without a network stack.
    /// <paramref name="candidates"/> are adapter endpoints in enumeration order.</summary>
    internal static IReadOnlyList<string> Rank(IEnumerable<Candidate> candidates) => candidates
        .Where(c => IsPrivateIPv4(c.Address))
        .Select((c, index) => (c, index))
        .OrderBy(x => VirtualAdapter().IsMatch(x.c.Description) ? 1 : 0)   // virtual adapters last
        .ThenBy(x => x.c.HasGateway ? 0 : 1)                               // a live default route next
        .ThenBy(x => x.index)                                              // then interface order
        .Select(x => x.c.Address.ToString())
        .Distinct(StringComparer.Ordinal)
        .Take(LanProtocol.MaxHosts)
        .ToList();

    /// <summary>Every unicast address of the adapters that are up, skipping loopback and tunnel
    /// pseudo-interfaces.</summary>
    private static List<Candidate> Enumerate()
    {
        var candidates = new List<Candidate>();
        try
        {
            foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up
                    || nic.NetworkInterfaceType is System.Net.NetworkInformation.NetworkInterfaceType.Loopback
                        or System.Net.NetworkInformation.NetworkInterfaceType.Tunnel)
                    continue;

                var props = nic.GetIPProperties();
                var hasGateway = props.GatewayAddresses.Any(g =>
                    g.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork
                    && !g.Address.Equals(System.Net.IPAddress.Any));
                // IPv6 and public addresses are collected too; Rank discards them.
                foreach (var unicast in props.UnicastAddresses)
                    candidates.Add(new Candidate(nic.Name + " " + nic.Description, hasGateway, unicast.Address));
            }
        }
        // One hostile or gone-away adapter must not be the reason a listener opens with no code.
        catch (System.Net.NetworkInformation.NetworkInformationException) { }
        // If enumeration throws partway through, the adapters already collected are still
        // returned.
        return candidates;
    }

    /// <summary>One adapter address, with what the ranking needs to know about its adapter.</summary>
    internal sealed record Candidate(string Description, bool HasGateway, System.Net.IPAddress Address);
}
