/*
 * Declares the analog joystick listener, its thumb image attribute indices from 0 to 2 with end at
 * 3, and its single Changed event.
 */
using Geom2d;
namespace Gui.Tablets
{
    public delegate void JoystickAnalogListener(JoystickAnalogWidget theWidget, JoystickAnalogEvents theEvent, object theParam);
    public enum JoystickAnalogWidgetAttributes
    {
        begin = 0,
        thumb_image = begin,
        thumb_image_cols,
        thumb_image_rows,
        end
    }
    public enum JoystickAnalogEvents
    {
        Changed = 0,
    }
}
