/*
 * Drives the login screen. It restores the last session from the PlayerPrefs key "login_sn", lets
 * the player start with the default network or log in and out of Facebook, and hands off to the
 * game by closing itself and loading startup resources. Button clicks and asynchronous server
 * callbacks move state through _snID, _snApi and _userData and through the static _isJointMode
 * flag. The Facebook path runs login, then the user-data fetch, then the avatar load, then
 * SetLogined. In joint mode a logged-in Facebook user sets off a chain of
 * "checksnid"/"convertsnid" server calls that decides whether the local account is moved to
 * Facebook. A second chain of guest and Game Center callbacks ends in a MigrationForm choice and
 * then AuthToServer.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Common;


using Geom2d;
using Graphics;
using Font = Graphics.Font;

using Object = UnityEngine.Object;
using Component = UnityEngine.Component;

using Debug  = UnityEngine.Debug;
using Application = UnityEngine.Application;
using Screen = UnityEngine.Screen;
using GUIStyle = UnityEngine.GUIStyle;
using Event = UnityEngine.Event;
using Input = UnityEngine.Input;
using Rect = UnityEngine.Rect;
using PlayerPrefs = UnityEngine.PlayerPrefs;
using KeyCode = UnityEngine.KeyCode;

using Newtonsoft.Json.Linq;

using Common.Statistics.Standalone;

namespace Gui
{
	/// <summary>
	/// One live form is tracked in the static instance. tryShow replaces it, and close and
	/// AuthToServer clear it.
	/// </summary>
	public sealed class LoginForm : Form 
	{
        #region const fields
            private const bool isEnableGC = false;
            private const SocialNetworkApi.SocialNetworkId defaultSocialNetworkId = SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra;

            private const string _resFolder = "login/";
            /// <summary>
            /// This is both the key tryShow passes to Manager.Singleton.ActivateForm and the value
            /// GetTypeName reports, so the two always agree.
            /// </summary>
            public const string TypeName = "LoginForm";
        #endregion

        #region static fields
        private static readonly Common.Logger.Logger _Log = Common.Logger.Logger.get(typeof(LoginForm));

        /// <summary>
        /// Static, so the avatar from the last Facebook load is kept across form instances.
        /// _OnAvatarLoadedCallback sets it, SetLogined puts it on the icon, and it is also passed
        /// to FBSelectAccountForm.
        /// </summary>
        static Graphics.Image _userAvatar = null;

        /// <summary>
        /// Set by tryShow and cleared by close and AuthToServer. The static entry points
        /// OnEulaClose, OnLoginCancel and DisableGameCenterSession act only through this reference.
        /// </summary>
        public static LoginForm instance { get; private set; }

        /// <summary>
        /// The three addresses are opened by the logo buttons in OnButtonEvent.
        /// </summary>
        private static string urlTeltavik = @"http://developer-studio.example";
        private static string urlFenbenix = @"http://game-publisher.example";
        private static string url1C = @"http://game-distributor.example";

        #endregion

        #region public static fields
        /// <summary>
        /// SetLogined uses it to choose "LF_Message_UserInfoSA" over "LF_Message_UserInfo", and
        /// SetLogout resets it to false.
        /// </summary>
        public static bool isUsedSystemAccount = false;
        #endregion

        #region private static fields
        /// <summary>
        /// Static, so it survives closing and reopening through tryShowJointMode. While it is true,
        /// SetLogout picks the joining captions, the start button logs in to Facebook, and
        /// SetLogined starts MoveGCToFacebook. A status-1 reply in _checkJsonSN and the two success
        /// handlers clear it, and _snActivateCancel sets it again.
        /// </summary>
        static bool _isJointMode = false;
        /// <summary>
        /// One-shot flag set by tryShowJointMode. The first SetLogout that sees it in joint mode
        /// clears it and starts Facebook login automatically.
        /// </summary>
        static bool _isJointModeFStart = false;
        /// <summary>
        /// Holds at most one button-less wait dialog. ShowWaitDialog opens it and HideWaitDlg
        /// closes and clears it.
        /// </summary>
        static InfoMessageForm _waitDlg = null;
        /// <summary>
        /// Set by DisableGameCenterSession and cleared by EnableGameCenterSession.
        /// </summary>
        static bool _isGameCenterSessionDisable = false;
        #endregion

        #region non-static fileds
        /// <summary>
        /// This is the local account id sent with the check, convert and delete requests.
        /// MoveGCToFacebook builds it as "al" plus the user id, and the guest callbacks replace it
        /// with SocialNetworkGuestApi ids.
        /// </summary>
        private string _gaSnID = string.Empty;              // id данные для проверки
        private string _gaNewSnID = string.Empty;           // id данные для проверки

        /// <summary>
        /// Levels read from server replies; they are shown to the player in the account-choice
        /// dialogs.
        /// </summary>
        private int _gaLevel;
        private int _gcLevel;

        /// <summary>
        /// The network the form currently treats as active. Reset, SetLogout and OnClose set it
        /// back to SocialNetworkDalvetra, while OnLoginSuccess and LoginToSocialNetwork copy it
        /// from _snApi. Most button handlers switch on it.
        /// </summary>
        private SocialNetworkApi.SocialNetworkId _snID;
		private SocialNetworkApi _snApi;
		private SocialNetworkUserData _userData;
		/// <summary>
		/// Records whether _shiftMessage has already moved the text, so the shift is applied or
		/// undone only once.
		/// </summary>
		private bool _isMessageShifted;
        #endregion

        [BindWidget("ancUpPanel")]
        AnchorWidget _ancUpPanel;
        [BindWidget("btnStartGame")]
		ButtonExWidget _btnStartGame;
		[BindWidget("btnLoginFB")]
		ButtonExWidget _btnLogin_FB;
		[BindWidget("btnStartGameHelp")]
		ButtonExWidget _btnStartGameHelp;
		[BindWidget("btnLoginFBHelp")]
		ButtonExWidget _btnLoginFBHelp;
        [BindWidget("btnEula")]
        ButtonExWidget _btnEula;
        [BindWidget("btn_reload")]
        ButtonExWidget _btn_reload;

        [BindWidget("txtMessage")]
		public
		RichTextWidget _txtMessage;
		[BindWidget("waitAnim")]
		AnimationWidget _waitAnim;
		[BindWidget("icon")]
		ImageWidget _iconAvatar;
        [BindWidget("btnLogo1c")]
        ButtonExWidget _btnLogo1c;
        [BindWidget("btnLogoTeltavik")]
        ButtonExWidget _btnLogoTeltavik;
        [BindWidget("btnLogoFenbenix")]
        ButtonExWidget _btnLogoFenbenix;

        /// <summary>
        /// The number of pixels the message moves right and narrows by when the avatar icon is
        /// shown; see _shiftMessage.
        /// </summary>
        private const int PICTURE_MSG_SHIFT = 53;

        #region GameCenter
        /// <summary>
        /// The migration dialog that is open now. MoveGuestToGC and DeleteGuestAndStartGC drop this
        /// reference, and the avatar callback writes into it.
        /// </summary>
        private MigrationForm _migrateForm;
        #endregion
        static Dictionary<string, int> bhn;
        /// <summary>
        /// The class is sealed, so the type check always holds and Reset always runs on
        /// construction.
        /// </summary>
        public LoginForm() 
		{
			if( GetType() == typeof( LoginForm ) )
			{
				Reset();
			}
		}

		/// <summary>
		/// Restores the base state and sets _snID to SocialNetworkDalvetra, the same default that
		/// SetLogout and OnClose use.
		/// </summary>
		public override void Reset()
		{
			base.Reset ();
            _snID = SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra;
        }

        public override string GetTypeName() { return TypeName; }
        void ShowEula() { EulaForm.tryShow(); }

        /// <summary>
        /// Closes the current instance if there is one, then opens a fresh one through tryShow.
        /// That reruns init, so "login_sn" is read again.
        /// </summary>
        public static void Reload()
        {
            if (instance != null) instance.close();
            tryShow();
        }

		/// <summary>
		/// Only Click events act. The clicked button is matched by reference against the bound
		/// fields, and the Facebook and start buttons branch on _snID and _isJointMode.
		/// </summary>
		public override void OnButtonEvent( ButtonWidget theButton, ButtonEvent theEvent, object theParam )
		{
			base.OnButtonEvent( theButton, theEvent, theParam );
			if (theEvent == ButtonEvent.Click)
			{
                if (_btn_reload == theButton)
                {
                    Reload();
                }
				else if (_btnLogin_FB == theButton)
				{
                    Debug.LogError("login to fb ");
                    SocialNetworkApi.SocialNetworkId api = GameCore.getSocialNetworkApi().GetSocialNetworkId();
					// The Facebook button works as a toggle. With a non-Facebook id it logs in, or
					// in joint mode it leaves joint mode instead. With the Facebook id it logs
					// out.
					switch (_snID)
					{
						case SocialNetworkApi.SocialNetworkId.SocialNetworkDefault:
							_Log.Error("... _snID - DEFAULT:");
							break;
						case SocialNetworkApi.SocialNetworkId.SocialNetworkGuest:
						case SocialNetworkApi.SocialNetworkId.SocialNetworkGameCenter:
                        case SocialNetworkApi.SocialNetworkId.SocialNetworkSteam:
                        case SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra:
                            // _isJointMode is cleared before SetLogout, so SetLogout shows the
                            // normal captions and does not start an automatic login. The native
                            // Game Center session is enabled again.
                            if (_isJointMode)
							{
								_isJointMode = false;
								OSXNative.SNGC_SetEnable(true);
								SetLogout();
							}
							else
							{
                                LoginToFacebook(true);
                            }
                            break;
						case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook:
                                // The native logout dialog runs as a coroutine with the current
                                // token only when the active API is a FacebookApi. _snApi.Logout
                                // runs in every case.
                                FacebookApi fbapi = _snApi.activeSocialNetworkApi as FacebookApi;
                                if (fbapi != null)
                                {
                                    GameCore.instance.StartCoroutine(WinNative.showLogoutDialog(fbapi.token));
                                }
                                _snApi.Logout();
							break;
						default:
							_Log.Error("Login to fb for {0} - NOT SUPPORTED", _snID);
							break;
					}
				}
				else if (_btnStartGame == theButton)
				{
					// In joint mode SetLogout labels this button for Facebook login, so it logs
					// in. Otherwise StartGame runs and the native progress bar is shown.
					switch (_snID)
					{
						case SocialNetworkApi.SocialNetworkId.SocialNetworkDefault:
							_Log.Error("... _snID - DEFAULT:");
							break;
						case SocialNetworkApi.SocialNetworkId.SocialNetworkGuest:
						case SocialNetworkApi.SocialNetworkId.SocialNetworkGameCenter:
                        case SocialNetworkApi.SocialNetworkId.SocialNetworkSteam:
                        case SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra:
                        case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook:
							if (_isJointMode)
							{
								LoginToFacebook(true);
							}
							else
							{
                                StartGame();
                                AndroidJavaWrapper.NativeProgressBar.show();
                            }
							break;
						default:
							_Log.Error("Start game for {0} - NOT SUPPORTED", _snID);
							break;
					}
				}
				else if (_btnStartGameHelp == theButton)
				{
					// Guest, Game Center and default ids get the joint-mode text or the
					// play-as-guest text. Facebook and Steam each get their own message.
					switch (_snID)
					{
						case SocialNetworkApi.SocialNetworkId.SocialNetworkGuest:
						case SocialNetworkApi.SocialNetworkId.SocialNetworkGameCenter:
                        case SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra:
                                Tablet.ShowMsgDialog(
								"LF_Title_Help_",
								_isJointMode ? "LF_Message_Help_LoginFB_JM" : "LF_Message_Help_PlayGA"
								);
							break;
						case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook:
							Tablet.ShowMsgDialog(
								"LF_Title_Help_",
								"LF_Message_Help_PlayFB"
								);
							break;
                        case SocialNetworkApi.SocialNetworkId.SocialNetworkSteam:
                                Tablet.ShowMsgDialog(
                                "LF_Title_Help_",
                                _isJointMode ? "LF_Message_Help_LoginFB_JM" : "LF_Message_Help_PlayST"
                                );
                                break;
                        default:
							_Log.Error("... _snID - NOT SUPPORTED");
							break;
					}
				}
				else if (_btnLoginFBHelp == theButton)
				{
					// The help text matches what the Facebook button currently does: logout in
					// joint mode or on Facebook, login otherwise.
					switch (_snID)
					{
						case SocialNetworkApi.SocialNetworkId.SocialNetworkGuest:
						case SocialNetworkApi.SocialNetworkId.SocialNetworkGameCenter:
                        case SocialNetworkApi.SocialNetworkId.SocialNetworkSteam:
                        case SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra:
                                Tablet.ShowMsgDialog(
								"LF_Title_Help_",
								_isJointMode ? "LF_Message_Help_LogoutFB_JM" : "LF_Message_Help_LoginFB"
								);
							break;
						case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook:
							Tablet.ShowMsgDialog(
								"LF_Title_Help_",
								"LF_Message_Help_LogoutFB"
								);
							break;
						default:
							_Log.Error("... _snID - NOT SUPPORTED");
							break;
					}
				}
				else if (_btnEula == theButton)
				{
					ShowEula();
				}
				else if (_btnLogo1c == theButton)
				{
					Application.OpenURL(url1C);
				}
                else if (_btnLogoTeltavik == theButton)
                {
                    Application.OpenURL(urlTeltavik);
                }
                else if (_btnLogoFenbenix == theButton)
                {
                    Application.OpenURL(urlFenbenix);
                }
            }
		}

        /// <summary>
        /// Selects Steam on the shared API object, fetches the API again, and logs in.
        /// OnLoginSuccess or OnLoginFailed receives the result.
        /// </summary>
        void LoginToSteam(bool needRequestToken)
        {
            _snApi = GameCore.getSocialNetworkApi();

            _snApi.InitSocialNetworkId(SocialNetworkApi.SocialNetworkId.SocialNetworkSteam, false);
            if (_snApi == null)
            {
                _Log.Error("ERROR: LoginForm.SetAuthSuccess - _snApi = NULL!\n");
                SetLogout();
                return;
            }
            _snApi = GameCore.getSocialNetworkApi();
            _snApi.Login(needRequestToken, OnLoginSuccess, OnLoginFailed);
        }

        /// <summary>
        /// Same sequence as LoginToSteam but for Facebook, using InitSocialNetworkId instead of
        /// Tablet.InitSocialNetwork.
        /// </summary>
        void LoginToStandaloneFB(bool needRequestToken)
        {
            _snApi = GameCore.getSocialNetworkApi();

            _snApi.InitSocialNetworkId(SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook, false);
            _Log.Error(_snApi.activeSocialNetworkApi);
            if (_snApi == null)
            {
                _Log.Error("ERROR: LoginForm.SetAuthSuccess - _snApi = NULL!\n");
                SetLogout();
                return;
            }
            _snApi = GameCore.getSocialNetworkApi();
            _snApi.Login(needRequestToken, OnLoginSuccess, OnLoginFailed);
        }
        /// <summary>
        /// Switches the app-wide network to Facebook through Tablet.InitSocialNetwork and fetches
        /// the API. A null API falls back to SetLogout. Button presses pass needRequestToken true,
        /// and init passes false when it restores a saved session.
        /// </summary>
        void LoginToFacebook(bool needRequestToken)
        {
            Tablet.InitSocialNetwork(SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook);
            _snApi = GameCore.getSocialNetworkApi();

            if (_snApi == null)
            {
                _Log.Error("ERROR: LoginForm.SetAuthSuccess - _snApi = NULL!\n");
                SetLogout();
                return;
            }
            _snApi = GameCore.getSocialNetworkApi();
            _snApi.Login(needRequestToken, OnLoginSuccess, OnLoginFailed);
        }

        /// <summary>
        /// Takes the network id from the API that just logged in, then continues the Facebook flow,
        /// which rejects any other id. When VideoChip.isAmazon is false it also sends a
        /// login-success analytics event.
        /// </summary>
        void OnLoginSuccess() {
            _snID = _snApi.GetSocialNetworkId();
            OnFacebookAuthSuccess();
            if (!VideoChip.isAmazon)
            {
                AndroidJavaWrapper.GoogleAnalyticsSDK.sendEvent(AndroidJavaWrapper.GoogleAnalyticsSDK.EventCategory.Stage, AndroidJavaWrapper.GoogleAnalyticsSDK.EventAction.Login, "Success", 1L);
            }
        }

        void OnLoginFailed() { SetLogout(); }

        protected void OnManagerEvent(Manager theManager, ManagerEvent theEvent, object theParam0, object theParam1)
        {
            // Manager events are forwarded to DisplayModeChangeManager while the form is active.
            DisplayModeChangeManager.OnManagerEvent(theManager, theEvent, theParam0, theParam1);
        }

        /// <summary>
        /// OnActivate subscribes and OnDeactivate unsubscribes. Removing a newly built delegate
        /// works because delegate equality compares the target and the method.
        /// </summary>
        public override void OnActivate()
		{
			base.OnActivate();
            Manager.Singleton.Listener += new ManagerListener(OnManagerEvent);
            GameSettings.SubscribeOnOptionChange(onOptionChange);
        }

		public override void OnDeactivate()
		{
			base.OnDeactivate();
			Manager.Singleton.Listener -= new ManagerListener(OnManagerEvent);
			GameSettings.UnsubscribeOnOptionChange(onOptionChange);
		}

		/// <summary>
		/// Passes every option change to statistics and to the display mode manager.
		/// </summary>
		private void onOptionChange(GameSettings.Options option , object newValue)
		{
			Common.Statistics.Statistics.OnGameSettingsEvent(option, newValue);
			DisplayModeChangeManager.onChangeSetting(option, newValue);
		}
		#region Facebook
		/// <summary>
		/// Any id other than Facebook sends the form back to the logged-out state. Otherwise the
		/// buttons and avatar are hidden, the wait animation and "LF_Message_FBWait" are shown, and
		/// the user data is requested. The reply arrives in _OnGetFacebookUserDataCallback.
		/// </summary>
		void OnFacebookAuthSuccess()
		{
			_txtMessage.Visible = true;

			if (_snID != SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook)
			{
				_Log.Info("LoginForm -> OnFacebookAuthSuccess: wrong _snID = " + _snID + "\n");
				SetLogout();
				return;
			}
			_btnLogin_FB.Visible = false;
			_btnStartGame.Visible = false;
			_iconAvatar.Visible = false;
			_shiftMessage(true);

			_waitAnim.Visible = true;
			_waitAnim.Start();
			_txtMessage.TextId = "LF_Message_FBWait";

			_snApi.GetUserData(_OnGetFacebookUserDataCallback);
		}
		/// <summary>
		/// Null data logs the player out. The uid is compared with "fb_uid_prev": a first or
		/// different user is stored and EulaForm.eulaRead is cleared, while the same user leaves it
		/// unchanged. The avatar load that follows finishes the login in _OnAvatarLoadedCallback.
		/// </summary>
		void _OnGetFacebookUserDataCallback(SocialNetworkUserData newUserData)
		{
			_userData = newUserData;
            if (_userData == null)
            {
                OSXNative.LogStrE("_OnGetFacebookUserDataCallback ERROR: newUserData is NULL!");
                SetLogout();
                return;
            }
            Tablet.snUserName = _userData.first_name + " " + _userData.last_name;

            string facebookUIDPrev = PlayerPrefs.GetString("fb_uid_prev", string.Empty);
            if (string.IsNullOrEmpty(facebookUIDPrev) || facebookUIDPrev != _userData.sn_uid)
            {
                _Log.Info("\n[FACEBOOK]: connected the new user");
                PlayerPrefs.SetString("fb_uid_prev", _userData.sn_uid);
                PlayerPrefs.Save();
                EulaForm.eulaRead = false;
            }
            else
            {
                _Log.Info("\n[FACEBOOK]: connected the previous user");
            }

            _snApi = GameCore.getSocialNetworkApi();
            if (_snApi == null)
            {
                OSXNative.LogStrE("_OnGetFacebookUserDataCallback ERROR: _snApi is NULL!");
            }
            _snApi.LoadAvatar(_userData.photo, _userData.sex, _OnAvatarLoadedCallback, false, null);
        }

        /// <summary>
        /// Stores the image in the static field, then SetLogined(false) puts it on the icon.
        /// </summary>
        void _OnAvatarLoadedCallback(object param, Graphics.Image texture)
        {
            _userAvatar = texture;
			SetLogined(false);
		}
		#endregion
		/// <summary>
		/// Always shows both buttons and hides the wait animation, but only the Facebook id changes
		/// anything more. In that case it sets the captions, formats the message with the user name
		/// and saves "FACEBOOK" so init restores Facebook next time. isReAuthorization true, used
		/// after the EULA closes, keeps the icon's current image.
		/// </summary>
		void SetLogined(bool isReAuthorization)
		{
			_waitAnim.Visible = false;
			_btnLogin_FB.Visible = true;
			_btnStartGame.Visible = true;

			switch( _snID )
			{
				case SocialNetworkApi.SocialNetworkId.SocialNetworkGuest:
					break;
				case SocialNetworkApi.SocialNetworkId.SocialNetworkGameCenter:
					break;
                case SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook:
					_shiftMessage(true);
					_waitAnim.Stop();
					_btnStartGame.TextId = "LF_Button_StartGame_FB";
					_btnLogin_FB.TextId = "LF_Button_LogoutFB";
					_btnStartGame.Enabled = true;
					_txtMessage.TextId = isUsedSystemAccount ? "LF_Message_UserInfoSA" : "LF_Message_UserInfo";
					_txtMessage.Format(Tablet.snUserName);
					_iconAvatar.Visible = true;
					PlayerPrefs.SetString("login_sn", "FACEBOOK");
					PlayerPrefs.Save();
					if (!isReAuthorization)
					{
						_iconAvatar.Image = _userAvatar;
					}
					#region Join GA mode
					// In joint mode, logging in to Facebook is what starts the account merge.
					if (_isJointMode)
					{
						MoveGCToFacebook();
					}
					#endregion
					break;
            }
		}

		/// <summary>
		/// Clears the session, saves "NONE" and chooses captions by _isJointMode.
		/// _isJointModeFStart is cleared before LoginToFacebook, so if that login fails and calls
		/// SetLogout again, it does not start another login.
		/// </summary>
		void SetLogout()
		{
			_Log.Info("LoginForm: SetLogout\n");
            isUsedSystemAccount = false;
			_snApi = null;
			_userData = null;
			_snID = SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra;
			PlayerPrefs.SetString("login_sn", "NONE");
            PlayerPrefs.Save();

            _txtMessage.Visible = true;
            _btnLogin_FB.Visible = true;
            _btnStartGame.Visible = true;
            _snID = SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra;

            _waitAnim.Visible = false;
			_shiftMessage(false);
			_btnStartGame.TextId = _isJointMode ? "LF_Button_LoginFB_JM" : "LF_Button_StartGame_GA";
			_btnLogin_FB.TextId = _isJointMode ? "LF_Button_LogoutFB_JM" : "LF_Button_LoginFB";
			_txtMessage.TextId = _isJointMode ? "LF_Message_NeedConnect_JM" : "LF_Message_NeedConnect_GA";
			_iconAvatar.Visible = false;
			if (_isJointMode && _isJointModeFStart)
			{
				_isJointModeFStart = false;
				LoginToFacebook(true);
			}
		}

		/// <summary>
		/// Closes any wait dialog first, then opens an OK-only dialog. msgList goes to setText;
		/// _checkJsonSN passes a text id followed by a raw error message.
		/// </summary>
		public static void ShowMsgDialog(string titleTextID, params object[] msgList)
		{
			HideWaitDlg();
			InfoMessageForm msgForm = InfoMessageForm.show();
            msgForm.setText(msgList);
			msgForm.init(InfoMessageForm.DialogMode.OkOnly,
					InfoMessageForm.BackType.Princess,
					null);
			msgForm.setTitle(titleTextID);
		}

        /// <summary>
        /// An earlier wait dialog is closed before the new one replaces it in _waitDlg. It opens
        /// with DialogMode.NoAllButtons, and HideWaitDlg or ShowMsgDialog closes it.
        /// </summary>
        private static void ShowWaitDialog(string titleTextID, params object[] msgList)
        {
            if (_waitDlg != null)
            {
                _waitDlg.close();
            }
            _waitDlg = InfoMessageForm.show();
            _waitDlg.setText(msgList);
            _waitDlg.init(InfoMessageForm.DialogMode.NoAllButtons,
                    InfoMessageForm.BackType.Princess,
                    null);
            _waitDlg.setTitle(titleTextID);
        }

        private static void HideWaitDlg()
        {
            if (_waitDlg != null)
            {
                _waitDlg.close();
                _waitDlg = null;
            }
        }

        #region Join GA
		/// <summary>
		/// First step of joining. The local id is checked; if it exists, the Facebook uid is
		/// checked. An empty Facebook account leads to conversion, and an existing one leads to
		/// asking the player. Any failure ends in _snActivateCancel.
		/// </summary>
		private void MoveGCToFacebook()
		{
			ShowWaitDialog("LF_Title_WaitCheckSNID", "LF_Message_WaitCheckSNID");

            _gaSnID = "al" + TalvaZa.Singleton.GetUserId();
            
			List<PostParamPair> postParams = new List<PostParamPair>();
            postParams.Add(new PostParamPair("snid", _gaSnID));
			_snApi.CallPHP("checksnid", postParams, _checkGaIDCallback);
		}

		/// <summary>
		/// Status 0 with level 5 stores _gaLevel = 5 and checks the Facebook uid. Status 1 means an
		/// empty local account, so the flow cancels. _checkJsonSN clears _isJointMode on that
		/// reply, and _snActivateCancel sets it back.
		/// </summary>
		void _checkGaIDCallback(string json_result)
		{
			bool isEmptyAccount;
			int level;
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && !isEmptyAccount)
			{
				_Log.Warn("Найден существующий GUEST аккаунт 'snUID:" + _gaSnID + "': проверяем наличие FACEBOOK аккаунта\n");
				_gaLevel = level;
				List<PostParamPair> postParams = new List<PostParamPair>();
				postParams.Add(new PostParamPair("snid", _userData.sn_uid));
				_snApi.CallPHP("checksnid", postParams, _checkFBIDCallback);
			}
			else
			{
				_Log.Error("Не найден GUEST аккаунт 'snUID:" + _gaSnID + "': выход\n");
				_snActivateCancel();
			}
		}

		/// <summary>
		/// An empty Facebook account means the local id can be converted directly. An existing one
		/// opens FBSelectAccountForm with both levels and the avatar. A reply with any other
		/// status, or one that is not JSON, cancels.
		/// </summary>
		void _checkFBIDCallback(string json_result)
		{
			bool isEmptyAccount;
			int level;
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true))
			{
				if (isEmptyAccount)
				{
					_Log.Warn("Facebook аккаунт 'snUID:" + _userData.sn_uid + "' не найден: старт переноса аккаунта\n");
					List<PostParamPair> postParams = new List<PostParamPair>();
					postParams.Add(new PostParamPair("snid", _gaSnID));
					_snApi.CallPHP("convertsnid", postParams, _convertSnIDCallback);
				}
				else
				{
					_Log.Warn("Найден существующий Facebook аккаунт 'snUID:" + _userData.sn_uid + "': запрос у игрока\n");
					FBSelectAccountForm.show(_fbSelectFormAction)
						.SetPlayerDataSN(_userData, level)
						.SetPlayerDataLocal("Player_" + Tablet.deviceUniqueId, _gaLevel)
						.SetAvatar(_userAvatar)
					;
				}
			}
			else
			{
				_snActivateCancel();
			}
            _Log.Info("_callResult: '{0}'", json_result);
        }

		/// <summary>
		/// The result is read before the form is closed. Facebook keeps the existing Facebook
		/// account, and Local converts the local id onto it.
		/// </summary>
		void _fbSelectFormAction(FBSelectAccountForm form)
		{
			FBSelectAccountForm.FormResults result = form.FormResult;
			form.close();
			_Log.Info("_fbSelectFormAction: result: " + result + "\n");
			switch (result)
			{
				case FBSelectAccountForm.FormResults.Cancel:
					_snActivateCancel();
					break;
				case FBSelectAccountForm.FormResults.Facebook:
					_snActivateSuccessFromSN();
					break;
				case FBSelectAccountForm.FormResults.Local:
					List<PostParamPair> postParams = new List<PostParamPair>();
					postParams.Add(new PostParamPair("snid", _gaSnID));
					_snApi.CallPHP("convertsnid", postParams, _convertSnIDCallback);
					break;
			}
		}

		/// <summary>
		/// Status 0 or 1 both count as success here; any other reply cancels.
		/// </summary>
		void _convertSnIDCallback(string json_result)
		{
			_Log.Info("_convertSnIDCallback: result: {0}", json_result);

			bool isEmptyAccount;
			int level;
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true))
			{
				_snActivateSuccessFromLoc();
			}
			else
			{
				_snActivateCancel();
			}
		}

		/// <summary>
		/// Restores joint mode and logs out of the network API. The form's own captions are not
		/// reset here.
		/// </summary>
		void _snActivateCancel()
		{
			HideWaitDlg();
			_isJointMode = true;
			_snApi.Logout();
		}

		/// <summary>
		/// The player kept the Facebook account, so only the wait dialog closes and joint mode
		/// ends; no server call follows.
		/// </summary>
		void _snActivateSuccessFromSN()
		{
			HideWaitDlg();
			_isJointMode = false;
		}

		/// <summary>
		/// The conversion succeeded: a confirmation is shown, the friends bar cache is reset and
		/// the EULA is marked as read.
		/// </summary>
		void _snActivateSuccessFromLoc()
		{
			HideWaitDlg();
			_isJointMode = false;
			ShowMsgDialog("LF_Title_Joint", "LF_Message_JointSuccess");
			if (GameCore.getFriendsBarCache() != null)
			{
				GameCore.getFriendsBarCache().Reset();
			}
			EulaForm.eulaRead = true;
		}

        #endregion

        /// <summary>
        /// Parses a server reply and returns true only for status 0 (account exists) or 1 (empty).
        /// For example, {"status_code":0,"level":7} returns true with isEmptyAccount false and
        /// level 7. {"status_code":1} returns true with isEmptyAccount true and level -1, and also
        /// clears _isJointMode.
        /// </summary>
        bool _checkJsonSN(string json_result, out bool isEmptyAccount, out int level, bool isNeedShowErrorDialog)
        {
            JObject jsonObject = null;
            int searchStatus = 0;
            string message = string.Empty;

			try
			{
				jsonObject = JObject.Parse( json_result );
			}
			catch (System.Exception e)
			{
                // -99 marks text that could not be parsed, so the status lookup below is skipped
                // and jsonObject is never read.
                searchStatus = -99;
				_Log.Error("JSON ("+searchStatus+") Exception: " + e.Message + "\nJSON STACK_TRACE: " + e.StackTrace);
				message = "Unknown JSON";
			}
			if (searchStatus != -99)
			{
                // A parsed object without "status_code" becomes -96.
                searchStatus = jsonObject.Value<int?>("status_code") ?? -96;
			}
			
			switch (searchStatus)
			{
                case 0: // snID найден
                    level = jsonObject.Value<int?>("level") ?? -1;
                    isEmptyAccount = false;
                    return true;
                case 1: // snID не найден (вернее пустой)
                    _isJointMode = false;
                    level = jsonObject.Value<int?>("level") ?? -1;
                    isEmptyAccount = true;
                    return true;
                // Status -1 takes its message from the reply's "error" field.
                case -1: // не заполнены параметры
                    message = (string)jsonObject["error"];
					break;
				case -96:
					message = "Unknown JSON";
					break;
				case -99:
					message = "Server return not JSON data";
					break;
				default: // ошибка загрузки профиля
					message = "STATUS_CODE = " + searchStatus;
					break;
			}
            // When asked, every other status shows an error dialog and returns false, with
            // isEmptyAccount true and level -1. Without the flag, level is 0 instead. Every caller
            // here passes true.
            if ((searchStatus != 0) && (searchStatus != 1) && isNeedShowErrorDialog)
            {
                ShowMsgDialog("LF_Title_ErrorCheckSNID", "LF_Message_ErrorCheckSNID", message);
                isEmptyAccount = true;
                level = -1;
                return false;

            }
			level = 0;
            isEmptyAccount = true;
			return false;
        }

		#region StartGame
		/// <summary>
		/// A Facebook session that is already logged in goes straight to the server. Otherwise the
		/// game's configured network logs in first.
		/// </summary>
		void StartGame()
		{
			_Log.Info("--> StartGame: _snID == " + _snID + "\n");
			if (_snID == SocialNetworkApi.SocialNetworkId.SocialNetworkFacebook)
			{
				AuthToServer();
            }
			else
			{
				LoginToSocialNetwork();
			}
		}

		/// <summary>
		/// Initializes the network in GameCore.socialNetworkID, records its id in _snID, and logs
		/// in without requesting a token. AuthToServer is the success callback, and no failure
		/// callback is passed.
		/// </summary>
		private void LoginToSocialNetwork()
		{
			// #0
			Tablet.InitSocialNetwork(GameCore.socialNetworkID);
			    _snApi = GameCore.getSocialNetworkApi();
			
			if (_snApi == null)
			{
				_Log.Error("ERROR: LoginForm.SetAuthSuccess - _snApi = NULL!\n");
				SetLogout();
				return;
			}
			// #1
			_snID = _snApi.GetSocialNetworkId();
			// #2
			_snApi = GameCore.getSocialNetworkApi();
			_snApi.Login(false, AuthToServer, null);
		}

		/// <summary>
		/// Saves "GUEST", sets the display name from a new guest id, then authenticates.
		/// </summary>
		void OnGCLoginSuccess()
		{
			PlayerPrefs.SetString("login_sn", "GUEST");
			PlayerPrefs.Save();

			Tablet.snUserName = "Player_" + SocialNetworkGuestApi.GetNewSNID(false);
			AuthToServer();
		}
		#endregion StartGame

		/// <summary>
		/// An existing guest account leads to checking the Game Center id ("gc" plus its uid).
		/// Otherwise it falls back to the old guest id, and _OnGuestAccountChecked handles that
		/// reply.
		/// </summary>
		void _OnGuestAccountCheckedFixGAGA(string json_result)
		{
			bool isEmptyAccount;
			int level;
			List<PostParamPair> postParams = new List<PostParamPair>();
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && !isEmptyAccount)
			{
				OSXNative.LogStrW("Найден существующий GUEST аккаунт: проверяем наличие GAME_CENTER аккаунта");
				_gaLevel = level;
				postParams.Add(new PostParamPair("snid", "gc" + OSXNative.SNGC_GetSNUID()));
				_snApi.CallPHP("checksnid", postParams, _OnGCAccountChecked);
			}
			else
			{
				_gaSnID = SocialNetworkGuestApi.GetOldSNID(true);
				OSXNative.LogStrW("GUEST_GAGA аккаунт не найден: Проверяем наличие GUEST аккаунта: snID=" + _gaSnID);
				ShowWaitDialog("LF_Title_WaitCheckSNID", "LF_Message_WaitCheckSNID");

				postParams = new List<PostParamPair>();
				postParams.Add(new PostParamPair("snid", _gaSnID));
				_snApi.CallPHP("checksnid", postParams, _OnGuestAccountChecked);
			}
		}

		/// <summary>
		/// A found account leads to the Game Center check. A missing account, or any failed reply,
		/// starts the game directly.
		/// </summary>
		void _OnGuestAccountChecked(string json_result)
		{
			bool isEmptyAccount;
			int level;
			List<PostParamPair> postParams = new List<PostParamPair>();
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && !isEmptyAccount)
			{
				OSXNative.LogStrW("Найден существующий GUEST аккаунт: проверяем наличие GAME_CENTER аккаунта");
				_gaLevel = level;
				postParams.Add(new PostParamPair("snid", "gc" + OSXNative.SNGC_GetSNUID()));
				_snApi.CallPHP("checksnid", postParams, _OnGCAccountChecked);
			}
			else
			{
				OSXNative.LogStrW("GUEST аккаунта не найден: старт игры под GC");
				AuthToServer();
			}
		}

		/// <summary>
		/// Same step as the GAGA check above, but the fallback is the new guest id, and
		/// _OnGuestNewAccountChecked handles that reply.
		/// </summary>
		void _OnGuestNewAccountCheckedFixGAGA(string json_result)
		{
			bool isEmptyAccount;
			int level;
			List<PostParamPair> postParams = new List<PostParamPair>();
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && !isEmptyAccount)
			{
				OSXNative.LogStrW("Найден существующий GUEST_NEW_GAGA аккаунт: проверяем наличие GAME_CENTER аккаунта");
				_gaLevel = level;
				postParams.Add(new PostParamPair("snid", "gc" + OSXNative.SNGC_GetSNUID()));
				_snApi.CallPHP("checksnid", postParams, _OnGCAccountChecked);
			}
			else
			{
				_gaSnID = SocialNetworkGuestApi.GetNewSNID(true);
				OSXNative.LogStrW("GUEST GUEST_NEW_GAGA не найден: проверяем наличие GUEST_NEW аккаунта: snID=" + _gaSnID);
				ShowWaitDialog("LF_Title_WaitCheckSNID", "LF_Message_WaitCheckSNID");

				postParams.Add(new PostParamPair("snid", _gaSnID));
				_snApi.CallPHP("checksnid", postParams, _OnGuestNewAccountChecked);
			}
		}

		/// <summary>
		/// A found account leads to the Game Center check; otherwise the game starts without
		/// migration.
		/// </summary>
		void _OnGuestNewAccountChecked(string json_result)
		{
			bool isEmptyAccount;
			int level;
			List<PostParamPair> postParams = new List<PostParamPair>();
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && !isEmptyAccount)
			{
				OSXNative.LogStrW("Найден существующий GUEST_NEW аккаунт: проверяем наличие GAME_CENTER аккаунта");
				_gaLevel = level;
				postParams.Add(new PostParamPair("snid", "gc" + OSXNative.SNGC_GetSNUID()));
				_snApi.CallPHP("checksnid", postParams, _OnGCAccountChecked);
			}
			else
			{
				OSXNative.LogStrW("GUEST_NEW аккаунта не найден: старт игры под GC");
				AuthToServer();
			}
		}

        /// <summary>
        /// An existing Game Center account means the player must choose between the two accounts. A
        /// missing account, or a failed reply, offers the update dialog instead.
        /// </summary>
        void _OnGCAccountChecked(string json_result)
        {
            OSXNative.LogStr("_OnGCAccountChecked Result: '" + json_result + "'");

            bool isEmptyAccount;
			int level;

            if (_checkJsonSN(json_result, out isEmptyAccount, out level, true) && !isEmptyAccount)
			{
				OSXNative.LogStrW("Найден существующий GAME_CENTER аккаунт: запрос у игрока");
				_gcLevel = level;
				AskToSelectAccount();
            }
            else
            {
				OSXNative.LogStrW("GAME_CENTER аккаунт не найден: запрос конвертации GA -> GC");
				AskToUpdateAccount();
            }
		}

		/// <summary>
		/// Left is the Game Center account and right is the local one. Left deletes the guest
		/// account and starts under Game Center, and right moves the guest account. The avatar is
		/// requested with a null id and filled in later by the callback.
		/// </summary>
		void AskToSelectAccount()
		{
			OSXNative.LogStrW("Show AskToSelectAccount dialog");
			HideWaitDlg();
			_migrateForm = MigrationForm.show(MigrationForm.ControlType.Select);

			OSXNative.LogStrW("Fill data to AskToSelectAccount dialog");
			_migrateForm.btnLeftCallback = DeleteGuestAndStartGC;
			_migrateForm.btnRightCallback = MoveGuestToGC;
			_migrateForm.SetLeftUserData(OSXNative.SNGC_GetUserName(), _gcLevel.ToString());
			_migrateForm.SetRightUserData(Tablet.deviceUniqueId, _gaLevel.ToString());

			OSXNative.LogStrW("AskToSelectAccount: sngc_userName='" + OSXNative.SNGC_GetUserName() + "', level=" + _gcLevel);
			OSXNative.LogStrW("AskToSelectAccount: snga_userName='" + Tablet.deviceUniqueId + "', level=" + _gaLevel);
			
			SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
			if (snApi != null)
			{
                snApi.LoadAvatar(null, 0, _OnGCAvatarLoaded_AskToSelectAccountCallback, false, null);
            }
		}

        /// <summary>
        /// Writes into whichever migration dialog _migrateForm holds when the avatar arrives.
        /// </summary>
        public void _OnGCAvatarLoaded_AskToSelectAccountCallback(object param, Graphics.Image texture)
        {
			_migrateForm.SetAvatar(texture);
		}

		/// <summary>
		/// The buttons are swapped compared with AskToSelectAccount: left moves the guest account
		/// and right deletes it. The right label here carries the "Player_" prefix.
		/// </summary>
		void AskToUpdateAccount()
		{
			HideWaitDlg();
			_migrateForm = MigrationForm.show(MigrationForm.ControlType.Free);
			_migrateForm.btnLeftCallback = MoveGuestToGC;
			_migrateForm.btnRightCallback = DeleteGuestAndStartGC;
			_migrateForm.SetLeftUserData(OSXNative.SNGC_GetUserName(), _gcLevel.ToString());
			_migrateForm.SetRightUserData("Player_" + Tablet.deviceUniqueId, _gaLevel.ToString());
			
			OSXNative.LogStrW("AskToUpdateAccount: sngc_userName='" + OSXNative.SNGC_GetUserName() + "', level=" + _gcLevel);
			OSXNative.LogStrW("AskToUpdateAccount: snga_userName='" + Tablet.deviceUniqueId + "', level=" + _gaLevel);

            SocialNetworkApi snApi = GameCore.getSocialNetworkApi();
            if (snApi != null)
            {
                snApi.LoadAvatar(OSXNative.SNGC_GetSNUID(), 0, _OnGCAvatarLoaded_AskToSelectAccountCallback, false, null);
            }
        }

		/// <summary>
		/// Sends "convertsnid" for _gaSnID. _OnMoveGuestToGC handles the reply.
		/// </summary>
		void MoveGuestToGC()
		{
			_migrateForm = null;
			_Log.Warn("--> MoveGuestToGC gaSNID='" + _gaSnID + "'\n");
			List<PostParamPair> postParams = new List<PostParamPair>();
			postParams.Add(new PostParamPair("snid", _gaSnID));
			_snApi.CallPHP("convertsnid", postParams, _OnMoveGuestToGC);

		}

		/// <summary>
		/// Sends "deletesnid" for _gaSnID. _OnDeleteGuestAndStartGC handles the reply.
		/// </summary>
		void DeleteGuestAndStartGC()
		{
			_Log.Warn("--> DeleteGuestAndStartGC gaSNID='" + _gaSnID + "'\n");
			_migrateForm = null;
			List<PostParamPair> postParams = new List<PostParamPair>();
			postParams.Add(new PostParamPair("snid", _gaSnID));
			_snApi.CallPHP("deletesnid", postParams, _OnDeleteGuestAndStartGC);
		}

		/// <summary>
		/// Status 0 or 1 continues into the game, and any other reply logs the player out.
		/// </summary>
		void _OnDeleteGuestAndStartGC(string json_result)
		{
			_Log.Info("_OnDeleteGuestAndStartGC Callback: result: " + json_result + "\n");

			bool isEmptyAccount;
			int level;
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true))
			{
				_MoveOrDeleteGuest_Success();
			}
			else
			{
				_MoveOrDeleteGuest_Cancel();
			}
		}

		void _OnMoveGuestToGC(string json_result)
		{
			_Log.Info("_OnMoveGuestToGC Callback: result: " + json_result + "\n");

			bool isEmptyAccount;
			int level;
			if (_checkJsonSN(json_result, out isEmptyAccount, out level, true))
			{
				_MoveOrDeleteGuest_Success();
			}
			else
			{
				_MoveOrDeleteGuest_Cancel();
			}
		}

		/// <summary>
		/// Closes the wait dialog and returns to the logged-out screen.
		/// </summary>
		void _MoveOrDeleteGuest_Cancel()
		{
			_Log.Info("MoveGuestToGC - Cancel\n");
			HideWaitDlg();
			SetLogout();
		}

		/// <summary>
		/// Resets the friends bar cache before handing off to the server login.
		/// </summary>
		void _MoveOrDeleteGuest_Success()
		{
			_Log.Info("MoveGuestToGC - Success\n");
			HideWaitDlg();
			if (GameCore.getFriendsBarCache() != null)
			{
				GameCore.getFriendsBarCache().Reset();
			}
			AuthToServer();
		}

		/// <summary>
		/// Ends the login screen. It closes the form and clears instance, shows the loading info,
		/// sends an analytics event, resets the friends bar cache and then starts loading startup
		/// resources.
		/// </summary>
		void AuthToServer()
		{
			HideWaitDlg();
			close();
			instance = null;
            if (GameCore.loadingForm != null)
            {
                GameCore.loadingForm.SetLoadInfoVisible(true);
            }

			Kontagent.Singleton.CustomEvent("Pressedstartthegame", "TutorialNew", "Tablets", null, null);
			
			if (GameCore.getFriendsBarCache() != null)
			{
				GameCore.getFriendsBarCache().Reset();
			}
			GameCore.instance.OnLoadStartupResources();
		}


        /// <summary>
        /// Only logs an error.
        /// </summary>
        public static void OnAuthSuccess(SocialNetworkApi.SocialNetworkId snID)
        {
            _Log.Error("\n OnAuthSuccess - REFACTOR NEEED!");
        }

		/// <summary>
		/// Forwards to the open form; with no form it only logs.
		/// </summary>
		public static void OnEulaClose(bool isNeedStartAfterClose)
		{
            if (instance != null)
            {
                instance._OnEulaClose(isNeedStartAfterClose);
            }
            else
            {
				_Log.Error ("\n LoadingForm.instance == null!");
            }
        }

		/// <summary>
		/// Returns the open form, if there is one, to the logged-out state.
		/// </summary>
		public static void OnLoginCancel()
		{
            if (instance != null)
            {
                instance.SetLogout();
            }
		}

		public static bool isActiveForm { get{ return instance != null; }}

		#region GameCenter

        public static void OnExchangingCodeCallback(string json_result)
        {
        }

		/// <summary>
		/// Updates the message only when the form is open, but always shows the cancellation
		/// dialog.
		/// </summary>
		public static void DisableGameCenterSession()
		{
			_isGameCenterSessionDisable = true;
			if (isActiveForm)
			{
				instance._txtMessage.TextId = "LF_Message_GCLoginCancelledMsg";
			}
			ShowMsgDialog("LF_Title_GCLogin", "LF_Message_GCLoginCancelledDlg");
		}

		public static void EnableGameCenterSession()
		{
			_isGameCenterSessionDisable = false;
		}

		#endregion GameCenter

		/// <summary>
		/// true starts the game. false redraws the logged-in state without replacing the avatar.
		/// Both branches of the null check call SetLogined(true); a null _sn_api is only logged.
		/// </summary>
		public void _OnEulaClose(bool isNeedStartAfterClose)
		{
			if (isNeedStartAfterClose)
			{
				StartGame();
			}
			else
			{
				if (GameCore._sn_api == null)
				{
					_Log.Error("GameCore._sn_api = NULL!");
					SetLogined(true);
					return;
				}

				SetLogined(true);
			}
		}

		/// <summary>
		/// Sets both joint flags. With no form the application restarts; otherwise the form is
		/// reopened. Because _isJointMode is true, init always reaches SetLogout, which sees
		/// _isJointModeFStart and starts Facebook login.
		/// </summary>
		public static void tryShowJointMode()
		{
			_Log.Info("tryShowJointMode :\n");

			_isJointMode = true;
			_isJointModeFStart = true;
			if ( instance == null)
			{
				GameCore.instance.RestartApplication("YES");
			}
			else 
			{
				instance.close();
				tryShow();
			}
		}

		/// <summary>
		/// Hides the loading info, closes any existing instance, then activates and initializes a
		/// new one. A failed activation leaves instance null and is only logged.
		/// </summary>
		public static void tryShow ()
		{
			_Log.Info("tryShow :\n");
            if (GameCore.loadingForm != null)
            {
                GameCore.loadingForm.SetLoadInfoVisible(false);
            }
            if ( instance != null) {
                _Log.Warn("Multi instantiating LoginForm!\n");
                instance.close();
            }

			instance = Manager.Singleton.ActivateForm(TypeName, true) as LoginForm;	
			if (instance != null)
			{
				instance.init();
			}
			else
			{
				_Log.Error("LoginForm: create falture!");
			}
			Tablet.OpenInstallLandingPage();
		}

		/// <summary>
		/// Picks the starting state from the saved "login_sn". Only "FACEBOOK" outside joint mode
		/// restores a session, through a Facebook login without a token request. Every other value,
		/// including a missing key, shows the logged-out screen.
		/// </summary>
		public void init()
		{
			HideWaitDlg();

			var snActivePrev = PlayerPrefs.GetString("login_sn", string.Empty);
			
			_Log.Info("init :\n" + snActivePrev);
			switch (snActivePrev)
			{
				case "NONE":        SetLogout(); break;
                case "GUEST":       SetLogout(); break;
                case "GC":          SetLogout(); break;
                case "FACEBOOK":
                    if (!_isJointMode)
                    {
                        LoginToFacebook(false);
                    }
                    else
                    {
                        _Log.Error("Error login last social network session in JOINT_MODE!\n");
                        SetLogout();
                    }
                    break;
				default:            SetLogout(); break;
			}
		}

		/// <summary>
		/// Clears only the per-instance session state; the static flags and avatar stay.
		/// </summary>
		public void OnClose()
		{
			_snID = SocialNetworkApi.SocialNetworkId.SocialNetworkDalvetra;
			_snApi = null;
			_userData = null;
		}

		/// <summary>
		/// Calls OnClose on the static instance, deactivates this form and clears instance.
		/// </summary>
		public void close()
		{
			if( instance != null )
				instance.OnClose();
            Manager.Singleton.DeactivateForm(this);
			instance = null;
		}

		/// <summary>
		/// Escape is swallowed so the base form never receives it; every other key is passed on.
		/// </summary>
		public override void KeyDown(UnityEngine.KeyCode key)
		{
			if(key == KeyCode.Escape) 
			{
			} else
			{
			    base.KeyDown(key);
			}
		}

		#region shiftMessage

		/// <summary>
		/// A call that repeats the current state does nothing. For example, with X = 100 and width
		/// = 400, shifting gives X = 153 and width = 347, and unshifting restores 100 and 400.
		/// </summary>
		private void _shiftMessage(bool shift)
		{
			if (shift != _isMessageShifted)
			{
				int shiftPixels = (shift ? PICTURE_MSG_SHIFT : -PICTURE_MSG_SHIFT);
				_txtMessage.Position = new Geom2d.Vector(_txtMessage.Position.X + shiftPixels, _txtMessage.Position.Y);
				_txtMessage.Size = new Geom2d.Size(_txtMessage.Size.Width - shiftPixels, _txtMessage.Size.Height);
				_isMessageShifted = shift;
			}
		}

        #endregion
    }
}
