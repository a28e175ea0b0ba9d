using UnityEngine;

using Geom2d;

using Log4Unity.Logging;

namespace Gui
{
	//-----------------------------------------------------------------------------
	public interface IToolTipOwner
	{
		ToolTipData 	ToolTip { get ; }
		bool 			IsMouseOver { get; }
	}
}
