/*
 * Modal tutorial dialog showing a title with either short text plus a column of gift items or a
 * single large text. It shows one of three button sets: OK, an apply button carrying the social
 * network icon, or a yes/no pair. The static mForm tracks the instance opened by Show and is
 * cleared on deactivation, which Active and the static Close rely on. Escape or any button click
 * closes the dialog and then invokes the close callback, passing true only for "btnApply" or
 * "yesButton".
 */
using Geom2d;
using Logic;
using SharedTypes;
using System.Collections.Generic;
using Loot;
using UnityEngine;

namespace Gui
{
	public class TutorialBigForm : Form
	{
		public delegate void OnClose(bool pApply);
		/// <summary>
		/// Show replaces this delegate, while AddCallback appends to it.
		/// </summary>
		public OnClose onCloseCallback;

		public const string TypeName = "TutorialBigForm";
		static TutorialBigForm mForm;

		[BindWidget("title")]
		protected RichTextWidget mTitleWidget;

		[BindWidget("text")]
		protected RichTextWidget mTextWidget;

		[BindWidget("bigText")]
		protected RichTextWidget mBigTextWidget;

		[BindWidget("btnOk")]
		protected ButtonWidget mOkButtton;

		[BindWidget("btnApply")]
		protected ButtonWidget mApplyButtton;

		[BindWidget("YesNoBtn")]
		protected Widget mYesNoButttons;

		[BindWidget("items")]
		protected Widget mItems;
				
		public TutorialBigForm()
		{
			if (GetType() == typeof(TutorialBigForm))
				Reset();
		}
		public override string GetTypeName() { return TypeName; }

		public string Title
		{
			get { return mTitleWidget == null ? string.Empty : mTitleWidget.Text; }
			set
			{
				if (mTitleWidget == null)
					return;
				mTitleWidget.Text = value;
			}
		}

		public string Text
		{
			get { return mTextWidget == null ? string.Empty : mTextWidget.Text; }
			set
			{
				// Text mode shows the items area and hides the large text; an empty value also
				// hides the short text. Nothing changes if any of the three widgets is missing.
				if (mTextWidget == null || mItems == null || mBigTextWidget == null)
					return;
				mTextWidget.Text = value;
				mTextWidget.Visible = !string.IsNullOrEmpty(value);
				mItems.Visible = true;
				mBigTextWidget.Visible = false;
			}
		}

		public string BigText
		{
			get { return mBigTextWidget == null ? string.Empty : mBigTextWidget.Text; }
			set
			{
				// Large-text mode hides the short text and the items; an empty value leaves all
				// three hidden.
				if (mTextWidget == null || mItems == null || mBigTextWidget == null)
					return;
				mBigTextWidget.Text = value;
				mTextWidget.Visible = false;
				mItems.Visible = false;
				mBigTextWidget.Visible = !string.IsNullOrEmpty(value);
			}
		}

		public bool Share
		{
			set
			{
				// True shows the apply button instead of OK; either way the yes/no pair is hidden.
				mOkButtton.Visible = !value;
				mApplyButtton.Visible = value;
				mYesNoButttons.Visible = false;
			}
		}

		public void SetYesNo()
		{
			mOkButtton.Visible = false;
			mApplyButtton.Visible = false;
			mYesNoButttons.Visible = true;
		}

		public override Widget Copy(Widget theWidget) { base.Copy(theWidget); TutorialBigForm aWidget = theWidget as TutorialBigForm; if (aWidget != null) { } return this; }
		public override void Reset()
		{
			base.Reset();
			mTitleWidget = null;
			mTextWidget = null;
			mItems = null;
		}
		public override Widget Clone() { return new TutorialBigForm().Copy(this); }

		public static bool Active()
		{
			return mForm != null && mForm.Visible;
		}

		static void _Clear()
		{
			mForm = null;
		}
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			_Clear();

		}
		public override void OnActivate()
		{
			base.OnActivate();
			SocialNetworkApi api = GameCore.getSocialNetworkApi();
			if (api != null)
			{				
				mApplyButtton.Format(api.GetIcon());				
			}				
		}
		public override void KeyDown(KeyCode key)
		{
			if (key == KeyCode.Escape)
			{
				// Escape reports a statistics event, closes the dialog and counts as a refusal.
				Common.Statistics.Statistics.OnDialogEvent(TypeName, null, KeyCode.Escape.ToString());
				Close();
				if (onCloseCallback != null)
					onCloseCallback(false);
				return;
			}
			base.KeyDown(key);
		}

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			switch (theEvent)
			{
				case ButtonEvent.Click:
					Common.Statistics.Statistics.OnDialogEvent(TypeName, null, theButton.Name);
					// Any click closes the dialog. Close clears mForm through OnDeactivate, but
					// this instance's callback field stays reachable.
					Close();
					if (onCloseCallback != null)
						onCloseCallback(theButton.Name == "btnApply" || theButton.Name == "yesButton");
					break;
			}
		}

		public static TutorialBigForm Show(string theTitle, string theText, List<StartupItemDescription> theGiftsIDs, bool theShare, bool theYesNo, OnClose callback)
		{
			// Stored in the static field first, so Active and Close refer to this instance.
			mForm = Manager.Singleton.ActivateForm(TypeName, true) as TutorialBigForm;
			if (mForm == null)
				return mForm;
			mForm.Title = theTitle;
			// Null gifts select large-text mode; a list, even an empty one, selects short-text
			// mode.
			if (theGiftsIDs == null)
				mForm.BigText = theText;
			else
			{
				mForm.Text = theText;
				LogicSession session = GameCore.getSession();
				if (mForm.mItems != null && session != null)
				{
					int colPos = 0;
					foreach (var startupItemDescription in theGiftsIDs)
					{
						ItemDesc itemDesc = session.itemsCollection.getItemDefaults(startupItemDescription.itemId);
						TutorialGiftWidget widget = new TutorialGiftWidget();
						// Gift widgets are stacked from the top of the items area, so widgets 40
						// high sit at 0, 40 and 80.
						widget.Y = colPos;
						mForm.mItems.AddChild(widget);
						widget.SetItem(itemDesc);
						colPos += widget.Height;
					}
				}                			
			}

			// Yes/no takes precedence over the share flag.
			if (theYesNo)
				mForm.SetYesNo();
			else
				mForm.Share = theShare;

			mForm.UpdateState();
			// Set after layout, replacing any callback left from an earlier showing.
			mForm.onCloseCallback = callback;

			Manager.Singleton.InvalidateLayout();

			return mForm;
		}

		internal static void Close()
		{
			Manager.Singleton.DeactivateForm(mForm);
		}
		
		public void AddCallback(OnClose callback)
		{
			onCloseCallback += callback;
		}
	}
}
