/*
 * Drives the launcher screen that shows network discovery. The activity builds its presenter in
 * the constructor and binds two list views to their adapters in OnCreate. It listens to the
 * presenter's events only between OnStart and OnStop. On each Update event it redraws the switch
 * label, the current-network panel and both lists from the presenter's state. The start/stop
 * switch is wired only while the service is connected, and toggling it sets the presenter's
 * IsRunning.
 */
using System;
using Android.App;
using Android.Widget;
using Android.OS;
using Android.Graphics;
using Android.Support.V4.Content;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
using Android.Views;
using JalbeTor.Warraider.Services.NetworkDiscovery;
using Switch = Android.Widget.Switch;
using Toolbar = Android.Support.V7.Widget.Toolbar;

namespace JalbeTor.Warraider.Activities.Main
{
    /// <summary>
    /// Snapshot of the current network for the top panel. The presenter overwrites all three values
    /// together on each refresh, and Network is null when no network is current.
    /// </summary>
    public class CurrentNetwork
    {
        public string StatusText { get; set; }
        public Color Color { get; set; }
        public WifiNetwork Network { get; set; }
    }

    /// <summary>
    /// Scanned list plus whether the scanning indicator is shown. The list instance never changes,
    /// so each refresh clears and refills it.
    /// </summary>
    public class ScannedNetworks
    {
        public bool Show { get; set; }
        public System.Collections.Generic.List<WifiNetwork> Networks { get; } = new System.Collections.Generic.List<WifiNetwork>();
    }

    [Activity(MainLauncher = true, Icon = "@mipmap/ic_launcher", Label = "@string/ApplicationName")]
    public class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// Both lists use the same adapter type. The scanned-list adapter also draws the
        /// current-network panel through SetupItem.
        /// </summary>
        private ScannedNetworksListAdapter _scannedNetworksListAdapter;
        private ScannedNetworksListAdapter _checkedNetworksListAdapter;

        public MainActivity()
        {
            // The presenter exists before OnCreate runs, but it can reach the discovery agent only
            // after StartAndBindToAndroidService connects.
            Presenter = new MainActivityPresenter(this);
        }

        public MainActivityPresenter Presenter { get; }

        #region Activity Life Cycle

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.Main);

            var toolbar = FindViewById<Toolbar>(Resource.Id.toolbar);
            SetSupportActionBar(toolbar);

            _scannedNetworksListAdapter = new ScannedNetworksListAdapter(this);
            FindViewById<ListView>(Resource.Id.scannedNetworks).Adapter =
                _scannedNetworksListAdapter;

            _checkedNetworksListAdapter = new ScannedNetworksListAdapter(this);
            FindViewById<ListView>(Resource.Id.checkedNetworks).Adapter =
                _checkedNetworksListAdapter;
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Handlers are attached before binding, so the connected callback and the Update that
            // follows it find the activity listening.
            Presenter.ServiceConnected += PresenterOnServiceConnected;
            Presenter.ServiceDisconnected += PresenterOnServiceDisconnected;

            Presenter.Update += PresenterOnUpdate;

            Presenter.StartAndBindToAndroidService();
        }

        protected override void OnResume()
        {
            base.OnResume();
        }

        protected override void OnPause()
        {
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();

            // Stops the service only when discovery is off, so running discovery outlives the
            // screen. Unbinding comes before the handlers are removed.
            Presenter.UnbindAndReleaseAndroidService(!Presenter.IsRunning);

            Presenter.Update -= PresenterOnUpdate;

            Presenter.ServiceDisconnected -= PresenterOnServiceDisconnected;
            Presenter.ServiceConnected -= PresenterOnServiceConnected;
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
        }

        #endregion

        #region Presenter Events

        /// <summary>
        /// The switch gets its state before the handler is attached, so this assignment does not
        /// feed back into IsRunning.
        /// </summary>
        private void PresenterOnServiceConnected(object sender, EventArgs e)
        {
            var startStopSwitch = FindViewById<Switch>(Resource.Id.startStopSwitch);
            startStopSwitch.Checked = Presenter.IsRunning;
            startStopSwitch.CheckedChange += StartStopSwitchCheckedChange;
        }

        /// <summary>
        /// Detaching keeps toggles made while unbound from reaching IsRunning, whose setter throws
        /// when no service is bound.
        /// </summary>
        private void PresenterOnServiceDisconnected(object sender, EventArgs eventArgs)
        {
            FindViewById<Switch>(Resource.Id.startStopSwitch).CheckedChange -= StartStopSwitchCheckedChange;
        }

        /// <summary>
        /// Runs on every presenter Update and redraws everything from presenter state, whichever
        /// event caused it.
        /// </summary>
        private void PresenterOnUpdate(object sender, EventArgs eventArgs)
        {
            UpdateStartStopSwitch();
            UpdateCurrentNetwork();
            UpdateScannedNetworksList();
            UpdateCheckedNetworksList();
        }

        #endregion

        #region Control Events

        public void StartStopSwitchCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e)
        {
            // Starts or stops the agent's discovery. This throws InvalidOperationException when no
            // service is bound, which is why the handler is attached only while connected.
            Presenter.IsRunning = e.IsChecked;
        }

        #endregion

        #region Control Updates

        private void UpdateScannedNetworksList()
        {
            var scanningContainer = FindViewById<View>(Resource.Id.scanningContainer);

            // The adapter list is cleared and refilled rather than replaced, because the adapter
            // owns its Items instance.
            _scannedNetworksListAdapter.Items.Clear();

            if (Presenter.ScannedNetworks.Networks != null)
            {
                _scannedNetworksListAdapter.Items.AddRange(Presenter.ScannedNetworks.Networks);
            }

            _scannedNetworksListAdapter.NotifyDataSetChanged();
            // Invisible hides the scanning indicator but keeps its layout space.
            scanningContainer.Visibility = Presenter.ScannedNetworks.Show ? ViewStates.Visible : ViewStates.Invisible;
        }

        private void UpdateCheckedNetworksList()
        {
            _checkedNetworksListAdapter.Items.Clear();
            _checkedNetworksListAdapter.Items.AddRange(Presenter.CheckedNetworks);
            _checkedNetworksListAdapter.NotifyDataSetChanged();
        }

        private void UpdateStartStopSwitch()
        {
            // The label text is changed only on Lollipop and later; older versions keep the label
            // from the layout.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                var switchWidget = FindViewById<Switch>(Resource.Id.startStopSwitch);
                // The label follows the widget's own checked state, not the presenter's IsRunning.
                switchWidget.Text = switchWidget.Checked ? "On" : "Off";
            }
        }

        public void UpdateCurrentNetwork()
        {
            var layout = FindViewById<View>(Resource.Id.viewWifiNetwork);
            layout.SetBackgroundColor(Presenter.CurrentNetwork.Color);

            var textView = FindViewById<TextView>(Resource.Id.textStatus);
            textView.Text = Presenter.CurrentNetwork.StatusText;

            View currentView = FindViewById<View>(Resource.Id.currentNetwork);
            // With a null Network, SetupItem shows the wifi-off icon, an empty SSID and the
            // scanned colour.
            _scannedNetworksListAdapter.SetupItem(currentView, Presenter.CurrentNetwork.Network);
        }

        #endregion
    }
}
