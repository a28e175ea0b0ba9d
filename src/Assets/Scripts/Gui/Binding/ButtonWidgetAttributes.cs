namespace Gui
{
    /// <summary>
    /// Indexed attributes (Common.IAttributes index scheme) of ButtonWidget: none, its attributes are [BindAttribute]
    /// members. Subclasses that number their attributes (ButtonExWidget and JoystickAnalogWidget) start at end,
    /// which is 0, as their own *WidgetAttributes enums (begin = 0) expect.
    /// </summary>
    public enum ButtonWidgetAttributes
    {
        begin = 0,
        end = begin
    }
}
