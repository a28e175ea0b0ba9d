////////////////////////////////////////////////////////////////////////////////

namespace Gui
{
  /// <summary>
  /// Try not to create inheritanted widgets with own image but specified in data file.
  /// Use decorating children, such as Hintarea on this and set content on them.
  /// </summary>
  public class CheckboxCompositeWidget : CheckboxWidget, IBlinker
  {
    /// <summary>
    /// Hides the base type name so that data files can refer to this widget by its own name.
    /// </summary>
    public new const string TypeName = "checkbox_composite";

    [BindAttribute("image_check_frame")]
    protected uint mFrameCheck = 0;

    //=== blinker
    public bool blinking
    {
      get { return _blinking; }
      // Every assignment starts or stops blinking, even when the value does not change.
      set
      {
        _blinking = value;
        if (_blinking)
          this.startBlink ();
        else
          this.stopBlink ();
      }
    }

    /// <summary>
    /// OnUpdate ticks this strategy only while blinking is true and the strategy is non-null.
    /// makeDefaultBlinkStrategy supplies one, but it has to be assigned here by the caller.
    /// </summary>
    public BlinkStrategy blinkStrategy { get; set;}

    /// <summary>
    /// While this is true, the background frame is taken from visualState instead of the real
    /// state. The default blink strategy sets and clears it.
    /// </summary>
    private bool _fixedVisualState = false;
    private CheckboxState _visualState;
    private bool _blinking = false;

    public CheckboxCompositeWidget()
    {
      if (GetType () == typeof(CheckboxCompositeWidget))
      {
        Reset ();
      }
    }

    public override string GetTypeName()
    {
      return TypeName;
    }

    /// <summary>
    /// Base fields are copied first. Check-image fields are copied only when the source is also a
    /// CheckboxCompositeWidget.
    /// </summary>
    public override Widget Copy(Widget theWidget)
    {
      base.Copy(theWidget);
            
      CheckboxCompositeWidget aWidget = theWidget as CheckboxCompositeWidget;
      if (aWidget != null)
      {
        mImageCheckId = aWidget.ImageCheckId;
        mImageCheck.Copy(aWidget.ImageCheck);
        mFrameCheck = aWidget.mFrameCheck;
      }
        
      return this;
    }

    [BindAttribute("image_check")]
    public string ImageCheckId
    {
      get { return mImageCheckId; }
      set
      {
        mImageCheckId = value;
        // Loads the named image from ResourceManager into the existing image object, then forces a
        // redraw.
        mImageCheck.Copy(ResourceManager.Singleton.GetImage(mImageCheckId));
        Invalidate();
      }
    }

    [BindAttribute("image_check_rows")]
    protected uint imageRows
    {
      get { return mImageCheck.Rows; }
      set { mImageCheck.Rows = value; }
    }
        
    [BindAttribute("image_check_cols")]
    protected uint imageCols
    {
      get { return mImageCheck.Cols; }
      set { mImageCheck.Cols = value; }
    }

    public Graphics.Image ImageCheck
    {
      get { return mImageCheck; }
      set
      {
        mImageCheck.Copy(value);
        Invalidate();
      }
    }

    public Geom2d.Rect ImageCheckRect
    {
      get { return mImageCheckRect; }
      set
      {
        // Invalidates only on a real change, which avoids redundant redraws.
        if (mImageCheckRect != value)
        {
          mImageCheckRect = value;
          Invalidate();
        }
      }
    }

    public uint ImageCheckFrame
    {
      get { return mFrameCheck; }
      set
      {
        if (mFrameCheck != value)
        {
          mFrameCheck = value;
          Invalidate();
        }
      }
    }

    public override void Reset()
    {
      base.Reset();
      mImageCheckId = string.Empty;
      mImageCheck.Reset();
      mImageCheckRect = Geom2d.Rect.Empty;
      mFrameCheck = 0;
    }

    public override void OnUpdate(float theDelta)
    {
      base.OnUpdate (theDelta);

      if (blinking && blinkStrategy != null)
      {
        blinkStrategy.update (theDelta);
      }
    }

