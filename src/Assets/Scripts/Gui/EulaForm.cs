/*
 * Shows the licence agreement text in the game language and records acceptance in PlayerPrefs
 * under the key eula_read. When the agreement was already accepted, the form only offers a Close
 * button; otherwise a checkbox reveals the accept button and writes the choice straight to the
 * stored flag. Cancelling before a prior acceptance resets the flag, and accepting reports the
 * close to Tablet.
 */
using UnityEngine;

namespace Gui
{	
	public sealed class EulaForm : Form
	{
		//--------------------------------------------------------------------------
		public const string TypeName = "EulaForm";
		const string _resFolder = "login/";

		//--------------------------------------------------------------------------

		[BindWidget("textEula")]
		private RichTextWidget		_textEula = null;

		[BindWidget("btnClose")]
		private ButtonWidget		_btnClose = null;

		[BindWidget("globalCloseBtn")] 
		private ButtonWidget		_btnCancel = null;

		[BindWidget("cbxAccept")]
		private CheckboxExWidget	_cbxAccept = null;

		/// <summary>
		/// Acceptance state captured when the text loads, so later checkbox changes do not change
		/// which branch the buttons take.
		/// </summary>
		private bool isEulaAccept = false;

		//--------------------------------------------------------------------------		
		public EulaForm()
		{
			if (GetType() == typeof(EulaForm))
			{
				Reset();
			}
		}
		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnActivate()
		{
			base.OnActivate();
			LoadText();
		}
		
		private void LoadText()
		{
			string sFile;
			// Only the language code ru selects the Russian file; every other language falls back
			// to English.
			if(GameCore.gameLanguage == "ru")
				sFile = "data/eula/eulaRU";
			else 
				sFile = "data/eula/eulaEN";

			TextAsset eula = Resources.Load(sFile) as TextAsset;
			// A missing resource is reported in the text widget itself, so the form still opens.
			if( eula == null ) 
			{
				Debug.LogError("File '" + sFile + "' not found");
				_textEula.Text = "File '" + sFile + "' not found";
			}
			else 
			{
				_textEula.Text = eula.text;
			}
			Gui.Manager.Singleton.SetFocus(_textEula);

			isEulaAccept = eulaRead;
			if (isEulaAccept == true)
			{
				_btnClose.TextId = "MT_EulaForm_Close";
				_btnClose.Visible = true;
				_cbxAccept.Visible = false;
			}
			else
			{
				_btnClose.TextId = "MT_EulaForm_Accept";
				_btnClose.Visible = false;
				_cbxAccept.Visible = true;
			}
		}

		public void OnPanelEvent( PanelWidget theWidget, PanelEvent theEvent, object param )
		{
			if( theWidget == null )
				return;

			if( theEvent == PanelEvent.MouseEnter )
			{
				Manager.Singleton.SetFocus( theWidget );
			}
		}

		public override void OnCheckboxEvent( CheckboxWidget theCheckBox, CheckboxEvent theEvent )
		{
			base.OnCheckboxEvent( theCheckBox, theEvent );
			// Ticking saves the flag at once; the accept button is visible only while the box is
			// checked.
			if(theCheckBox == _cbxAccept && theEvent == CheckboxEvent.Changed  )
			{
				_btnClose.Visible = _cbxAccept.Checked;
				eulaRead = _cbxAccept.Checked;
			}
		}

		//--------------------------------------------------------------------------
		public override void OnButtonEvent(ButtonWidget theButton,ButtonEvent theEvent, object theParam)
		{
			base.OnButtonEvent(theButton,theEvent,theParam);
			if(theEvent == ButtonEvent.Click)
			{
				if(_btnCancel == theButton)
				{
					// Only an acceptance made during this opening is undone on cancel; an earlier
					// acceptance stays stored.
					if (isEulaAccept == false)
					{
						eulaRead = false;
					}
					close();
				}
				else if(_btnClose ==theButton)
				{
					close();
					// Tablet is told only when the user accepted during this opening, not when
					// closing an already accepted agreement.
					if(isEulaAccept == false)
					{
						Tablet.instance.OnEulaClose(true);
					}
				}
			}
		}

		#region static
		
		public static bool eulaRead
		{
			// Stored as the strings YES and NO and saved immediately; a missing or any other value
			// reads as false.
			set{ PlayerPrefs.SetString("eula_read", (value)? "YES": "NO"); PlayerPrefs.Save(); }
			get{ return PlayerPrefs.GetString("eula_read", "NO") == "YES"; }
		}

		//---------------------------------------------------------------------------
		public static void tryShow()
		{
			EulaForm form = Manager.Singleton.ActivateForm(TypeName, true) as EulaForm;

			if(form != null)
			{
				form.init();
			}
			else
			{
				Debug.LogError("\nEulaForm: create falture!");
			}
		}

		//---------------------------------------------------------------------------
		public void init()
		{
		}

		//---------------------------------------------------------------------------
		public void close()
		{
			Gui.Manager.Singleton.DeactivateForm(this);
		}
		#endregion //static 
	} // EulaForm
}
