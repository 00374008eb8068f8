using System.Collections.Generic;

namespace Zeroconf
{
    /// <summary>
    /// A device found by an mDNS browse: the instance name it announces itself with, its address
    /// and its services by name.
    /// </summary>
    public class ZeroconfHost : IZeroconfHost
    {
        private readonly Dictionary<string, IService> services = new Dictionary<string, IService>();

        public ZeroconfHost(string displayName, string ipAddress)
        {
            DisplayName = displayName;
            IPAddress = ipAddress;
            Id = ipAddress;
        }

        /// <summary>
        /// The instance name, e.g. "5855CA1AE288@Living Room" for an AirPlay speaker.
        /// </summary>
        public string DisplayName { get; private set; }

        public string Id { get; private set; }

        public string IPAddress { get; internal set; }

        public IReadOnlyDictionary<string, IService> Services
        {
            get { return services; }
        }

        internal void AddService(IService service)
        {
            services[service.Name] = service;
        }

        public override string ToString()
        {
            return DisplayName + " (" + IPAddress + ")";
        }
    }
}
