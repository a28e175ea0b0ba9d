/*
 * A checkbox whose caption is any content placed in a horizontal sizer child, drawn beside the
 * checkbox image. Its reported size is the sizer's size plus the image's frame-0 extent along the
 * aligned side. Hint-area widgets inside it can be subscribed so that their mouse events drive the
 * checkbox's own mouse handlers.
 */
using System;

namespace Gui
{
  public class CheckBoxComplexWidget : CheckboxWidget
  {
    public new const string TypeName = "CheckBoxComplexWidget";

    private readonly SizerWidget _contentSizer = new SizerWidget (SizerWidget.Type.Horizontal);

    public CheckBoxComplexWidget()
    {
      // Reset runs only when this exact type is constructed, not when a subclass is.
      if (GetType () == typeof(CheckBoxComplexWidget))
      {
        Reset ();
      }

      AddChild (_contentSizer);
    }
      
    public override string GetTypeName()
    {
      return TypeName;
    }

    public SizerWidget contentSizer {
      get {
        return _contentSizer;
      }
    }

    /// <summary>
    /// With left or right alignment, the width of image frame 0 is added to the sizer's width. With
    /// center alignment plus top or bottom, its height is added to the sizer's height. Any other
    /// combination leaves the sizer's size unchanged.
    /// </summary>
    public override Geom2d.Size GetActualSize ()
    {
      var sz = _contentSizer.GetActualSize ();
      if (mImage.IsValid)
      {
        var imageRect = mImage.GetFrameRect (0);
        switch (mHorzAlign) {
          case Graphics.HorzAlign.left:
          case Graphics.HorzAlign.right:
            sz.Width += imageRect.Width;
            break;
          case Graphics.HorzAlign.center:
            switch (mVertAlign) {
              case Graphics.VertAlign.top:
              case Graphics.VertAlign.bottom:
                sz.Height += imageRect.Height;
                break;
            }
            break;
        }
      }
      return sz;
    }

    /// <summary>
    /// HitAreaEvent, that more complicated content does't try to implement itself
    /// </summary>
    public void signForChildEvents()
    {
      // Walks only the children present at the time of the call, so call it after the content is
      // built. Calling it twice subscribes the same hint area twice.
      ForEachChild (true, _signForChildEvents);
    }

    private void _signForChildEvents(Widget theWidget)
    {
      // Matches on the type name string, and the as-cast skips any widget named "hint_area" that
      // is not a HintAreaWidget.
      switch (theWidget.GetTypeName ())
      {
        case "hint_area":
        {
          //signing for events
          var hintAreaWidget = theWidget as HintAreaWidget;
          if (null != hintAreaWidget)
            hintAreaWidget.Listener += OnHintAreaEvent;
        }
          break;
      }
    }

    public override void OnUpdateState ()
    {
      base.OnUpdateState ();

      if (!mImage.IsValid)
        return;

      var imageRect = mImage.GetFrameRect (0);
      // The content is shifted right by the width of image frame 0 and is made mouse-invisible on
      // every state update. Without a valid image, both steps are skipped.
      _contentSizer.Position = new Geom2d.Vector (imageRect.Width, 0);
      _contentSizer.setMouseVisibleRecursive (false);
    }

    public void OnHintAreaEvent (HintAreaWidget theWidget, HintAreaEvent theEvent, object theParam1, object theParam2, object theParam3)
    {
      switch (theEvent)
      {
        case HintAreaEvent.MouseEnter:
          MouseEnter();
          break;

        case HintAreaEvent.MouseLeave:
          MouseLeave();
          break;

        case HintAreaEvent.MouseUp:
          // MouseUp expects the first parameter to be a KeyCode and the second to be a Vector, and
          // other parameters are ignored. Events other than enter, leave and mouse-up have no
          // effect.
          MouseButtonUp((UnityEngine.KeyCode)theParam1, (Geom2d.Vector)theParam2);
          break;
      }
    }
  }
}
