/*
 * Lays out child widgets in rows inside a scrollable panel and shifts its content so that a chosen
 * child comes into view. Each bound update calls PlaceChilds, which walks the visible children in
 * list order, positions each one and adds up the content size in mBound. The ContainerType,
 * ChildSpacing and WrapWidth setters call InvalidateBound, so the layout runs again. EnsureVisible
 * and PlaceToCenter both move mOrigin, the content offset. They call UpdateState first so that
 * positions and mBound are current before they read them.
 */
using System;

namespace Gui
{
	
	public class ContainerWidget : PanelWidget
	{
		public const string TypeName = "container";
		
		public override string GetTypeName() { return TypeName; }
		
		/// <summary>
		/// Copies the base state first. The three layout settings are copied only when the source
		/// is also a ContainerWidget, and the method returns this so that Clone can chain
		/// construction and copy.
		/// </summary>
		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			ContainerWidget aContainerWidget = theWidget as ContainerWidget;
			if (aContainerWidget != null)
			{
				this.mContainerType = aContainerWidget.ContainerType;
				this.mChildSpacing = aContainerWidget.ChildSpacing;
				this.mWrapWidth = aContainerWidget.WrapWidth;
			}
			return this;
		}

        public ContainerWidget()
        {
            // Reset runs here only when the object is exactly a ContainerWidget, so a subclass
            // instance is not reset by this constructor before its own setup.
            if (this.GetType() == typeof(ContainerWidget))
                this.Reset();
        }

        /// <summary>
        /// Restores the defaults that IsDefaultAttribute checks against: Wrap layout, no spacing
        /// and a wrap width of 0, which PlaceChilds reads as the widget's own width.
        /// </summary>
        public override void Reset()
        {
            this.mContainerType = ContainerType.Wrap;
            this.mChildSpacing = Geom2d.Size.Empty;
            this.mWrapWidth = 0;
            base.Reset();
        }
		
		public override Widget Clone() { return (new ContainerWidget()).Copy(this); }
		
		/// <summary>
		/// Layout is tied to the bound update, so any setter that calls InvalidateBound reaches
		/// PlaceChilds this way.
		/// </summary>
		public override void OnUpdateBound() { this.PlaceChilds(); }
		
		#region ContainerType
		protected ContainerType mContainerType;
		public ContainerType ContainerType
		{
			get { return this.mContainerType; }
			set
			{
				this.mContainerType = value;
				this.InvalidateBound();
			}
		}
		#endregion /* !ContainerType */
		
		#region ChildSpacing
		public Geom2d.Size ChildSpacing
		{
			get { return this.mChildSpacing; }
			set
			{
				this.mChildSpacing = value;
				this.InvalidateBound();
			}
		}
		protected Geom2d.Size mChildSpacing = Geom2d.Size.Empty;
		#endregion /* !ChildSpacing */

        #region WrapWidth
        public int WrapWidth
        {
            get { return this.mWrapWidth; }
            set
            {
                this.mWrapWidth = value;
                this.InvalidateBound();
            }
        }
        protected int mWrapWidth = 0;
        #endregion /* !WrapWidth */

