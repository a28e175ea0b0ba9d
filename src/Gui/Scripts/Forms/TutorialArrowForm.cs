/*
 * Tutorial overlay that points an arrow at a target and blocks input elsewhere. The target is
 * either a fixed screen rectangle or a world position projected through a camera on every update.
 * ResizeAndPlace stretches the form over the scaled screen and puts the arrow on the side facing
 * the larger free space. HitCheck lets clicks through to the target and to the arena or adventure
 * panel controls found at construction, and lets all clicks through when MouseTransparent is set.
 * The listener methods unsubscribe and close the form on their first matching event, and final
 * removal asks TutorialManager for the next step.
 */
using Geom2d;
using Gui.Customs;

namespace Gui
{
	public class TutorialArrowForm : Form
	{
		public const string TypeName = "TutorialArrowForm";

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
		
		public TutorialArrowForm()
		{
			if (GetType() == typeof(TutorialArrowForm))
				Reset();
			// The arena form is preferred; the adventure panel is used only when the arena form is
			// missing or hidden, and neither supplies controls unless it is visible.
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

		public Rect OwnerRect
		{
			get { return mOwnerRect; }
			set { mOwnerRect = value; }
		}
		public UnityEngine.Camera Camera
		{
			get { return mCamera; }
			set { mCamera = value; }
		}
		public UnityEngine.Vector3 ObjectPosition
		{
			get { return mObjectPosition; }
			set { mObjectPosition = value; }
		}
		public bool CenterAlign
		{
			get { return mCenterAlign; }
			set { mCenterAlign = value; }
		}
		public bool MouseTransparent
		{
			get { return mMouseTransparent; }
			set { mMouseTransparent = value; }
		}

		public override string GetTypeName() { return TypeName; }

		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TutorialArrowForm aWidget = theWidget as TutorialArrowForm; if (aWidget != null) { } return this; }
		public override void Reset()
		{
			// Clears CenterAlign, so a freshly built instance starts with it false despite the
			// field's initial value.
			mOwnerRect = Rect.Empty;
			mArrowWidget = null;
			mCenterAlign = false;
			base.Reset();
		}
		public override Widget Clone() { return new TutorialArrowForm().Copy(this); }

		private bool _hitCheckHelper(Widget theButton, Vector thePos)
		{
			// Tests the widget's world rectangle with Contains10; hidden or missing widgets never
			// count.
			if (theButton != null && theButton.WorldVisible && theButton.WorldRect.Contains10(thePos))
				return true;
			return false;
		}

		public override bool HitCheck(Vector thePos)
		{
			// Returning false means the form does not claim the point, so it passes to what lies
			// beneath; every other point is claimed.
			if (MouseTransparent ||
				OwnerHitCheck(thePos) ||
				_hitCheckHelper(mSettingsButton, thePos) ||
				_hitCheckHelper(mMusicMenuButton, thePos) ||
				_hitCheckHelper(mSoundMenuButton, thePos) ||
				_hitCheckHelper(mFullscreenMenuButton, thePos) ||
				_hitCheckHelper(mQualityButton, thePos))
				return false;
			return true;
		}

		public override void KeyDown(UnityEngine.KeyCode key)
		{
			// Escape is swallowed; other keys go to the base form and then to the settings panel
			// when one was found.
			if (key == UnityEngine.KeyCode.Escape)
				return;
			base.KeyDown(key);
			if (mSettingsPanel != null)
				mSettingsPanel.onFormKeyDown(key);
		}

		public override void OnUpdate(float theDelta)
		{
			base.OnUpdate(theDelta);
			ResizeAndPlace();
		}

		public override void OnUpdateState()
		{
			// The tutorial manager updates before the form places itself and before the base
			// update runs.
			TutorialManager.Singleton.OnUpdateState();
			ResizeAndPlace();
			base.OnUpdateState();
		}

		public override void OnFinalRemove()
		{
			base.OnFinalRemove();
			// Runs after the base removal, so the next tutorial step is shown once this one is
			// gone.
			TutorialManager.Singleton.ShowNext();
		}

