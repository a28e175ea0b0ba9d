/*
 * Asks a yes or no question and keeps the answer in FormResult; choosing yes closes the form and
 * then opens the login form in joint mode.
 */
using UnityEngine;
using System;
using Logic;

namespace Gui
{	
	public class FBActivateForm : Form
	{
		public const string TypeName = "FBActivateForm";
		
		[BindWidget("btnYes")]
		protected ButtonWidget _btnYes;

		[BindWidget("btnNo")]
		protected ButtonWidget _btnNo;

		/// <summary>
		/// Starts as No, and any clicked button other than Yes also records No and closes the form.
		/// </summary>
		protected FormResults _formResult = FormResults.No;

		
		public FBActivateForm () 
		{
			if (GetType() == typeof(FBActivateForm))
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
				if (theButton == _btnYes)
				{
					_formResult = FormResults.Yes;
					close ();

					LoginForm.tryShowJointMode();
				}
				else
				{
					_formResult = FormResults.No;
					close ();
				}
			}
			
		}
		public enum FormResults
		{
			Yes,
			No
		}

		public static FBActivateForm show(Action <FBActivateForm> activate)
		{
			FBActivateForm myForm = Manager.Singleton.ActivateForm(TypeName, true) as FBActivateForm;
			return myForm;
		}
		
		public void close()
		{
			// Closing by type name deactivates whichever instance the manager holds under that
			// name.
			Manager.Singleton.DeactivateForm(GetTypeName());
		}
	} // FBActivateForm
}
