using System;

namespace JalbeTor.Warraider
{
	/// <summary>
	/// One network per SSID, kept across scans so its check result survives them.
	/// </summary>
	public class WifiNetwork
	{
		public static readonly TimeSpan CheckObsolescencePeriod = TimeSpan.FromMinutes(30);

		private NetworkConnectivityState _connectivityState;

		public event EventHandler ConnectivityStateChanged;

		public WifiNetwork(string ssid)
		{
			Ssid = ssid;
		}

		public string Ssid { get; }

		public int Level { get; set; }

		/// <summary>
		/// -100 dBm or less is 0 %, -50 dBm or more is 100 %.
		/// </summary>
		public int LevelPercentage => Math.Max(0, Math.Min(100, 2 * (Level + 100)));

		public WifiNetworkSecurity Security { get; set; }

		public bool IsKnown { get; set; }

		public DateTime CheckTime { get; set; } = DateTime.MinValue;

		public bool IsNetworkCheckObsolete => DateTime.Now - CheckTime > CheckObsolescencePeriod;

		public NetworkConnectivityState ConnectivityState
		{
			get { return _connectivityState; }
			set
			{
				if (_connectivityState == value)
					return;

				_connectivityState = value;
				ConnectivityStateChanged?.Invoke(this, EventArgs.Empty);
			}
		}
	}
}
