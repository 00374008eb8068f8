// Replaces BelsaTra.Utils.HighPerfCounterNET of the maker's BelsaTra.Utils library: a named high resolution
// stop watch for timing code.
using System.Diagnostics;

namespace BelsaTra.Utils
{
    public class HighPerfCounterNET
    {
        private readonly Stopwatch watch = new Stopwatch();

        public HighPerfCounterNET(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public void Start()
        {
            watch.Start();
        }

        public void Stop()
        {
            watch.Stop();
        }

        public void Reset()
        {
            watch.Reset();
        }

        /// <summary>Measured time in milliseconds (with fractions).</summary>
        public double TotalMillis()
        {
            return watch.Elapsed.TotalMilliseconds;
        }

        public override string ToString()
        {
            return Name + ": " + TotalMillis().ToString("F3") + " ms";
        }
    }
}
