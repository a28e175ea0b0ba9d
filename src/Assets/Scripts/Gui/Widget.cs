/*
 * Base node of a retained GUI tree: each widget owns an ordered linked list of children, a local
 * rectangle and origin, state flags and an optional batched-render geometry id. The caller drives
 * frame work in passes. Invalidate and InvalidateData mark a subtree dirty. UpdateData calls
 * OnUpdateData, and UpdateState recomputes world position, clipping, visibility and enablement
 * from the parent downwards, then rebuilds the image sequence and geometry. Draw chains geometry
 * ids in tree order. Attaching and detaching a child carries render-queue membership, a graying
 * counter and the owning Form through the subtree, while mouse and key events bubble up the parent
 * chain.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Common;
using System;

namespace Gui
{
  /// 基本的 widget
  public class Widget : IAttributes
  {
    /// <summary>
    /// Returned by GetTypeName and so built into the geometry key in CreateGeometry and into
    /// PrintHierarhy output; GetTypeName is virtual, so those outputs follow an override where
    /// there is one.
    /// </summary>
    public const string TypeName = "widget";
    /// 特性绑定
    private AttributeBindings _attributeBindings;
    /// Widget绑定
    private WidgetBindings _widgetBindings;

    /// widget的矩形区域
    [Common.BindAttribute("rect")]
    protected Geom2d.Rect mRect = Geom2d.Rect.Empty;
    /// widget的局部原点
    protected Geom2d.Vector mOrigin = Geom2d.Vector.Empty;

    /// 是否在更新队列中
    protected bool mInRenderQueue;

    /// 是否鼠标可见
    [Common.BindAttribute("mouse_visible")]
    protected bool mMouseVisible = true;
    /// 是否可见
    [Common.BindAttribute("visible")]
    protected bool mVisible = true;
    /// 是否enable
    [Common.BindAttribute("enable")]
    protected bool mEnabled = true;
    /// 是否剪切
    [Common.BindAttribute("clip")]
    protected bool mClip = true;

    /// 是否鼠标按下
    protected bool mIsMouseDown;
    /// 是否鼠标正指向
    protected bool mIsMouseOver;
    /// 是否有焦点
    protected bool mHasFocus;

    /// 是否想要有焦点
    [Common.BindAttribute("want_focus")]
    protected bool mWantFocus;

    /// 用户定义属性
    protected Dictionary<string, string> mUserAttrs = new Dictionary<string, string>();
    /// 用户指针
    protected object mTag;

    /// 光标名称
    [Common.BindAttribute("cursor")]
    protected string mCursorName = string.Empty;

    /// 需要更新
    protected bool mInvalid = true;
    /// 数据需要更新
    protected bool mInvalidData = true;

      
    /// 世界剪切矩形
    protected Geom2d.Rect mWorldClippingRect = Geom2d.Rect.Empty;
    /// 世界坐标
    protected Geom2d.Vector mWorldPosition = Geom2d.Vector.Empty;
    /// 是否世界可见
    protected bool mWorldVisible = true;    
    /// 是否世界enable
    protected bool mWorldEnabled = true;

    /// 要画的几何体ID
    private int mGeometryID = -1;
      
    /// image在当前状态下需要显示的清单
    protected  List<Graphics.ImageRect> mSequence = new List<Graphics.ImageRect>( 1 );
    /// 名称
    [Common.BindAttribute("name")]
    protected string mName;
    /// 父窗口
    private Widget mParent;
    /// Graying计数器
    protected int mGrayedTimes = 0;
    /// 秒计时累加
    private float _onTickTimeAcc;
    
    /// 子窗口列表
    protected LinkedList<Widget> mChilds = new LinkedList<Widget>();

      //-----------------------------------------------------------------------
    public Widget()
    {
      // Both binding tables are keyed by the runtime type, not by Widget.
      _SetupBindings();
      // Reset is virtual; calling it only for an exact Widget keeps this constructor from running
      // a derived override before that derived constructor's body has run.
      if (GetType() == typeof(Widget))
      {
        Reset();
      }
    }

    //-----------------------------------------------------------------------
    private void _SetupBindings()
    {
      // Each table is built only while still null, so a second call leaves existing bindings in
      // place.
      var thisType = GetType();
      if (_widgetBindings == null)
      {
        _widgetBindings = new WidgetBindings(thisType);
      }
      if (_attributeBindings == null)
      {
        _attributeBindings = new AttributeBindings(thisType);
      }
    }

    public bool WantWidget(string widgetName)
    {
      // With no widget table every name counts as unwanted.
      return _widgetBindings != null && _widgetBindings.Contains(widgetName);
    }

    public void BindWidget(string widgetName, Widget widget)
    {
      if (_widgetBindings != null)
      {
        // This widget is passed as the instance that receives the bound child; with no table the
        // call does nothing.
        _widgetBindings.Bind(widgetName, this, widget);
      }
    }

    public void ResetWidgetBindings()
    {
      if (_widgetBindings != null)
      {
        _widgetBindings.Reset(this);
      }
    }

    public bool HaveAttribute(string attributeName)
    {
      // With no attribute table every name reports as absent.
      return _attributeBindings != null && _attributeBindings.Contains(attributeName);
    }

    public void BindAttribute(string attributeName, string value)
    {
      if (_attributeBindings != null)
      {
        // The value arrives as a string; converting it is left to AttributeBindings.
        _attributeBindings.Bind(attributeName, this, value);
      }
    }

    public bool isInvalid
    {
      get
      {
        // Set by Invalidate and InvalidateData, cleared by an unforced UpdateState pass on this
        // widget.
        return mInvalid;
      }
    }

    public bool isInvalidData
    {
      get 
      { 
        // Set by InvalidateData, cleared by an unforced UpdateData pass on this widget.
        return mInvalidData; 
      }
    }

    /// <summary>
    /// When true, every UpdateWidgetState call ends with EnsureVisible, which shifts this widget
    /// back inside the manager's scaled rectangle.
    /// </summary>
    [Common.BindAttribute("ensure_visible")]
    public bool ensureVisible { get; set; }

    //-----------------------------------------------------------------------
    ~Widget()
    {
      // Returns the geometry id to the batched renderer if the widget is collected while still
      // holding one.
      FreeGeometry();
    }

    //-----------------------------------------------------------------------
    /// 获得矩形区域
    public virtual Geom2d.Rect Rect
    {
      get { return mRect; }
      set 
      {
        // An equal rectangle leaves the widget valid; any change invalidates this widget and its
        // whole subtree, because children's world positions and clipping derive from it. The
        // Position, Size, X, Y, Width and Height setters below follow the same rule.
        if (mRect != value)
        {
          mRect = value;
          Invalidate();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 获得矩形位置
    public virtual Geom2d.Vector Position
    {
      get { return mRect.Position; }
      set 
      {
        if (mRect.Position != value)
        {
          mRect.Position = value;
          Invalidate();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 获得矩形大小
    public virtual Geom2d.Size Size
    {
      get { return mRect.Size; }
      set 
      {
        if (mRect.Size != value)
        {
          mRect.Size = value;
          Invalidate();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 获得局部原点
    public virtual Geom2d.Vector Origin
    {
      get { return mOrigin; }
      set 
      {
        // The origin moves where children are placed (see WorldOrigin), not this widget's own
        // rect, yet the whole subtree is invalidated since every child's world position depends on
        // it.
        if (mOrigin != value)
        {
          mOrigin = value;
          Invalidate();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 获得矩形位置的X位置
    public virtual int X
    {
      get { return mRect.X; }
      set 
      {
        if (mRect.X != value)
        {
          mRect.X = value;
          Invalidate();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 获得矩形位置的Y位置
    public virtual int Y
    {
      get { return mRect.Y; }
      set 
      {
        if (mRect.Y != value)
        {
          mRect.Y = value;
          Invalidate();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 获得矩形区域大小的宽
    public virtual int Width
    {
      get { return mRect.Width; }
      set 
      {
        if (mRect.Width != value)
        {
          mRect.Width = value;
          Invalidate();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 获得矩形区域大小的高
    public virtual int Height
    {
      get { return mRect.Height; }
      set 
      {
        if (mRect.Height != value)
        {
          mRect.Height = value;
          Invalidate();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 设置是否在更新队列中
    public bool InRenderQueue 
    {
      get
      {
        return mInRenderQueue;
      }
      set
      {
        // Work happens only on a real change, and the recursion is skipped when this widget
        // already holds the value; leaving the queue frees this widget's geometry and the
        // recursion frees every descendant's.
        if (value != mInRenderQueue)
        {
          mInRenderQueue = value;
          if ( !mInRenderQueue )
          {
            FreeGeometry();
          }

          // 递归设置子窗口更新队列
          for (LinkedListNode<Widget> child = mChilds.First; child != null; child = child.Next)
          {
              child.Value.InRenderQueue = value;
          }
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 设置是否可见
    public bool Visible 
    {
      get 
      {
        return this.mVisible;
      }
      set
      {
        if (this.mVisible != value)
        {
          this.mVisible = value;
          Invalidate();
          // Unlike Enabled or Clip, visibility also affects layout, so the manager's layout is
          // invalidated as well.
          Manager.Singleton.InvalidateLayout();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 设置是否enable
    public bool Enabled
    {
      get 
      {
        return this.mEnabled;
      }
      set
      {
        if (this.mEnabled != value)
        {
          this.mEnabled = value;
          Invalidate();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 设置是否鼠标可见
    public bool MouseVisible 
    {
      get 
      {
        return mMouseVisible;
      }
      set
      {
        if (mMouseVisible != value)
        {
          mMouseVisible = value;
          Invalidate();
          // Layout is invalidated here just as for Visible.
          Manager.Singleton.InvalidateLayout();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 设置是否剪切
    public bool Clip 
    {
      get 
      {
        return this.mClip;
      }
      set
      {
        if ( mClip != value )
        {
          mClip = value;
          Invalidate();
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 是否想要有焦点
    public bool WantFocus
    {
      get { return mWantFocus; }
      set
      {
        // Plain assignment; no invalidation follows.
        mWantFocus = value;
      }
    }

    //-----------------------------------------------------------------------
    /// 是否有焦点
    public bool HasFocus
    {
      // Changed only through GotFocus and LostFocus.
      get { return mHasFocus; }
    }

    //-----------------------------------------------------------------------
    /// 设置光标名称
    public string CursorName
    {
      get { return mCursorName; }
      set
      {
        // No invalidation; GetCursor returns this value.
        mCursorName = value;
      }
    }

    //-----------------------------------------------------------------------
    /// 设置用户指针
    public object Tag
    {
      get { return mTag; }
      set
      {
        mTag = value;
      }
    }

    //-----------------------------------------------------------------------
    /// 获得用户属性
    public Dictionary<string, string> UserAttrs 
    {
      get 
      {
        return mUserAttrs;
      }
      set 
      {
        // Replaces the dictionary reference itself; Copy, Reset and the attribute fallbacks then
        // act on whichever dictionary is current.
        mUserAttrs = value;
      }
    }

    //-----------------------------------------------------------------------
    /// 获得世界剪切矩形
    public Geom2d.Rect WorldClippingRect
    {
      // Computed by UpdateWidgetState as this rect in world space intersected with the nearest
      // clipping ancestor's; it stays stale until the next UpdateState pass after a change.
      get { return mWorldClippingRect; }
    }

    //-----------------------------------------------------------------------
    /// 获得本地矩形
    public Geom2d.Rect LocalRect
    {
      get
      {
        // Same size as Rect but anchored at 0,0, the widget's own coordinate space.
        return new Geom2d.Rect( 0, 0, mRect.Width, mRect.Height );
      }      
    }

    //-----------------------------------------------------------------------
    /// 获得世界矩形
    public Geom2d.Rect WorldRect
    {
      get
      {
        // Combines the world position from the last UpdateWidgetState with the current size, e.g.
        // world position (115,55) and size 40 by 20 give x 115..155 and y 55..75.
        return new Geom2d.Rect( mWorldPosition.x, mWorldPosition.y, mRect.Width, mRect.Height );
      }
    }

    //-----------------------------------------------------------------------
    /// 获得世界坐标
    public Geom2d.Vector WorldPosition
    {
      get { return mWorldPosition; }
    }

    //-----------------------------------------------------------------------
    /// 获得世界原点坐标
    public Geom2d.Vector WorldOrigin
    {
      // Children are positioned relative to this point: world position plus local origin, e.g.
      // (100,50) + (10,0) = (110,50).
      get { return mWorldPosition + mOrigin; }
    }

      //-----------------------------------------------------------------------
    /// 获得世界可见性
    public bool WorldVisible 
    {
      // Own Visible ANDed with every ancestor's, as of the last UpdateWidgetState.
      get { return mWorldVisible; }
    }

      //-----------------------------------------------------------------------
    /// 获得世界enable
    public bool WorldEnabled 
    {
      get { return mWorldEnabled; }
    }

    //-----------------------------------------------------------------------
    /// widget是否由鼠标按着
    public bool IsMouseDown
    {
      get
      {
        return mIsMouseDown;
      }
    }

    //-----------------------------------------------------------------------
    /// 获得是否鼠标正指向
    public bool IsMouseOver
    {
      get
      {
        return mIsMouseOver;
      }
    }

    //-----------------------------------------------------------------------
    /// 获得根窗口
    public Widget Root
    {
      get
      {
        // Walks the parent links upward; a detached widget is its own root.
        Widget current = this;
        while ( current.Parent != null )
        {
          current = current.Parent;
        }
        return current;
      }
    }

    //-----------------------------------------------------------------------
    /// 属于哪个Form
    public Form form { get; private set; }

    //-----------------------------------------------------------------------
    /// 是否变灰？
    public bool Grayed
    {
      // The setter counts rather than assigns: setting true twice and false once leaves the
      // counter at 1, so the widget stays grayed until an equal number of false assignments.
      get { return mGrayedTimes > 0; }
      set
      {
        UpdateGrayingCounter( value ? 1 : -1 );
      }
    }

    //-----------------------------------------------------------------------
    /// 基本几何体的编号
    protected int BasicGeometryId
    {
      // -1 means no geometry is held; CreateGeometry, FreeGeometry, UpdateGeometry,
      // OnGrayingChanged and OnDraw all test against it.
      get
      {
        return mGeometryID;
      }

      set
      {
        mGeometryID = value;
      }
    }

    //-----------------------------------------------------------------------
    /// 获得类型名
    public virtual string GetTypeName()
    {
      return TypeName;
    }
    
    //-----------------------------------------------------------------------
    /// 拷贝
    public virtual Widget Copy(Widget source)
    {
      // The whole existing subtree is removed first, so copying never merges children.
      RemoveChilds(child => true, true);

      // 拷贝子窗口
      foreach (var child in source.mChilds)
      {
        if (child != null)
        {
          // Each child is rebuilt as its own runtime type through the parameterless constructor
          // and then copied recursively; an instance that doesn't cast to Widget is skipped.
          var newChild = Activator.CreateInstance(child.GetType()) as Widget;
          if (newChild != null)
          {
            AddChild(newChild.Copy(child));
          }
        }
      }

      // Fields are written directly rather than through the setters, so no per-property
      // invalidation or layout call happens; a single Invalidate follows. Clip, origin, Tag,
      // ensureVisible and graying are not copied.
      this.mName = source.Name;
      this.mRect = source.Rect;
      this.mVisible = source.Visible;
      this.mEnabled = source.Enabled;
      this.mMouseVisible = source.MouseVisible;
      this.mCursorName = source.CursorName;
      this.mWantFocus = source.WantFocus;
      
      // 拷贝用户属性
      this.mUserAttrs.Clear();
      // Entries are added one by one into this widget's own dictionary, so the two widgets don't
      // share it.
      Dictionary<string, string>.Enumerator itSrc = source.UserAttrs.GetEnumerator();
      while (itSrc.MoveNext())
      {
        this.mUserAttrs.Add(itSrc.Current.Key, itSrc.Current.Value);
      }

      // 更新失效
      Invalidate();

      // Returning this lets Clone chain the call.
      return this;
    }

    //-----------------------------------------------------------------------
    /// 重置状态
    public virtual void Reset()
    {
      // 删除所有子窗口
      RemoveAllChilds();

      // Restores defaults for name, a 32 by 32 rect at 0,0, visibility, enablement, mouse
      // visibility, cursor, focus wish and user attributes; clip, origin, Tag and graying are left
      // as they are.
      mName     = string.Empty;
      mRect.Set( 0, 0, 32, 32 );
      mVisible  = true;
      mEnabled  = true;
      mMouseVisible = true;
      mCursorName = string.Empty;
      mWantFocus = false;
      mUserAttrs.Clear();

      // Mouse flags are cleared; mHasFocus is not.
      mIsMouseDown = false;
      mIsMouseOver = false;

      Invalidate();
    }

    //-----------------------------------------------------------------------
    /// 获得实际大小
    public virtual Geom2d.Size GetActualSize()
    {
      // The base size is just the rect's; SetActualSize writes whatever an override returns back
      // through Size, which invalidates only on a change.
      return this.mRect.Size;
    }

    /// 子窗口的包围矩形
    public virtual Geom2d.Rect getChildsRect()
    {
        // Direct children only.
        return getChildsRect(false);
    }

    /// 子窗口的包围矩形
    public virtual Geom2d.Rect getChildsRect(bool recursive)
    {
      // Starts empty. The first child rect is taken as is and later ones are unioned in, so with
      // no children the result stays empty.
      var result = Geom2d.Rect.Empty;
      // In recursive mode ForEachChild visits a child's descendants before the child itself, and
      // each rect is used exactly as its own Rect returns it.
      ForEachChild(recursive, child =>
      {
        if (result.IsEmpty)
        {
          result = child.Rect;
        } 
        else
        {
          result.Union(child.Rect);
        }
      });
      return result;
    }

    //-----------------------------------------------------------------------
    /// 设置实际大小
    public virtual void SetActualSize()
    {
      this.Size = GetActualSize();
    }

    //-----------------------------------------------------------------------
    /// 克隆
    public virtual Widget Clone()
    {
      // The clone itself is always a plain Widget; only its children keep their runtime types,
      // through Copy.
      return new Widget().Copy(this);
    }

    //-----------------------------------------------------------------------
    /// 创建几何体
    public virtual void CreateGeometry()
    {
      if (-1 == BasicGeometryId)
      {
        // An id is requested only while none is held; the key joins type name, name and hash code,
        // e.g. "widget:ok-" followed by the hash.
        BasicGeometryId = Graphics.BatchedRender.Instance.RequestGeometryId(GetTypeName() + ":" + Name + "-" + GetHashCode());
      }
    }

    //-----------------------------------------------------------------------
    /// 释放几何体
    public virtual void FreeGeometry()
    {
      if (-1 != BasicGeometryId)
      {
        Graphics.BatchedRender.Instance.FreeGeometryId(BasicGeometryId);
        // Resetting to -1 makes a second call, including the one from the finalizer, do nothing.
        BasicGeometryId = -1;
      }
    }

    //-----------------------------------------------------------------------
    /// 更新几何体
    public virtual void UpdateGeometry()
    {
      if (-1 != BasicGeometryId)
      {
        // Sends the clipped image sequence placed at WorldRect; when grayed, the same 0.5
        // adjustment used by OnGrayingChanged is applied after the list is set.
        Graphics.BatchedRender.Instance.SetImageRectList(BasicGeometryId, mSequence, WorldRect);
        if (Grayed)
        {
          Graphics.BatchedRender.Instance.AdjustColor(BasicGeometryId, new Color(0.5f, 0.5f, 0.5f));
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 当灰度改变时调用
    public virtual void OnGrayingChanged(bool bNewGraying)
    {
      // 更新几何体
      if (-1 != BasicGeometryId)
      {
        // 0.5 on becoming gray and 2.0 on leaving gray, reciprocal factors. Without geometry
        // nothing happens here; UpdateGeometry applies the 0.5 once geometry exists.
        float colorValue = bNewGraying ? 0.5f : 2.0f;
        Graphics.BatchedRender.Instance.AdjustColor(BasicGeometryId, new Color(colorValue, colorValue, colorValue));
      }
    }

    //-----------------------------------------------------------------------
    /// 当窗口加到别的窗口上是调用
    public virtual void OnAddedToParent()
    {
      // ProcessNewChildWidget calls this after the parent link and list node are in place, so Root
      // already reaches through the new parent. A form is assigned only when the tree's root is a
      // Form and none is set yet.
      Manager.Singleton.InvalidateLayout();

      if (form == null)
      {
        var thisRoot = Root as Form;
        if (thisRoot != null)
        {
          _setForm(thisRoot);
        }
      }
    }

    private void _setForm(Form form)
    {
      // A null form is rejected with ArgumentNullException.
      if (form == null)
      {
        throw new ArgumentNullException("form");
      }

      // A widget that already has a form keeps it, and OnAddedToForm fires only on a new
      // assignment; the recursion still enters every child, so nested widgets without a form
      // receive this one.
      if (this.form == null)
      {
        this.form = form;
        OnAddedToForm();
      }

      var childEnumerator = mChilds.GetEnumerator();
      while (childEnumerator.MoveNext())
      {
        childEnumerator.Current._setForm(form);
      }
    }

    /// <summary>
    /// 当窗口加到<see cref="Form"/>上时调用
    /// </summary>
    public virtual void OnAddedToForm() { }

    //-----------------------------------------------------------------------
    /// 当窗口从别的窗口脱离时调用
    public virtual void OnRemovedFromParent()
    {
      // DetachChild calls this after clearing the parent link: the manager forgets this widget,
      // layout is invalidated and the form is cleared down the subtree.
      Manager.Singleton.ForgetWidget(this, true);
      Manager.Singleton.InvalidateLayout();

      if (form != null)
      {
        _clearForm();
      }
    }

    private void _clearForm()
    {
      // OnRemovedFromForm fires only for widgets that had a form; every child is still visited.
      if (form != null)
      {
        form = null;
        OnRemovedFromForm();
      }

      var childEnumerator = mChilds.GetEnumerator();
      while (childEnumerator.MoveNext())
      {
        childEnumerator.Current._clearForm();
      }
    }

    /// <summary>
    /// 当窗口从<see cref="Form"/>脱离时调用
    /// </summary>
    public virtual void OnRemovedFromForm() { }

    //-----------------------------------------------------------------------
    /// 当增加子窗口是调用
    public virtual void OnChildAdded(Widget theWidget)
    {

    }

    //-----------------------------------------------------------------------
    /// 当删除子窗口时调用
    public virtual void OnChildRemoved(Widget theWidget)
    {
    }

    //-----------------------------------------------------------------------
    /// 绘制窗口
    /// <returns>下一个窗口几何体的位置</returns>
    public virtual int OnDraw(int nPreviousGeometry)
    {
      // A widget with geometry moves it right after the previous id and becomes the new anchor;
      // one without passes the anchor through, e.g. previous 2 and own id 5 places 5 after 2 and
      // returns 5.
      if ( mGeometryID != -1 )
      {
        Graphics.BatchedRender.Instance.PlaceAfter( mGeometryID, nPreviousGeometry );
        return mGeometryID;
      }
      return nPreviousGeometry;
    }

    //-----------------------------------------------------------------------
    /// 更新一桢
    public virtual void OnUpdate( float theDelta )
    {
    }
    
    //-----------------------------------------------------------------------
    /// 秒
    public virtual void OnTick()
    {
      
    }
    
    //-----------------------------------------------------------------------
    /// 更新数据
    public virtual void OnUpdateData()
    {
    }

    //-----------------------------------------------------------------------
    /// 更新状态
    public virtual void OnUpdateState()
    {
      // The base computes world values; an override that skips base leaves world position,
      // clipping and visibility uncomputed.
      UpdateWidgetState();
    }

    //-----------------------------------------------------------------------
    /// 更新需要显示的Image序列
    public virtual void OnUpdateSequence()
    {
    }

    //-----------------------------------------------------------------------
    /// 窗口释放之前被调用
    public virtual void OnRelease()
    {
    }

    //-----------------------------------------------------------------------
    /// 当真正删除窗口时被调用
    public virtual void OnFinalRemove()
    {
    }

    //-----------------------------------------------------------------------
    /// 获得焦点
    public virtual void GotFocus()
    {
      mHasFocus = true;
    }
    
    //-----------------------------------------------------------------------
    /// 失去焦点
    public virtual void LostFocus()
    {
      mHasFocus = false;
    }

    //-----------------------------------------------------------------------
    /// 当鼠标指向到此控件
    public virtual void MouseEnter()
    {
      mIsMouseOver = true;
    }

    //-----------------------------------------------------------------------
    /// 当鼠标离开
    public virtual void MouseLeave()
    {
      mIsMouseOver = false;
    }

    //-----------------------------------------------------------------------
    /// 当鼠标移动时
    public virtual void MouseMove( Geom2d.Vector thePos )
    {
    }

    //-----------------------------------------------------------------------
    /// 当鼠标拖动时
    public virtual void MouseDrag( Geom2d.Vector thePos )
    {
    }

    //-----------------------------------------------------------------------
    /// 当鼠标按键下去
    public virtual void MouseButtonDown( KeyCode theKey, Geom2d.Vector thePos )
    {
      // The flag is set before bubbling. The walk starts at this widget and stops at the first one
      // implementing IMouseEventsSubscriber; only that one is told. The local position is
      // converted with this widget's world position, e.g. world (200,100) and local (5,7) give
      // (205,107).
      mIsMouseDown = true;

      for ( Widget parent = this; null != parent; parent = parent.Parent )
      {
        var imouseListener = parent as Interfaces.IMouseEventsSubscriber;
        if ( null != imouseListener )
        {
          Geom2d.Vector scenePos = WorldPosition + thePos;
          imouseListener.MouseButtonDown( theKey, scenePos );
          break;
        }
      }
    }
    
      
    //-----------------------------------------------------------------------
    /// 当鼠标按下并抬起时
    public virtual void MouseButtonClick( KeyCode theKey, Geom2d.Vector thePos, int theClickCount )
    {
      // Same walk and conversion as MouseButtonDown; mIsMouseDown is left unchanged.
      for ( Widget parent = this; null != parent; parent = parent.Parent )
      {
        var imouseListener = parent as Interfaces.IMouseEventsSubscriber;
        if ( null != imouseListener )
        {
          Geom2d.Vector scenePos = WorldPosition + thePos;
          imouseListener.MouseButtonClick( theKey, scenePos, theClickCount );
          break;
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 当鼠标按键抬起
    public virtual void MouseButtonUp( KeyCode theKey, Geom2d.Vector thePos )
    {
      // Cleared before the subscriber is told.
      mIsMouseDown = false;

      for ( Widget parent = this; null != parent; parent = parent.Parent )
      {
        var imouseListener = parent as Interfaces.IMouseEventsSubscriber;
        if ( null != imouseListener )
        {
          Geom2d.Vector scenePos = WorldPosition + thePos;
          imouseListener.MouseButtonUp( theKey, scenePos );
          break;
        }
      }
    }
    
    //-----------------------------------------------------------------------
    /// 鼠标滚轮滚动
    public virtual void MouseWheel( float theValue )
    {
    }

    //-----------------------------------------------------------------------
    /// 键盘按键
    public virtual void KeyDown( KeyCode key )
    {
      // Bubbles to the parent, and at the root the key is dropped; an override that returns
      // without calling base stops the chain. KeyUp, KeyPress and KeyChar below bubble the same
      // way.
      if ( null != Parent )
      {
        Parent.KeyDown( key );
      }
    }

    //-----------------------------------------------------------------------
    /// 键盘抬起
    public virtual void KeyUp( KeyCode key )
    {
      if ( null != Parent )
      {
        Parent.KeyUp( key );
      }
    }

    //-----------------------------------------------------------------------
    /// 键盘按下然后抬起
    public virtual void KeyPress( KeyCode key )
    {
      if ( null != Parent )
      {
        Parent.KeyPress( key );
      }
    }

    //-----------------------------------------------------------------------
    /// 键盘输入
    public virtual void KeyChar(char input)
    {
      if (null != Parent)
      {
        Parent.KeyChar(input);
      }
    }

    //-----------------------------------------------------------------------
    /// 获得光标名称
    public virtual string GetCursor()
    {
      return mCursorName;
    }

    //-----------------------------------------------------------------------
    /// HitCheck
    public virtual bool HitCheck( Geom2d.Vector thePos )
    {
      // 默认是真
      return true;
    }

    //-----------------------------------------------------------------------
    /// 失效更新
    public void Invalidate()
    {
      // The whole subtree is marked, because UpdateState recomputes a child's world values only
      // when that child is itself invalid or forced.
      mInvalid = true;

      // invalid 子窗口
      for (var it = mChilds.GetEnumerator(); it.MoveNext(); )
      {
        it.Current.Invalidate();
      }
    }

    //-----------------------------------------------------------------------
    /// 失效数据更新
    public void InvalidateData()
    {
      // Also sets mInvalid, so a data change implies a state rebuild in the next UpdateState.
      mInvalidData = true;
      mInvalid = true;

      // invalid 子窗口
      for (var it = mChilds.GetEnumerator(); it.MoveNext(); )
      {
        it.Current.InvalidateData();
      }
    }

    //-----------------------------------------------------------------------
    /// 绘制
    public int Draw(Graphics.Render theRender, int nPreviousGeometryId)
    {
      // Pre-order: this widget is placed first, then children in list order, each chained after
      // the last placed id; the returned id is where the next sibling continues. theRender is
      // passed down but not used here.
      int geometryId = OnDraw(nPreviousGeometryId);

      for (LinkedListNode<Widget> child = mChilds.First; child != null; child = child.Next)
      {
          geometryId = child.Value.Draw(theRender, geometryId);
      }

      return geometryId;
    }

    //-----------------------------------------------------------------------
    /// 更新一桢
    public void Update(float theDelta)
    {
      // 更新子窗口
      for (LinkedListNode<Widget> child = mChilds.Last; child != null; child = child.Previous)
      {
          // Children are updated from last to first, and all of them before this widget's
          // OnUpdate.
          child.Value.Update(theDelta);
      }

      OnUpdate(theDelta);

      // 计算时间
      _onTickTimeAcc += theDelta;
      // At most one tick fires per Update and the surplus is discarded: 0.9 + 0.3 reaches 1.2,
      // fires OnTick and resets to 0, not to 0.2.
      if (_onTickTimeAcc >= 1.0f)
      {
        _onTickTimeAcc = 0.0f;
        OnTick();
      }
    }

    //-----------------------------------------------------------------------
    /// 更新数据
    public void UpdateData()
    {
      // 调用更新
      this.UpdateData( UpdateOptions.Default );
    }

    //-----------------------------------------------------------------------
    /// 更新数据
    /// <param name="options">UpdateOptions</param>
    public void UpdateData( UpdateOptions options )
    {
      // 更新自身
      if ( mInvalidData || (options & UpdateOptions.Force) != 0 )
      {
        // Runs when data is invalid or Force is set. Afterwards the flag equals Force: an unforced
        // pass clears it, and a forced pass leaves it set, so the next pass runs again.
        OnUpdateData();
        mInvalidData = ( (options & UpdateOptions.Force) != 0 );
      }

      // 递归子窗口
      if ( (options & UpdateOptions.SelfOnly) == 0 )
      {
        // SelfOnly stops the recursion; options pass down unchanged, so Force reaches every
        // descendant.
        for (var it = mChilds.GetEnumerator(); it.MoveNext(); )
        {
          it.Current.UpdateData( options );
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 更新状态
    public void UpdateState()
    {
      // 调用更新
      this.UpdateState( UpdateOptions.Default );
    }

    //-----------------------------------------------------------------------
    /// 更新状态
    /// <param name="options">UpdateOptions</param>
    public void UpdateState( UpdateOptions options )
    {
      // 更新自身
      if ( mInvalid || (options & UpdateOptions.Force) != 0 )
      {
        // The flag is updated before the hooks run, so an Invalidate issued inside OnUpdateState
        // or OnUpdateSequence survives to the next pass.
        mInvalid = ( (options & UpdateOptions.Force) != 0 );
        
        // 清除序列
        mSequence.Clear();

        // The sequence is emptied first, so OnUpdateSequence rebuilds it from scratch and a hidden
        // widget keeps an empty list.
        OnUpdateState();

        // 如果可见并且需要显示的话
        if ( mWorldVisible && !mWorldClippingRect.IsEmpty )
        {
          OnUpdateSequence();

          // 剪切序列
          Widget clippingWidget = this;
          // The search starts at this widget, so a clipping widget clips to its own world clipping
          // rect; if no widget up to the root clips, the sequence stays unclipped.
          while ( null != clippingWidget && !clippingWidget.Clip )
          {
            clippingWidget = clippingWidget.Parent;
          }

                      
          if ( null != clippingWidget )
          {
            Graphics.Sequencer.Clip( mSequence, clippingWidget.WorldClippingRect );
          }

          if ( mInRenderQueue )
          {
            // Geometry exists only while in the render queue; CreateGeometry does nothing if an id
            // is already held.
            CreateGeometry();
            UpdateGeometry();
          }          
        }
        else
        {
          // A hidden or fully clipped widget releases its geometry, e.g. a child lying entirely
          // outside its clipping parent.
          FreeGeometry();
        }
      }

      // 递归子窗口
      if ( (options & UpdateOptions.SelfOnly) == 0 )
      {
        // Children follow this widget because their UpdateWidgetState reads its freshly computed
        // WorldVisible, WorldEnabled, WorldOrigin and WorldClippingRect.
        for (var it = mChilds.GetEnumerator(); it.MoveNext(); )
        {
          it.Current.UpdateState( options );
        }
      }
    }

    //-----------------------------------------------------------------------
    /// 更新窗口状态
    protected void UpdateWidgetState()
    {
      // Starts from local values and then combines them with the parent's, e.g. parent world
      // position (100,50), parent origin (10,0) and local position (5,5) give world position
      // (115,55).
      mWorldPosition = mRect.Position;
      mWorldClippingRect = mRect;
      mWorldVisible = mVisible;
      mWorldEnabled = mEnabled;

      if ( null != mParent )
      {
        // A hidden or disabled ancestor hides or disables the whole subtree.
        mWorldVisible = mWorldVisible && mParent.WorldVisible;
        mWorldEnabled = mWorldEnabled && mParent.WorldEnabled;
        mWorldPosition.Offset( mParent.WorldOrigin );
        mWorldClippingRect.Offset( mParent.WorldOrigin );

        // 和父窗口剪切
        Widget clippingParent = mParent;
        // Ancestors with Clip off are skipped; the nearest clipping ancestor's world clipping rect
        // already holds its own ancestors' limits.
        while ( null != clippingParent && !clippingParent.Clip )
        {
          clippingParent = clippingParent.Parent;
        }
        
        if ( null != clippingParent )
        {
          mWorldClippingRect = clippingParent.WorldClippingRect.Intersect( mWorldClippingRect );
        }
      }

      // Relocate to make widget visible.
      if (ensureVisible)
      {
        EnsureVisible();
      }

      // Frees geometry straight away; UpdateState's else branch would also free it, since
      // WorldVisible is false.
      if (!mWorldVisible)
      {
        FreeGeometry();
      }
    }
  
    //-----------------------------------------------------------------------
    /// 释放
    public void Release()
    {
      // OnRelease runs while the widget is still attached.
      this.OnRelease();

      // 先删除父窗口中对自己的引用。
      if ( null != mParent )
      {
        // Detaching runs OnRemovedFromParent and takes this subtree out of the render queue.
        mParent.DetachChild( this );
      }

      // 删除所有子窗口
      while ( mChilds.Count > 0 )
      {
        // Each child's Release detaches it from this widget, which shrinks mChilds and ends the
        // loop; a child with a null parent would not remove itself, so the link is restored before
        // it is released. Children go from last to first.
        if (mChilds.Last.Value.mParent == null)
        {
          Debug.LogError("Incorrect parent detected! Type=" + GetTypeName() + "; Name=" + Name);
          mChilds.Last.Value.mParent = this;
        }
        mChilds.Last.Value.Release();
      }      
    }

    //-----------------------------------------------------------------------
    /// 强制所有控件可见
    public void EnsureVisible()
    {
      // Builds one offset that moves WorldRect inside the manager's scaled rect, e.g. visible x
      // 0..800 and actual x -20..180 give +20. If the widget is wider than the visible area, both
      // edges fire and the right or bottom correction wins: visible 0..100 and actual -10..150
      // give +10, then -50, net -40.
      var offset = Geom2d.Vector.Empty;
      var visibleRect = Manager.Singleton.ScaledRect;
      var actualRect = WorldRect;

      if ( actualRect.pt00.x < visibleRect.pt00.x )
      {
        offset.x += visibleRect.pt00.x - actualRect.pt00.x;
      }

      if ( actualRect.pt00.y < visibleRect.pt00.y )
      {
        offset.y += visibleRect.pt00.y - actualRect.pt00.y;
      }

      if ( actualRect.pt11.x > visibleRect.pt11.x )
      {
        offset.x -= actualRect.pt11.x - visibleRect.pt11.x;
      }

      if ( actualRect.pt11.y > visibleRect.pt11.y )
      {
        offset.y -= actualRect.pt11.y - visibleRect.pt11.y;
      }

      // The offset moves the local rect and the world position together, and the clipping rect
      // becomes the moved WorldRect without the ancestor intersection; no invalidation is raised.
      mRect.Offset( offset );
      mWorldPosition.Offset( offset );
      mWorldClippingRect = WorldRect;
    }

    //-----------------------------------------------------------------------------
    /// 打印widget树
    public string PrintHierarhy( int nPadding, bool bPrintGrayingStatus )
    {
      // One line per widget, indented four more spaces per level, e.g.
      // [widget:"ok"][GeometryId:-1]; " - Grayed" is appended only when requested and grayed.
      string result = new string(' ', nPadding) + "[" + GetTypeName() + ":\"" + Name + "\"]";
      result += "[GeometryId:" + mGeometryID + "]";
      if ( bPrintGrayingStatus && Grayed )
      {
        result += " - Grayed";
      }
      result += "\n";

      nPadding += 4;
      for ( LinkedListNode<Widget> it = mChilds.First; null != it; it = it.Next )
      {
        if ( null != it.Value )
        {
          result += it.Value.PrintHierarhy( nPadding, bPrintGrayingStatus );
        }
      }

      return result;
    }

    //-------------------------------------------------------------------------
    /// 设置属性
    public override bool SetAttribute( string theName, string theValue )
    {
      // 检查系统属性
      if ( base.SetAttribute( theName, theValue ) )
      {
        // Names the base class accepts are handled there; any other name goes into the user
        // attributes, so this always returns true and never rejects a name.
        return true;
      }

      // 否则保存在user属性中
      mUserAttrs[ theName ] = theValue;

      return true;
    }

    //-------------------------------------------------------------------------
    /// 获得属性
    public override bool GetAttribute( string theName, ref string theValue )
    {
      // 检查系统属性
      if ( base.GetAttribute( theName, ref theValue ) )
      {
        // Base first, then user attributes; false only when neither has the name, and theValue is
        // then left untouched.
        return true;
      }

      // 否则从user属性中抽取
      string result = string.Empty;
      if ( mUserAttrs.TryGetValue( theName, out result ) )
      {
        theValue = result;
        return true;
      }

      return false;
    }

    //-------------------------------------------------------------------------
    /// 名称获取设置方法
    public string Name 
    {
      get { return mName; }
      // Plain assignment: renaming doesn't invalidate and doesn't change the key of geometry
      // already requested.
      set { mName = value; }
    }

    //-------------------------------------------------------------------------
    /// 父窗口获取设置方法
    public Widget Parent
    {
      get { return this.mParent; }
      // Linking is done by the AddChild family and unlinking by DetachChild, both writing mParent
      // directly.
      private set { this.mParent = value; }
    }

    //-------------------------------------------------------------------------
    /// 第一个子窗口对象
    public LinkedListNode<Widget> FirstChild
    {
      // The live list node, so walking by Next or Previous while removing must cache the neighbour
      // first, as RemoveAllChilds and RemoveChilds do.
      get { return mChilds.First; }
    }

    //-------------------------------------------------------------------------
    /// 最后一个子窗口对象
    public LinkedListNode<Widget> LastChild
    {
      get { return mChilds.Last; }
    }

    //-------------------------------------------------------------------------
    /// 子窗口的数量
    public int ChildCount
    {
      get { return mChilds.Count; }
    }

    //-------------------------------------------------------------------------------
    // 转以为名称对象
    override public String ToString()
    {
      return Name;
    }

    //-----------------------------------------------------------------------
    /// 增加子窗口
    private void ProcessNewChildWidget( LinkedListNode<Widget> theWidgetNode )
    {
      // Shared by every insertion path once the node is linked. The child joins or leaves the
      // render queue to match its new parent.
      theWidgetNode.Value.InRenderQueue = InRenderQueue;

      // 设置新增子元素的灰度状态
      Widget brotherWidget = null;
      // The graying count comes from the previous sibling, or from the parent when the child is
      // first. A sibling's count includes graying set on that sibling itself, e.g. a sibling at 2
      // adds 2 to the new child.
      if ( null != theWidgetNode.Previous )
      {
        brotherWidget = theWidgetNode.Previous.Value;
      }
      else
      {
        brotherWidget = theWidgetNode.Value.Parent;
      }

      if ( 0 != brotherWidget.mGrayedTimes )
      {
        theWidgetNode.Value.UpdateGrayingCounter( brotherWidget.mGrayedTimes );
      }

      // OnAddedToParent runs before the parent's OnChildAdded.
      theWidgetNode.Value.OnAddedToParent();
      OnChildAdded( theWidgetNode.Value );

      // Checked again here, so a Form root still reaches the child when an override of
      // OnAddedToParent didn't assign it.
      if (theWidgetNode.Value.form == null && theWidgetNode.Value.Root is Form)
      {
        theWidgetNode.Value._setForm((Form)theWidgetNode.Value.Root);
      }
    }

    //-----------------------------------------------------------------------
    /// 增加子窗口
    public LinkedListNode<Widget> AddChild( Widget theWidget )
    {
      // 窗口不能为null并且不能是另一个窗口的子窗口
      if ( null == theWidget || ( null != theWidget.Parent ) )
      {
        // A null widget or one that already has a parent is refused with null.
        return null;
      }

      // 查找本窗口中是否已经存在这个窗口
      LinkedListNode<Widget> Child = mChilds.Find( theWidget );
      if ( null != Child )
      {
        return Child;
      }

      // 设置父对象
      theWidget.mParent = this;

      // 增加到子窗口中
      LinkedListNode<Widget> widgetNode = mChilds.AddLast( theWidget );

      // Appended at the end, so it is drawn after its existing siblings and hit-tested before
      // them.
      ProcessNewChildWidget( widgetNode );
      
      return widgetNode;
    }

    public T AddChild<T>( T widget ) where T : Widget
    {
      // AddChild must succeed; if it returns null, the Value access throws.
      return ( T )AddChild( (Widget)widget ).Value;
    }
    
    //-----------------------------------------------------------------------
    /// 增加子窗口在窗口首部
    public LinkedListNode<Widget> AddChildInStart( Widget theWidget )
    {
      // Only null is refused here. The widget is linked at the front, so it is drawn before its
      // siblings and hit-tested after them.
      if ( null == theWidget )
      {
        return null;
      }

      // 设置父对象
      theWidget.mParent = this;

      // 增加到子窗口中
      LinkedListNode<Widget> widgetNode = mChilds.AddFirst( theWidget );
      
      ProcessNewChildWidget(widgetNode);
     
      return widgetNode;      
    }
    
    //-----------------------------------------------------------------------
    /// 增加子窗口在指定子窗口之前
    public LinkedListNode<Widget> AddChildBefore( Widget theWidget, Widget theBeforeWidget )
    {
      // Inserting a widget before itself is refused, and so is an anchor that isn't a direct
      // child.
      if ( theWidget == theBeforeWidget )
      {
        return null;
      }

      // 查找本窗口中是否存在要指定的子窗口
      LinkedListNode<Widget> beforeWidgetNode = mChilds.Find( theBeforeWidget );
      if ( null == beforeWidgetNode )
      {
        return null;
      }
      
      return AddChildBefore( theWidget, beforeWidgetNode );
    }

    //-----------------------------------------------------------------------
    /// 增加子窗口在指定子窗口之前
    public LinkedListNode<Widget> AddChildBefore( Widget theWidget, LinkedListNode<Widget> theBefore )
    {
      // 窗口不能为null并且不能是另一个窗口的子窗口
      if ( null == theWidget || ( null != theWidget.Parent ) )
      {
        return null;
      }

      // 确保不是已经是自己的子窗口
      LinkedListNode<Widget> Child = mChilds.Find( theWidget );
      if ( null != Child  )
      {
        return Child;
      }

      // 设置父对象
      theWidget.mParent = this;

      // 增加到子窗口中
      LinkedListNode<Widget> widgetNode = mChilds.AddBefore( theBefore, theWidget );
      
      ProcessNewChildWidget(widgetNode);

      return widgetNode;
    }

    //-----------------------------------------------------------------------
    /// 增加子窗口在指定子窗口之后
    public LinkedListNode<Widget> AddChildAfter( Widget theWidget, Widget theAfterWidget )
    {
      // Same refusals as AddChildBefore: no insertion after itself or after a widget that isn't a
      // direct child.
      if ( theWidget == theAfterWidget )
      {
        return null;
      }

      // 查找本窗口中是否存在要指定的子窗口
      LinkedListNode<Widget> afterWidgetNode = mChilds.Find( theAfterWidget );
      if ( null == afterWidgetNode )
      {
        return null;
      }

      return AddChildAfter( theWidget, afterWidgetNode );
    }

    //-----------------------------------------------------------------------
    /// 增加子窗口在指定（类型）子窗口之后
    public LinkedListNode<Widget> AddChildAfterLastOf<T>( Widget theWidget, Widget theStartWidget )
    {
      if ( theWidget == theStartWidget )
      {
        return null;
      }

      // 查找本窗口中是否存在要指定的子窗口
      LinkedListNode<Widget> afterWidgetNode = mChilds.Find( theStartWidget );
      if ( null == afterWidgetNode )
      {
        return null;
      }

      // Skips over the run of siblings right after the anchor whose runtime type is exactly T,
      // since a subclass ends the run, and inserts after the last of them. With children [A, B:T,
      // C:T, D] and anchor A the widget goes after C; if the next sibling isn't T, it goes right
      // after A.
      LinkedListNode<Widget> loopWidgetNode = afterWidgetNode.Next;
      while ( null != loopWidgetNode )
      {
        if ( loopWidgetNode.Value.GetType() == typeof(T) )
        {
          afterWidgetNode = loopWidgetNode;
          loopWidgetNode = loopWidgetNode.Next;
        }
        else
        {
          break;
        }
      }

      return AddChildAfter( theWidget, afterWidgetNode );
    }

    //-----------------------------------------------------------------------
    /// 增加子窗口在指定子窗口之后
    public LinkedListNode<Widget> AddChildAfter( Widget theWidget, LinkedListNode<Widget> theAfter )
    {
      // 窗口不能为null并且不能是另一个窗口的子窗口
      if ( null == theWidget || ( null != theWidget.Parent ) )
      {
        // Same rules as AddChildBefore: a null or already-parented widget is refused, and an
        // existing child returns its node.
        return null;
      }

      // 确保不是已经是自己的子窗口
      LinkedListNode<Widget> Child = mChilds.Find( theWidget );
      if ( null != Child )
      {
        return Child;
      }

      // 设置父对象
      theWidget.mParent = this;

      // 增加到子窗口中
      LinkedListNode<Widget> widgetNode = mChilds.AddAfter( theAfter, theWidget );

      ProcessNewChildWidget(widgetNode);

      // 返回
      return widgetNode;
    }

    //-----------------------------------------------------------------------
    /// 查找子窗口
    public LinkedListNode<Widget> FindChild( string theName )
    {
      // Direct children only; the first match in list order wins.
      for ( LinkedListNode<Widget> child = mChilds.First; child != null; child = child.Next )
      {
        if ( child.Value.mName == theName )
        {
          return child;
        }
      }

      return null;
    }

    //-----------------------------------------------------------------------
    /// 查找子窗口
    public LinkedListNode<Widget> FindChild( Widget theWidget )
    {
      return mChilds.Find( theWidget );
    }

    //-----------------------------------------------------------------------
    /// 查找窗口
    public Widget FindWidget( string theName )
    {
      // Depth-first pre-order with this widget included, so searching from a widget with that name
      // returns itself.
      if ( mName == theName )
      {
        return this;
      }

      // 迭代查找子窗口
      for ( LinkedListNode<Widget> child = mChilds.First; child != null; child = child.Next )
      {
        Widget foundWidget = child.Value.FindWidget( theName );
        if (foundWidget != null)
        {
          return foundWidget;
        }
      }

      return null;
    }

    public IEnumerable<T> FindWidgets<T>(Predicate<T> predicate) where T : Widget
    {
      // Lazy pre-order enumeration of descendants only; this widget is never yielded, and a null
      // predicate yields nothing. The is T test also matches subclasses of T.
      if (predicate != null)
      {
        foreach (var child in mChilds)
        {
          if (child != null)
          {
            if (child is T && predicate((T)child))
            {
              yield return (T)child;
            }

            foreach (var result in child.FindWidgets<T>(predicate))
            {
              yield return result;
            }
          }
        }
      }
    }

    public IEnumerable<T> FindWidgets<T>() where T : Widget
    {
      // The predicate filters only nulls, so every descendant of type T is yielded.
      return FindWidgets<T>(w => (w != null));
    }

    public T FindWidget<T>(Predicate<T> predicate) where T : Widget
    {
      // Unlike FindWidget(string), this widget itself is not tested; returns the first match in
      // depth-first pre-order, or null.
      if (predicate != null)
      {
        foreach (var child in mChilds)
        {
          if (child != null)
          {
            if (child is T && predicate((T)child))
            {
              return (T)child;
            }

            var result = child.FindWidget(predicate);
            if (result != null)
            {
              return result;
            }
          }
        }
      }

      return null;
    }

    public T FindWidget<T>() where T : Widget
    {
      return FindWidget<T>(w => (w != null));
    }

    public Widget FindWidget(Predicate<Widget> predicate)
    {
      return FindWidget<Widget>(predicate);
    }

    //-----------------------------------------------------------------------
    /// 点击测试
    public Widget HitTest( Geom2d.Vector thePos )
    {
      // 先检测子窗口
      for ( LinkedListNode<Widget> child = mChilds.Last; child != null; child = child.Previous )
      {
        // Children are tried from last to first, the reverse of drawing order, so the topmost
        // child wins and any child hit beats this widget.
        Widget hitChild = child.Value.HitTest( thePos );
        if ( null != hitChild )
        {
          return hitChild;
        }
      }

      // 测试自己
      if ( WorldClippingRect.Contains10( thePos ) && WorldVisible && MouseVisible && HitCheck( thePos ) )
      {
        // Self counts only inside its clipping rect, visible in the tree, mouse-visible and
        // passing HitCheck; MouseVisible off here doesn't block children, which were tested first.
        return this;
      }

      // 否则未命中
      return null;
    }
    
    //-----------------------------------------------------------------------
    /// 去掉子窗口
    public Widget DetachChild( LinkedListNode<Widget> theNode )
    {
      // The node must belong to this list; LinkedList.Remove throws for a node from another list.
      if ( null == theNode )
      {
        return null;
      }

      Widget Child = theNode.Value;
      mChilds.Remove( theNode );

      // The parent link is cleared before OnRemovedFromParent; the removal hooks and form clearing
      // run before graying and render-queue state are undone.
      Child.mParent = null;

      Child.OnRemovedFromParent();
      if ( null != Child.form )
      {
        Child._clearForm();
      }
      OnChildRemoved( Child );

      // The child's whole count is subtracted from it and from every descendant, so the child ends
      // at zero and each descendant drops by the same amount.
      if ( 0 != Child.mGrayedTimes )
      {
        Child.UpdateGrayingCounter( -Child.mGrayedTimes );
      }

      // Leaving the render queue frees geometry throughout the detached subtree.
      Child.InRenderQueue = false;

      return Child;
    }

    //-----------------------------------------------------------------------
    /// 去掉子窗口
    public Widget DetachChild( Widget theWidget )
    {
      // A widget that isn't a child gives a null node, and this then returns null.
      return DetachChild( mChilds.Find( theWidget ) );
    }

    //-----------------------------------------------------------------------
    /// 去掉子窗口
    public Widget DetachChild( string theName )
    {
      return DetachChild( FindChild( theName ) );
    }

    //-----------------------------------------------------------------------
    /// 自己脱离属于自己的父窗口
    public void DetachSelf()
    {
      if ( null != mParent )
      {
        mParent.DetachChild( this );
      }
    }

    //-----------------------------------------------------------------------
    /// 删除子窗口    
    public void RemoveChild( LinkedListNode<Widget> theNode )
    {
      // Same as DetachChild; nothing is released, so the child's own children stay attached to it.
      DetachChild( theNode );
    }

    //-----------------------------------------------------------------------
    /// 删除子窗口
    public void RemoveChild( Widget theWidget )
    {
      DetachChild( theWidget );
    }

    //-----------------------------------------------------------------------
    /// 删除子窗口
    public void RemoveChild( string theName )
    {
      DetachChild( theName );
    }

    //-----------------------------------------------------------------------
    /// 删除所有的子窗口
    public void RemoveAllChilds()
    {
      // Walks from the end and steps to Previous before removing, since a removed node's links are
      // cleared.
      LinkedListNode<Widget> current = mChilds.Last;
      LinkedListNode<Widget> child = null;
      while ( null != current )
      {
        child = current;
        current = current.Previous;
        RemoveChild( child );
      }
    }

    //-----------------------------------------------------------------------
    /// 删除子窗口
    public void RemoveChilds(Predicate<Widget> predicate, bool recursive = false)
    {
      // Next is cached before each removal. With recursive set, a matching child first loses its
      // matching descendants and is then detached itself; children of non-matching children are
      // never visited. Copy passes an always-true predicate to clear everything.
      var currentNode = mChilds.First;
      LinkedListNode<Widget> childNode = null;
      while ( null != currentNode )
      {
        childNode = currentNode;
        currentNode = currentNode.Next;

        var childWidget = childNode.Value;
        if (childWidget != null && predicate(childWidget))
        {
          if (recursive && childWidget.mChilds.Count > 0)
          {
            childWidget.RemoveChilds(predicate, recursive);
          }
          RemoveChild(childNode);
        }
      }
    }

    public void ForEachChild(bool recursive, Action<Widget> action)
    {
      // A null action is a no-op. Recursive mode is post-order: a child's descendants are visited
      // before the child.
      if (action == null)
      {
        return;
      }

      foreach (var child in mChilds)
      {
        if (child != null)
        {
          if (recursive)
          {
            child.ForEachChild(recursive, action);
          }
          action(child);
        }
      }
    }

    //-----------------------------------------------------------------------------
    /// 更新灰度计数器
    private void UpdateGrayingCounter( int nChangeValue )
    {
      // 记录老的灰度状态
      bool bOldGrayed = mGrayedTimes > 0;
      
      // 更新灰度
      mGrayedTimes += nChangeValue;

      // 记录新的灰度状态
      bool bNewGrayed = mGrayedTimes > 0;

      // 灰度状态改变时，通知自己
      if ( bOldGrayed != bNewGrayed )
      {
        // Notifies only when the count crosses between zero and positive: 0 to 1 notifies, 1 to 2
        // doesn't, and 1 to 0 does.
        OnGrayingChanged( bNewGrayed );
      }

      // 递归子窗口
      for ( LinkedListNode<Widget> child = mChilds.First; null != child; child = child.Next )
      {
        // The same delta goes to every descendant, so each keeps its own offset above what its
        // ancestors contribute.
        child.Value.UpdateGrayingCounter( nChangeValue );
      }
    }

    /// <summary>
    /// Flags combine: Force|SelfOnly (3) forces this widget alone, while Default recurses and
    /// updates only dirty widgets.
    /// </summary>
    [Flags]
    public enum UpdateOptions
    {
      Default   = 0x00,
      Force     = 0x01,
      SelfOnly  = 0x02,
    }

  }
}
