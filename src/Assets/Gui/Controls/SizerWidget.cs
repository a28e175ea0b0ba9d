/*
 * Lays out child widgets in a single row or column. Each child is wrapped in a SizerItem that is
 * kept in _items. PlaceChilds, run from OnUpdateBound, stacks the items along the main axis. It
 * sizes the sizer to their total length and their largest cross size, clipped by the optional max
 * width and height, then stretches each non-spacer item to that cross size. Adding children,
 * spacers or text, and changing the limits, invalidates the bound and updates state so the layout
 * is recomputed. The static addAlignedRow helpers clear a parent, build a vertical sizer capped at
 * the parent's size, let a callback fill one horizontal row inside it, and attach the result to
 * the parent.
 */
using System;
using System.Collections.Generic;
using System.Xml.Linq;
using UnityEngine;
using Geom2d;
using Common;
using DataStructs;

namespace Gui
{
    public class SizerWidget : PanelWidget
    {
        public const string TypeName = "sizer";
        /// <summary>
        /// Main axis of the layout: Horizontal stacks items left to right, Vertical stacks them top
        /// to bottom.
        /// </summary>
        protected SizerWidget.Type _sizerType;
        private Form _form;
        
        /// <summary>
        /// A negative value means no limit in PlaceChilds; a non-negative value clips the computed
        /// size on that axis.
        /// </summary>
        private int _maxWidth = -1;
        private int _maxHeight = -1;

        /// <summary>
        /// Layout order of the wrapped children; PlaceChilds walks this list, not the base child
        /// list.
        /// </summary>
        List<SizerItem> _items = new List<SizerItem>();
        
        public SizerWidget(SizerWidget.Type sizerType, Form form) : this(sizerType)
        {
            _form = form;
        }
		
        public SizerWidget(SizerWidget.Type sizerType)
        {			
            // Reset runs here only when the object is exactly a SizerWidget; for a subclass this
            // constructor skips it.
            if (this.GetType() == typeof(SizerWidget))
            {
                this.Reset();
            }

            _sizerType = sizerType;
            
            WantFocus = false;
            MouseVisible = false;
        }

        public enum Type
        {
            Horizontal,
            Vertical
        }
		
        public override void Reset()
        {
            base.Reset();
            // Starts empty; the real size is assigned by PlaceChilds from the items.
            Size = Geom2d.Size.Empty;
        }

        /// <summary>
        /// The item list is cleared together with the base children, so PlaceChilds has nothing
        /// left to place.
        /// </summary>
        public void RemoveAllChilds()
        {
            base.RemoveAllChilds();
            _items.Clear();
            InvalidateBound();
            UpdateState();
        }

        public SizerItem AddChild(Widget theWidget)
        {
            return AddChild(theWidget, true);
        }

        /// <summary>
        /// The widget is wrapped in a new SizerItem, recorded in _items, and the item (not the
        /// widget) becomes the child. Passing false skips the relayout so a caller can set the item
        /// size first, as AddSpacer does.
        /// </summary>
        public SizerItem AddChild(Widget theWidget, bool bInvalidate)
        {
            var item = new SizerItem(theWidget);
            _items.Add(item);
            AddChild<SizerItem>(item);
            if (bInvalidate)
            {
                InvalidateBound();
                UpdateState();
                SetActualSize();
            }
            return item;
        }

        public SizerItem AddSpacer(int space)
        {
            // A null widget gives an item with no content that takes space only along the main
            // axis, e.g. AddSpacer(8) in a horizontal sizer reserves 8 wide by 0 high.
            var item = AddChild(null, false);
            if (_sizerType == SizerWidget.Type.Horizontal)
            {
                item.SetWidth(space).SetHeight(0);
            }
            else
            {
                item.SetHeight(space).SetWidth(0);
            }
            // Relayout runs once, after the spacer size is set.
            InvalidateBound();
            UpdateState();

            return item;
        }

        public RichTextWidget AddText(string textId, params object[] list)
        {
            return AddText(false, textId, list);
        }

        public RichTextWidget AddText(string text)
        {
            return AddText(false, text);
        }

