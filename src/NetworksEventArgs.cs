using System;
using System.Collections.Generic;

namespace JalbeTor.Warraider
{
	/// <summary>
	/// Carries every network of a list, such as the scanned or the checked networks.
	/// </summary>
	public class NetworksEventArgs : EventArgs
	{
		public IReadOnlyList<WifiNetwork> WifiNetworks { get; }

		public NetworksEventArgs(IReadOnlyList<WifiNetwork> wifiNetworks)
		{
			WifiNetworks = wifiNetworks;
		}
	}
}
