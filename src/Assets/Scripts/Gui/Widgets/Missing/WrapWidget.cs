using System.Collections.Generic;
using Common;
using Geom2d;

namespace Gui
{
	/// <summary>
	/// Lays its visible children out in rows, left to right, starting a new row where the next child would
	/// pass its width (less "indent"), with "spacing" (x between children, y between rows). With auto_size it
	/// takes the height of its rows.
	/// </summary>
	public class WrapWidget : AnchorWidget
	{
		public new const string TypeName = "wrap";

		[BindAttribute("spacing")]
		protected Vector mSpacing = Vector.Empty;
		[BindAttribute("indent")]
		protected RectIndent mIndent = RectIndent.Empty;

		protected Size mContentSize = Size.Empty;

		public WrapWidget() : base()
		{
			if (GetType() == typeof(WrapWidget))
			{
				Reset();
			}
		}

		public Vector Spacing
		{
			get { return mSpacing; }
			set { if (mSpacing != value) { mSpacing = value; Invalidate(); } }
		}

		public RectIndent Indent
		{
			get { return mIndent; }
			set { if (mIndent != value) { mIndent = value; Invalidate(); } }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			WrapWidget aWidget = theWidget as WrapWidget;
			if (aWidget != null)
			{
				mSpacing = aWidget.mSpacing;
				mIndent = aWidget.mIndent;
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mSpacing = Vector.Empty;
			mIndent = RectIndent.Empty;
			mContentSize = Size.Empty;
		}

		public override Widget Clone()
		{
			return new WrapWidget().Copy(this);
		}

		/// The size of the laid out rows, with the indent.
		public override Size GetActualSize()
		{
			Arrange();
			return new Size(Width, mContentSize.height);
		}

		public override void OnChildAdded(Widget theWidget)
		{
			base.OnChildAdded(theWidget);
			Invalidate();
		}

		public override void OnChildRemoved(Widget theWidget)
		{
			base.OnChildRemoved(theWidget);
			Invalidate();
		}

		public override void OnUpdateState()
		{
			base.OnUpdateState();
			Arrange();
		}

		/// Places the children in rows.
		public void Arrange()
		{
			int aLeft = mIndent.left;
			int aRight = Width - mIndent.right;
			int anX = aLeft;
			int aY = mIndent.top;
			int aRowHeight = 0;
			int aMaxX = aLeft;
			for (LinkedListNode<Widget> it = mChilds.First; it != null; it = it.Next)
			{
				Widget aChild = it.Value;
				if (!aChild.Visible)
				{
					continue;
				}
				if (anX > aLeft && anX + aChild.Width > aRight)
				{
					anX = aLeft;
					aY += aRowHeight + mSpacing.y;
					aRowHeight = 0;
				}
				if (aChild.X != anX || aChild.Y != aY)
				{
					aChild.Position = new Vector(anX, aY);
				}
				anX += aChild.Width + mSpacing.x;
				aMaxX = System.Math.Max(aMaxX, anX - mSpacing.x);
				aRowHeight = System.Math.Max(aRowHeight, aChild.Height);
			}
			mContentSize = new Size(aMaxX + mIndent.right, aY + aRowHeight + mIndent.bottom);
		}
	}
}