        /// <summary>
        /// The text width is the room left: max width minus the current width when a max is set;
        /// with no max, or a result that is not positive, the current width is used. E.g. max 300
        /// and Width 120 give 180, while max 100 and Width 120 give -20, so 120 is used.
        /// </summary>
        public RichTextWidget AddText(bool actualSize, string text)
        {

            var maxWidth = this.getMaxWidth();
            if (maxWidth > 0)
            {
                maxWidth -= Width;
            }
            if (maxWidth <= 0)
            {
                maxWidth = Width;
            }
            return AddText(maxWidth, actualSize, text);
        }

        /// <summary>
        /// Uses the same width rule as the plain-text overload, for a text id with format
        /// arguments.
        /// </summary>
        public RichTextWidget AddText(bool actualSize, string textId, params object[] list)
        {

            var maxWidth = this.getMaxWidth();
            if (maxWidth > 0)
            {
                maxWidth -= Width;
            }
            if (maxWidth <= 0)
            {
                maxWidth = Width;
            }
            return AddText(maxWidth, actualSize, textId, list);
        }

        /// <summary>
        /// Font and text id are cleared and the literal text is set. With actualSize the widget
        /// shrinks to its measured size; otherwise it keeps maxWidth and only the height follows
        /// the wrapped text.
        /// </summary>
        public RichTextWidget AddText(int maxWidth, bool actualSize, string text)
        {
            var rt = new RichTextWidget();
            rt.Width = maxWidth;
            rt.FontId = string.Empty;
            rt.TextId = string.Empty;
            rt.Text = text;

            if (actualSize)
            {
                rt.Size = rt.GetActualSize();
            }
            else
            {
                rt.Height = rt.GetActualSize().height;
            }

            AddChild(rt);

            return rt;
        }
		
		
        public RichTextWidget AddText(int maxWidth, bool actualSize, string textId, params object[] list)
        {
            var rt = new RichTextWidget();
            rt.Width = maxWidth;
            rt.FontId = string.Empty;
            rt.TextId = textId;
			
            // Format runs before measuring, so the measured size includes the substituted
            // arguments.
            rt.Format(list);

            if (actualSize)
            {
                rt.Size = rt.GetActualSize();
            }
            else
            {
                rt.Height = rt.GetActualSize().height;
            }

            AddChild(rt);

            return rt;
        }

        /// <summary>
        /// Fluent setter; a negative width restores the unlimited width and triggers a relayout.
        /// </summary>
        public SizerWidget SetMaxWidth(int width)
        {
            _maxWidth = width;
            InvalidateBound();
            UpdateState();
            return this;
        }

        public int getMaxWidth()
        {
            return _maxWidth;
        }

        public SizerWidget SetMaxHeight(int height)
        {
            _maxHeight = height;
            InvalidateBound();
            UpdateState();
            return this;
        }

        public int getMaxHeight()
        {
            return _maxHeight;
        }

        /// <summary>
        /// Forces a state update after invalidating, then applies the actual size; addAlignedRow
        /// calls it once contents are added.
        /// </summary>
        public void UpdateSize()
        {
            InvalidateBound();
            UpdateState(UpdateOptions.Force);
            SetActualSize();
        }

        public override void OnUpdateBound()
        {
            PlaceChilds();
        }

