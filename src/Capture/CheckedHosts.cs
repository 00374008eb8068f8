/*
 * Keeps a set of host names in a ConcurrentBag. Add skips strings already present, Remove and
 * RemoveAll replace the bag with a filtered or empty one, and lookups use exact, case-sensitive
 * string equality.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Capture
{
    public class CheckedHosts
    {
        private ConcurrentBag<string> checkedHosts = new ConcurrentBag<string>();
        public CheckedHosts()
        {

        }

        public void Add(string domain)
        {
            if (!ExistInBag(domain))
            {
                checkedHosts.Add(domain);
            }
        }

        public void Remove(string domain)
        {
            if (ExistInBag(domain))
            {
                // A bag cannot delete a chosen item, so a new bag is built from every other entry.
                checkedHosts = new ConcurrentBag<string>(checkedHosts.Where(h => h != domain));
            }
        }

        public void RemoveAll()
        {
            checkedHosts = new ConcurrentBag<string>();
        }

        public bool ExistInBag(string domain)
        {
            return checkedHosts.Contains(domain);
        }

        public bool HasItemsInBag()
        {
            return !checkedHosts.IsEmpty;
        }
    }
}
