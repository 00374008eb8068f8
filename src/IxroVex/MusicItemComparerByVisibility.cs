/*
 * Orders music items by Visability descending, so a sort puts the most visible items first and
 * leaves equal values tied.
 */
using System.Collections.Generic;

namespace IxroVex
{
    public class MusicItemComparerByVisibility : IComparer<MusicUniverseBaseItem>
    {
        public int Compare(MusicUniverseBaseItem x, MusicUniverseBaseItem y)
        {
            if (x.Visability > y.Visability)
                return -1;
            else if (x.Visability < y.Visability)
                return 1;
            else
                return 0;
        }
    }
}
