/*
 * Holds the enums that GUI descriptions and widgets share. These cover resource types and their
 * attribute indices, description and platform filters, form anchoring and sizing, per-widget
 * attribute ranges and tutorial parts. Each attribute enum runs from begin to end, so end is its
 * attribute count. A derived enum starts its begin at a parent enum's end, so its indices continue
 * the parent's numbering and never overlap it.
 */
using UnityEngine;

using Geom2d;


namespace Gui
{
	//-----------------------------------------------------------------------------
	// Resources
	//-----------------------------------------------------------------------------
	public enum ResourceType
	{
		/// <summary>
		/// Unknown is 0, so a default value names no resource type.
		/// </summary>
		Unknown	= 0,
		Image,
		Font,
		Cursor,
		Sound,
		Atlas
	}
	//-----------------------------------------------------------------------------
	// Attributes
	//-----------------------------------------------------------------------------
	// Resource attributes
	//-----------------------------------------------------------------------------
	public enum ResourceAttribute
	{
		/// <summary>
		/// id, group and path take 0, 1 and 2. end is 3, which is where every resource-specific
		/// enum below begins.
		/// </summary>
		begin	= 0,
		id		= begin,
		group,
		path,
		end,
	}
	//-----------------------------------------------------------------------------
	public enum ImageResourceAttribute	
	{
		/// <summary>
		/// cols is 3 and rows is 4, continuing after path, and end is 5.
		/// </summary>
		begin	= ResourceAttribute.end,
		cols	= begin,
		rows,
		end
	}
	//-----------------------------------------------------------------------------	
	public enum SoundResourceAttribute	
	{
		begin	= ResourceAttribute.end,
		volume	= begin,
		auto_upload,
		end
	}
	//-----------------------------------------------------------------------------	
	public enum AtlasResourceAttribute	
	{
		begin	= ResourceAttribute.end,
		reserved	= begin,
		end
	}
	//-----------------------------------------------------------------------------
	public enum FontResourceAttribute
	{
		begin	= ResourceAttribute.end,
		tags 	= begin,
		end
	}
	//-----------------------------------------------------------------------------
	public enum CursorResourceAttribute	
	{
		begin	= ResourceAttribute.end,
		hotspot	= begin,
		end
	}
	//-----------------------------------------------------------------------------
	// Widget attributes
	//-----------------------------------------------------------------------------
	public enum DescriptionAttributes
	{
		begin	= 0,
		alias	= begin,
		type,
		end
	}
	//-----------------------------------------------------------------------------
	public enum DescriptionItemAttributes
	{
		begin	= 0,
		/// <summary>
		/// platform is 0 through device at 4, and end is 5.
		/// </summary>
		platform = begin,
		socialnetwork,
		resolution,
		file,
		device,
		end
	}
	//-----------------------------------------------------------------------------
	public enum Platform
	{
		/// <summary>
		/// Values are powers of two so platforms can be OR-combined into a mask. Any sets all five
		/// bits, giving 31.
		/// </summary>
		Pc				= 1,
		Ios				= 2,
		Android			= 4,
		WP8				= 8,
		MetroTablet		= 16,

