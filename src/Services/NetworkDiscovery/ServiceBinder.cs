/*
 * Binder given to bound clients so that they can reach the running Service.
 */
using Android.OS;

namespace JalbeTor.Warraider.Services.NetworkDiscovery
{
    public class ServiceBinder : Binder
    {
        public ServiceBinder(Service service)
        {
            Service = service;
        }

        public Service Service { get; }
    }
}
