/*
 * Places children left to right at their widths, adding per-index gaps parsed from a
 * semicolon-separated "gaps" string. It then sizes itself to the total width and the tallest child
 * before the base anchor update. Rich text children are first set to the actual width of their
 * content. Each child's width is cached the first time it is seen, so revertDefaults can restore
 * it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Geom2d;

namespace Gui
{
    // 依据富文本的Width自动改变自身的大小和位置
    public class TextFormaterWidget : AnchorWidget
    {
        public const string TypeName = "TextFormater";
        public override string GetTypeName() { return TypeName; }
        
        // 层次与容器问题，由具体的WidgetTeimpate确定
        public TextFormaterWidget()
        {
            if (GetType() == typeof(TextFormaterWidget))
            {
                Reset();
            }
        }

        // 属性
        protected string _gaps;
        /// <summary>
        /// Parsed from gaps. Entry i is added after child i, so "4;8" puts 4 after the first child,
        /// 8 after the second and nothing after later ones.
        /// </summary>
        protected List<int> _numGaps;
        [BindAttribute("gaps")]
        public string gaps
        {
            get { return _gaps; }
            protected set
            {
                if (_gaps != value)
                {
                    _gaps = value;
                    _numGaps = new List<int>();
                    // Each entry goes through Convert.ToInt32, so an empty or non-numeric entry
                    // such as the middle of "4;;8" throws.
                    string[] _strGaps = _gaps.Split(';');
                    foreach (string gap in _strGaps)
                        _numGaps.Add(Convert.ToInt32(gap));
                }
            }
        }

        public override void UpdateAnchorState()
        {
            int iIndex = 0;
            int iPosition = 0;
            int iWidth = 0;
            int iHeight = 0;
            ForEachChild(false, (child) =>
                {
                    // The width is cached before any change below, so the stored value is the
                    // width from before formatting.
                    _checkDefaultWidth(child);                    
                    int iTmpWidth = 0;
                    if (child is RichTextWidget)
                    {
                        RichTextWidget _child = child as RichTextWidget;
                        iTmpWidth = _child.GetActualSize().Width;
                        // A rich text child takes its measured content width, so the next child
                        // starts right after the visible text. Its y position is kept.
                        _child.Width = iTmpWidth;
                        _child.Position = new Vector(iPosition, _child.Position.Y);
                    }
                    else
                    {
                        iTmpWidth = child.Width;
                        child.Position = new Vector(iPosition, child.Position.Y);
                    }
                    iWidth += iTmpWidth;
                    iPosition += iTmpWidth;
                    // The gap counts toward the total width as well as the next position,
                    // including a gap listed after the last child.
                    if (_numGaps != null && _numGaps.Count > iIndex)
                    {
                        iPosition += _numGaps[iIndex];
                        iWidth += _numGaps[iIndex];
                    }                    
                    if (iHeight < child.Height)
                        iHeight = child.Height;
                    ++iIndex;
                });

            // The size is set before the base anchor update, so anchoring uses the formatted size.
            Width = iWidth;
            Height = iHeight;
            base.UpdateAnchorState();
        }

        private Dictionary<Widget, int> _widthCache = new Dictionary<Widget, int>();
        protected void _checkDefaultWidth( Widget widget )
        {
            if (!_widthCache.ContainsKey(widget))
                _widthCache.Add(widget, widget.Width);
        }

        public void revertDefaults()
        {
            // The cache is never cleared, so every child seen since creation gets its first
            // recorded width back.
            foreach (var pair in _widthCache)
            {
                pair.Key.Width = pair.Value;
            }
            Invalidate();
        }
    }
}
