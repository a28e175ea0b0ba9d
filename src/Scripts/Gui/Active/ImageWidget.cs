/*
 * Defines attribute indices for image widgets. Frame and icon attributes start at
 * ImageWidgetAttributes.end, which is 4, so border and horz_align are both 4.
 */
using Geom2d;


namespace Gui
{
	public enum ImageWidgetAttributes
	{
		begin		= 0,
		image		= begin,
		image_rows,
		image_cols,
		image_frame,
		end
	}

	public enum FrameWidgetAttributes
	{
		begin		= ImageWidgetAttributes.end,
		border		= begin,
		end
	}

	public enum IconWidgetAttributes
	{
		begin		= ImageWidgetAttributes.end,
		horz_align	= begin,
		vert_align,
		end
	}
}
