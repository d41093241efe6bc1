/*
 * Event data carrying a single Wi-Fi network, fixed at construction.
 */
using System;

namespace JalbeTor.Warraider
{
	public class WifiNetworkEventArgs : EventArgs
	{
		public WifiNetwork Network { get; }

		public WifiNetworkEventArgs(WifiNetwork network)
		{
			Network = network;
		}
	}
}