    public override void OnUpdateState()
    {
      CheckboxState aState = GetState();

      // Compares the new state with mState before base.OnUpdateState runs. Entering Down shifts
      // children by mPressOffset and leaving Down shifts them back, so the net offset returns to
      // zero.
      if (aState == CheckboxState.Down &&
          mState != CheckboxState.Down)
      {
        _shiftChilds(mPressOffset);
      }

      if (aState != CheckboxState.Down &&
          mState == CheckboxState.Down)
      {
        _shiftChilds(-mPressOffset);
      }

      base.OnUpdateState();

      // The frame index is twice the state's numeric value plus one when checked. For example, a
      // state with value 2 that is checked gives frame 5. If the image lacks that frame, the index
      // falls back to 0 for unchecked or 1 for checked.
      mFrameCheck = (uint)((int)mState << 1);
      if (mChecked) mFrameCheck += 1;

      if(!mImageCheck.HasFrame(mFrameCheck))
      {
        mFrameCheck = (uint)(mChecked ? 1 : 0);
      }

      if(mImageCheck.IsValid && mFrameCheck != uint.MaxValue)
      {
        mImageCheckRect = mImageCheck.GetFrameRect(mFrameCheck);
      }
    }

    private void _shiftChilds(Geom2d.Vector offset)
    {
      ForEachChild (false, child => child.Position += offset);
    }

    public override void OnUpdateSequence()
    {
      if (mImage != null && mImage.IsValid)
      {
        // The background frame index is the numeric value of the state, and a frame with zero
        // width or height is not drawn.
        Geom2d.Rect aFromRect = mImage.GetFrameRect((uint) (_fixedVisualState ? visualState : mState));
        if (aFromRect.Width != 0 && aFromRect.Height != 0)
        {
          Graphics.Sequencer.PushImage(mSequence, WorldRect, mImage, aFromRect);
        }
      }

      // With no configured rect, the check is centred in the widget. For example, X 10 and width
      // 40 with a check width of 16 gives X = 10 + 20 - 8 = 22.
      if (mCheckRect.IsEmpty) // Use original, centered rect
      {
        Geom2d.Rect aToRect = mImageCheckRect;
        aToRect.X = WorldRect.X + (WorldRect.Width >> 1) - (mImageCheckRect.Width >> 1);
        aToRect.Y = WorldRect.Y + (WorldRect.Height >> 1) - (mImageCheckRect.Height >> 1);
        if (mImageCheck.IsValid)
        {
          Graphics.Sequencer.PushImage(mSequence, aToRect, mImageCheck, mImageCheckRect);
        }
      }
      else // Use from settings
      {
        Geom2d.Rect aToRect = mCheckRect;
        // A configured check rect is relative to the widget, so it is offset by the widget's world
        // position.
        aToRect.Position += WorldRect.Position;
        if (mImageCheck.IsValid)
        {
          Graphics.Sequencer.PushImage(mSequence, aToRect, mImageCheck, mImageCheckRect);
        }
      }
    }

    /// <summary>
    /// onStarting pins the visual state. The highlight actions alternate the background between
    /// Active and Normal with a forced state update, and onStopped releases the pinned state.
    /// </summary>
    public virtual BlinkStrategy makeDefaultBlinkStrategy()
    {
      var strategy = new GenericToggleBlinkStrategy ();
      strategy.onStarting = () => {
        _fixedVisualState = true;
      };

      strategy.highlightAction = () => {
        visualState = CheckboxState.Active;
        UpdateState (UpdateOptions.Force);
      };

      strategy.nohighlightAction = () => {
        visualState = CheckboxState.Normal;
        UpdateState (UpdateOptions.Force);
      };

      strategy.onStopped = () => {
        _fixedVisualState = false;
      };

      return strategy;
    }

    private CheckboxState visualState
    {
      get 
      {
        // A disabled checkbox always shows its disabled frame, even while blinking.
        return mState == CheckboxState.Disable ? mState : _visualState;
      }
      set
      {
        _visualState = value;
      }
    }

    protected string mImageCheckId = string.Empty;
    [BindAttribute("image_check_rect")]
    protected Geom2d.Rect mCheckRect = Geom2d.Rect.Empty;

    protected Graphics.Image mImageCheck = new Graphics.Image();
    protected Geom2d.Rect mImageCheckRect = Geom2d.Rect.Empty;
    [BindAttribute("press_offset")]
    protected Geom2d.Vector mPressOffset = new Geom2d.Vector(1, 1);
  }
}
