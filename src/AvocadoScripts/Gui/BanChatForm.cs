/*
 * Lets a player whose description has isPrentice set gag or ungag another chat client for a typed
 * duration. A static dictionary maps client ids to gag expiry times, and isBanned reads it while
 * dropping expired entries. Show opens the form only for such players, and _update picks gag or
 * ungag mode from isBanned; in gag mode every edit re-parses the duration to enable Apply. Apply
 * opens a Yes/No confirmation whose callback updates the dictionary, tells the server and closes
 * the form. A hero update that clears isPrentice also closes it.
 */
using System.Collections.Generic;
using Common.Logger;
using ZENRAVIA.Server.Times;
using Logic;

namespace Gui
{
	public class BanChatForm : Form
	{
        public const string TypeName = "ban_chat_form";
        private LogicSession _session;
        /// <summary>
        /// True when the form will set a gag, false when it lifts one; _update fixes the mode when
        /// the form opens.
        /// </summary>
        private bool _formBanState = false;

        [BindWidget("form_header")]
        private RichTextWidget _header = null;
        [BindWidget("nick_name")]
        private RichTextWidget _nickNameWidget = null;
        [BindWidget("time_gag")]
        private RichTextWidget _gagTimeTxt = null;
        [BindWidget("applyButton")]
        private ButtonWidget _applyBtn = null;
        [BindWidget("globalCloseBtn")]
        private ButtonWidget _closeFormBtn = null;
        [BindWidget("edit_image")]
        protected ImageWidget _editImage = null;
        [BindWidget("edit_time")]
        protected EditWidget _editTime = null;

        private string _nickName = string.Empty;
        /// <summary>
        /// -1 means no target; isBanned returns false for it.
        /// </summary>
        private int _clientId = -1;
        /// <summary>
        /// Gag length in seconds from _parseTime; int.MinValue when the text is empty or invalid.
        /// </summary>
        private int _gagTime = int.MinValue;

        public BanChatForm()
        {
            // To avoid from child forms...
            if (this.GetType() == typeof(BanChatForm))
                this.Reset();
        }

        private static readonly Logger _log = Logger.@get(typeof(BanChatForm));
        /// <summary>
        /// Maps client id to gag expiry in Unix seconds. Created on the first gag, shared by all
        /// instances and kept only in memory.
        /// </summary>
        private static Dictionary<int, int> _gagPlayers = null;

        static private Logger _logger
        {
            get
            {
                return _log;
            }
        }

        /// <summary>
        /// Example: an entry expiring at 1000 still counts as banned at time 1000 and is removed at
        /// 1001, after which lookups for that client return false.
        /// </summary>
        public static bool isBanned(int clientId)
        {
            bool result = false;
            if (clientId == -1)
                return false;
            
            if(_gagPlayers != null && _gagPlayers.Count > 0)
            {
                int gagTime;
                if(_gagPlayers.TryGetValue(clientId, out gagTime))
                {
                    if (TimeManager.getUnixTime() <= gagTime)
                    {
                        result = true;
                    }
                    else
                    {
                         _gagPlayers.Remove(clientId);
                    }
                }

            }
            return result;
        }

        public override string GetTypeName() { return TypeName; }
        public override void OnActivate()
        {
            base.OnActivate();
            // The handler closes the form once the hero loses isPrentice; it is removed again in
            // OnDeactivate.
            GameCore.getSession().heroDescUpdated += _onUpdateHeroDescription;
        }
        public override void OnDeactivate()
        {
            base.OnDeactivate();
            GameCore.getSession().heroDescUpdated -= _onUpdateHeroDescription;
            _editTime.Listener -= _onChangeTime;
        }

        void _onUpdateHeroDescription()
        {
            if (!_session.playerData.description.isPrentice)
                Close();
        }

        /// <summary>
        /// Any open instance is closed first, so at most one exists. Without a session, or without
        /// isPrentice, nothing opens.
        /// </summary>
        public static void Show(string nickName, int clientId)
        {
            Close();

            LogicSession session = GameCore.getSession();
            if (session != null && session.playerData.description.isPrentice)
            {
                BanChatForm form = Manager.Singleton.ActivateForm(TypeName, true) as BanChatForm;
                if(form != null)
                {
                    form._initData(session, nickName, clientId);
                    form._update();
                }
            }
        }

        private void _initData(LogicSession session, string nickName, int clientId)
        {
            _session = session;
            _nickName = nickName;
            _clientId = clientId;
        }

        private void _update()
        {
            _nickNameWidget.Format(_nickName);

            if(isBanned(_clientId))
            {
                _header.TextId = "UNGAG_Header";
                _gagTimeTxt.Visible = false;
                _formBanState = false;
                _editImage.Visible = false;
                _editTime.Visible = false;
            }
            else
            {
                _header.TextId = "GAG_Header";
                _gagTimeTxt.Visible = true;
                _formBanState = true;
                _editImage.Visible = true;
                _editTime.Visible = true;
                // The listener is added only in gag mode, the only mode that uses the typed
                // duration.
                _editTime.Listener += _onChangeTime;
            }
            _updateApplyBtnState();
        }

