/*
 * ResolveAsync sends one PTR question through the shared NetworkInterface, gathers every reply
 * with its sender's address, and passes a snapshot to BuildHosts once the request with its retries
 * has returned. ListenForAnnouncementsAsync instead passes each received message to BuildHosts on
 * its own and reports any hosts it yields. Both entry points depend on BuildHosts to join the
 * records. A host is reported only once an SRV record has given one of its services a port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Makaretu.Dns;

namespace Zeroconf
{
    /// <summary>
    /// Finds the hosts that offer a service type ("_raop._tcp.local." for AirPlay speakers) on the
    /// local network: a PTR query is sent, and the answers (PTR, SRV, TXT, A records) are joined
    /// into one host per service instance.
    /// </summary>
    public static class ZeroconfResolver
    {
        private static log4net.ILog logger = log4net.LogManager.GetLogger("Zeroconf");

        /// <summary>
        /// Static and shared by both entry points, so replacing it changes where every later call
        /// sends and listens.
        /// </summary>
        internal static INetworkInterface NetworkInterface { get; set; } = new MulticastNetworkInterface();

        public static async Task<IReadOnlyList<IZeroconfHost>> ResolveAsync(string protocol, TimeSpan scanTime, int retries = 2,
            int retryDelayMilliseconds = 2000, CancellationToken cancellationToken = default(CancellationToken))
        {
            // Record names are compared with their trailing dot trimmed too, so
            // "_raop._tcp.local." and "_raop._tcp.local" match.
            string serviceType = protocol.TrimEnd('.');
            var query = new Message();
            query.Questions.Add(new Question { Name = serviceType, Type = DnsType.PTR, Class = DnsClass.IN });

            // Replies are added under a lock, and the copy below is taken under the same lock, so
            // BuildHosts reads a list no late callback can change.
            var responses = new List<Tuple<string, Message>>();
            await NetworkInterface.NetworkRequestAsync(query.ToByteArray(), scanTime, retries, retryDelayMilliseconds, (address, bytes) =>
            {
                var message = new Message();
                message.Read(bytes, 0, bytes.Length);
                lock (responses)
                    responses.Add(Tuple.Create(address, message));
            }, cancellationToken).ConfigureAwait(false);

            List<Tuple<string, Message>> copy;
            lock (responses)
                copy = new List<Tuple<string, Message>>(responses);
            return BuildHosts(serviceType, copy);
        }

        /// <summary>
        /// Keeps browsing until cancelled: every announcement or answer for the service type is
        /// reported as the hosts it describes.
        /// </summary>
        public static Task ListenForAnnouncementsAsync(string protocol, Action<IReadOnlyList<IZeroconfHost>> onHostsFound, CancellationToken cancellationToken)
        {
            string serviceType = protocol.TrimEnd('.');
            return NetworkInterface.ListenForAnnouncementsAsync((adapter, address, bytes) =>
            {
                // A message that cannot be parsed or built is logged and dropped; the exception
                // does not leave this callback.
                try
                {
                    var message = new Message();
                    message.Read(bytes, 0, bytes.Length);
                    var hosts = BuildHosts(serviceType, new[] { Tuple.Create(address, message) });
                    if (hosts.Count > 0)
                        onHostsFound(hosts);
                }
                catch (Exception e)
                {
                    logger.Warn("mDNS announcement not read: " + e.Message);
                }
            }, cancellationToken);
        }

        /// <summary>
        /// One host per service instance named in a PTR record of the type. The port comes from
        /// the instance's SRV record, the properties from its TXT record, the address from the A
        /// record of the SRV target (or the sender's address).
        /// </summary>
        internal static IReadOnlyList<IZeroconfHost> BuildHosts(string serviceType, IEnumerable<Tuple<string, Message>> responses)
        {
            var hosts = new Dictionary<string, ZeroconfHost>(StringComparer.OrdinalIgnoreCase);
            // The service key keeps the trailing dot, unlike the names compared below.
            string serviceName = serviceType + ".";
            foreach (var response in responses)
            {
                // Servers may put SRV, TXT and A records in either section, so both are searched.
                var records = response.Item2.Answers.Concat(response.Item2.AdditionalRecords).ToList();
                foreach (var ptr in records.OfType<PTRRecord>().Where(p => string.Equals(p.Name.ToString().TrimEnd('.'), serviceType, StringComparison.OrdinalIgnoreCase)))
                {
                    string instance = ptr.DomainName.ToString().TrimEnd('.');
                    // For "5855CA1AE288@Living Room._raop._tcp.local" the first label,
                    // "5855CA1AE288@Living Room", becomes the display name.
                    string displayName = ptr.DomainName.Labels.Count > 0 ? ptr.DomainName.Labels[0] : instance;

                    var srv = records.OfType<SRVRecord>().FirstOrDefault(r => string.Equals(r.Name.ToString().TrimEnd('.'), instance, StringComparison.OrdinalIgnoreCase));
                    var txt = records.OfType<TXTRecord>().FirstOrDefault(r => string.Equals(r.Name.ToString().TrimEnd('.'), instance, StringComparison.OrdinalIgnoreCase));
                    // Without an SRV record or its A record, the sender's address stands in.
                    string address = response.Item1;
                    if (srv != null)
                    {
                        var a = records.OfType<ARecord>().FirstOrDefault(r => r.Name.Equals(srv.Target));
                        if (a != null)
                            address = a.Address.ToString();
                    }

                    ZeroconfHost host;
                    // The first PTR for an instance creates the host; a later one changes its
                    // address only if it came with an SRV record.
                    if (!hosts.TryGetValue(instance, out host))
                    {
                        host = new ZeroconfHost(displayName, address);
                        hosts[instance] = host;
                    }
                    else if (srv != null)
                    {
                        host.IPAddress = address;
                    }

                    // Port 0 marks a service seen only through a PTR record.
                    var service = new ZeroconfService(serviceName, srv != null ? srv.Port : 0);
                    if (txt != null)
                    {
                        // Each string is split at its first '=': "a=b=c" gives key "a" with value
                        // "b=c", "flag" gives an empty value, and for a repeated key the first one
                        // wins.
                        service.AddPropertySet(txt.Strings.Select(s => s.Split(new[] { '=' }, 2))
                            .GroupBy(kv => kv[0]).ToDictionary(g => g.Key, g => g.First().Length > 1 ? g.First()[1] : string.Empty));
                    }
                    // A service with an SRV record replaces the stored one; one without only fills
                    // an empty slot, so it never overwrites a known port with 0.
                    if (srv != null || !host.Services.ContainsKey(serviceName))
                        host.AddService(service);
                }
            }
            // Instances never seen with a nonzero SRV port are left out.
            return hosts.Values.Where(h => h.Services.Values.Any(s => s.Port > 0)).Cast<IZeroconfHost>().ToList();
        }
    }
}
