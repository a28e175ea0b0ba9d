namespace Gui
{
    /// <summary>
    /// Indexed attributes (Common.IAttributes index scheme) of AnchorWidget: none, its attributes are [BindAttribute]
    /// members. Subclasses that number their attributes (ImageWidget and JointWidget) start at end,
    /// which is 0, as their own *WidgetAttributes enums (begin = 0) expect.
    /// </summary>
    public enum AnchorWidgetAttributes
    {
        begin = 0,
        end = begin
    }
}