		public void ButtonListener(ButtonWidget theWidget, ButtonEvent theEvent, object theParam)
		{
			switch (theEvent)
			{
				case ButtonEvent.Click:
					// Unsubscribing first makes the listener fire only once; Close acts on the
					// form by type name.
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

		protected void ResizeAndPlace()
		{
			if(mCamera != null)
			{
				// Unity screen Y grows upward, so it is flipped against the scaled height: with
				// height 768 a screen Y of 100 becomes 668. The owner becomes a zero-size
				// rectangle at that point.
				UnityEngine.Vector2 theScreenPoint = mCamera.WorldToScreenPoint(mObjectPosition);
				Vector pScreen = new Vector((int)theScreenPoint.x, Manager.Singleton.ScaledSize.height - (int)theScreenPoint.y);
				Rect wRect = new Rect(pScreen, pScreen);
				// With a camera, layout is redone whenever the projected point moves; otherwise it
				// is redone only when the form no longer matches the scaled screen rectangle.
				if(mOwnerRect != wRect)
					mOwnerRect = wRect;
				else
				{
					if (mRect == Manager.Singleton.ScaledRect)
						return;
				}
			}
			else
			{
				if (mRect == Manager.Singleton.ScaledRect)
					return;
			}			
				

			mRect = Manager.Singleton.ScaledRect;

			ArrowWidgetDirections pos = ArrowWidgetDirections.top_right;
			Rect rect = Manager.Singleton.ScaledRect;
			// Compares the owner's distance to each screen edge; strict comparisons send ties to
			// the right and bottom cases. On a screen 1024 wide, an owner spanning x 100 to 200 is
			// 100 from the left and 824 from the right, so a left direction is chosen.
			int distToLeft = mOwnerRect.Pt00.X;
			int distToTop = mOwnerRect.Pt00.Y;
			int distToRight = rect.Pt11.X - mOwnerRect.Pt11.X;
			int distToBottom = rect.Pt11.Y - mOwnerRect.Pt11.Y;
			Vector v = Vector.Empty;
			
			// horisontal
			if (distToLeft < distToRight)
			{
				// vertical
				if (distToTop < distToBottom)
				{
					pos = ArrowWidgetDirections.top_left;
					v = mOwnerRect.Pt11;
				}
				else
				{
					pos = ArrowWidgetDirections.bottom_left;
					v = mOwnerRect.Pt01;
				}
				// Center alignment moves the anchor half the owner's width back toward the owner's
				// middle, so a width of 80 shifts it by 40.
				if (CenterAlign)
					v.X -= (int)(mOwnerRect.Width / 2);
			}
			else
			{
				// vertical
				if (distToTop < distToBottom)
				{
					pos = ArrowWidgetDirections.top_right;
					v = mOwnerRect.Pt10;
				}
				else
				{
					pos = ArrowWidgetDirections.bottom_right;
					v = mOwnerRect.Pt00;
				}
				if (CenterAlign)
					v.X += (int)(mOwnerRect.Width / 2);
			}

			// The cast between the two direction enums relies on their members having the same
			// numeric values.
			mArrowWidget.Direction = (ArrowWidget.ArrowWidgetDirections)pos;

			switch (pos)
			{
				case ArrowWidgetDirections.top_left:
					mArrowWidget.Position = v;
					break;

				case ArrowWidgetDirections.top_right:
					// Each case shifts the arrow by its own width or height, so the arrow box ends
					// on the anchor from the chosen side.
					v.X -= mArrowWidget.Width;
					mArrowWidget.Position = v;
					break;

				case ArrowWidgetDirections.bottom_right:
					v.X -= mArrowWidget.Width;
					v.Y -= mArrowWidget.Height;
					mArrowWidget.Position = v;
					break;

				case ArrowWidgetDirections.bottom_left:
					v.Y -= mArrowWidget.Height;
					mArrowWidget.Position = v;
					break;
			}
		}
		
		protected bool OwnerHitCheck(Vector thePos)
		{
			return mOwnerRect.Contains10(thePos);
		}
		
		// Static

		public static TutorialArrowForm Show(Rect ownerRect, bool theCenterAlign)
		{
			// With no camera, the given rectangle stays fixed.
			return Show(ownerRect, null, UnityEngine.Vector3.zero, theCenterAlign);
		}
		
		public static TutorialArrowForm Show(UnityEngine.Camera theCamera, UnityEngine.Vector3 thePosition, bool theCenterAlign)
		{
			// The owner rectangle starts empty and is recomputed from the projected position on
			// each update.
			return Show(Rect.Empty, theCamera, thePosition, theCenterAlign);
		}
		
		public static TutorialArrowForm Show(Rect ownerRect, UnityEngine.Camera theCamera, UnityEngine.Vector3 thePosition, bool theCenterAlign)
		{
			TutorialArrowForm form = Manager.Singleton.ActivateForm(TypeName) as TutorialArrowForm;
			if (form != null)
			{
				form.OwnerRect = ownerRect;
				form.CenterAlign = theCenterAlign;
				// Emptying the form rectangle stops ResizeAndPlace from returning early, so the
				// first UpdateState lays out the arrow.
				form.Rect = Rect.Empty;
				form.Camera = theCamera;
				form.ObjectPosition = thePosition;
				form.UpdateState();
				Manager.Singleton.InvalidateLayout();
			}
			return form;
		}

		internal static bool Close()
		{
			// Returns the manager's result for deactivating the form of this type.
			return Manager.Singleton.DeactivateForm(TypeName);
		}
	}
}
