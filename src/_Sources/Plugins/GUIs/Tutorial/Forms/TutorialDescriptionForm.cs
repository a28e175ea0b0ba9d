using Geom2d;
using Gui.Customs;
using UnityEngine;

namespace Gui
{
	/// <summary>
	/// A tutorial message box: a box ("box") with a "title", a "text" and a button ("ok_button", titled by the
	/// step's button text id), placed in the middle of the part of the screen that TutorialManager leaves free
	/// beside the widget the step talks about. The form covers the screen and catches the mouse everywhere
	/// except on the game's settings buttons (unless MouseTransparent, when only the box catches it). The button
	/// (or the optional "close_button", or Escape) closes it; when the form is gone the tutorial shows its next
	/// step.
	/// </summary>
	public class TutorialDescriptionForm : Form
	{
		public new const string TypeName = "TutorialDescriptionForm";

		[BindWidget("box")]
		protected Widget mBoxWidget;
		[BindWidget("title")]
		protected RichTextWidget mTitleWidget;
		[BindWidget("text")]
		protected RichTextWidget mTextWidget;
		[BindWidget("ok_button")]
		protected ButtonWidget mOkButton;
		[BindWidget("close_button")]
		protected ButtonWidget mCloseButton;

		protected bool mMouseTransparent = false;
		protected Widget mMusicMenuButton;
		protected Widget mSoundMenuButton;
		protected Widget mFullscreenMenuButton;
		protected Widget mQualityButton;
		protected Widget mSettingsButton;
		protected SettingsWidget mSettingsPanel;
		protected Geom2d.Rect mPlaceRect = Geom2d.Rect.Empty;

		public TutorialDescriptionForm()
		{
			if (GetType() == typeof(TutorialDescriptionForm))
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

		/// The form lets the mouse through everywhere but its box.
		public bool MouseTransparent
		{
			get { return mMouseTransparent; }
			set { mMouseTransparent = value; }
		}

		/// The part of the screen (scaled) the box is centred in; empty for the whole screen.
		public Geom2d.Rect PlaceRect
		{
			get { return mPlaceRect; }
			set { mPlaceRect = value; }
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

		/// Text id of the button; the layout's own title when empty.
		public string ButtonText
		{
			set
			{
				if (mOkButton == null || string.IsNullOrEmpty(value))
					return;
				mOkButton.TextId = value;
			}
		}

		public bool CloseButton
		{
			set
			{
				if (mCloseButton != null)
					mCloseButton.Visible = value;
			}
		}

		public override string GetTypeName() { return TypeName; }

		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TutorialDescriptionForm aWidget = theWidget as TutorialDescriptionForm; if (aWidget != null) { } return this; }
		public override void Reset()
		{
			mBoxWidget = null;
			mTitleWidget = null;
			mTextWidget = null;
			mOkButton = null;
			mCloseButton = null;
			mMouseTransparent = false;
			mPlaceRect = Geom2d.Rect.Empty;
			base.Reset();
		}
		public override Widget Clone() { return new TutorialDescriptionForm().Copy(this); }

		private bool _hitCheckHelper(Widget theButton, Vector thePos)
		{
			if (theButton != null && theButton.WorldVisible && theButton.WorldRect.Contains10(thePos))
				return true;
			return false;
		}

		public override bool HitCheck(Vector thePos)
		{
			if (MouseTransparent)
				return mBoxWidget != null && mBoxWidget.WorldVisible && mBoxWidget.WorldRect.Contains10(thePos);
			if (_hitCheckHelper(mSettingsButton, thePos) ||
				_hitCheckHelper(mMusicMenuButton, thePos) ||
				_hitCheckHelper(mSoundMenuButton, thePos) ||
				_hitCheckHelper(mFullscreenMenuButton, thePos) ||
				_hitCheckHelper(mQualityButton, thePos))
				return false;
			return true;
		}

		public override void KeyDown(KeyCode key)
		{
			if (key == KeyCode.Escape)
			{
				Common.Statistics.Statistics.OnDialogEvent(TypeName, null, KeyCode.Escape.ToString());
				Close();
				return;
			}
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

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent != ButtonEvent.Click)
				return;
			if (theButton == mOkButton || theButton == mCloseButton)
			{
				Common.Statistics.Statistics.OnDialogEvent(TypeName, null, theButton.Name);
				Close();
			}
		}

		public override void OnFinalRemove()
		{
			base.OnFinalRemove();
			TutorialManager.Singleton.ShowNext();
		}

		/// Makes the box as high as its text needs (the text keeps its width and the box its margins below it).
		protected void FitToText()
		{
			if (mBoxWidget == null || mTextWidget == null || mTextWidget.Parent != mBoxWidget)
				return;
			int aBelow = System.Math.Max(0, mBoxWidget.Height - mTextWidget.Y - mTextWidget.Height);
			int aTextHeight = mTextWidget.Visible ? mTextWidget.GetActualSize(mTextWidget.Width).height : 0;
			int aGrow = aTextHeight - mTextWidget.Height;
			mTextWidget.Height = aTextHeight;
			mBoxWidget.Height = mTextWidget.Y + aTextHeight + aBelow;
			// what sits below the text (the buttons) moves with its bottom
			for (System.Collections.Generic.LinkedListNode<Widget> it = mBoxWidget.FirstChild; it != null; it = it.Next)
			{
				if (it.Value != mTextWidget && it.Value.Y >= mTextWidget.Y + aTextHeight - aGrow)
					it.Value.Y += aGrow;
			}
		}

		/// Covers the screen and centres the box in the place rect, kept inside the screen.
		protected void ResizeAndPlace(bool theForce)
		{
			if (!theForce && mRect == Manager.Singleton.ScaledRect)
				return;
			mRect = Manager.Singleton.ScaledRect;
			if (mBoxWidget == null)
				return;
			Geom2d.Rect aScreen = Manager.Singleton.ScaledRect;
			Geom2d.Rect aPlace = mPlaceRect.IsEmpty ? aScreen : mPlaceRect;
			int x = aPlace.X + (aPlace.Width - mBoxWidget.Width) / 2;
			int y = aPlace.Y + (aPlace.Height - mBoxWidget.Height) / 2;
			x = System.Math.Max(0, System.Math.Min(x, aScreen.Width - mBoxWidget.Width));
			y = System.Math.Max(0, System.Math.Min(y, aScreen.Height - mBoxWidget.Height));
			mBoxWidget.Position = new Vector(x, y);
			Invalidate();
		}

		// Static

		/// Shows the message (title, text and button text ids) centred in thePlace; theCloseButton shows the
		/// close cross too; theModal makes it a modal form.
		public static TutorialDescriptionForm Show(string theTitle, string theText, string theButton, Geom2d.Rect thePlace, bool theCloseButton, bool theModal)
		{
			TutorialDescriptionForm form = Manager.Singleton.ActivateForm(TypeName, theModal) as TutorialDescriptionForm;
			if (form != null)
			{
				form.Title = theTitle;
				form.Text = theText;
				form.ButtonText = theButton;
				form.CloseButton = theCloseButton;
				form.FitToText();
				form.PlaceRect = thePlace;
				form.ResizeAndPlace(true);
				form.UpdateState();
				Manager.Singleton.InvalidateLayout();
			}
			return form;
		}

		/// Closes the message; false when none was shown.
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
