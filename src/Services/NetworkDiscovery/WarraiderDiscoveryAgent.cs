/*
 * Runs the discovery loop on an async task started by StartDiscovery. While not holding a network,
 * each pass scans and then either waits or checks one candidate. While a verified network is held,
 * it polls every second that the link is still up. Networks are kept by SSID, so the same
 * WifiNetwork object carries its level, check time and state across scans. Mode is the state the
 * loop branches on, and LeaveCurrentNetwork resets it. StopDiscovery cancels the loop's token and
 * leaves the joined network itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Android.Content;
using Android.Net.Wifi;

namespace JalbeTor.Warraider.Services.NetworkDiscovery
{
    /// <summary>
    /// Offline while stopped, Scanning while looking for candidates, Connected while holding a
    /// verified network.
    /// </summary>
    public enum WarraiderDiscoveryAgentMode
    {
        Offline = 0,
        Scanning,
        Connected
    }

    /// <summary>
    /// Scans while discovery runs and checks, strongest first, each open network that is neither
    /// saved nor checked lately: it joins it and asks the uplink check address for a 204.
    /// </summary>
    public class WarraiderDiscoveryAgent
    {
        /// <summary>
        /// How long to wait after StartScan before reading results.
        /// </summary>
        private static readonly TimeSpan ScanDuration = TimeSpan.FromMilliseconds(500);
        private static readonly TimeSpan ScanInterval = TimeSpan.FromSeconds(2);
        private static readonly TimeSpan ConnectionCheckInterval = TimeSpan.FromSeconds(1);
        private static readonly TimeSpan JoinTimeout = TimeSpan.FromSeconds(4);
        private static readonly TimeSpan JoinPollInterval = TimeSpan.FromMilliseconds(250);
        private static readonly TimeSpan UplinkTimeout = TimeSpan.FromSeconds(4);

        private readonly Context _context;
        private readonly WifiManager _wifiManager;
        /// <summary>
        /// Keyed by the raw SSID, so several access points with one name share a single entry.
        /// </summary>
        private readonly Dictionary<string, WifiNetwork> _networks = new Dictionary<string, WifiNetwork>();
        /// <summary>
        /// Each network is added once, in the order of its first check.
        /// </summary>
        private readonly List<WifiNetwork> _checkedNetworks = new List<WifiNetwork>();
        /// <summary>
        /// Null while stopped; IsDiscoveryRunning is derived from it.
        /// </summary>
        private CancellationTokenSource _discoveryCancellation;
        /// <summary>
        /// -1 means no configuration added by the agent is present.
        /// </summary>
        private int _addedNetworkId = -1;
        private bool _isScanning;
        private WifiNetwork _currentNetwork;

        public WarraiderDiscoveryAgent(Context context)
        {
            _context = context;
            _wifiManager = (WifiManager) context.GetSystemService(Context.WifiService);
        }

        #region Events

        public event EventHandler<RunnableEventArgs> DiscoveryChanged;
        public event EventHandler<RunnableEventArgs> ScanningChanged;
        public event EventHandler<NetworksEventArgs> NetworksScanned;
        public event EventHandler<NetworksEventArgs> CheckedNetworksChanged;
        public event EventHandler<CurrentNetworkChangedEventArgs> CurrentNetworkChanged;

        #endregion

        public WarraiderDiscoveryAgentMode Mode { get; private set; }

        public bool IsDiscoveryRunning => _discoveryCancellation != null;

        public IReadOnlyList<WifiNetwork> ScannedNetworks { get; private set; } = new List<WifiNetwork>();

        /// <summary>
        /// ScanningChanged is raised only on a real change.
        /// </summary>
        public bool IsScanning
        {
            get { return _isScanning; }
            private set
            {
                if (_isScanning == value)
                    return;

                _isScanning = value;
                ScanningChanged?.Invoke(this, new RunnableEventArgs(value));
            }
        }

        /// <summary>
        /// Compared by reference, so setting the same network again raises nothing.
        /// </summary>
        public WifiNetwork CurrentNetwork
        {
            get { return _currentNetwork; }
            private set
            {
                WifiNetwork oldNetwork = _currentNetwork;
                if (oldNetwork == value)
                    return;

                _currentNetwork = value;
                CurrentNetworkChanged?.Invoke(this, new CurrentNetworkChangedEventArgs(oldNetwork, value));
            }
        }

        public void StartDiscovery()
        {
            if (IsDiscoveryRunning)
                return;

            // Mode is set before the event so listeners see Scanning. The task itself is not
            // awaited.
            _discoveryCancellation = new CancellationTokenSource();
            Mode = WarraiderDiscoveryAgentMode.Scanning;
            DiscoveryChanged?.Invoke(this, new RunnableEventArgs(true));
            _ = DiscoverAsync(_discoveryCancellation.Token);
        }

        /// <summary>
        /// Ends the loop at its next wait and leaves the network that it joined.
        /// </summary>
        public void StopDiscovery()
        {
            if (!IsDiscoveryRunning)
                return;

            // Cancelling makes the pending delay in DiscoverAsync throw. Nulling the source at
            // once makes IsDiscoveryRunning false, so LeaveCurrentNetwork sets Offline.
            _discoveryCancellation.Cancel();
            _discoveryCancellation = null;
            if (CurrentNetwork != null)
            {
                // The state is set before leaving, so connectivity listeners see Disconnected
                // while the network is still current.
                CurrentNetwork.ConnectivityState = NetworkConnectivityState.Disconnected;
                LeaveCurrentNetwork();
            }
            IsScanning = false;
            Mode = WarraiderDiscoveryAgentMode.Offline;
            DiscoveryChanged?.Invoke(this, new RunnableEventArgs(false));
        }

        private async Task DiscoverAsync(CancellationToken token)
        {
            try
            {
                while (true)
                {
                    // While connected, the loop only checks the link every ConnectionCheckInterval
                    // and does not scan.
                    if (Mode == WarraiderDiscoveryAgentMode.Connected)
                    {
                        await Task.Delay(ConnectionCheckInterval, token);
                        if (!IsJoined(CurrentNetwork))
                        {
                            // Leaving resets Mode to Scanning, so the next pass scans again.
                            CurrentNetwork.ConnectivityState = NetworkConnectivityState.NetworkConnectionLost;
                            LeaveCurrentNetwork();
                        }
                        continue;
                    }

                    await ScanAsync(token);
                    // ScannedNetworks is sorted strongest first, so this picks the strongest open,
                    // unsaved network whose last check IsNetworkCheckObsolete reports as lapsed.
                    WifiNetwork network = ScannedNetworks.FirstOrDefault(n =>
                        n.Security == WifiNetworkSecurity.None && !n.IsKnown && n.IsNetworkCheckObsolete);
                    // With no candidate, the loop waits ScanInterval; after a check it scans again
                    // straight away.
                    if (network == null)
                        await Task.Delay(ScanInterval, token);
                    else
                        await CheckNetworkAsync(network, token);
                }
            }
            catch (OperationCanceledException)
            {
                // StopDiscovery has already left the network.
            }
        }

        private async Task ScanAsync(CancellationToken token)
        {
            IsScanning = true;
            _wifiManager.StartScan();
            await Task.Delay(ScanDuration, token);

            // Saved configurations hold quoted SSIDs, so scanned names are quoted before
            // comparing.
            List<string> savedSsids = _wifiManager.ConfiguredNetworks.Select(c => c.Ssid).ToList();
            var scannedNetworks = new List<WifiNetwork>();
            // Levels are dBm, so a descending sort puts the strongest first.
            foreach (ScanResult result in _wifiManager.ScanResults.OrderByDescending(r => r.Level))
            {
                // Duplicates in one scan keep the first, strongest result. For example, "Cafe" at
                // -50 and -70 keeps level -50, and the -70 entry is skipped because the network is
                // already in this scan's list.
                if (!_networks.TryGetValue(result.Ssid, out WifiNetwork network))
                {
                    network = new WifiNetwork(result.Ssid);
                    _networks.Add(result.Ssid, network);
                }
                else if (scannedNetworks.Contains(network))
                {
                    continue;
                }

                network.Level = result.Level;
                network.Security = GetSecurity(result.Capabilities);
                network.IsKnown = savedSsids.Contains(Quote(result.Ssid));
                scannedNetworks.Add(network);
            }

            // Each scan publishes a new list; earlier references keep the old one.
            ScannedNetworks = scannedNetworks;
            IsScanning = false;
            NetworksScanned?.Invoke(this, new NetworksEventArgs(scannedNetworks));
        }

        private async Task CheckNetworkAsync(WifiNetwork network, CancellationToken token)
        {
            // The network becomes current before its state changes, so CurrentNetworkChanged
            // subscribers are attached in time to see ConnectingToNetwork.
            CurrentNetwork = network;
            network.ConnectivityState = NetworkConnectivityState.ConnectingToNetwork;

            // Builds an open configuration: a quoted SSID with no key management.
            var configuration = new WifiConfiguration { Ssid = Quote(network.Ssid) };
            configuration.AllowedKeyManagement.Set((int) KeyManagementType.None);
            _addedNetworkId = _wifiManager.AddNetwork(configuration);
            // Drops the present link, then asks to join the added network; the true argument
            // requests a connection attempt.
            _wifiManager.Disconnect();
            _wifiManager.EnableNetwork(_addedNetworkId, true);

            // Polls every 250 ms until joined or the 4 s deadline passes, which is about 16 waits.
            DateTime joinDeadline = DateTime.Now + JoinTimeout;
            while (!IsJoined(network) && DateTime.Now < joinDeadline)
            {
                await Task.Delay(JoinPollInterval, token);
            }

            if (IsJoined(network))
            {
                // The two assignments give listeners a Testing state while the request runs.
                network.ConnectivityState = NetworkConnectivityState.TestingInternetUplink;
                network.ConnectivityState = await IsInternetUplinkAvailableAsync(token)
                    ? NetworkConnectivityState.InternetUplinkVerified
                    : NetworkConnectivityState.InternetUplinkUnavailable;
            }
            else
            {
                // A failed join is recorded as NetworkConnectionLost.
                network.ConnectivityState = NetworkConnectivityState.NetworkConnectionLost;
            }

            // The check time feeds IsNetworkCheckObsolete, which keeps the network from being
            // picked again straight away.
            network.CheckTime = DateTime.Now;
            if (!_checkedNetworks.Contains(network))
                _checkedNetworks.Add(network);
            // Listeners receive a copy, not the internal list.
            CheckedNetworksChanged?.Invoke(this, new NetworksEventArgs(_checkedNetworks.ToList()));

            // Only a verified uplink keeps the network and its added configuration; every other
            // outcome removes both.
            if (network.ConnectivityState == NetworkConnectivityState.InternetUplinkVerified)
                Mode = WarraiderDiscoveryAgentMode.Connected;
            else
                LeaveCurrentNetwork();
        }

        /// <summary>
        /// Only an empty 204 answer counts; a captive portal answers with its own page.
        /// </summary>
        private async Task<bool> IsInternetUplinkAvailableAsync(CancellationToken token)
        {
            // A new client for each check, limited by UplinkTimeout.
            using (var client = new HttpClient { Timeout = UplinkTimeout })
            {
                try
                {
                    using (HttpResponseMessage response = await client.GetAsync(_context.GetString(Resource.String.UplinkCheckUrl), token))
                    {
                        return response.StatusCode == HttpStatusCode.NoContent;
                    }
                }
                catch (Exception e) when (!token.IsCancellationRequested && (e is HttpRequestException || e is TaskCanceledException))
                {
                    return false;
                }
            }
        }

        private void LeaveCurrentNetwork()
        {
            // Disconnects even if the join never completed.
            _wifiManager.Disconnect();
            if (_addedNetworkId != -1)
            {
                _wifiManager.RemoveNetwork(_addedNetworkId);
                _addedNetworkId = -1;
            }
            // Scanning if the loop still runs, Offline after StopDiscovery has cleared the
            // cancellation source.
            Mode = IsDiscoveryRunning ? WarraiderDiscoveryAgentMode.Scanning : WarraiderDiscoveryAgentMode.Offline;
            // Cleared last, so CurrentNetworkChanged listeners already see the new Mode.
            CurrentNetwork = null;
        }

        private bool IsJoined(WifiNetwork network)
        {
            WifiInfo info = _wifiManager.ConnectionInfo;
            // Joined means the supplicant has completed and the reported SSID, which is quoted,
            // matches this network.
            return info.SupplicantState == SupplicantState.Completed && info.SSID == Quote(network.Ssid);
        }

        /// <summary>
        /// WEP is tested first. For example, "[WPA2-PSK-CCMP][ESS]" gives Wpa, and "[ESS]" alone
        /// gives None.
        /// </summary>
        private static WifiNetworkSecurity GetSecurity(string capabilities)
        {
            if (capabilities.Contains("WEP"))
                return WifiNetworkSecurity.Wep;
            if (capabilities.Contains("WPA") || capabilities.Contains("RSN"))
                return WifiNetworkSecurity.Wpa;
            return WifiNetworkSecurity.None;
        }

        private static string Quote(string ssid) => "\"" + ssid + "\"";
    }
}

namespace JalbeTor.Warraider
{
    public enum WifiNetworkSecurity
    {
        None = 0,
        Wpa,
        Wep
    }

    /// <summary>
    /// The presenter turns these into panel colour and text. A checked network moves through
    /// ConnectingToNetwork and TestingInternetUplink, then ends in one of the last three, or in
    /// Disconnected when discovery stops.
    /// </summary>
    public enum NetworkConnectivityState
    {
        Disconnected = 0,
        ConnectingToNetwork,
        TestingInternetUplink,
        InternetUplinkVerified,
        InternetUplinkUnavailable,
        NetworkConnectionLost
    }
}
