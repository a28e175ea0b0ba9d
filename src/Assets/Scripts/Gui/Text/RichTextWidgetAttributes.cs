namespace Gui
{
	/// <summary>
	/// Index range of RichTextWidget in the old index-based attribute scheme (IAttributes.GetAttributeIndex...).
	/// RichTextWidget binds its attributes by name ([BindAttribute]), so its range is empty: the indices of a
	/// subclass (ListItemWidget) start where the indices of the widgets below it start.
	/// </summary>
	public enum RichTextWidgetAttributes
	{
		begin = 0,
		end = begin
	}
}