		Any				= (Pc|Ios|Android|WP8|MetroTablet)
	}
	//-----------------------------------------------------------------------------
	public enum Resolution
	{
		/// <summary>
		/// These are plain indices, not flags. RES_ANY is 3, the value after the three concrete
		/// sizes, so it cannot be tested with a bit mask the way Platform.Any can.
		/// </summary>
		RES_1280x800	= 0,
		RES_1024x600	= 1,
		RES_800x480 	= 2,
		RES_ANY 		= 3,
	}
	//-----------------------------------------------------------------------------
	public enum JointWidgetAttributes	
	{
		begin	= 0,
		offset	= begin,
		end
	}
	//-----------------------------------------------------------------------------
	public enum FormAttributes	
	{
		/// <summary>
		/// horz_anchor is set to 0 directly rather than to begin; the value is the same, and end
		/// comes out as 7.
		/// </summary>
		begin	= 0,
		horz_anchor = 0,
		vert_anchor,
		auto_size,
		tooltip_form,
		tooltip_delay,
		sound_button,
		sound_checkbox,
		end
	}
	//-----------------------------------------------------------------------------
	public enum WidgetHorzAnchor
	{
		/// <summary>
		/// None is -2 so that Left, Center and Right keep -1, 0 and 1, the same values HorzAlign
		/// uses.
		/// </summary>
		None  	   = -2,
		Left       = -1,
		Center		= 0,
		Right		= 1
	};
    //-----------------------------------------------------------------------------
	public enum WidgetVertAnchor
	{
		None       = -2,
		Top        = -1,
		Center        = 0,
		Bottom        = 1
	};
    //-----------------------------------------------------------------------------
	public enum WidgetAutoSize
	{
		/// <summary>
		/// The values are consecutive: None 0, Width 1, Height 2, Fill 3.
		/// </summary>
		None =  0,
		Width	=  1,
		Height,
		Fill
	}
	//-----------------------------------------------------------------------------
	public enum FillWidgetAttributes
	{
		begin	= 0,
		color	= begin,
		end
	}
	//-----------------------------------------------------------------------------
	public enum CheckboxWidgetAttributes
	{
		/// <summary>
		/// Checkbox attributes follow image attributes, with tooltip at 4 and end at 5.
		/// ActiveCheckbox and CheckboxEx both start at 5, so their first attributes share index 5.
		/// </summary>
		begin	= ImageWidgetAttributes.end,
		tooltip	= begin,
		end
	}
	//-----------------------------------------------------------------------------
	public enum ActiveCheckboxWidgetAttributes
	{
		begin				= CheckboxWidgetAttributes.end,
		animation_interval	= begin,
		end
	}
	//-----------------------------------------------------------------------------
	public enum CheckboxExWidgetAttributes
	{
		/// <summary>
		/// font is 5 through wordwrap at 12, and end is 13.
		/// </summary>
		begin	= CheckboxWidgetAttributes.end,
		font	= begin,
		text,
		text_horz_align,
		text_vert_align,
		text_color,
		text_indent,
		line_spacing,
		wordwrap,
		end
	}
	//-----------------------------------------------------------------------------
	public enum HintAreaWidgetAttributes
	{
		begin	= 0,
		tooltip	= begin,
		end
	}
	//-----------------------------------------------------------------------------
	public enum MaterialDrawerWidgetAttributes
	{
		/// <summary>
		/// shader is 4 through offset at 9, and end is 10.
		/// </summary>
		begin	= ImageWidgetAttributes.end,
		shader	= begin,
		color,
		autostart,
		cycles,
		period,
		offset,
		end
	}
	//-----------------------------------------------------------------------------
	public enum ContainerType
	{
		/// <summary>
		/// Wrap is 0, so a default ContainerType is Wrap.
		/// </summary>
		Wrap	= 0,
		Row,
		Column
	}
	//-----------------------------------------------------------------------------
	public enum ContainerWidgetAttributes
	{
		begin			= 0,
		container_type	= begin,
		child_spacing,
		wrap_width,
		end
	}
	//-----------------------------------------------------------------------------
	public enum TextViewWidgetAttributes
	{
		begin				= 0,
		vert_scroll_bar		= begin,
		horz_scroll_bar,
		wheel_scroll_speed,
		end
	}
    //-----------------------------------------------------------------------------
	public enum ListItemWidgetAttributes	
	{
		begin	= 0,
		image	= begin,
		image_rows,
		image_cols,
		border,
		end
	}
	//-----------------------------------------------------------------------------
	public enum ListViewItemWidgetAttributes	
	{
		begin		= 0,
		reserved	= begin,
		end
	}
    //-----------------------------------------------------------------------------
	public enum ListWidgetAttributes	
	{
		begin	    = 0,
		/// <summary>
		/// font is 0 through item_border at 11, and end is 12.
		/// </summary>
		font	    = begin,
		horz_align,
		vert_align,
		color,
		indent,
		wordwrap,
		item_image,
		item_image_rows,
		item_image_cols,
		item_spacing,
		item_size,
		item_border,
		end
	};
	//-----------------------------------------------------------------------------
	public enum ListViewWidgetAttributes
	{
		/// <summary>
		/// Values are set explicitly: begin is 3, reserved is 4 and end is 5.
		/// </summary>
		begin		= 3,
		reserved	= 4,
		end
	}
	//-----------------------------------------------------------------------------
	public enum TestItemWidgetAttributes	
	{
		begin	= 0,
		reserved	= begin,
		end,
		/// <summary>
		/// RESERVED and COUNT are aliases for reserved (0) and end (1).
		/// </summary>
		RESERVED = reserved, COUNT = end
	}
    //-----------------------------------------------------------------------------
	public enum ButtonExWidgetAttributes	
	{
		begin	= 0,
		/// <summary>
		/// icon is 0 through text_color_disable at 10, and end is 11.
		/// </summary>
		icon    = begin,
		icon_rows,
		icon_cols,
		icon_horz_align,
		icon_vert_align,
		icon_indent,
		icon_press_offset,
		text_color_normal,
		text_color_active,
		text_color_pressed,
		text_color_disable,
		end
	}
    //-----------------------------------------------------------------------------
	public enum ScrollBarOrientation			
	{
		/// <summary>
		/// Uses the same order and values as ProgressOrientation: east 0, north 1, west 2, south 3.
		/// </summary>
		east	= 0,
		north,
		west,
		south
	}
	//-----------------------------------------------------------------------------
	public enum ScrollBarStretchMode
	{
		bound = 0,
		without_button
	}
	//-----------------------------------------------------------------------------
    public enum ScrollBarWidgetAttributes
	{
		/// <summary>
		/// image is 0 through auto_hide at 14, and end is 15. The button and thumb images list cols
		/// before rows, unlike ImageWidgetAttributes, so each index must be looked up rather than
		/// assumed.
		/// </summary>
		begin = 0,
		image = begin,
		border,
		stretch_mode,
		orientation,
		range,
		inc_image,
		inc_image_cols,
		inc_image_rows,
		dec_image,
		dec_image_cols,
		dec_image_rows,
		thumb_image,
		thumb_image_cols,
		thumb_image_rows,
		auto_hide,
			
