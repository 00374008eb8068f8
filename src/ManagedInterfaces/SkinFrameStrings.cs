namespace ManagedInterfaces
{
    /// <summary>
    /// One entry of the skin list: the skin's internal name (as stored in the settings) and the
    /// name shown to the user.
    /// </summary>
    public class SkinFrameStrings
    {
        public SkinFrameStrings(string skinName, string displayedValue)
        {
            SkinName = skinName;
            DisplayedValue = displayedValue;
        }

        public string SkinName { get; private set; }

        public string DisplayedValue { get; private set; }

        public override string ToString()
        {
            return DisplayedValue;
        }
    }
}
