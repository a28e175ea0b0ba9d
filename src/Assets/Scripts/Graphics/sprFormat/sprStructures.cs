/*
 * Defines enumerations for sprite atlases, batching, alignment and image rect kinds. The attribute
 * enums run from begin to end, so end equals their attribute count.
 */
namespace Graphics
{
	public enum AtlasAttributes
	{
		begin				=0,
		reserved			=begin,
		separate_alpha,
		alpha_image,
		end
	}
	public enum AtlasElementAttributes
	{
		begin				=0,
		path				=begin,
		rect,
		rows,
		cols,
		end
	}
	
	public enum BatchType
	{
		Quad 				= 0,
		Lines
	}

	public enum HorzAlign
	{
		left				=-1,
		center				=0,
		right				=1
	};

	/// <summary>
	/// GlyphWithBorder is 4 rather than 3, so each value is a distinct bit.
	/// </summary>
	public enum ImageRectType
	{
		Image			= 0,
		GlyphChannel1 	= 1,
		GlyphChannel2	= 2,
		GlyphWithBorder	= 4,
	}

	public enum VertAlign
	{
		top					=-1,
		center				=0,
		bottom				=1
	}
}
