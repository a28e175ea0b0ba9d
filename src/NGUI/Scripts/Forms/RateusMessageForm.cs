/*
 * Shows a three-button rate-us dialog and keeps static, process-wide flags about it. Any button
 * closes the form, and close marks the prompt as asked this session, so isNeedRate turns false.
 * The yes and never choices write flags to PlayerPrefs. Never also sets rateStatus to SET_NEVER.
 */
using Common;
using Gui;
using SharedTypes;
using Logic;
using UnityEngine;

namespace Gui
{
	public sealed class RateusMessageForm : Form
	{
		public enum RateStatus
		{
			NOT_RATING = 0,
			COMPLETE = 1,
			SET_NEVER = 2,
			WAIT_USER = 3
		}

		public enum InfoButton
		{
			YES = 0,
			NO = 1,
			NEVER = 2,
		}

		public const string TypeName = "RateusMessageForm";

		private static RateusMessageForm.RateStatus _rateStatus = RateusMessageForm.RateStatus.NOT_RATING;

		private const string _resFolder = "textures/interface/InfoMessageForm/";

		public static RateusMessageForm.RateStatus rateStatus
		{
			get
			{
				return _rateStatus;
			}
			set
			{
				_rateStatus = value;
			}
		}

		public static void CheckRateUs(bool onAppFocus)
		{
		}

		public static bool isNeedRate
		{
			get
			{
				// Stays true until close has run once, because the flag is static and is only ever
				// set to true.
				return !RateusMessageForm.isRateAskThisSession;
			}
		}

		private static bool isRateAskThisSession = false;

		private static bool isRateShow = false;

		public RateusMessageForm()
		{
			// Reset runs only when the instance is exactly this type, not a subclass.
			if (base.GetType() == typeof(RateusMessageForm))
			{
				Reset();
			}
		}

		public override string GetTypeName()
		{
			return TypeName;
		}

		public static void tryShow(bool forcesCall)
		{
			if (isRateShow)
			{
				return;
			}
		}

		[BindWidget("yesButton")]
		private ButtonExWidget _yesButton;

		[BindWidget("noButton")]
		private ButtonExWidget _noButton;

		[BindWidget("neverButton")]
		private ButtonExWidget _neverButton;

		public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton, theEvent, theParam);
			if (theEvent != ButtonEvent.Click)
			{
				return;
			}
			// Each click branch calls close first, so the asked-this-session flag is set whichever
			// button is pressed.
			if (this._noButton == theButton)
			{
				close();
				return;
			}
			if (this._yesButton == theButton)
			{
				close();
				// PlayerPrefs.Save writes the flag to storage at once instead of waiting for a
				// normal application exit.
				PlayerPrefs.SetString("rate_setcomplete", "true");
				PlayerPrefs.Save();
				return;
			}
			if (this._neverButton == theButton)
			{
				close();
				rateStatus = RateStatus.SET_NEVER;
				PlayerPrefs.SetString("rate_setnever", "true");
				PlayerPrefs.Save();
			}
		}

		/// <summary>
		/// Makes each bound button visible and skips any that were not bound.
		/// </summary>
		public void init()
		{
			if (this._yesButton != null)
			{
				this._yesButton.Visible = true;
			}
			if (this._noButton != null)
			{
				this._noButton.Visible = true;
			}
			if (this._neverButton != null)
			{
				this._neverButton.Visible = true;
			}
		}

		public void close()
		{
			// Clears the shown flag and marks the prompt as asked before the form is deactivated.
			isRateShow = false;
			isRateAskThisSession = true;
			Manager.Singleton.DeactivateForm(this);
		}
	}
}
