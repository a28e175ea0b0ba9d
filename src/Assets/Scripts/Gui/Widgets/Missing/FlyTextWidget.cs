using Common;
using Geom2d;
using Graphics;
using Color = UnityEngine.Color;

namespace Gui
{
	/// <summary>
	/// A text that flies: once started it moves by "offset" over "duration" seconds, fading out from the
	/// "fade_start" part of its flight on, then stops and (with "auto_remove") takes itself off its parent.
	/// Its Listener hears Start, Update (with the part of the flight done, 0..1) and Stop.
	/// </summary>
	public class FlyTextWidget : RichTextWidget
	{
		public new const string TypeName = "fly_text";

		[BindAttribute("duration")]
		protected float mDuration = 1.5f;
		[BindAttribute("offset")]
		protected Vector mOffset = new Vector(0, -40);
		[BindAttribute("fade_start")]
		protected float mFadeStart = 0.5f;
		[BindAttribute("auto_remove")]
		protected bool mAutoRemove = true;

		protected bool mPlaying = false;
		protected bool mFinished = false;
		protected float mTime = 0.0f;
		protected Vector mStartPosition = Vector.Empty;

		public FlyTextWidget() : base()
		{
			if (GetType() == typeof(FlyTextWidget))
			{
				Reset();
			}
		}

		public FlyTextListener Listener { get; set; }

		public float Duration
		{
			get { return mDuration; }
			set { mDuration = value; }
		}

		public Vector Offset
		{
			get { return mOffset; }
			set { mOffset = value; }
		}

		public bool AutoRemove
		{
			get { return mAutoRemove; }
			set { mAutoRemove = value; }
		}

		public bool IsPlaying
		{
			get { return mPlaying; }
		}

		/// The flight ended and the text is to be taken off its parent.
		public bool IsFinished
		{
			get { return mFinished; }
		}

		/// The part of the flight done, 0..1.
		public float Ratio
		{
			get { return mDuration > 0.0f ? System.Math.Min(1.0f, mTime / mDuration) : 1.0f; }
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public override Widget Copy(Widget theWidget)
		{
			base.Copy(theWidget);
			FlyTextWidget aWidget = theWidget as FlyTextWidget;
			if (aWidget != null)
			{
				mDuration = aWidget.mDuration;
				mOffset = aWidget.mOffset;
				mFadeStart = aWidget.mFadeStart;
				mAutoRemove = aWidget.mAutoRemove;
			}
			return this;
		}

		public override void Reset()
		{
			base.Reset();
			mDuration = 1.5f;
			mOffset = new Vector(0, -40);
			mFadeStart = 0.5f;
			mAutoRemove = true;
			mPlaying = false;
			mFinished = false;
			mTime = 0.0f;
			mMouseVisible = false;
			TextHorzAlign = HorzAlign.center;
			TextVertAlign = VertAlign.center;
			Listener = null;
		}

		public override Widget Clone()
		{
			return new FlyTextWidget().Copy(this);
		}

		/// Starts the flight from the present position.
		public void Start()
		{
			mStartPosition = Position;
			mTime = 0.0f;
			mPlaying = true;
			mFinished = false;
			Visible = true;
			TextOverlayColor = Color.white;
			raiseFlyTextEvent(FlyTextEvent.Start, 0.0f);
		}

		/// Stops the flight where it is; removes the text when it removes itself.
		public void Stop()
		{
			if (!mPlaying)
			{
				return;
			}
			mPlaying = false;
			raiseFlyTextEvent(FlyTextEvent.Stop, Ratio);
			if (mAutoRemove)
			{
				mFinished = true;
				Visible = false;
				// an emitter sweeps its finished texts after its children's updates
				if (Parent != null && !(Parent is FlyTextEmitterWidget))
				{
					Parent.RemoveChild(this);
				}
			}
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			if (!mPlaying)
			{
				return;
			}

			mTime += theDelta;
			float aRatio = Ratio;
			Position = new Vector(mStartPosition.x + (int)(mOffset.x * aRatio), mStartPosition.y + (int)(mOffset.y * aRatio));

			float anAlpha = 1.0f;
			if (aRatio > mFadeStart && mFadeStart < 1.0f)
			{
				anAlpha = 1.0f - (aRatio - mFadeStart) / (1.0f - mFadeStart);
			}
			TextOverlayColor = new Color(1.0f, 1.0f, 1.0f, System.Math.Max(0.0f, anAlpha));
			Invalidate();

			raiseFlyTextEvent(FlyTextEvent.Update, aRatio);
			if (aRatio >= 1.0f)
			{
				Stop();
			}
		}

		protected void raiseFlyTextEvent(FlyTextEvent theEvent, float theRatio)
		{
			if (Listener != null)
			{
				Listener(this, theEvent, theRatio);
			}
		}
	}
}
