/*
 * Holds one service entry of a host. The name and port are set at construction, and the port can
 * still be changed within this assembly. TXT property sets are appended, one per AddPropertySet
 * call and in call order. Properties exposes the live list read-only, so sets added later also
 * appear through it.
 */
using System.Collections.Generic;

namespace Zeroconf
{
    /// <summary>
    /// A service a host announces (for instance "_raop._tcp.local."), its port and TXT properties.
    /// </summary>
    public class ZeroconfService : IService
    {
        private readonly List<IReadOnlyDictionary<string, string>> properties = new List<IReadOnlyDictionary<string, string>>();

        public ZeroconfService(string name, int port)
        {
            Name = name;
            Port = port;
        }

        public string Name { get; private set; }

        public int Port { get; internal set; }

        public IReadOnlyList<IReadOnlyDictionary<string, string>> Properties
        {
            get { return properties; }
        }

        internal void AddPropertySet(IReadOnlyDictionary<string, string> set)
        {
            properties.Add(set);
        }

        public override string ToString()
        {
            return Name + " port " + Port;
        }
    }
}
