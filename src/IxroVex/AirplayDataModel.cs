/*
 * Keeps a process-wide list of AirPlay receivers found through Zeroconf (Bonjour) discovery. Each
 * receiver is keyed by a display name cut from the host name, and the model also holds bindable
 * flags for whether any receiver was detected and whether AirPlay is active. addService fills the
 * list, while getAllDevicesDisplayNames and getDeviceEndPoint read it. All three lock the
 * dictionary, so discovery callbacks and UI reads can overlap.
 */
using ManagedInterfaces;
using BelsaTra.Utils;
using System.Collections.Generic;
using System.Linq;
using Zeroconf;

namespace IxroVex
{
    public class AirplayDataModel : BindableObject
    {
        public class Endpoint
        {
            public Endpoint(string ip, int port)
            {
                Ipaddress = ip;
                Port = port;
            }

            public string Ipaddress { get; }
            public int Port { get; }
        }


        /// <summary>
        /// The single shared instance, created by the static constructor; the constructor is
        /// protected, so other code reaches the model through Instance.
        /// </summary>
        public static AirplayDataModel Instance { get; private set; }

        private bool isAirplayDetected = false;
        private bool isAirplayActive = false;

        private string currentAirplayDevice = string.Empty;
        private Dictionary<string, Endpoint> allDevices = new Dictionary<string, Endpoint>();

        static AirplayDataModel()
        {
            Instance = new AirplayDataModel();
        }

        protected AirplayDataModel()
        {
        }

        #region Properties

        public bool IsAirplayDetected
        {
            get { return isAirplayDetected; }
            private set { SetAndNotify(ref isAirplayDetected, value, "IsAirplayDetected"); }
        }

        public string CurrentAirplayDevice
        {
            get { return currentAirplayDevice; }
            set { SetAndNotify(ref currentAirplayDevice, value); }
        }

        public IList<string> getAllDevicesDisplayNames()
        {
            lock (allDevices)
            {
                // Returns a copy of the keys, so callers can enumerate it while addService changes
                // the dictionary.
                return allDevices.Keys.ToList();
            }
        }

        public Endpoint getDeviceEndPoint(string deviceDisplayName)
        {
            lock (allDevices)
            {
                if (allDevices.ContainsKey(deviceDisplayName))
                {
                    return allDevices[deviceDisplayName];
                }
            }
            // An unknown name gives null rather than throwing.
            return null;
        }

        public void addService(IZeroconfHost host)
        {
            // Hosts without any service are ignored; for the rest, only the first service's port
            // is stored.
            if (host.Services.Count > 0)
            {
                Logger.Instance().WriteLog(LogLevels.LOG_LEVEL_INFO_RESOURCE_STATE,
                    $"BONJOUR detected service='{host.DisplayName}', endpoint='{host.IPAddress}', serive name='{host.Services.Values.First().Name}', port='{host.Services.Values.First().Port}'");

                lock (allDevices)
                {
                // Display Name is [secdevice.]{MAC}@{ComputerName}
                allDevices[host.DisplayName.Split(new char[] { '@' }).Last()] = new Endpoint(host.IPAddress, host.Services.Values.First().Port);

                // An entry was just added, so this always sets true; nothing shown sets it back to
                // false.
                Instance.IsAirplayDetected = allDevices.Count > 0;
                }
            }
        }

        public bool IsAirplayActive
        {
            get { return isAirplayActive; }
            set { SetAndNotify(ref isAirplayActive, value); }
        }

        #endregion

    }
}
