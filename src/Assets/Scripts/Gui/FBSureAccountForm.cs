/*
 * Confirms an account choice with Ok or Cancel and passes the form to an optional callback before
 * closing. show fills the content text with a name and level, while showAskNewGame swaps in the
 * new-game title and the delete-account text instead.
 */
using UnityEngine;
using System;
using Logic;

namespace Gui
{	
	public class FBSureAccountForm : Form
	{
		public const string TypeName = "FBSureAccountForm";
		
		[BindWidget("btnOk")]
		protected ButtonWidget _btnOk;

		/// <summary>
		/// The cancel field is bound to the widget named btnFacebook.
		/// </summary>
		[BindWidget("btnFacebook")]
		protected ButtonWidget _btnCancel;

		[BindWidget("txtContent")]
		protected RichTextWidget _txtContent;
		[BindWidget("txtTitle")]
		protected RichTextWidget _txtTitle;

		private Action<FBSureAccountForm> _activate;
		
		/// <summary>
		/// Starts as Cancel, the first enum member, until Ok is clicked.
		/// </summary>
		protected FormResults _formResult;

		
		public FBSureAccountForm () 
		{
			if (GetType() == typeof(FBSureAccountForm))
			{
				Reset();
			}
		}
		
		public FormResults FormResult
		{
			get { return _formResult; }
		}
		
		public override string GetTypeName()
		{
			return TypeName;
		}
		
		
		//-----------------------------------------------------------------------------
		public override void OnButtonEvent(ButtonWidget theButton,ButtonEvent theEvent,object theParam)
		{
			base.OnButtonEvent(theButton,theEvent,theParam);
			if(theEvent == ButtonEvent.Click)
			{
				if (_btnOk == theButton)
				{
					_formResult = FormResults.Ok;
					if (_activate != null)
					{
						_activate(this);
					}
				}
				
				if (_btnCancel == theButton)
				{
					_formResult = FormResults.Cancel;
					if (_activate != null)
					{
						_activate(this);
					}
				}

				// Any click closes the form after the callback for Ok or Cancel has run; other
				// buttons close it without calling back.
				close();
			}
			
		}
		public enum FormResults
		{
			Cancel,
			Ok,
		}

		public static FBSureAccountForm show(string name, string level, Action <FBSureAccountForm> activate)
		{
			FBSureAccountForm myForm = Manager.Singleton.ActivateForm(TypeName, true) as FBSureAccountForm;
			if (myForm != null)
			{
				myForm._activate = activate;
				myForm._txtContent.Format(name, level);
			}
			return myForm;
		}

		public static FBSureAccountForm showAskNewGame(Action <FBSureAccountForm> activate)
		{
			FBSureAccountForm myForm = Manager.Singleton.ActivateForm(TypeName, true) as FBSureAccountForm;
			if (myForm != null)
			{
				myForm._txtContent.TextId = "FBSureAccountFormTextDelAcc";
				myForm._txtTitle.TextId = "FBSureAccountFormTitleNewGame";
				myForm._activate = activate;
			}
			return myForm;
		}
		
		public void close()
		{
			Manager.Singleton.DeactivateForm(GetTypeName());
		}
	} // FBSureAccountForm
}
