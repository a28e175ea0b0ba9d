/*
 * Lets a clan member edit the clan's message of the day with a live preview and send it to the
 * server. show activates the form and calls _init. _init loads the current message into both the
 * editor and the preview, sets the length limit and character filter, and keeps the preview in
 * sync. Apply validates the text and sends it. Errors reported by the server are queued as an info
 * message task, while invalid text shows an error box at once. The form closes after Apply in both
 * cases.
 */
using System;
using UnityEngine;
using AI;
using Logic;
using Gui;
using Common.Logger;
using SharedTypes;

namespace Gui
{
    public class ClanMessageForm : Form
    {
        public const string TypeName = "ClanMessageForm";
        private static readonly Logger _log = Logger.get(typeof(ClanMessageForm));
       
       
      

        [BindWidget("globalCloseBtn")]
        protected ButtonWidget _closeBtn;

        [BindWidget("apply")]
        protected ButtonWidget _apply;

        [BindWidget("edit")]
        protected EditWidget _edit;

        [BindWidget("message")]
        protected RichTextWidget _message;
        
        
        public ClanMessageForm()
        {
            if (GetType() == typeof (ClanMessageForm))
            {
                Reset();
            }
        }

        public override string GetTypeName()
        {
            return ClanMessageForm.TypeName;
        }

        public void close()
        {
            Manager.Singleton.DeactivateForm(GetTypeName());
        }

        public static ClanMessageForm show()
        {
            ClanMessageForm form = Manager.Singleton.ActivateForm(ClanMessageForm.TypeName, true) as ClanMessageForm;

            if (form != null)
            {
                form._init();
            }

            return form;
        }

        /// <summary>
        /// Reads the current message straight from the clan description, so the player must be in a
        /// clan when the form opens.
        /// </summary>
        protected void _init()
        {
            Logic.LogicSession session = GameCore.getSession();

            _edit.LengthLimit = session.baseCoefficients.clan_maxLengthMsgOfTheDay;


            _message.Format(new object[] { session.playerData.clanDescription.msgOfTheDay });
            _edit.Text = session.playerData.clanDescription.msgOfTheDay;

            // Every change copies the edited text into the preview, so the preview always matches
            // the editor.
            _edit.Listener += (EditWidget theEdit, EditEvent theEvent, object theParam) =>
                {
                    if (theEvent == EditEvent.Changed)
                    {
                        _message.Format(new object[] { theEdit.Text });
                    }

                    return true;
                };

            // Calls checkChar with true, unlike the name fields in the edit form, which call it
            // with false.
            _edit.CheckSymbol = delegate(EditWidget theEdit, char symbol) { if (!CheckClanSymbols.checkChar(symbol, true)) return false; return true; };
        }

        public override void OnButtonEvent(ButtonWidget theButton, ButtonEvent theEvent, object theParam)
        {
            base.OnButtonEvent(theButton, theEvent, theParam);

            if (theEvent == ButtonEvent.Click)
            { 
                if (theButton == _closeBtn)
                {
                    close();
                }
                else if (theButton == _apply)
                {
                    // Only text that passes the message check is sent. Otherwise the error names
                    // the maximum length.
                    if (CheckClanSymbols.checkMsgOfTheDay(_edit.Text))
                    {
                        GameCore.getSession().serverLocation.changeMsgOfTheDay(_edit.Text, delegate(int result, int status)
                        {
                            _log.Info("changeMsgOfTheDay({0}, {1})", result, status);

                                // A result is read only when status is 0. A non-Ok result code
                                // then queues an error dialog as a session task. A non-zero status
                                // is only logged.
                                if (status == 0)
                                {
                                    ClanActionErrorCode error = (ClanActionErrorCode)result;

                                    if (error != ClanActionErrorCode.Ok)
                                    {

                                        InfoMessageTask task = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                                        task.setTitle("CMF_CMD_ErrTitle");
                                        task.setText("CMF_CMD_ErrContent");
                                        GameCore.getSession().addTask(task);
                                    }
                }
             });
                    }
                    else
                    {
                        showError("CEFT_ErrorClanMessageOfDay", GameCore.getSession().baseCoefficients.clan_maxLengthMsgOfTheDay);
                    }

                    // Closes right after sending, before the server replies, and also after
                    // showing the validation error.
                    close();
                }
            }
        }

        /// <summary>
        /// Same as the edit form's error helper: an OK-only box with a fixed title and msg used as
        /// the text id plus format values.
        /// </summary>
        protected void showError(params object[] msg)
        {
            InfoMessageForm form = InfoMessageForm.show();
            form.setTitle("CEFT_ErrorMessageTitle");
            form.setText(msg);

            form.init(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess,
                (InfoMessageForm.InfoButton btn) =>
                {
                    Debug.LogError("ok");
                    return;
                },
                null);
        }

    }
}