        private bool _onChangeTime(EditWidget theEdit, EditEvent theEvent, object theParam)
        {     
            if (theEvent == EditEvent.Changed)
            {
                _updateApplyBtnState();
            }
            return true;
        }

        private void _updateApplyBtnState()
        {
            // In gag mode Apply is enabled only for a positive parsed duration; in ungag mode it
            // is always enabled.
            _gagTime = int.MinValue;
            _applyBtn.Enabled = !_formBanState;
            if (_formBanState)
            {
                _applyBtn.TextId = "GAG_Set";
                _applyBtn.Enabled = _parseTime();
            }
            else
            {
                _applyBtn.TextId = "UNGAG_Set";
                _applyBtn.Enabled = true;
            }
        }

        /// <summary>
        /// Accepts digits followed by the units d, h or m in any order, case-insensitively.
        /// Example: "1d2h30m" gives 86400 + 7200 + 1800 = 95400 seconds. Any other character fails
        /// the parse. Trailing digits without a unit are ignored, so "30" alone yields 0 and
        /// returns false.
        /// </summary>
        private bool _parseTime()
        {
            _gagTime = int.MinValue;
            string text = _editTime.Text;

            if (!string.IsNullOrEmpty(text))
            {
                int days = 0, hours = 0, minutes = 0;
                string timeStr = string.Empty;
                text = text.ToLower();
                for (int i = 0; i < text.Length; ++i)
                {
                    char ch = text[i];
                    if (char.IsDigit(ch))
                    {
                        timeStr += ch;
                    }
                    else if (ch == 'd')
                    {
                        // A second d is rejected once days is positive, e.g. "1d2d". A unit with
                        // no digits before it, such as "d", fails TryParse.
                        if (days > 0)
                            return false;

                        if (!int.TryParse(timeStr, out days))
                            return false;
                        timeStr = string.Empty;
                    }
                    else if (ch == 'h')
                    {
                        if (hours > 0)
                            return false;
                        
                        if (!int.TryParse(timeStr, out hours))
                            return false;
                        timeStr = string.Empty;
                    }
                    else if (ch == 'm')
                    {
                        if (minutes > 0)
                            return false;
                        
                        if (!int.TryParse(timeStr, out minutes))
                            return false;
                        timeStr = string.Empty;
                    }
                    else
                    {
                        days = 0;
                        hours = 0;
                        minutes = 0;
                        return false;
                    }
                }
                _gagTime = minutes * 60 + hours * 3600 + days * 86400;
            }

            return _gagTime > 0;
        }

        public static void Close()
        {
            Manager.Singleton.DeactivateForm(TypeName);
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);
            switch (theEvent)
            {
                case ButtonEvent.Click:
                    if (theButton == _closeFormBtn)
                    {
                        Close();
                    }
                    else if (theButton == _applyBtn)
                    {
                        _onClickApplyButton();
                    }
                    break;
            }
        }

        private void _onClickApplyButton()
        {
            // The confirmation text gets the nickname and the duration split into parts; 95400
            // seconds shows as 1 day, 2 hours and 30 minutes.
            InfoMessageTask infoTask = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess);
            infoTask.setTitle("MT_Warning");
            System.TimeSpan timeSpan = System.TimeSpan.FromSeconds(_gagTime);
            infoTask.setText(_formBanState ? "GAG_Confirm" : "UNGAG_Confirm", _nickName, timeSpan.Days, timeSpan.Hours, timeSpan.Minutes);
            infoTask.setButtonsCallback((InfoMessageForm.InfoButton button) =>
            {
                // isPrentice is checked again when the answer arrives, because the flag can change
                // while the dialog is open. Only a Yes answer acts.
                if(_session.playerData.description.isPrentice && button == InfoMessageForm.InfoButton.Yes)
                {
                    if(_formBanState)
                    {
                        if (_gagPlayers == null)
                            _gagPlayers = new Dictionary<int, int>();

                        // Stores the value returned by TimeManager.getFutureTimeFromSeconds, which
                        // isBanned compares with getUnixTime.
                        _gagPlayers[_clientId] = TimeManager.getFutureTimeFromSeconds(_gagTime);
                    }
                    else if(_gagPlayers != null)
                    {
                        _gagPlayers.Remove(_clientId);
                    }
                    
                    // The server receives the same client id, nickname, mode and _gagTime. In
                    // ungag mode _gagTime is the int.MinValue left by _updateApplyBtnState.
                    _session.serverLocation.changeGag(_clientId, _nickName, _formBanState, _gagTime);

                    Close();
                }
            });
            _session.addTask(infoTask);
        }
	}
}