        /// <summary>
        /// Works in two passes. First, each item is measured and placed at the running offset, and
        /// the sizer takes the sum along the main axis and the maximum across. Second, every
        /// non-spacer item is stretched across to the possibly clipped cross size. E.g. a
        /// horizontal sizer with items of 40x20 and 60x30 places them at x=0 and x=40 and becomes
        /// 100x30; with _maxWidth 80 it becomes 80x30 and both items get height 30.
        /// </summary>
        protected void PlaceChilds()
        {
            Size = Geom2d.Size.Empty;

            var maxsize = new Size();
            var item_pos = new Vector();

            foreach (var item in _items)
            {
                // The position is assigned before the item's size is added, so each item starts
                // where the previous one ended.
                item.updateSize();
                item.Position = item_pos;
                var s = item.getInternalSize();
                if (_sizerType == Type.Horizontal)
                {
                    maxsize.Width += s.Width;
                    maxsize.Height = Math.Max(maxsize.Height, s.Height);
                    item_pos.X = maxsize.Width;
                }
                else
                {
                    maxsize.Width = Math.Max(maxsize.Width, s.Width);
                    maxsize.Height += s.Height;
                    item_pos.Y = maxsize.Height;
                }
            }

            // Clipping changes only the sizer's own size; item positions computed above stay as
            // they are.
            maxsize.Width = _maxWidth < 0 ? maxsize.Width : Math.Min(maxsize.Width, _maxWidth);
            maxsize.Height = _maxHeight < 0 ? maxsize.Height : Math.Min(maxsize.Height, _maxHeight);

            Size = new Size(maxsize.Width, maxsize.Height);

            foreach (var item in _items)
            {
                // Spacers keep their zero cross size.
                if (item.isSpacer())
                    continue;
                if (_sizerType == Type.Horizontal)
                {
                    item.SetHeight(maxsize.Height);
                }
                else
                {
                    item.SetWidth(maxsize.Width);
                }
                item.UpdateState();
            }
        }

        /// <summary>
        /// Forwards to the items only; the sizer's own MouseVisible stays as the constructor left
        /// it.
        /// </summary>
        public void setMouseVisibleRecursive(bool flag)
        {
            foreach (var item in _items)
            {
                item.setMouseVisibleRecursive(flag);
            }
        }

        /// <summary>
        /// Unlike setMouseVisibleRecursive, this also sets the sizer's own Clip before recursing.
        /// </summary>
        public void setClipRecursive(bool flag)
        {
            Clip = flag;
            foreach (var item in _items)
            {
                item.setClipRecursive(flag);
            }
        }
        
        static public SizerWidget addAlignedRow(Widget parentWidget, _rowItemsFunc _rowFunc){
            return addAlignedRow(parentWidget, (Widget widget) => true, _rowFunc);
        }
        
        /// <summary>
        /// Removes the parent's children that match removeChilds (the short overload removes all of
        /// them). It then builds a vertical mainSizer holding a vertical alignedSizer capped at the
        /// parent's width and height, with one horizontal row filled by _rowFunc. The inner sizer
        /// is updated before the outer one so the outer measures the finished content, and
        /// mainSizer is added to the parent and returned.
        /// </summary>
        static public SizerWidget addAlignedRow(Widget parentWidget, Predicate<Widget> removeChilds, _rowItemsFunc _rowFunc)
        {
            parentWidget.RemoveChilds (removeChilds, true);
            var mainSizer = new SizerWidget(SizerWidget.Type.Vertical);
            {			
                var alignedSizer = new SizerWidget(SizerWidget.Type.Vertical);
                alignedSizer.SetMaxWidth(parentWidget.Width);
                alignedSizer.SetMaxHeight(parentWidget.Height);
				
                var si = mainSizer.AddChild(alignedSizer);
                // The item for the inner sizer is marked not flexible and sized to the parent's
                // width and height through the limits just set.
                si.SetFlexible(false);
                si.SetWidth(alignedSizer.getMaxWidth());
                si.SetHeight(alignedSizer.getMaxHeight());
				
                _addRowItems(alignedSizer, _rowFunc);
                alignedSizer.UpdateSize();
            }
            mainSizer.UpdateSize();
			
            parentWidget.AddChild(mainSizer);
            return mainSizer;
        }
		
        public delegate void _rowItemsFunc(SizerWidget sizer);
		
        /// <summary>
        /// The row is capped at the sizer's max width and added before the callback fills it; its
        /// height is read only after the callback has added children.
        /// </summary>
        static private void _addRowItems(SizerWidget sizer, _rowItemsFunc _func){
			
            var rowSizer = new SizerWidget(SizerWidget.Type.Horizontal);
            rowSizer.SetMaxWidth(sizer.getMaxWidth());
            var si = sizer.AddChild(rowSizer);
			
            _func(rowSizer);
			
            si.SetHeight(rowSizer.Height);
            rowSizer.UpdateSize();
        }
    }
};
