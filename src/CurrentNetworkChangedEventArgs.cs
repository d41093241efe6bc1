/*
 * Immutable event data holding the previous and the new current Wi-Fi network, fixed at
 * construction.
 */
using System;

namespace JalbeTor.Warraider
{
	public class CurrentNetworkChangedEventArgs : EventArgs
	{
		public WifiNetwork OldNetwork { get; }
		public WifiNetwork NewNetwork { get; }

		public CurrentNetworkChangedEventArgs(WifiNetwork oldNetwork, WifiNetwork newNetwork)
		{
			OldNetwork = oldNetwork;
			NewNetwork = newNetwork;
		}
	}
}