		end
	}
	//-----------------------------------------------------------------------------
	public enum ProgressOrientation
	{
		east	= 0,
		north,
		west,
		south
	}
	//-----------------------------------------------------------------------------
	public enum ProgressWidgetAttributes
	{
		/// <summary>
		/// image is 0 through value at 4, and end is 5.
		/// </summary>
		begin	= 0,
		image	= begin,
		image_cols,
		image_rows,
		orientation,
		value,
		end
	}
    //-----------------------------------------------------------------------------
	public enum SliderWidgetAttributes
	{
		/// <summary>
		/// Slider attributes extend progress attributes: thumb_image is 5, thumb_image_cols 6 and
		/// thumb_image_rows 7, with end at 8.
		/// </summary>
		begin	= ProgressWidgetAttributes.end,
		
		thumb_image		= begin,
		thumb_image_cols,
		thumb_image_rows,
		end
	}
    //-----------------------------------------------------------------------------
	public enum ComboBoxWidgetAttributes	
	{
		begin	= 0,
		back_image	= begin,
		back_image_rows,
		back_image_cols,
		/// <summary>
		/// The explicit 3 and 4 match what the implicit numbering would give, so list_item_wordwrap
		/// is 6 and end is 7.
		/// </summary>
		list_form		= 3,
		list_item_size	= 4,
		list_item_indent,
		list_item_wordwrap,
		end
	};
    //-----------------------------------------------------------------------------
	public enum AnimationWidgetAttributes
	{
		/// <summary>
		/// fps is 4, is_play 5 and loop 6, with end at 7.
		/// </summary>
		begin	= 	ImageWidgetAttributes.end,
		fps		=	begin,
		is_play,
		loop,
		end
	};
	//-----------------------------------------------------------------------------
	public enum ArrowWidgetDirections
	{
		/// <summary>
		/// The corners are numbered clockwise from top_left at 0 to bottom_left at 3.
		/// </summary>
		top_left = 0,
		top_right,
		bottom_right,
		bottom_left,
	}
	//-----------------------------------------------------------------------------
	public enum AwardDialogReason
	{
		None = 0,
		Achievement
	}
	//-----------------------------------------------------------------------------
	public enum TutorialPart
	{
		/// <summary>
		/// Values are implicit and consecutive, with End at 35. Inserting a part anywhere except
		/// just before End renumbers every later part.
		/// </summary>
		AllParts = 0,
		Start,
		Battle_Select,
		Battle,
		Resourses,
		Quest,
		Quest_Army_Close,
		Quest_Army,
		Quest_Pass,
		Level,
		Quest_2_Pass,
		Win,
		FinalPart,
		Close_Equip,
		Quest_2,
		Node,
		Resurrection,
		SpellBook,
		Shop,
		Patrol,
		Close_Kraft,
		Kraft,
		Reinforce,
		Reinforce_Shown,
		PVP,
		Post,
		Invite,
		Invite1,
		Invite2,
		Invite3,
		Equip,
		Map_Node,
		Map_Stamina,
		Quest_3,
		Shop_2,
		End
	}
}
