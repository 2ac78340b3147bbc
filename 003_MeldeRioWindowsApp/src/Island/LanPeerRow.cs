using System.Windows;
using MeldeRio.Windows.App.Resources;
using MeldeRio.Windows.Core.Lan;

namespace MeldeRio.Windows.App.Island;

/// <summary>One discovered LAN computer — or a sharing being sent to it — as the window's list shows it.</summary>
internal sealed record LanPeerRow( LanPeer Peer, string Name, bool Chosen, Visibility BoxVisibility, string Status )
{
	/// <summary>The detail line shown under the computer's name.</summary>
	public string Detail => Strings.Lan_PeerDetail;
}
