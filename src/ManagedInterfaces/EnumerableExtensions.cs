using System.Collections.Generic;
using System.Linq;

namespace ManagedInterfaces
{
    /// <summary>
    /// Sequence helpers used with parsed text.
    /// </summary>
    public static class EnumerableExtensions
    {
        /// <summary>
        /// The strings of the sequence that are neither null nor empty, in their order.
        /// </summary>
        public static IEnumerable<string> NotNullOrEmpty(this IEnumerable<string> source)
        {
            return source.Where(s => !string.IsNullOrEmpty(s));
        }
    }
}
