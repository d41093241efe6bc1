// Stand-in for Android's Wi-Fi radio (Xamarin's Mono.Android): only the members that the app calls;
// not the real platform. It answers from the networks in Air, which the host or a test gives.
using System.Collections.Generic;
using System.Linq;

namespace Android.Net.Wifi
{
	/// <summary>Stand-in only: a network in the air; a saved one is configured from the start.</summary>
	public record Hotspot(string Ssid, string Bssid, int Level, string Capabilities, bool Saved, bool AnswersJoin)
	{
		public bool AnswersJoin { get; set; } = AnswersJoin;
	}

	public enum KeyManagementType { None = 0 }
	public enum SupplicantState { Disconnected, Associating, Completed }

	public class ScanResult
	{
		internal ScanResult(Hotspot hotspot) => (Ssid, Level, Capabilities) = (hotspot.Ssid, hotspot.Level, hotspot.Capabilities);
		public string Ssid { get; }
		public int Level { get; }
		public string Capabilities { get; }
	}

	public class WifiConfiguration
	{
		public string Ssid { get; set; }
		public int NetworkId { get; set; } = -1;
		public Java.Util.BitSet AllowedKeyManagement { get; } = new Java.Util.BitSet();
	}

	public class WifiInfo
	{
		internal WifiInfo(string ssid, SupplicantState supplicantState) => (SSID, SupplicantState) = (ssid, supplicantState);
		public string SSID { get; }
		public SupplicantState SupplicantState { get; }
	}

	public class WifiManager : Java.Lang.Object
	{
		public static readonly List<Hotspot> Air = new List<Hotspot>();
		internal static readonly WifiManager Radio = new WifiManager();

		private readonly List<WifiConfiguration> _added = new List<WifiConfiguration>();
		private int _nextNetworkId = 1000;
		private Hotspot _joined;

		public IList<ScanResult> ScanResults { get; private set; } = new List<ScanResult>();

		public IList<WifiConfiguration> ConfiguredNetworks => Air.Select((hotspot, index) => (hotspot, index))
			.Where(h => h.hotspot.Saved).Select(h => new WifiConfiguration { Ssid = Quote(h.hotspot.Ssid), NetworkId = h.index })
			.Concat(_added).ToList();

		public WifiInfo ConnectionInfo => _joined == null || !Air.Contains(_joined)
			? new WifiInfo("<unknown ssid>", SupplicantState.Disconnected)
			: new WifiInfo(Quote(_joined.Ssid), _joined.AnswersJoin ? SupplicantState.Completed : SupplicantState.Associating);

		public bool StartScan()
		{
			// ScanResults are replaced at once here. On Android the results come later and are
			// announced by a broadcast.
			ScanResults = Air.Select(hotspot => new ScanResult(hotspot)).ToList();
			return true;
		}

		public int AddNetwork(WifiConfiguration config)
		{
			_added.Add(config);
			return config.NetworkId = _nextNetworkId++;
		}

		public bool RemoveNetwork(int netId) => _added.RemoveAll(c => c.NetworkId == netId) > 0;

		public bool Disconnect()
		{
			_joined = null;
			return true;
		}

		public bool EnableNetwork(int netId, bool attemptConnect)
		{
			WifiConfiguration config = ConfiguredNetworks.FirstOrDefault(c => c.NetworkId == netId);
			// The network is joined at once here, while Android connects in the background.
			_joined = Air.FirstOrDefault(h => Quote(h.Ssid) == config?.Ssid && (h.Saved || (config.AllowedKeyManagement.Get((int) KeyManagementType.None)
				&& !new[] { "WPA", "RSN", "WEP" }.Any(h.Capabilities.Contains))));
			return config != null;
		}

		private static string Quote(string ssid) => "\"" + ssid + "\"";
	}
}
