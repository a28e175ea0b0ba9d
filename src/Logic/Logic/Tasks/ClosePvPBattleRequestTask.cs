using System;
using Gui;
using Protocol;

namespace Logic
{
    /// <summary>
    /// Вызов на бой отменён (нападавший передумал или вызов истёк): убирает все приглашения
    /// этого героя и закрывает окно приглашения, если оно открыто для него.
    /// </summary>
    class ClosePvPBattleRequestTask : CommonTask
    {
        private readonly ObjectId _agressor;

        public ClosePvPBattleRequestTask(ObjectId agressor)
        {
            _agressor = agressor;
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            LogicSession session = GameCore.getSession();
            session.removeTasks(task =>
            {
                InviteRequestTask invite = task as InviteRequestTask;
                return invite != null && invite.heroId == _agressor;
            });

            InviteRequestForm form = Manager.Singleton.FindForm(InviteRequestForm.TypeName) as InviteRequestForm;
            if (form != null && form.heroId == _agressor)
            {
                form.closeAndAbortRequest();
            }
            return true;
        }
    }
}
