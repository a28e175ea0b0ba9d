/*
 * Declares the drag-and-drop notifications DragManager sends: start, cancel and drop, each
 * carrying the dragged data.
 */
namespace Gui
{
    public enum DragEvent
    {
        Start,
        Cancel,
        Drop,
        CountOf
    }

    public delegate void DragListener(DragEvent theEvent, object theData);
}
