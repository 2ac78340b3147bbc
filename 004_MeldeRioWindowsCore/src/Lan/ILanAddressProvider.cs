/*
 * Supplies a read-only list of host strings for use on the LAN.
 */
namespace MeldeRio.Windows.Core.Lan;

public interface ILanAddressProvider
{
    IReadOnlyList<string> GetHosts();
}
