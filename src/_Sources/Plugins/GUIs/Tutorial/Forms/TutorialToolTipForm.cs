using Geom2d;
using Gui.Customs;

namespace Gui
{
	/// <summary>
	/// A tutorial hint: a bubble ("tooltip", with its "title" and "text") and an optional "arrow" shown beside the
	/// thing the player must act on: a widget (its screen rect), a point of a 3D scene seen through a camera (an
	/// arena cell), or the bounds of a scene object (a map node). The form covers the screen and catches the mouse
	/// everywhere except on that thing and on the game's settings buttons (unless MouseTransparent), so the player
	/// can only do the step. Acting on the thing closes the hint (the listeners TutorialManager hangs on the
	/// widget, or Close() from the arena and the drag manager); when the form is gone the tutorial shows its
	/// next step.
	/// </summary>
	public class TutorialToolTipForm : Form
	{
		public new const string TypeName = "TutorialToolTipForm";

		[BindWidget("tooltip")]
		protected Widget mToolTipWidget;
		[BindWidget("title")]
		protected RichTextWidget mTitleWidget;
		[BindWidget("text")]
		protected RichTextWidget mTextWidget;
		[BindWidget("arrow")]
		protected ArrowWidget mArrowWidget;

		protected bool mMouseTransparent = false;
		protected Widget mMusicMenuButton;
		protected Widget mSoundMenuButton;
		protected Widget mFullscreenMenuButton;
		protected Widget mQualityButton;
		protected Widget mSettingsButton;
		protected SettingsWidget mSettingsPanel;
		protected UnityEngine.Camera mCamera = null;
		protected Rect mOwnerRect = Rect.Empty;
		protected bool mCenterAlign = true;
		protected UnityEngine.Vector3 mObjectPosition = UnityEngine.Vector3.zero;
		protected UnityEngine.Vector3 mObjectMaxPosition = UnityEngine.Vector3.zero;
		protected bool mObjectBounds = false;

		public TutorialToolTipForm()
		{
			if (GetType() == typeof(TutorialToolTipForm))
				Reset();
			Form arenaForm = Manager.Singleton.FindForm("ArenaForm");
			if (arenaForm == null || !arenaForm.Visible)
				arenaForm = Manager.Singleton.FindForm("AdventurePanel");
			if (arenaForm != null && arenaForm.Visible)
			{
				mMusicMenuButton = arenaForm.FindWidget("music_menu_item");
				mSoundMenuButton = arenaForm.FindWidget("sound_menu_item");
				mFullscreenMenuButton = arenaForm.FindWidget("fullscreen_menu_item");
				mQualityButton = arenaForm.FindWidget("hd_menu_item");
				mSettingsButton = arenaForm.FindWidget("setting");
				mSettingsPanel = arenaForm.FindWidget("settingPanel") as SettingsWidget;
			}
		}

		/// The screen rect (scaled) of what the hint points at.
		public Rect OwnerRect
		{
			get { return mOwnerRect; }
			set { mOwnerRect = value; }
		}
		/// The camera that sees the scene object the hint points at (null for a widget).
		public UnityEngine.Camera Camera
		{
			get { return mCamera; }
			set { mCamera = value; }
		}
		/// The scene point the hint points at (the low corner of its bounds when ObjectBounds).
		public UnityEngine.Vector3 ObjectPosition
		{
			get { return mObjectPosition; }
			set { mObjectPosition = value; }
		}
		/// The high corner of the scene object's bounds (used when ObjectBounds).
		public UnityEngine.Vector3 ObjectMaxPosition
		{
			get { return mObjectMaxPosition; }
			set { mObjectMaxPosition = value; }
		}
		/// The hint points at the box ObjectPosition..ObjectMaxPosition rather than at a point.
		public bool ObjectBounds
		{
			get { return mObjectBounds; }
			set { mObjectBounds = value; }
		}
		/// The arrow points at the middle of the owner rather than at its corner.
		public bool CenterAlign
		{
			get { return mCenterAlign; }
			set { mCenterAlign = value; }
		}
		/// The form lets the mouse through everywhere (the tutorial waits for something else).
		public bool MouseTransparent
		{
			get { return mMouseTransparent; }
			set { mMouseTransparent = value; }
		}

