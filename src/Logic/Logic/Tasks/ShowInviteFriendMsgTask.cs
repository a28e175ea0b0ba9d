/*
 * Turns the invite prompt into a separate yes/no InfoMessageTask on the session queue, so this
 * task finishes at once. Only a YES answer calls InviteFriendForm.inviteFriends; any other answer
 * just closes the message.
 */
using System;
using Gui;

namespace Logic
{
    /// <summary>Предложение пригласить друзей в игру (раз в несколько сессий): "да" открывает приглашение соцсети.</summary>
    class ShowInviteFriendMsgTask : AdventureTask
    {
        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            InfoMessageTask message = new InfoMessageTask(InfoMessageForm.DialogMode.YesNo, InfoMessageForm.BackType.Princess,
                delegate(InfoMessageForm.InfoButton button)
                {
                    if (button == InfoMessageForm.InfoButton.YES)
                    {
                        InviteFriendForm.inviteFriends();
                    }
                });
            message.setTitle("InviteFriendMsg_Title");
            message.setText("InviteFriendMsg_Text");
            GameCore.getSession().addTask(message);
            return true;
        }
    }
}
