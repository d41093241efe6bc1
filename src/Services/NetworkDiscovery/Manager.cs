/*
 * Creates the discovery agent and a sound player, and plays a sound when the current network's
 * connectivity state changes. Each CurrentNetworkChanged moves the state handler from the old
 * network to the new one, so only the current network is heard. Release stops discovery and frees
 * the player; Service calls it from OnDestroy.
 */
using System;
using Android.Content;
using NotificationSound = JalbeTor.Warraider.NotificationPlayer.NotificationSound;

namespace JalbeTor.Warraider.Services.NetworkDiscovery
{
    /// <summary>
    /// Owns the discovery agent for the service and plays the sound for each state that the
    /// current network enters.
    /// </summary>
    public class Manager
    {
        private readonly NotificationPlayer _notificationPlayer;

        public Manager(Context context)
        {
            _notificationPlayer = new NotificationPlayer(context);
            Agent = new WarraiderDiscoveryAgent(context);
            Agent.CurrentNetworkChanged += AgentOnCurrentNetworkChanged;
        }

        public WarraiderDiscoveryAgent Agent { get; }

        public void Release()
        {
            Agent.StopDiscovery();
            _notificationPlayer.Release();
        }

        private void AgentOnCurrentNetworkChanged(object sender, CurrentNetworkChangedEventArgs e)
        {
            if (e.OldNetwork != null)
            {
                // Without unsubscribing, a network that is no longer current would go on playing
                // sounds.
                e.OldNetwork.ConnectivityStateChanged -= NetworkOnConnectivityStateChanged;
            }

            if (e.NewNetwork != null)
            {
                e.NewNetwork.ConnectivityStateChanged += NetworkOnConnectivityStateChanged;
            }
        }

        private void NetworkOnConnectivityStateChanged(object sender, EventArgs eventArgs)
        {
            // For example, TestingInternetUplink gives null and plays nothing, while any state not
            // listed here plays Disconnected.
            NotificationSound? sound = ((WifiNetwork) sender).ConnectivityState switch
            {
                NetworkConnectivityState.ConnectingToNetwork => NotificationSound.Connecting,
                NetworkConnectivityState.InternetUplinkVerified => NotificationSound.InternetAvailable,
                NetworkConnectivityState.InternetUplinkUnavailable => NotificationSound.InternetUnavailable,
                NetworkConnectivityState.TestingInternetUplink => null,
                _ => NotificationSound.Disconnected
            };
            if (sound != null)
                _notificationPlayer.PlaySound(sound.Value);
        }
    }
}
