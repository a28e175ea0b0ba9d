/*
 * Shows a vertical ticker of text lines. Each top line stays for the view time, then slides up
 * while fading out, and the lines below follow. Messages queue in _messages, but only the first
 * visibleItems+1 get a RichTextWidget child and a _lineInfo entry. OnUpdate feeds the frame delta
 * into CalcPosition, which accumulates wait time and derives slide progress. When a slide starts
 * it tells the container to drop its first entry; when it ends it removes the top line and creates
 * a widget for the next queued message. initMessages must link the container before any slide
 * starts, because CalcPosition calls it.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Gui
{
public class MessageInformerWidget : CustomWidget 
{

	public const string TypeName = "message_informer";
	
	[ BindAttribute("visible_items") ] protected int 	mVisibleItems 			= 3;
	[ BindAttribute("view_time") ] 	   protected float 	mViewTime 				= 3f;
	[ BindAttribute("uncloacking_time")] protected float mUncloackingTime  	= 1.0f;
	[ BindAttribute("slide_constant_speed")] protected bool  mSlideConstantSpeed = true;
	[ BindAttribute("slide_speed") ]   protected float  mSlideSpeed  		= 18.0f; 
	[ BindAttribute("slide_time" ) ]   protected float  mSlideTime  		= 1.0f;
	
	protected float mBaseAlpha = 1.0f;
	
	public int visibleItems
	{
		get{return mVisibleItems;}
		set{mVisibleItems = value;}
	}
	public float viewTime
	{
		get{return mViewTime;}
		set{mViewTime = value;}
	}
	public float uncloackingTime
	{
		get{return mUncloackingTime;}
		set{mUncloackingTime = value;}
	}
	public bool slideConstantSpeed
	{
		get{return mSlideConstantSpeed;}
		set{mSlideConstantSpeed = value;}
	}
	public float slideSpeed
	{
		get{return mSlideSpeed;}
		set{mSlideSpeed = value;}
	}
	public float slideTime
	{
		get{return mSlideTime;}
		set{mSlideTime = value;}
	}
	public float setBaseAlpha
	{
		get{return mBaseAlpha;}
		set{mBaseAlpha = value;}
	}

	private bool _isFreeze;
	public bool isFreeze
	{
		get {return _isFreeze;}  
		set {_isFreeze = value;}
	}
	
	private Common.MessageInformerContainer _msgContainer;
	
	/// <summary>
	/// Holds one line's widget, its height at creation and its fade-in time accumulated so far.
	/// </summary>
	public class MessageLineInfo
	{
		public MessageLineInfo( RichTextWidget textWidget, int textHeight, float uncloackTime)
		{
			this.textWidget = textWidget;
			this.textHeight = textHeight;
			this.uncloackTime = uncloackTime; 
		}
		public RichTextWidget textWidget {get;private set;}
		public int textHeight {get;private set;}
		public float uncloackTime {get;set;} 
	}
	
	List<string> _messages = new List<string>();
	List<MessageLineInfo> _lineInfo = new List<MessageLineInfo>();
	bool _isEmpty = true;
	
	float _slideProgress = 0.0f;
	float _waitTime = 0.0f;
	int _textHeight = 0;

	public MessageInformerWidget()
	{
		if(this.GetType() == typeof(MessageInformerWidget))
			Reset();
	}
	
	public override string GetTypeName()
	{
		return TypeName;
	}
	
	public override void OnAddedToParent()
	{
		base.OnAddedToParent();
		
		CalcPosition(0.0f);
	}
	
	public void initMessages(Common.MessageInformerContainer container)
	{
		_msgContainer = container;
		_msgContainer.setInformer(this);
		
		foreach(var _str in _msgContainer.getContent())
			setText(_str);
	}
	
	public void setText(string text)
	{
		_messages.Add(text);
		_isEmpty = false;
		// With visibleItems 3, the first 4 messages get widgets and a 5th waits in _messages until
		// a line leaves.
		if (_messages.Count > visibleItems+1) return;
		_setTextWidget(text);
	}
	
	private void _setTextWidget(string text)
	{
		RichTextWidget t = new RichTextWidget();
		t.SetAttribute("transp_mouse","");
		t.Width = Width;
		t.FontId = "";
		t.TextHorzAlign = Graphics.HorzAlign.center;
		t.TextVertAlign = Graphics.VertAlign.center;
		t.Text = text;
		t.Height = t.GetActualSize().height;
		Color tc = Color.white;
		// New lines start fully transparent and fade in through uncloackTime.
		tc.a=0.0f;
		t.TextOverlayColor = tc;
		AddChild(t);
		MessageLineInfo info = new MessageLineInfo(t,t.Height,0.0f);
		_lineInfo.Add(info);
	}
	

	public override void OnUpdate(float theDelta)
	{
		base.OnUpdate(theDelta);
		CalcPosition(theDelta);
	}
	
	private void CalcPosition(float theDelta)
	{
		if (_isEmpty || _isFreeze)
			return;
		float oldSlideProgress = _slideProgress;
		_waitTime += theDelta;
		
		// In constant-speed mode, progress is (wait - view) * speed / height. For example, view 3,
		// speed 18, height 36 and wait 4 give 0.5. Otherwise progress is (wait - view) /
		// slideTime.
		if (_waitTime >= mViewTime)
		{
			MessageLineInfo info = _lineInfo[0];
			_textHeight = info.textHeight;
			if (mSlideConstantSpeed)
				_slideProgress = (_waitTime - mViewTime) * mSlideSpeed / _textHeight;
			else
				_slideProgress = (_waitTime - mViewTime) / mSlideTime;
		}
		// This is true only on the first frame of a slide, so the container drops exactly one
		// entry per slide.
		if (oldSlideProgress == 0d && _slideProgress > 0d)
			_msgContainer.removeFirst();
		if (_slideProgress >= 1d)
		{
			_waitTime = 0.0f;
			_slideProgress = 0.0f;

			_messages.RemoveAt(0);
			MessageLineInfo info = _lineInfo[0];
			_lineInfo.RemoveAt(0);
			RemoveChild(info.textWidget);
			_isEmpty =_messages.Count == 0;
			
			// Creates a widget for the message at index visibleItems, if one is queued, to fill
			// the freed slot.
			if (_messages.Count >= visibleItems+1)
			{
				_setTextWidget(_messages[visibleItems]);
			}
		}

		// OffsetText 
		bool isMove = _slideProgress > 0d;
		int oldOffset = 0;
		int offset = 0; 
		for(int i =0; i< _lineInfo.Count; i++)
		{
			MessageLineInfo info = _lineInfo[i];
			RichTextWidget w = info.textWidget;
			oldOffset = info.textHeight;
			// Each line sits below the summed heights of the lines above it, shifted up by
			// progress times the top line's height.
			w.Y = offset - (int)(_slideProgress * _textHeight) + 1;
			offset += oldOffset;
			
			float _alpha = mBaseAlpha;
			
			if ( i == 0 && isMove)
			{
				// The top line fades as it slides; for example, progress 0.25 leaves 75% of base
				// alpha.
				_alpha = (float)(_alpha * (1d - _slideProgress));
			}
			else
			{
				// Lines past visibleItems fade in only while a slide is moving.
				if (i < visibleItems || isMove)	
				{
					info.uncloackTime += theDelta;
					if (info.uncloackTime > mUncloackingTime)
						info.uncloackTime = mUncloackingTime;
				}
				
				// For example, 0.5 seconds accumulated out of an uncloacking time of 1.0 gives
				// half the base alpha.
				_alpha *= info.uncloackTime / mUncloackingTime;
					
			}
			Color cl = Color.white;
			cl.a=_alpha;
			info.textWidget.TextOverlayColor = cl;
		}
	}
}

}
