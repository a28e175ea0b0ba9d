/*
 * Full-screen tutorial overlay that claims every click and key except those meant for the arena or
 * adventure panel's settings, sound, music, fullscreen and quality controls, which are found when
 * the form is built. The form is stretched to the scaled screen on show, on every update and on
 * every state update. The static WaitForWidgetName is cleared here only on deactivation.
 */
using Geom2d;
using Gui.Customs;

namespace Gui
{
	public class TutorialBlockerForm : Form
	{
		public const string TypeName = "TutorialBlockerForm";

		protected Widget mMusicMenuButton;
		protected Widget mSoundMenuButton;
		protected Widget mFullscreenMenuButton;
		protected Widget mQualityButton;
		protected Widget mSettingsButton;
		protected SettingsWidget mSettingsPanel;
		public static string WaitForWidgetName { get; set; }
		
		public TutorialBlockerForm()
		{
			if (GetType() == typeof(TutorialBlockerForm))
				Reset();

			// The arena form is preferred; the adventure panel is used only when the arena form is
			// missing or hidden, and controls are looked up only on a visible form.
			Form arenaForm = Manager.Singleton.FindForm("ArenaForm");
			if (arenaForm == null || !arenaForm.Visible)
				arenaForm = Manager.Singleton.FindForm("AdventurePanel");
			if (arenaForm != null && arenaForm.Visible)
			{
				mMusicMenuButton = arenaForm.FindWidget("music_menu_item");
				mSoundMenuButton = arenaForm.FindWidget("sound_menu_item");
				mFullscreenMenuButton = arenaForm.FindWidget("fullscreen_menu_item");
				mQualityButton = arenaForm.FindWidget("hd_menu_item");
				mQualityButton = arenaForm.FindWidget("hd_menu_item");
				mSettingsButton = arenaForm.FindWidget("setting");
				mSettingsPanel = arenaForm.FindWidget("settingPanel") as SettingsWidget;
			}
		}
		public override string GetTypeName() { return TypeName; }

		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TutorialBlockerForm aWidget = theWidget as TutorialBlockerForm; if (aWidget != null) { } return this; }
		public override void Reset() { base.Reset(); }
		public override Widget Clone() { return new TutorialBlockerForm().Copy(this); }

		private bool _hitCheckHelper(Widget theButton, Vector thePos)
		{
			// A control counts only when it exists, is visible in the world and its world
			// rectangle contains the point by Contains10.
			if (theButton != null && theButton.WorldVisible && theButton.WorldRect.Contains10(thePos))
				return true;
			return false;
		}

		public override bool HitCheck(Vector thePos)
		{
			// Points over these controls are not claimed, so they still reach them; every other
			// point is claimed by this form.
			if (_hitCheckHelper(mSettingsButton, thePos) ||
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
			// when it was found.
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
			// The tutorial manager updates first, then the form fills the screen, then the base
			// update runs.
			TutorialManager.Singleton.OnUpdateState();
			ResizeAndPlace();
			base.OnUpdateState();
		}
		public override void OnDeactivate()
		{
			WaitForWidgetName = string.Empty;
			base.OnDeactivate();
		}

		protected void ResizeAndPlace()
		{
			// Follows the scaled screen on every update, so the blocker keeps covering it after a
			// resize.
			mRect = Manager.Singleton.ScaledRect;
		}

		public static TutorialBlockerForm Show()
		{
			TutorialBlockerForm form = Manager.Singleton.ActivateForm(TypeName) as TutorialBlockerForm;
			if (form != null)
			{
				form.Rect = Manager.Singleton.ScaledRect;
				form.UpdateState();
				Manager.Singleton.InvalidateLayout();
			}
			return form;
		}
		
		internal static void Close()
		{
			// Deactivates by type name, whichever instance is active.
			Manager.Singleton.DeactivateForm(TypeName);
		}
	}
}
