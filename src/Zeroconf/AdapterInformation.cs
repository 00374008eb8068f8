namespace Zeroconf
{
    /// <summary>
    /// The network adapter an mDNS message arrived on: its address and name.
    /// </summary>
    public class AdapterInformation
    {
        public AdapterInformation(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; private set; }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name + ": " + Address;
        }
    }
}