        /// <summary>
        /// The order must match ContainerWidgetAttributes: its begin member stands for
        /// container_type, followed by child_spacing and wrap_width.
        /// </summary>
        protected static readonly string[] mAttrNames = new string[] { "container_type", "child_spacing", "wrap_width" };
		/// <summary>
		/// This class's names are searched before the base ones, so they take precedence. The
		/// result is the position within mAttrNames.
		/// </summary>
		public override int GetAttributeIndex(string theName) { for (int i = 0; i < ContainerWidget.mAttrNames.Length; i++) if (ContainerWidget.mAttrNames[i] == theName) return i; return base.GetAttributeIndex(theName); }
		public override string GetAttributeName(int theIndex) { if (theIndex >= (int)ContainerWidgetAttributes.begin && theIndex < (int)ContainerWidgetAttributes.end) return ContainerWidget.mAttrNames[(int)theIndex]; return base.GetAttributeName(theIndex); }
		public override int GetAttrubuteCount() { return (int)ContainerWidgetAttributes.end; }
		/// <summary>
		/// Convert.ToInt32 throws on text that is not an integer and gives 0 for null. The fields
		/// are written directly, so unlike the property setters this raises no InvalidateBound.
		/// </summary>
		public override bool SetAttribute(int theIndex, string theValue)
		{
			ContainerWidgetAttributes aAttribute = (ContainerWidgetAttributes)theIndex;
			switch (aAttribute)
			{
			case ContainerWidgetAttributes.begin: this.mContainerType = (ContainerType)Convert.ToInt32(theValue); return true;
			case ContainerWidgetAttributes.child_spacing: this.mChildSpacing = Common.Convert.ToSize(theValue); return true;
            case ContainerWidgetAttributes.wrap_width: this.mWrapWidth = Convert.ToInt32(theValue); return true;
			}
			return base.SetAttribute(theIndex, theValue);
		}
        public override bool GetAttribute(int theIndex, ref string theValue)
        {
            ContainerWidgetAttributes aAttribute = (ContainerWidgetAttributes)theIndex;
            switch (aAttribute)
            {
            // The container type is written as its integer value, the same form SetAttribute
            // parses back.
            case ContainerWidgetAttributes.begin: theValue = Convert.ToInt32(this.mContainerType).ToString(); return true;
            case ContainerWidgetAttributes.child_spacing: theValue = Common.Convert.ToString(this.mChildSpacing); return true;
            case ContainerWidgetAttributes.wrap_width: theValue = Convert.ToString(this.mWrapWidth); return true;
            }
            return base.GetAttribute(theIndex, ref theValue);
        }
        public override bool IsDefaultAttribute(int _index)
        {
            ContainerWidgetAttributes aAttribute = (ContainerWidgetAttributes)_index;
            switch (aAttribute)
            {
            case ContainerWidgetAttributes.begin: return this.mContainerType == ContainerType.Wrap;
            case ContainerWidgetAttributes.child_spacing: return this.mChildSpacing.IsEmpty;
            case ContainerWidgetAttributes.wrap_width: return this.mWrapWidth == 0;
            }
            return base.IsDefaultAttribute(_index);
        }

        /// <summary>
        /// Returns false when theWidget is not a child or is already fully inside the visible area
        /// after the current origin is applied. Otherwise it shifts mOrigin so the child sits at
        /// least one spacing inside the edges, and returns true.
        /// </summary>
        public override bool EnsureVisible(Widget theWidget)
        {
            if (this.FindChild(theWidget) == null)
                return false;
            this.UpdateState();
            Geom2d.Rect aRect = theWidget.Rect;
            aRect.Offset(this.mOrigin);
            if (this.LocalRect.Contains(aRect))
                return false;
            bool aResult = false;
            // The child sticks out above, so content moves down until the child's top is one
            // spacing below the edge.
            if (aRect.pt00.y < this.mChildSpacing.height)
            {
                this.mOrigin.y += this.mChildSpacing.height - aRect.pt00.y;
                aResult = true;
            }
            else if (aRect.pt11.y > (this.Height - this.mChildSpacing.height))
            {
                // With Height 100 and spacing 5, a child spanning y 90..130 moves by max(-35, -85)
                // = -35 and its bottom lands at 95. A child spanning 10..200 moves only by
                // max(-105, -5) = -5, because a too-tall child keeps its top visible.
                this.mOrigin.y += Math.Max(this.Height - this.mChildSpacing.height - aRect.pt11.y, -(aRect.pt00.y - this.mChildSpacing.height));
                aResult = true;
            }
            // The horizontal axis follows the same rule as the vertical one, with spacing width
            // and Width.
            if (aRect.pt00.x < this.mChildSpacing.width)
            {
                this.mOrigin.x += this.mChildSpacing.width - aRect.pt00.x;
                aResult = true;
            }
            else if (aRect.pt11.x > (this.Width - this.mChildSpacing.width))
            {
                this.mOrigin.x += Math.Max(this.Width - this.mChildSpacing.width - aRect.pt11.x, -(aRect.pt00.x - this.mChildSpacing.width));
                aResult = true;
            }
            if (aResult)
                this.Invalidate();
            return true;
        }

