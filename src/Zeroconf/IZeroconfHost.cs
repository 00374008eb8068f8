/*
 * Describes a host by display name, id and IP address, with its services keyed by string.
 */
using System.Collections.Generic;

namespace Zeroconf
{
    public interface IZeroconfHost
    {
        string DisplayName { get; }

        string Id { get; }

        string IPAddress { get; }

        IReadOnlyDictionary<string, IService> Services { get; }
    }
}
