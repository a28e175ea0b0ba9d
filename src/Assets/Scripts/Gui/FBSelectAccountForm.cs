/*
 * Lets the player choose between a local account and a social network account, each shown with a
 * name and level set through the chainable SetPlayerData methods. Picking either account opens
 * FBSureAccountForm with the name shortened by Helper.getEllipsisWidgetText at a limit of 34. Only
 * an Ok there calls the stored callback and closes this form. Cancel calls the callback with the
 * Cancel result but leaves the form open, and without a callback, clicks only record the result.
 */
using UnityEngine;
using System;
using Logic;
using Common;

namespace Gui
{	
	public class FBSelectAccountForm : Form
	{
		public const string TypeName = "FBSelectAccountForm";
		
		[BindWidget("btnLocal")]
		protected ButtonWidget _btnLocal;

		[BindWidget("btnFacebook")]
		protected ButtonWidget _btnFacebook;

		[BindWidget("globalCloseBtn")]
		protected ButtonWidget _btnCancel;

		[BindWidget("imgUserIcon")]
		protected ImageWidget _imgUserIcon;

		[BindWidget("txtTitle")]
		protected RichTextWidget _txtTitle;
		[BindWidget("txtContent")]
		protected RichTextWidget _txtContent;
		[BindWidget("txtBtnLocTitle")]
		protected RichTextWidget _txtBtnLocTitle;

		/// <summary>
		/// Set only by show; the callback reads FormResult from this form to learn which account
		/// was chosen.
		/// </summary>
		private Action<FBSelectAccountForm> _activate;

		/// <summary>
		/// Not initialised, so it starts as Cancel, the first enum member.
		/// </summary>
		protected FormResults _formResult;

		private string _userNameSN;
		private string _userNameLocal;

		private int _userLevelSN;
		private int _userLevelLocal;

		
		public FBSelectAccountForm () 
		{
			if (GetType() == typeof(FBSelectAccountForm))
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
				if (theButton == _btnLocal)
				{
					_formResult = FormResults.Local;
					if (_activate != null)
					{
						string userName = Helper.getEllipsisWidgetText(34, _userNameLocal, true);
						FBSureAccountForm.show(userName, 
						                       _userLevelLocal.ToString(), 
						                       (FBSureAccountForm result)=>{
							if(result.FormResult == FBSureAccountForm.FormResults.Ok)
							{
								// The callback sees this form before it is deactivated, and the
								// confirmation form then closes itself.
								_activate(this);
								close();
							}
						});
					}
				}
				else if (theButton == _btnFacebook)
				{
					_formResult = FormResults.Facebook;
					if (_activate != null)
					{
						string userName = Helper.getEllipsisWidgetText(34, _userNameSN, true);
						FBSureAccountForm.show(userName, 
						                       _userLevelSN.ToString(), 
						                       (FBSureAccountForm result)=>{
							if(result.FormResult == FBSureAccountForm.FormResults.Ok)
							{
								_activate(this);
								close();
							}
						});
					}
				}
				else if (theButton == _btnCancel)
				{
					_formResult = FormResults.Cancel;
					if (_activate != null)
					{
						_activate(this);
					}
				}
			}
			
		}
		public enum FormResults
		{
			Cancel,
			Local,
			Facebook
		}

		public static FBSelectAccountForm show(Action <FBSelectAccountForm> activate)
		{
			FBSelectAccountForm myForm = Manager.Singleton.ActivateForm(TypeName, true) as FBSelectAccountForm;
			if (myForm != null)
			{
				myForm._activate = activate;
			}
			return myForm;
		}
		
		public void close()
		{
			Manager.Singleton.DeactivateForm(GetTypeName());
		}

		public void SetAvatar(Graphics.Image avatarImage)
		{
			_imgUserIcon.Image = avatarImage;
		}

		public FBSelectAccountForm SetPlayerDataSN(SocialNetworkUserData userData, int level)
		{
			// The title shows the full first and last name, while the button gets a copy shortened
			// at a limit of 14.
			_userNameSN = userData.first_name + " " + userData.last_name;
			_txtTitle.Format(_userNameSN);
			_userLevelSN = level;

			string userName = Helper.getEllipsisWidgetText(14, _userNameSN, true);
			_btnFacebook.Format(userName, _userLevelSN);
			return this;
		}
		public FBSelectAccountForm SetPlayerDataLocal(string userName, int level, bool isGCAccount = false)
		{
			_userLevelLocal = level;
			_userNameLocal = userName;
			// A GC account shows the name without shortening and uses its own title text; other
			// accounts use the shortened name.
			if (isGCAccount == true)
			{
				_btnLocal.Format(_userNameLocal, level);
				_txtBtnLocTitle.TextId = "FBSelectAccountFormLocalTitleGC";
			}
			else
			{
				_btnLocal.Format(Helper.getEllipsisWidgetText(14, _userNameLocal, true), level);
				_txtBtnLocTitle.TextId = "FBSelectAccountFormLocalTitleGA";
			}
			return this;
		}
	} // FBSelectAccountForm
}
