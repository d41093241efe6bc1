/*
 * Connects the main screen to the background service. It starts and binds the service, and once
 * told the service is connected it subscribes to the discovery agent's events. Agent state is
 * copied into CurrentNetwork, ScannedNetworks and CheckedNetworks, then Update is raised so the
 * activity redraws. It also follows the current network's ConnectivityStateChanged event, moving
 * that subscription whenever the agent changes network. The status text is pushed to the service
 * notification. The agent is reached through the binder, so IsRunning reads false and its setter
 * throws while nothing is bound.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using JalbeTor.Warraider.Services.NetworkDiscovery;

namespace JalbeTor.Warraider.Activities.Main
{
    public class MainActivityPresenter
    {
        private readonly MainActivity _mainActivity;
        private MainActivityServiceConnection _serviceConnection;

        /// <summary>
        /// Null whenever the connection, its binder or its service is missing, which includes
        /// before binding and after unbinding.
        /// </summary>
        private Manager Manager => _serviceConnection?.Binder?.Service?.Manager;

        public CurrentNetwork CurrentNetwork { get; } = new CurrentNetwork();
        public ScannedNetworks ScannedNetworks { get; } = new ScannedNetworks();
        /// <summary>
        /// A copy of the agent's checked list, replaced whole on each CheckedNetworksChanged.
        /// </summary>
        public List<WifiNetwork> CheckedNetworks { get; } = new List<WifiNetwork>();

        #region Events

        public event EventHandler ServiceConnected;
        public event EventHandler ServiceDisconnected;
        public event EventHandler Update;

        #endregion

        #region Life Cycle

        public MainActivityPresenter(MainActivity mainActivity)
        {
            _mainActivity = mainActivity;
        }

        public void StartAndBindToAndroidService()
        {
            // Starting the service before binding keeps it alive after unbinding until StopService
            // is called.
            var intent = new Intent(_mainActivity, typeof(Service));
            _mainActivity.StartService(intent);
            // Each call creates a new connection; UnbindAndReleaseAndroidService drops the
            // previous one.
            _serviceConnection = new MainActivityServiceConnection(_mainActivity);
            _serviceConnection.Bind(intent);
        }

        public void UnbindAndReleaseAndroidService(bool stopService)
        {
            // Clearing the field makes Manager null at once, so IsRunning reads false afterwards.
            _serviceConnection?.Unbind();
            _serviceConnection = null;
            if (stopService) _mainActivity.StopService(new Intent(_mainActivity, typeof(Service)));
        }

        /// <summary>
        /// Order matters here: agent handlers are attached first, then ServiceConnected lets the
        /// activity wire its switch, then the current network is followed, and finally a full
        /// refresh raises Update.
        /// </summary>
        internal void OnWifiDiscoveryServiceConnected(Service service)
        {
            SetupEventHandlers();

            OnServiceConnected();

            // CurrentNetworkChanged reports only later changes, so a network already current at
            // connect time is subscribed here.
            WifiNetwork network = Manager.Agent.CurrentNetwork;
            if (network != null)
            {
                network.ConnectivityStateChanged += NetworkOnConnectivityStateChanged;
                
            }

            UpdateAll();
        }

        /// <summary>
        /// Undoes the connect path while Manager is still reachable, before _serviceConnection is
        /// cleared below.
        /// </summary>
        internal void OnWifiDiscoveryServiceDisconnecting(Service service)
        {
            WifiNetwork network = Manager.Agent.CurrentNetwork;
            if (network != null)
            {
                network.ConnectivityStateChanged -= NetworkOnConnectivityStateChanged;
            }

            ReleaseEventHandlers();

            // From here on Manager is null, so the final Update shows the switch state with no
            // service.
            _serviceConnection = null;
            
            OnServiceDisconnected();
            OnUpdate();
        }

        #endregion

        #region Android Service

        /// <summary>
        /// The setter ignores a value equal to the agent's current state, so repeated switch events
        /// do not restart discovery.
        /// </summary>
        public bool IsRunning
        {
            get { return Manager != null && Manager.Agent.IsDiscoveryRunning; }
            set
            {
                if (Manager == null)
                    throw new InvalidOperationException();

                if (Manager.Agent.IsDiscoveryRunning == value)
                    return;

                if (value)
                    Manager.Agent.StartDiscovery();
                else
                    Manager.Agent.StopDiscovery();
            }
        }

        /// <summary>
        /// Every handler added here is removed in ReleaseEventHandlers; attaching twice without
        /// releasing would refresh twice per event.
        /// </summary>
        private void SetupEventHandlers()
        {
            Manager.Agent.DiscoveryChanged += AgentOnDiscoveryChanged;
            Manager.Agent.ScanningChanged += AgentOnScanningChanged;

            Manager.Agent.NetworksScanned += AgentNetworksScanned;
            Manager.Agent.CheckedNetworksChanged += AgentOnCheckedNetworksChanged;

            Manager.Agent.CurrentNetworkChanged += AgentOnCurrentNetworkChanged;
        }

        public void ReleaseEventHandlers()
        {
            Manager.Agent.CurrentNetworkChanged -= AgentOnCurrentNetworkChanged;

            Manager.Agent.CheckedNetworksChanged -= AgentOnCheckedNetworksChanged;
            Manager.Agent.NetworksScanned -= AgentNetworksScanned;

            Manager.Agent.ScanningChanged -= AgentOnScanningChanged;
            Manager.Agent.DiscoveryChanged -= AgentOnDiscoveryChanged;
        }

        private void AgentOnDiscoveryChanged(object sender, RunnableEventArgs eventArgs)
        {
            UpdateAll();
        }

        private void AgentOnScanningChanged(object sender, RunnableEventArgs runnableEventArgs)
        {
            UpdateAll();
        }

        /// <summary>
        /// Refreshes only the scanned list; scanning start and end come through ScanningChanged
        /// instead.
        /// </summary>
        private void AgentNetworksScanned(object sender, NetworksEventArgs e)
        {
            UpdateScannedNetworks();
        }

        private void AgentOnCheckedNetworksChanged(object sender, NetworksEventArgs e)
        {
            // The event's list is copied, so later changes to the agent's list do not show until
            // the next event.
            CheckedNetworks.Clear();
            CheckedNetworks.AddRange(e.WifiNetworks);
            OnUpdate();
        }

        private void AgentOnCurrentNetworkChanged(object sender, CurrentNetworkChangedEventArgs e)
        {
            // Moves the connectivity subscription from the old network to the new one, so a
            // dropped network no longer refreshes the panel.
            if (e.OldNetwork != null)
            {
                e.OldNetwork.ConnectivityStateChanged -= NetworkOnConnectivityStateChanged;
            }

            if (e.NewNetwork != null)
            {
                e.NewNetwork.ConnectivityStateChanged += NetworkOnConnectivityStateChanged;
            }

            UpdateCurrentNetwork();
        }

        private void NetworkOnConnectivityStateChanged(object sender, EventArgs eventArgs)
        {
            UpdateCurrentNetwork();
        }

        /// <summary>
        /// Raises Update twice, once from each step.
        /// </summary>
        private void UpdateAll()
        {
            UpdateCurrentNetwork();
            UpdateScannedNetworks();
        }

        private void UpdateCurrentNetwork()
        {
            // With no Manager, Network becomes null and the panel shows its no-network state.
            CurrentNetwork.Network = Manager?.Agent.CurrentNetwork;
            CurrentNetwork.Color = GetColorFromNetworkState(_mainActivity, CurrentNetwork.Network);
            CurrentNetwork.StatusText = GetStatusTextFromNetworkState(CurrentNetwork.Network);
            // The notification is updated only while a service is bound.
            _serviceConnection?.Binder?.Service?.UpdateServiceNotificationText(CurrentNetwork.StatusText);
            OnUpdate();
        }

        private void UpdateScannedNetworks()
        {
            ScannedNetworks.Networks.Clear();
            ScannedNetworks.Networks.AddRange(Manager?.Agent.ScannedNetworks ?? Enumerable.Empty<WifiNetwork>());
            ScannedNetworks.Show = Manager?.Agent.IsScanning ?? false;
            OnUpdate();
        }

        /// <summary>
        /// Picks a colour resource from the state. With no network, or with Disconnected or
        /// InternetUplinkUnavailable, the result depends on whether the agent is scanning.
        /// NetworkConnectionLost always uses the disconnected colour. Connecting and testing share
        /// one colour, and a verified uplink gets another. Any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private Color GetColorFromNetworkState(Context context, WifiNetwork network)
        {
            int resourceId;

            if (network != null)
            {
                switch (network.ConnectivityState)
                {
                    case NetworkConnectivityState.Disconnected:
                    case NetworkConnectivityState.InternetUplinkUnavailable:
                        resourceId = Manager.Agent.IsScanning ? Resource.Color.stateScanning : Resource.Color.stateDisconnected;
                        break;
                    case NetworkConnectivityState.NetworkConnectionLost:
                        resourceId = Resource.Color.stateDisconnected;
                        break;
                    case NetworkConnectivityState.ConnectingToNetwork:
                    case NetworkConnectivityState.TestingInternetUplink:
                        resourceId = Resource.Color.stateConnecting;
                        break;
                    case NetworkConnectivityState.InternetUplinkVerified:
                        resourceId = Resource.Color.stateConnected;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                resourceId = Manager.Agent.IsScanning ? Resource.Color.stateScanning : Resource.Color.stateDisconnected;
            }

            // ContextCompat.GetColor returns a packed ARGB int, which is wrapped as a Color for
            // the background.
            return new Color(Android.Support.V4.Content.ContextCompat.GetColor(context, resourceId));
        }

        /// <summary>
        /// Follows the same cases as the colour mapping. For example, NetworkConnectionLost, which
        /// the agent sets when a join times out or a link drops, reads "Timeout" but uses the
        /// disconnected colour.
        /// </summary>
        private string GetStatusTextFromNetworkState(WifiNetwork network)
        {
            string result = string.Empty;

            if (network != null)
            {
                switch (network.ConnectivityState)
                {
                    case NetworkConnectivityState.Disconnected:
                    case NetworkConnectivityState.InternetUplinkUnavailable:
                        result = Manager.Agent.IsScanning ? "Scanning" : "Disconnected";
                        break;
                    case NetworkConnectivityState.NetworkConnectionLost:
                        result = "Timeout";
                        break;
                    case NetworkConnectivityState.ConnectingToNetwork:
                        result = "Connecting";
                        break;
                    case NetworkConnectivityState.TestingInternetUplink:
                        result = "Verifying";
                        break;
                    case NetworkConnectivityState.InternetUplinkVerified:
                        result = "Connected";
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            else
            {
                result = Manager.Agent.IsScanning ? "Scanning" : "Disconnected";
            }

            return result;
        }

        #endregion

        #region Event Invokers

        /// <summary>
        /// Raised synchronously; every refresh step ends here, so the activity redraws once per
        /// call.
        /// </summary>
        protected virtual void OnUpdate()
        {
            Update?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnServiceConnected()
        {
            ServiceConnected?.Invoke(this, EventArgs.Empty);
        }

        protected virtual void OnServiceDisconnected()
        {
            ServiceDisconnected?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
