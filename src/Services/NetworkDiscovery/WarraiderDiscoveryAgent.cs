using Android.Content;
using JalbeTor.Warraider;
using JalbeTor.Warraider.Activities.Main;

namespace JalbeTor.Warraider.Services.NetworkDiscovery
{
    /// <summary>
    /// Offline is zero so a default value reads as offline.
    /// </summary>
    public enum WarraiderDiscoveryAgentMode
    {
        Offline = 0,
        Scanning,
        Connected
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
    /// Disconnected is zero, so a default state reads as disconnected.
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
