/////////////////////////////////////////////////////////////////////////
// 文件名：Gui/Widgets/TextViewWidget.cs
// 功能描述：处理文本视窗

using UnityEngine;
using System.Collections.Generic;
using Geom2d;
using Graphics;

namespace Gui
{
	// 一组文本序列
	class TextViewGroup
	{
		/// <summary>
		/// The union of every rect added so far, or Empty when the group holds none.
		/// </summary>
		protected Geom2d.Rect mBound = Geom2d.Rect.Empty;
		protected List<ImageRect> mSequence = new List<ImageRect>();

        public TextViewGroup()
        {
        }

		public Geom2d.Rect Bound				{ get { return mBound; } }
		public List<ImageRect> Sequence	{ get { return mSequence; } }

		public void Add( ImageRect theRect )
		{
			mSequence.Add(theRect);
			// The first rect becomes the bound directly. Later rects enlarge it through Union.
			if( mBound.IsEmpty ) mBound = (Geom2d.Rect)theRect;
			else mBound.Union((Geom2d.Rect)theRect);
		}

		public void Clear()
		{
			// The list and the bound are cleared together, so an emptied group reports an Empty
			// bound.
			mSequence.Clear();
			mBound = Geom2d.Rect.Empty;
		}
	}
}