		public string Title
		{
			get { return mTitleWidget == null ? string.Empty : mTitleWidget.TextId; }
			set
			{
				if (mTitleWidget == null)
					return;
				mTitleWidget.TextId = value;
				mTitleWidget.Visible = !string.IsNullOrEmpty(value);
			}
		}

		public string Text
		{
			get { return mTextWidget == null ? string.Empty : mTextWidget.TextId; }
			set
			{
				if (mTextWidget == null)
					return;
				mTextWidget.TextId = value;
				mTextWidget.Visible = !string.IsNullOrEmpty(value);
			}
		}

		public override string GetTypeName() { return TypeName; }

		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TutorialToolTipForm aWidget = theWidget as TutorialToolTipForm; if (aWidget != null) { } return this; }
		public override void Reset()
		{
			mOwnerRect = Rect.Empty;
			mToolTipWidget = null;
			mTitleWidget = null;
			mTextWidget = null;
			mArrowWidget = null;
			mCamera = null;
			mObjectBounds = false;
			mCenterAlign = true;
			mMouseTransparent = false;
			base.Reset();
		}
		public override Widget Clone() { return new TutorialToolTipForm().Copy(this); }

		private bool _hitCheckHelper(Widget theButton, Vector thePos)
		{
			if (theButton != null && theButton.WorldVisible && theButton.WorldRect.Contains10(thePos))
				return true;
			return false;
		}

		public override bool HitCheck(Vector thePos)
		{
			if (MouseTransparent ||
				OwnerHitCheck(thePos) ||
				_hitCheckHelper(mSettingsButton, thePos) ||
				_hitCheckHelper(mMusicMenuButton, thePos) ||
				_hitCheckHelper(mSoundMenuButton, thePos) ||
				_hitCheckHelper(mFullscreenMenuButton, thePos) ||
				_hitCheckHelper(mQualityButton, thePos) ||
				_modalBelow())
				return false;
			return true;
		}

		/// A box opened before the hint that waits for an answer (a modal form) takes the mouse until it is answered.
		private bool _modalBelow()
		{
			for (System.Collections.Generic.LinkedListNode<FormData> it = Manager.Singleton.FindForm(this); it != null; it = it.Previous)
			{
				if (it.Value.Modal)
					return true;
			}
			return false;
		}

		public override void KeyDown(UnityEngine.KeyCode key)
		{
			if (key == UnityEngine.KeyCode.Escape)
				return;
			base.KeyDown(key);
			if (mSettingsPanel != null)
				mSettingsPanel.onFormKeyDown(key);
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			ResizeAndPlace(false);
		}

		public override void OnUpdateState()
		{
			TutorialManager.Singleton.OnUpdateState();
			ResizeAndPlace(false);
			base.OnUpdateState();
		}

		public override void OnFinalRemove()
		{
			base.OnFinalRemove();
			TutorialManager.Singleton.ShowNext();
		}

		// Listeners that TutorialManager hangs on the widget the hint points at: acting on it ends the step.

