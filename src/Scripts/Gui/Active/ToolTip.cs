/*
 * Tooltip owners expose their tooltip data and whether the mouse is over them.
 */
using UnityEngine;

using Geom2d;


namespace Gui
{
	//-----------------------------------------------------------------------------
	public interface IToolTipOwner
	{
		ToolTipData 	ToolTip { get ; }
		bool 			IsMouseOver { get; }
	}
}
