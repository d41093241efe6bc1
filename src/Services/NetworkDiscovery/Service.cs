/*
 * Android service that creates the Manager in OnCreate, releases it in OnDestroy and gives bound
 * clients a ServiceBinder that points back at itself. It goes to the foreground in OnCreate with
 * an empty status text. UpdateServiceNotificationText replaces that text later. OnStartCommand
 * returns Sticky, so the system restarts the service if it is killed.
 */
using Android.App;
using Android.Content;
using Android.OS;

namespace JalbeTor.Warraider.Services.NetworkDiscovery
{
    /// <summary>
    /// Foreground service that holds the Manager, so discovery outlives the activity; its
    /// notification shows the status that the presenter gives.
    /// </summary>
    [Service]
    public class Service : Android.App.Service
    {
        private const int ServiceNotificationId = 1;

        public Manager Manager { get; private set; }

        public override void OnCreate()
        {
            base.OnCreate();

            Manager = new Manager(this);
            UpdateServiceNotificationText(string.Empty);
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public override IBinder OnBind(Intent intent)
        {
            return new ServiceBinder(this);
        }

        public override void OnDestroy()
        {
            Manager.Release();

            base.OnDestroy();
        }

        public void UpdateServiceNotificationText(string text)
        {
            // Calling StartForeground again with the same id updates the notification already
            // shown instead of adding another.
            StartForeground(ServiceNotificationId, new Notification.Builder(this)
                .SetContentTitle(GetString(Resource.String.ApplicationName))
                .SetContentText(text)
                .SetSmallIcon(Resource.Mipmap.ic_launcher)
                .Build());
        }
    }
}
