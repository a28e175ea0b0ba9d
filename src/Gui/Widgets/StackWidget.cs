/*
 * Lays children out in a line along X or Y and centres each one on the other axis. OnUpdateState
 * first force-updates each child's own state so their sizes are current, then chooses one of three
 * modes. With stackResize, the widget shrinks to fit the children plus spacing. With
 * stackDisperse, gaps are computed so the children spread over the widget's length. Otherwise,
 * children are placed stackSpacing apart and the whole run is positioned by stackAlign. These
 * settings are bound to layout attributes through BindAttribute.
 */
using UnityEngine;
using Geom2d;

namespace Gui
{
    /// <summary>
    /// Stack widget, alias stack.
    /// </summary>
    public class StackWidget : AnchorWidget
    {
        //---------------------------------------
        public const string TypeName = "stack";
        public override string GetTypeName() { return TypeName; }

        //---------------------------------------
        //层次与容器相关
        public StackWidget()
        {
            // Reset runs here only when the object is exactly a StackWidget.
            if (GetType() == typeof(StackWidget))
            {
                Reset();
            }
        }
        //---------------------------------------
        //属性相关
        public enum StackAxis
        {
            X,
            Y
        }
        public enum StackAlign
        {
            /// <summary>
            /// In _getStartPos, Tail starts the run at 0, Head pushes it to the far end, and Center
            /// splits the leftover space evenly.
            /// </summary>
            Tail,
            Center,
            Head
        }
        [BindAttribute("stack_axis")]
        public StackAxis stackAxis { get; set; }

        [BindAttribute("stack_align")]
        public StackAlign stackAlign { get; set; }

        [BindAttribute("stack_spacing")]
        public int stackSpacing { get; set; }

        [BindAttribute("stack_resize")]
        public bool stackResize { get; set; }

        [BindAttribute("stack_disperse")]
        public bool stackDisperse { get; set; }

        //---------------------------------------


        //====================================================================
        // 消息、事件方法
        //====================================================================
        /// <summary>
        /// 更新布局
        /// </summary>
        public override void OnUpdateState()
        {
            // 先更新子Widget状态
            _updateChildsState();

            // Here the size is set and the children are arranged before base.OnUpdateState, so the
            // base update sees the new size. Example along X: widths 30, 40, 50 with spacing 5
            // give a width of 120 + 10 = 130.
            if (stackResize)
            {
                // 按排列方向收缩自身尺寸
                if (ChildCount == 0)
                {
                    mRect.Size = (Size)Vector.Empty;
                }
                else if (stackAxis == StackAxis.X)
                {
                    Vector childSize = _getChildsSize();
                    mRect.Size = (Size)new Vector(childSize.X + stackSpacing * (ChildCount - 1), childSize.Y);
                    _arrangeChilds(0, stackSpacing);
                }
                else
                {
                    Vector childSize = _getChildsSize();
                    mRect.Size = (Size)new Vector(childSize.X, childSize.Y + stackSpacing * (ChildCount - 1));
                    _arrangeChilds(0, stackSpacing);
                }
                base.OnUpdateState();
            }
            else if (stackDisperse)
            {
                // 调整子Widget排列的间隔，保证子Widget充满自身区域
                base.OnUpdateState();
                if (ChildCount == 0)
                    return;
                // Example: Width 200 with three 40-wide children gives a gap of (200 - 120) / 2 =
                // 40. Integer division drops any remainder, and children wider than the widget
                // give a negative gap, so they overlap. A single child uses a divisor of 1 and
                // sits at 0.
                int gapCount = ChildCount > 1 ? ChildCount - 1 : 1;
                if (stackAxis == StackAxis.X)
                {
                    _arrangeChilds(0, (Width - _getChildsSize().X) / gapCount);
                }
                else
                {
                    _arrangeChilds(0, (Height - _getChildsSize().Y) / gapCount);
                }
            }
            else
            {
                // 合理安排子Widget排列
                base.OnUpdateState();
                if (ChildCount == 0)
                    return;
                if (stackAxis == StackAxis.X)
                {
                    // The run's length includes the spacing, so the alignment can place the run as
                    // a whole.
                    Vector stackSize = _getChildsSize() + new Vector(stackSpacing * (ChildCount - 1), 0);
                    _arrangeChilds(_getStartPos(stackSize), stackSpacing);
                }
                else
                {
                    Vector stackSize = _getChildsSize() + new Vector(0, stackSpacing * (ChildCount - 1));
                    _arrangeChilds(_getStartPos(stackSize), stackSpacing);
                }
            }
        }


        /// <summary>
        /// 更新子Widget状态
        /// </summary>
        private void _updateChildsState()
        {
            if (ChildCount == 0)
                return;
            foreach (Widget child in mChilds)
            {
                // Each child is forced to update only itself, so its size is current before it is
                // measured.
                child.UpdateState(UpdateOptions.Force | UpdateOptions.SelfOnly);
            }
        }

        /// <summary>
        /// 计算子Widget尺寸
        /// </summary>
        /// <returns></returns>
        private Vector _getChildsSize()
        {
            // Along the stack axis the children's sizes are summed. Across it, the largest child
            // sets the size.
            Vector childSize;
            if (ChildCount == 0)
            {
                childSize = Vector.Empty;
            }
            else if (stackAxis == StackAxis.X)
            {
                childSize = Vector.Empty;
                foreach (Widget child in mChilds)
                {
                    childSize.X += child.Width;
					if( childSize.Y < child.Height )
						childSize.Y = child.Height;
                }
            }
            else
            {
                childSize = Vector.Empty;
                foreach (Widget child in mChilds)
                {
                    childSize.Y += child.Height;
					if( childSize.X < child.Width )
						childSize.X = child.Width;
                }
            }
            return childSize;
        }

        /// <summary>
        /// 取出排列的开始位置
        /// </summary>
        /// <param name="stackSize"></param>
        /// <returns></returns>
        private int _getStartPos(Vector stackSize)
        {
            int startPos = 0;
            if (stackAlign != StackAlign.Tail)
            {
                if (stackAxis == StackAxis.X)
                {
                    // Example: Width 200 and a run of 130 give 70 for Head and 35 for Center. Tail
                    // stays at 0.
                    startPos = Width - stackSize.X;
                }
                else
                {
                    startPos = Height - stackSize.Y;
                }
                if (stackAlign == StackAlign.Center)
                    startPos /= 2;
            }
            return startPos;
        }

        /// <summary>
        /// 堆叠子Widget
        /// </summary>
        /// <param name="startPos">起始位置</param>
        /// <param name="spacing">间隔</param>
        private void _arrangeChilds(int startPos, int spacing)
        {
            if (ChildCount == 0)
                return;
            if (stackAxis == StackAxis.X)
            {
                foreach (Widget child in mChilds)
                {
                    // Each child is centred on the cross axis, and the cursor then moves by the
                    // child's width plus the spacing.
                    child.Position = new Vector(startPos, (Height - child.Height) / 2);
                    startPos += child.Rect.Width + spacing;
                }
            }
            else
            {
                foreach (Widget child in mChilds)
                {
                    child.Position = new Vector((Width - child.Width) / 2, startPos);
                    startPos += child.Rect.Height + spacing;
                }
            }
        }
    }
}
