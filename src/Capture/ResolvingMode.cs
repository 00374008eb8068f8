/*
 * Three resolving modes; an unset field defaults to DragAndDrop at zero.
 */
namespace Capture
{
    public enum ResolvingMode
    {
        DragAndDrop,
        Clipboard,
        Download,
    }
}