        /// <summary>
        /// Example in Wrap mode with spacing (5,5), wrap width 100 and three 40x20 children: the
        /// first sits at (5,5), giving row width 50. The second sits at (50,5) because 50+40+5 = 95
        /// is not over 100. The third would reach 140, so it wraps to (5,30). The result is mBound
        /// 95x55.
        /// </summary>
        protected void PlaceChilds()
        {
            // An empty container ends with an empty bound and positions nothing.
            this.mBound = Geom2d.Rect.Empty; if (this.mChilds.Count == 0)
                return;
            // Placement starts one spacing in from the top-left corner.
            Geom2d.Vector aPos = new Geom2d.Vector(this.mChildSpacing);
            Geom2d.Size aRowSize = Geom2d.Size.Empty;
            this.mBound.Width = 0; this.mBound.Height = 0;
            int aWrapWidth = (this.mWrapWidth == 0) ? this.Width : this.mWrapWidth;
            for (System.Collections.Generic.LinkedListNode<Widget> it = this.mChilds.First; it != null; it = it.Next)
            {
                Widget iter = it.Value;
                if (iter == null || !iter.Visible)
                    continue;
                // The first child of a row never breaks it, so a child wider than the wrap width
                // still gets placed, alone on its row.
                if (aRowSize.Width > 0)
                {
                    bool anEndOfRow = false;
                    switch (this.mContainerType)
                    {
                    case ContainerType.Wrap: anEndOfRow = (aRowSize.width + iter.Width + this.mChildSpacing.width > aWrapWidth); break;
                    // Column mode puts every child on its own row, stacking them vertically.
                    case ContainerType.Column: anEndOfRow = true; break;
                    }
                    if (anEndOfRow)
                    {
                        aPos.x = this.mChildSpacing.width;
                        aPos.y += aRowSize.height + this.mChildSpacing.height;
                        aRowSize = Geom2d.Size.Empty;
                    }
                }
                // The child's Width and Height are read only after its UpdateState call.
                iter.Position = aPos;
                iter.UpdateState();
                
                if (iter.Height > aRowSize.height)
                {
                    aRowSize.height = iter.Height;
                    // The content height includes one trailing spacing below the tallest child of
                    // the lowest row.
                    int anRowHeight = aPos.y + aRowSize.height + this.mChildSpacing.height;
                    if (anRowHeight > this.mBound.Height)
                        this.mBound.Height = anRowHeight;
                }
                // The row width counts the leading spacing plus each child's width and the spacing
                // after it.
                aPos.x += iter.Width + this.mChildSpacing.width;
                if (aPos.x > aRowSize.width)
                {
                    aRowSize.width = aPos.x;
                    if (aRowSize.width > this.mBound.Width)
                        this.mBound.Width = aRowSize.width;
                }
            }
        }

        /// <summary>
        /// Scrolls so that theWidget sits in the middle of the view, keeping one spacing around it.
        /// The origin is then clamped to the range -mBound..0 on each axis so the content is never
        /// moved past its own extent.
        /// </summary>
        public void PlaceToCenter(Widget theWidget)
        {
            UpdateState();
            // When all content already fits there is nothing to scroll, and the child does not
            // even need to be found.
            if (this.mBound.Height <= this.Height && this.mBound.Width <= this.Width)
                return;//No need offset
            if (this.FindChild(theWidget) == null)
                return;
            Geom2d.Rect aWindRect = theWidget.Rect;
            aWindRect.Offset(this.mOrigin);
            int aWindDesireHeight = 2 * this.mChildSpacing.Height + aWindRect.Height; //Save this.mChildSpacing on top and bottom
            int aWindDesireWidth = 2 * this.mChildSpacing.Width + aWindRect.Width; //Save this.mChildSpacing on left and right
            int aCenterY = (this.Height - aWindDesireHeight) / 2; int aCenterX = (this.Width - aWindDesireWidth) / 2;
            // Starting from origin 0, with Height 100, spacing 5 and a 20-high child at content y
            // 200: desire is 30, centre is 35, and origin.y = -(200-35)+5 = -160, putting the
            // child at view y 40..60.
            this.mOrigin.y = -(aWindRect.pt00.y - aCenterY) + this.mChildSpacing.Height;
            this.mOrigin.x = -(aWindRect.pt00.x - aCenterX) + this.mChildSpacing.Width;
            this.mOrigin.y = Math.Max(this.mOrigin.y, -this.mBound.Height); this.mOrigin.y = Math.Min(this.mOrigin.y, 0);
            this.mOrigin.x = Math.Max(this.mOrigin.x, -this.mBound.Width); this.mOrigin.x = Math.Min(this.mOrigin.x, 0);
            this.Invalidate();
        }
	}
	
}
