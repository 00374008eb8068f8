using System;
using System.Collections.Generic;
using System.Linq;

namespace IxroVex
{
    /// <summary>
    /// A filter the server offers with a radio view (for example "massrippingTrackFilter", the
    /// genres whose tracks mass recording keeps). Names are compared without regard to case.
    /// </summary>
    public class ServerSide_Filter
    {
        public ServerSide_Filter(string name, IEnumerable<string> values)
        {
            Name = name;
            Values = values != null ? values.ToList() : new List<string>();
        }

        public ServerSide_Filter(jData.broadcast.radio.filter.Filter filter)
            : this(filter != null ? filter.name : null, filter != null ? filter.values : null)
        {
        }

        public string Name { get; private set; }

        public List<string> Values { get; private set; }

        /// <summary>
        /// True when the value is one of the filter's values; a filter without values lets
        /// everything pass.
        /// </summary>
        public bool Matches(string value)
        {
            if (Values.Count == 0)
            {
                return true;
            }
            return !string.IsNullOrEmpty(value) && Values.Any(v => string.Equals(v, value, StringComparison.OrdinalIgnoreCase));
        }

        public override string ToString()
        {
            return Name + "=[" + string.Join(",", Values) + "]";
        }
    }
}
