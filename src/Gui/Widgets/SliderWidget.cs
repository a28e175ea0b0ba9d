/*
 * A slider built on the progress bar: a draggable thumb button and the mouse wheel set a value
 * clamped to 0..1. The constructor adds the thumb as a child and routes its events to
 * OnButtonEvent. MouseDown stores a grab offset in mAnchor, and each MouseDrag turns the cursor
 * into a value through CalculateValue, then SetValue and UpdateIndicator move the thumb. Value
 * changes and mouse enter, leave and move are reported through raiseSliderEvent, which calls the
 * owning form first and then the Listener delegate. The thumb image attributes are numbered from
 * SliderWidgetAttributes.begin and are mapped back by subtracting that value.
 */
using System;
using UnityEngine;
using Geom2d;

namespace Gui
{
	/// <summary>
	/// Slider widget, alias slider.
	/// </summary>
	public class SliderWidget : ProgressWidget
	{
	//---------------------------------------
	public const string TypeName = "slider";
	public override string GetTypeName() { return TypeName; }

	//---------------------------------------
	//层次与容器相关
	public SliderWidget()
	{
		// Reset runs here only when the object is exactly a SliderWidget; for a derived type this
		// constructor skips it.
		if( GetType() == typeof(SliderWidget) )
		{
			Reset();
		}
		// The thumb is a real child widget, so it receives mouse input itself and reports it back
		// to this slider through OnButtonEvent.
		AddChild<ButtonWidget>(mThumbButton);
		mThumbButton.Listener += OnButtonEvent;
	}

	//---------------------------------------
	//事件、监听回调相关
	protected SliderListener mListener;
	public SliderListener Listener
	{
		get { return mListener; }
		set { mListener = value; }
	}
	
	//---------------------------------------
	//按钮相关
	protected readonly static string[] mAttrNames = {
		"thumb_image",
		"thumb_image_cols",
		"thumb_image_rows",
	};
	/// <summary>
	/// Holds the grab point at MouseDown, relative to the thumb's centre. CalculateValue subtracts
	/// it so the thumb does not jump to centre itself under the cursor.
	/// </summary>
	protected Geom2d.Vector mAnchor = new Geom2d.Vector(0, 0);

	protected ButtonWidget mThumbButton = new ButtonWidget();
	public ButtonWidget ThumbButton	{ get { return mThumbButton; } }

	//====================================================================
	// 拷贝、克隆
	//====================================================================
	public override Widget Copy(Widget theWidget)	
	{
		base.Copy(theWidget);
		SliderWidget widget = theWidget as SliderWidget;
		if( widget != null )
		{
			// Only the thumb's settings are copied here; everything else comes from base.Copy.
			ThumbButton.Copy(widget.ThumbButton);
		}
		return this;
	}

	public override void Reset()							
	{
		base.Reset();
		mThumbButton.Reset();
	}

	public override Widget Clone()							
	{ 
		return new SliderWidget().Copy(this); 
	}


    //====================================================================
    // 消息、事件方法
    //====================================================================
    public override void OnUpdateState()
    {
        // Sizes the thumb before the base update runs, because UpdateIndicator and CalculateValue
        // use the thumb's Width and Height.
        mThumbButton.SetActualSize();
        base.OnUpdateState();
    }

    public override void MouseEnter()
    {
        base.MouseEnter();
		raiseSliderEvent(SliderEvent.MouseEnter, null);
    }

    public override void MouseLeave()
    {
        base.MouseLeave();
		raiseSliderEvent(SliderEvent.MouseLeave, null);
    }

    public override void MouseMove(Geom2d.Vector thePos)
    {
        base.MouseMove(thePos);
		raiseSliderEvent(SliderEvent.MouseMove, thePos);
    }

    public override void MouseWheel(float theValue)
    {
        base.MouseWheel(theValue);
        // Disabled sliders ignore the wheel. East and south subtract the wheel amount and north
        // and west add it, so the same wheel direction moves the value opposite ways depending on
        // orientation.
        if (!mWorldEnabled)
            return;
        switch (mOrientation)
        {
			case ProgressOrientation.east:
			case ProgressOrientation.south:
            {
                OffsetValue(-theValue);
                break;
            }
			case ProgressOrientation.north:
			case ProgressOrientation.west:
            {
                OffsetValue(theValue);
                break;
            }
        }
    }


