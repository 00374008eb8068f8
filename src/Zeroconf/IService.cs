/*
 * Describes a service by name and port, with a read-only list of string property dictionaries.
 */
using System.Collections.Generic;

namespace Zeroconf
{
    public interface IService
    {
        string Name { get; }

        int Port { get; }

        IReadOnlyList<IReadOnlyDictionary<string, string>> Properties { get; }
    }
}