		public void ButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case ButtonEvent.Click:
					theWidget.Listener -= ButtonListener;
					Close();
					break;
			}
		}

		public void AbilityListener(AbilityWidget theWidget, AbilityEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case AbilityEvent.Press:
					theWidget.Listener -= AbilityListener;
					Close();
					break;
			}
		}

		public void QuickScrollListener(SpellbookQuickScrollWidget theWidget)
		{
			theWidget.Listener -= QuickScrollListener;
			Close();
		}

		public void CheckboxListener(CheckboxWidget theWidget, CheckboxEvent theEvent)
		{
			switch (theEvent)
			{
				case CheckboxEvent.Changed:
					theWidget.Listener -= CheckboxListener;
					Close();
					break;
			}
		}

		/// Makes the bubble as high as its text needs (the text keeps its width and its margins in the bubble).
		protected void FitToText()
		{
			if (mToolTipWidget == null || mTextWidget == null || mTextWidget.Parent != mToolTipWidget)
				return;
			int aBottomMargin = System.Math.Max(0, mToolTipWidget.Height - mTextWidget.Y - mTextWidget.Height);
			int aTextHeight = mTextWidget.Visible ? mTextWidget.GetActualSize(mTextWidget.Width).height : 0;
			mTextWidget.Height = aTextHeight;
			mToolTipWidget.Height = mTextWidget.Y + aTextHeight + aBottomMargin;
		}

		/// Screen point (scaled GUI coordinates) of a scene point seen through the camera.
		protected Vector ToScreen(UnityEngine.Vector3 thePosition)
		{
			UnityEngine.Vector3 aScreenPoint = mCamera.WorldToScreenPoint(thePosition);
			float aScale = Manager.Singleton.ScaleFactor;
			return new Vector((int)(aScreenPoint.x * aScale), (int)((UnityEngine.Screen.height - aScreenPoint.y) * aScale));
		}

		/// The owner's screen rect: a scene point or the screen box of the scene object's bounds.
		protected Rect GetCameraOwnerRect()
		{
			if (!mObjectBounds)
			{
				Vector aPoint = ToScreen(mObjectPosition);
				return new Rect(aPoint, aPoint);
			}
			UnityEngine.Vector3 aMin = mObjectPosition;
			UnityEngine.Vector3 aMax = mObjectMaxPosition;
			Vector aLow = Vector.Empty;
			Vector aHigh = Vector.Empty;
			for (int i = 0; i < 8; ++i)
			{
				UnityEngine.Vector3 aCorner = new UnityEngine.Vector3(
					(i & 1) == 0 ? aMin.x : aMax.x,
					(i & 2) == 0 ? aMin.y : aMax.y,
					(i & 4) == 0 ? aMin.z : aMax.z);
				Vector aPoint = ToScreen(aCorner);
				if (i == 0)
				{
					aLow = aPoint;
					aHigh = aPoint;
				}
				else
				{
					aLow = new Vector(System.Math.Min(aLow.X, aPoint.X), System.Math.Min(aLow.Y, aPoint.Y));
					aHigh = new Vector(System.Math.Max(aHigh.X, aPoint.X), System.Math.Max(aHigh.Y, aPoint.Y));
				}
			}
			return new Rect(aLow, aHigh);
		}

		/// Covers the screen, and puts the arrow at the owner's corner (or middle) that faces the larger free
		/// part of the screen, and the bubble beyond the arrow, kept inside the screen.
		protected void ResizeAndPlace(bool theForce)
		{
			if (mCamera != null)
			{
				Rect aRect = GetCameraOwnerRect();
				if (aRect != mOwnerRect)
				{
					mOwnerRect = aRect;
					theForce = true;
				}
			}
			if (!theForce && mRect == Manager.Singleton.ScaledRect)
				return;

			mRect = Manager.Singleton.ScaledRect;
			Rect aScreen = Manager.Singleton.ScaledRect;

			int aDistToLeft = mOwnerRect.Pt00.X;
			int aDistToTop = mOwnerRect.Pt00.Y;
			int aDistToRight = aScreen.Pt11.X - mOwnerRect.Pt11.X;
			int aDistToBottom = aScreen.Pt11.Y - mOwnerRect.Pt11.Y;
			bool aToRight = aDistToLeft < aDistToRight;
			bool aBelow = aDistToTop < aDistToBottom;

			Vector v = new Vector(aToRight ? mOwnerRect.Pt11.X : mOwnerRect.Pt00.X, aBelow ? mOwnerRect.Pt11.Y : mOwnerRect.Pt00.Y);
			if (CenterAlign)
				v.X = mOwnerRect.X + mOwnerRect.Width / 2;

			// the arrow's corner touches the owner, the opposite corner touches the bubble
			Vector aBubbleCorner = v;
			if (mArrowWidget != null)
			{
				ArrowWidget.ArrowWidgetDirections aDirection;
				Vector anArrowPos = v;
				if (aBelow)
				{
					aDirection = aToRight ? ArrowWidget.ArrowWidgetDirections.top_left : ArrowWidget.ArrowWidgetDirections.top_right;
				}
				else
				{
					aDirection = aToRight ? ArrowWidget.ArrowWidgetDirections.bottom_left : ArrowWidget.ArrowWidgetDirections.bottom_right;
					anArrowPos.Y -= mArrowWidget.Height;
				}
				if (!aToRight)
					anArrowPos.X -= mArrowWidget.Width;
				mArrowWidget.Direction = aDirection;
				mArrowWidget.Position = anArrowPos;
				aBubbleCorner = new Vector(aToRight ? anArrowPos.X + mArrowWidget.Width : anArrowPos.X,
					aBelow ? anArrowPos.Y + mArrowWidget.Height : anArrowPos.Y);
			}

			if (mToolTipWidget != null)
			{
				int x = aToRight ? aBubbleCorner.X : aBubbleCorner.X - mToolTipWidget.Width;
				int y = aBelow ? aBubbleCorner.Y : aBubbleCorner.Y - mToolTipWidget.Height;
				x = System.Math.Max(0, System.Math.Min(x, aScreen.Width - mToolTipWidget.Width));
				y = System.Math.Max(0, System.Math.Min(y, aScreen.Height - mToolTipWidget.Height));
				mToolTipWidget.Position = new Vector(x, y);
			}
			Invalidate();
		}

		protected bool OwnerHitCheck(Vector thePos)
		{
			return mOwnerRect.Contains10(thePos);
		}

		// Static

		/// Points at a widget (its world rect).
		public static TutorialToolTipForm Show(string theTitle, string theText, Rect ownerRect, bool theCenterAlign)
		{
			return Show(theTitle, theText, ownerRect, null, UnityEngine.Vector3.zero, UnityEngine.Vector3.zero, false, theCenterAlign);
		}

		/// Points at a scene point seen through the camera (an arena cell).
		public static TutorialToolTipForm Show(string theTitle, string theText, UnityEngine.Camera theCamera, UnityEngine.Vector3 thePosition, bool theCenterAlign)
		{
			return Show(theTitle, theText, Rect.Empty, theCamera, thePosition, thePosition, false, theCenterAlign);
		}

		/// Points at the box theMin..theMax of a scene object seen through the camera (a map node).
		public static TutorialToolTipForm Show(string theTitle, string theText, UnityEngine.Camera theCamera, UnityEngine.Vector3 theMin, UnityEngine.Vector3 theMax, bool theCenterAlign)
		{
			return Show(theTitle, theText, Rect.Empty, theCamera, theMin, theMax, true, theCenterAlign);
		}

		protected static TutorialToolTipForm Show(string theTitle, string theText, Rect ownerRect, UnityEngine.Camera theCamera,
			UnityEngine.Vector3 thePosition, UnityEngine.Vector3 theMaxPosition, bool theBounds, bool theCenterAlign)
		{
			TutorialToolTipForm form = Manager.Singleton.ActivateForm(TypeName) as TutorialToolTipForm;
			if (form != null)
			{
				form.Title = theTitle;
				form.Text = theText;
				form.FitToText();
				form.OwnerRect = ownerRect;
				form.CenterAlign = theCenterAlign;
				form.Camera = theCamera;
				form.ObjectPosition = thePosition;
				form.ObjectMaxPosition = theMaxPosition;
				form.ObjectBounds = theBounds;
				form.ResizeAndPlace(true);
				form.UpdateState();
				Manager.Singleton.InvalidateLayout();
			}
			return form;
		}

		/// Closes the hint; false when none was shown.
		public static bool Close()
		{
			Form form = Manager.Singleton.FindForm(TypeName);
			if (form == null)
				return false;
			Manager.Singleton.DeactivateForm(form);
			return true;
		}
	}
}