    //====================================================================
    // 属性相关方法
    //====================================================================
    public override int GetAttributeIndex( string theName )
	{
		// Names map to begin plus their array position, so "thumb_image_rows" gives begin + 2;
		// unknown names go to the base class.
		for( int i=0; i<mAttrNames.Length; i++ )
		{
			if( mAttrNames[i] == theName ) 
				return i + (int)SliderWidgetAttributes.begin;
		}
		return base.GetAttributeIndex(theName);
	}

	public override string GetAttributeName( int theIndex )
	{
		// This is the reverse of GetAttributeIndex. Indices in [begin, end) are looked up in
		// mAttrNames after subtracting begin.
		if( theIndex >= (int)SliderWidgetAttributes.begin && theIndex < (int)SliderWidgetAttributes.end  )
			return mAttrNames[theIndex-(int)SliderWidgetAttributes.begin];
		return base.GetAttributeName(theIndex);
	}

	public override int GetAttrubuteCount()
	{
		return (int)SliderWidgetAttributes.end;
	}

	public override bool SetAttribute( int theIndex, string theValue )
	{
		switch( (SliderWidgetAttributes)theIndex )
		{
		// The begin index is the "thumb_image" attribute. The count values go through
		// Convert.ToUInt32, which throws on text that is not a non-negative integer.
		case SliderWidgetAttributes.begin:			ThumbButton.ImageId = theValue; return true;
		case SliderWidgetAttributes.thumb_image_cols:		ThumbButton.Image.Cols = Convert.ToUInt32(theValue); return true;
		case SliderWidgetAttributes.thumb_image_rows:		ThumbButton.Image.Rows = Convert.ToUInt32(theValue); return true;
		default: return base.SetAttribute(theIndex, theValue);
		}
	}

	public override bool GetAttribute( int theIndex, ref string theValue )
	{
		switch( (SliderWidgetAttributes)theIndex )
		{
		case SliderWidgetAttributes.begin:			theValue = ThumbButton.ImageId; return true;
		case SliderWidgetAttributes.thumb_image_cols:		theValue = ThumbButton.Image.Cols.ToString(); return true;
		case SliderWidgetAttributes.thumb_image_rows:		theValue = ThumbButton.Image.Rows.ToString(); return true;
		default: return base.GetAttribute(theIndex, ref theValue);
		}
	}

	public override bool IsDefaultAttribute( int _index )
	{
		switch( (SliderWidgetAttributes)_index )
		{
		// An attribute counts as default when the thumb has no image id and a 1x1 frame grid.
		case SliderWidgetAttributes.begin:			return ThumbButton.ImageId == string.Empty;
		case SliderWidgetAttributes.thumb_image_cols:		return ThumbButton.Image.Cols == 1;
		case SliderWidgetAttributes.thumb_image_rows:		return ThumbButton.Image.Rows == 1;
		default: return base.IsDefaultAttribute(_index);
		}
	}

    // 属性设置
    public override void SetValue(float theValue)
    {
        // If the value is unchanged, the method returns before base.SetValue, so no Change event
        // fires. Otherwise the event reports mValue as read back after the base call.
        if (mValue == theValue)
            return;
        base.SetValue(theValue);
		raiseSliderEvent(SliderEvent.Change, mValue);
    }


    public override void UpdateIndicator()
    {
        switch (mOrientation)
        {
			case ProgressOrientation.east:
            {
                // The indicator is the thumb's centre, and the thumb travels over Width minus its
                // own width. Example: Width 200, thumb 20, value 0.5 gives round(180 * 0.5) + 10 =
                // 100. North and west use 1 - value, so a value of 0 puts the thumb at the far end
                // of the track.
                mIndicatorPosition.x = (int)Math.Round((Width - mThumbButton.Width) * mValue) + (mThumbButton.Width >> 1);
                mIndicatorPosition.y = Height >> 1;
                break;
            }
			case ProgressOrientation.north:
            {
                mIndicatorPosition.x = Width >> 1;
                mIndicatorPosition.y = (int)Math.Round((Height - mThumbButton.Height) * (1 - mValue)) + (mThumbButton.Height >> 1);
                break;
            }
			case ProgressOrientation.west:
            {
                mIndicatorPosition.x = (int)Math.Round((Width - mThumbButton.Width) * (1 - mValue)) + (mThumbButton.Width >> 1);
                mIndicatorPosition.y = Height >> 1;
                break;
            }
			case ProgressOrientation.south:
            {
                mIndicatorPosition.x = Width >> 1;
                mIndicatorPosition.y = (int)Math.Round((Height - mThumbButton.Height) * mValue) + (mThumbButton.Height >> 1);
                break;
            }
        }
        // Turns the centre point into the thumb's top-left position; in the example, 100 - 10 =
        // 90.
        mThumbButton.Position = mIndicatorPosition - new Vector(mThumbButton.Width >> 1, mThumbButton.Height >> 1);
    }

