using System;
using System.Collections.Generic;

namespace ManagedInterfaces
{
    /// <summary>
    /// Collects the interfaces the components offer each other during start, keyed by interface
    /// type. A later registration of the same type replaces the earlier one.
    /// </summary>
    public class InterfacesCollector
    {
        private readonly Dictionary<Type, object> interfaces = new Dictionary<Type, object>();
        private readonly object sync = new object();

        public void addInterface<T>(T implementation) where T : class
        {
            if (implementation == null)
            {
                throw new ArgumentNullException("implementation");
            }
            lock (sync)
            {
                interfaces[typeof(T)] = implementation;
            }
        }

        /// <summary>
        /// The registered implementation of T, or null when no component offers it.
        /// </summary>
        public T getInterface<T>() where T : class
        {
            lock (sync)
            {
                object implementation;
                return interfaces.TryGetValue(typeof(T), out implementation) ? (T)implementation : null;
            }
        }

        public bool hasInterface<T>() where T : class
        {
            return getInterface<T>() != null;
        }
    }
}
