/*
 * Binds MainActivity to the discovery service and passes the connect and disconnect on to the
 * activity's presenter. It holds the ServiceBinder in between. Bind has the service created if it
 * is not running. OnServiceConnected stores the binder and gives its Service to the presenter.
 * Unbind and OnServiceDisconnected both clear it through Disconnect.
 */
using Android.Content;
using Android.OS;
using JalbeTor.Warraider.Services.NetworkDiscovery;

namespace JalbeTor.Warraider.Activities.Main
{
    /// <summary>
    /// Keeps the binder while bound; the presenter is told of a disconnect while the binder is
    /// still reachable.
    /// </summary>
    public class MainActivityServiceConnection : Java.Lang.Object, IServiceConnection
    {
        private readonly MainActivity _mainActivity;

        public MainActivityServiceConnection(MainActivity mainActivity)
        {
            _mainActivity = mainActivity;
        }

        public ServiceBinder Binder { get; private set; }

        public void Bind(Intent intent)
        {
            _mainActivity.BindService(intent, this, Android.Content.Bind.AutoCreate);
        }

        public void Unbind()
        {
            // Disconnect runs before UnbindService so that the presenter still reaches the
            // service, which unbinding may destroy.
            Disconnect();
            _mainActivity.UnbindService(this);
        }

        public void OnServiceConnected(ComponentName name, IBinder service)
        {
            Binder = (ServiceBinder) service;
            _mainActivity.Presenter.OnWifiDiscoveryServiceConnected(Binder.Service);
        }

        public void OnServiceDisconnected(ComponentName name)
        {
            Disconnect();
        }

        private void Disconnect()
        {
            // A second call, such as Unbind after OnServiceDisconnected, stops here and does not
            // tell the presenter twice.
            if (Binder == null)
                return;

            _mainActivity.Presenter.OnWifiDiscoveryServiceDisconnecting(Binder.Service);
            Binder = null;
        }
    }
}
