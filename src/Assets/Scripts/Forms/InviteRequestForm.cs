    #if UNITY_5_3_OR_NEWER
        using UnityEngine;
    #endif

namespace Gui
{
    using Common;
    using Common.Logger;
    using Graphics;

    public class InviteRequestForm : Form
    {
        public enum Button
        {
            Unknown = 0,
            Ok,
            Yes,
            No,
            Cancel,
            AbortRequest
        }

        //! Набор кнопок, отображаемых на форме
        public enum ButtonsMode
		{
			Unknown = 0,
			Ok,
			YesNo,
			OkNo = YesNo,
			YesNoCancel
		}
		
		public delegate void msgBoxClosed(Button btn);
		
		public Protocol.ObjectId heroId { get; private set; }
		
		public const string TypeName = "InviteRequestForm";
        private const int nMaxNameLength = 20;
		
		private const bool _isSquareFace = true;
		private Button _userSelectedButton;
		
		[Gui.BindWidget("text")]
		protected Gui.RichTextWidget _textWidget;
		
		[Gui.BindWidget("OkBtn")]
		protected Gui.Widget _OkBtn;
		
		[Gui.BindWidget("YesNoBtn")]
		protected Gui.Widget _YesNoBtn;

		[Gui.BindWidget("YesNoCancelBtn")]
		protected Gui.Widget _YesNoCancelBtn;
		
		[Gui.BindWidget("ok_button")]
		protected Gui.ButtonWidget _ok_button;
		
		[Gui.BindWidget("yes_button")]
		protected Gui.ButtonWidget _yes_button;
		
		[Gui.BindWidget("no_button")]
		protected Gui.ButtonWidget _no_button;

		[Gui.BindWidget("cancel_button")]
		protected Gui.ButtonWidget _cancel_button;
		
		
		private static Logger _log = Logger.@get(typeof(InviteRequestForm));
		
		public static string faceWidgetName = "FaceWidget";
		public static string faceName = "Face";
		
		private static string[] _faceImgPrefix = new string[]{ "square", "rectangle" };
		private ImageWidget _face;
		
		private ButtonsMode _btnMode;
		
		
		public ButtonsMode btnMode
		{
			get
			{
				return _btnMode;
			}
			set
			{
				if (ButtonsMode.Unknown == value)
				{
					_log.Error("Unknown button mode");
					return;
				}
				_btnMode = value;
				
				switch(_btnMode)
				{
				case ButtonsMode.Ok:
					if (_OkBtn != null) _OkBtn.Visible = true;
					if (_YesNoBtn != null) _YesNoBtn.Visible = false;
					if (_YesNoCancelBtn != null) _YesNoCancelBtn.Visible = false;
					break;
					
				case ButtonsMode.YesNo:
					if (_OkBtn != null) _OkBtn.Visible = false;
					if (_YesNoBtn != null) _YesNoBtn.Visible = true;
					if (_YesNoCancelBtn != null) _YesNoCancelBtn.Visible = false;
					break;
					
				case ButtonsMode.YesNoCancel:
					if (_OkBtn != null) _OkBtn.Visible = false;
					if (_YesNoBtn != null) _YesNoBtn.Visible = false;
					if (_YesNoCancelBtn != null) _YesNoCancelBtn.Visible = true;
					break;
					
				default:
					break;
				}
			}
		}

        public msgBoxClosed closeCallback = null;
		
        public InviteRequestForm()
		{
			if (GetType() == typeof(InviteRequestForm))
				Reset();
		}
		
		public override void OnDeactivate()
		{
			base.OnDeactivate();
			if (closeCallback != null)
                closeCallback(_userSelectedButton);
		}
		
		public void closeAndAbortRequest()
        {
		    _userSelectedButton = Button.AbortRequest;
		    Gui.Manager.Singleton.DeactivateForm(Name);
		}
        
		public override string GetTypeName()
		{
			return TypeName;
		}

		public override void OnButtonEvent(ButtonWidget theButton,
				                               ButtonEvent theEvent,
				                               object theParam)
		{
			if (theEvent == ButtonEvent.Click)
			{
				if (theButton == _ok_button)
				{
					_userSelectedButton = Button.Ok;
				}
				else if (theButton == _yes_button)
				{
					_userSelectedButton = Button.Yes;
				}
				else if (theButton == _no_button)
				{
					_userSelectedButton = Button.No;
				}
				else if (theButton == _cancel_button)
				{
					_userSelectedButton = Button.Cancel;
				}
				
				Gui.Manager.Singleton.DeactivateForm(Name);
			}
		}
        /* параметр fullInfo определяет, нужно ли выводить полную информацию
         * или достаточно краткой
         */
        public static InviteRequestForm Show(
            Protocol.SimpleHeroDescription shd, 
            string titleTmpl,
            ButtonsMode btnMode, 
            bool fullInfo,
            msgBoxClosed callback,
            Image texture
            )
        {
            InviteRequestForm form = Manager.Singleton.ActivateForm(InviteRequestForm.TypeName, true) as InviteRequestForm;
            if (form == null) return form;

            form._init(shd, titleTmpl, btnMode, fullInfo, callback, texture);
            return form;
        }
        private void _init(Protocol.SimpleHeroDescription shd,
                        string titleTmpl,
                        ButtonsMode btnMode_,
                        bool fullInfo,
                        msgBoxClosed callback,
                        Image texture)
		{
            closeCallback = callback;
            btnMode = btnMode_;
			
			if (shd == null)
			{
				return;
			}
			
			heroId = shd.heroId;
			
            string faceImgPrefix = _faceImgPrefix[0];
			Widget w = _getWidget(faceImgPrefix + InviteRequestForm.faceWidgetName);
			w.Visible = true;			
			_face = _getWidget(faceImgPrefix + InviteRequestForm.faceName) as ImageWidget;
			_face.Image = texture;
			
			string shdTextDescr = "\n";
			shdTextDescr += TextManager.Singleton.ParseAndFormat("MT_Level", "IRF_LevelTmpl", shd.level);

            if (fullInfo)
            {
                // получим силу своей армии
                ulong mePower = Helper.getArmyWeight(GameCore.getSession().playerData.description.activeArmyDescription);
                string shdPower = Helper.getArmyWeightTextLabel(Helper.getArmyWeight(shd), mePower);
                shdTextDescr += "\n";
                shdTextDescr += TextManager.Singleton.ParseAndFormat("MT_Strenth", shdPower);
            }

            _textWidget.Format(titleTmpl, "IRF_PlayerNameTmpl", Helper.getEllipsisWidgetText(nMaxNameLength, shd.name, false), shdTextDescr);
			
			UpdateState();
			Manager.Singleton.InvalidateLayout();
		}
		
		private Widget _getWidget(string name)
		{
			Widget w = FindWidget(name);
			if (w == null)
			{
				_log.ErrorA("Widget {0} not found in {1}",name,TypeName);
			}
			return w;
		}
    }
}