    private void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
    {
        if (!mWorldEnabled)
            return;
        switch (theEvent)
        {
            case ButtonEvent.MouseDown:
            {
                Vector cursor = (Vector)theParam;
                // The grab point relative to the thumb's centre. Grabbing at the exact centre
                // gives (0, 0).
                mAnchor = new Vector(cursor.x - (theButton.Width >> 1), cursor.y - (theButton.Height >> 1));
                break;
            }
            case ButtonEvent.MouseDrag:
            {
                Vector cursor = (Vector)theParam;
                // CalculateValue adds the thumb's position to the cursor and subtracts mAnchor.
                // The result then follows how far the cursor has moved since MouseDown, not where
                // it sits inside the thumb.
                float newValue = CalculateValue(cursor + theButton.Position);
                if (mValue == newValue)
                    break;
                // SetValue raises Change, UpdateIndicator moves the thumb, and the layout is
                // invalidated so the new position is applied.
                SetValue(newValue);
                UpdateIndicator();
                theButton.UpdateState();

                Manager.Singleton.InvalidateLayout();

                break;
            }
            case ButtonEvent.MouseWheel:
            {
                // A wheel over the thumb follows the same direction rule as MouseWheel on the
                // slider itself.
                switch (mOrientation)
                {
					case ProgressOrientation.east:
					case ProgressOrientation.south:
                    {
                        OffsetValue(-(float)theParam);
                        break;
                    }
					case ProgressOrientation.north:
					case ProgressOrientation.west:
                    {
                        OffsetValue((float)theParam);
                        break;
                    }
                }
                break;
            }
        }
    }

    private float CalculateValue(Vector thePos)
    {
        float value = 0;
        switch (mOrientation)
        {
			case ProgressOrientation.east:
            {
                // Example for east: Width 200, thumb 20, mAnchor (0, 0), thumb left edge at 90.
                // That gives (90 + 10 - 0 - 10) / 180 = 0.5. North and west measure from the far
                // edge, so larger values lie toward the top or left.
                value = (float)(thePos.x - mAnchor.x - (mThumbButton.Width >> 1)) / (float)(Width - mThumbButton.Width);
                break;
            }
			case ProgressOrientation.north:
            {
                value = (float)(Height - thePos.y + mAnchor.y - (mThumbButton.Height >> 1)) / (float)(Height - mThumbButton.Height);
                break;
            }
			case ProgressOrientation.west:
            {
                value = (float)(Width - thePos.x + mAnchor.x - (mThumbButton.Width >> 1)) / (float)(Width - mThumbButton.Width);
                break;
            }
			case ProgressOrientation.south:
            {
                value = (float)(thePos.y - mAnchor.y - (mThumbButton.Height >> 1)) / (float)(Height - mThumbButton.Height);
                break;
            }
        }
        // Clamps the result so that dragging past either end pins the value at 0 or 1.
        if (value < 0)
            value = 0;
        if (value > 1)
            value = 1;
        return value;
    }
	
	/// <summary>
	/// 该类似事件纯粹为了性能考虑。UI消息机制性能不佳，尤其调用了反射，而该事件比较频繁。
	/// </summary>
	public void raiseSliderEvent(SliderEvent sliderEvent, object eventParam)
	{
		// 窗口的滑过事件。
		if(form != null)
			form.OnSliderEvent(this, sliderEvent, eventParam);
		// The form is notified before the listener, and each is skipped when null.
		if(Listener != null)
			Listener(this, sliderEvent, eventParam);
	}
    }
}
