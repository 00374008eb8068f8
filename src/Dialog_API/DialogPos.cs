namespace Dialog_API
{
    /// <summary>
    /// Position of a server dialog: "center" (default), "topleft", "topright", "bottomleft",
    /// "bottomright" of the work area, with x/y as offsets from that corner.
    /// </summary>
    public class DialogPos
    {
        public string anchor = "center";
        public int x;
        public int y;
    }
}
