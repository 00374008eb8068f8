namespace Dialog_API
{
    /// <summary>Size of a server dialog in pixels; 0 keeps the window's own size.</summary>
    public class DialogSize
    {
        public int width;
        public int height;
    }
}
