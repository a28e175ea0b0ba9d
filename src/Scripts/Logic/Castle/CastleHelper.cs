/*
 * Starts an asynchronous pvp battle against another hero's castle, either directly or as a
 * counterattack taken from an attack log entry. Both paths go through _startAttack, which checks
 * the session, marks it as waiting and sends the request. Its callback reports whether the battle
 * started.
 */
using System;
using Common.Logger;
using Gui;
using Logic;
using SharedTypes;

namespace Castle
{
    /// <summary>
    /// Нападения на чужие замки (рейд, асинхронное PvP): рейд на соперника, которого подобрал сервер,
    /// и ответное нападение на того, кто напал на замок героя (из журнала нападений в почте).
    /// </summary>
    public static class CastleHelper
    {
        private static readonly Logger _log = Logger.get(typeof(CastleHelper));

        /// <summary>
        /// Нападает на замок героя enemyId. fromPool - соперника подобрал сервер (рейд), иначе герой выбрал его сам
        /// (ответное нападение, отладочная команда).
        /// </summary>
        public static void raidEnemyCastle(ulong enemyId, bool fromPool)
        {
            _startAttack(enemyId, fromPool, null);
        }

        /// <summary>Ответное нападение на того, кто напал на замок героя (запись журнала logId).</summary>
        public static void counterattack(string logId)
        {
            LogicSession session = GameCore.getSession();
            if (session == null)
            {
                return;
            }
            CastleAttackLogManager manager = session.playerData.castleAttackLogManager;
            HeroCastleAttackLogItem item = manager.findMessage(logId);
            if (item == null)
            {
                _log.Error("Castle attack log item '{0}' not found", logId);
                return;
            }
            // Won entries and entries already countered return silently, with no lock set and no
            // callback.
            if (item.isWin || item.disableCounterAttack)
            {
                return;
            }

            // Both locks are set before the request and cleared in the callback on every outcome.
            // This includes the early failure in _startAttack, which calls done(false) at once.
            CastleAttackMessageWidget.bLockCounterAttack = true;
            manager.waitForServerOperation = true;
            _startAttack(item.aggressorHeroId, false, delegate(bool started)
            {
                CastleAttackMessageWidget.bLockCounterAttack = false;
                manager.waitForServerOperation = false;
                if (started)
                {
                    // Only a started battle marks the entry and removes it, so after a failed
                    // request the entry stays available for another try.
                    item.disableCounterAttack = true;
                    manager.removeMessage(logId);
                }
            });
        }

        private static void _startAttack(ulong enemyId, bool fromPool, Action<bool> done)
        {
            LogicSession session = GameCore.getSession();
            // canStartBattle(true) is checked before any state change, so a refused start leaves
            // the waiting state untouched.
            if (session == null || session.serverLocation == null || !session.canStartBattle(true))
            {
                if (done != null)
                {
                    done(false);
                }
                return;
            }

            session.setWaitingForStartBattle(LogicSession.WaitBattleState.WAIT_APVP);
            session.serverLocation.startApvpBattleRequest(enemyId, fromPool, delegate(bool result, int status)
            {
                // Both conditions are required: result true with status 3 still counts as a
                // failure.
                bool started = status == 0 && result;
                if (!started)
                {
                    _log.Error("startApvpBattleRequest({0}, {1}) failed: result {2}, status {3}", enemyId, fromPool, result, status);
                    // The waiting state set before the request is reset only on failure; on
                    // success it stays set.
                    session.setWaitingForStartBattle(LogicSession.WaitBattleState.NO_WAITING);

                    InfoMessageTask inform = new InfoMessageTask(InfoMessageForm.DialogMode.OkOnly, InfoMessageForm.BackType.Princess);
                    inform.setTitle("Raid.FailedToFindOpponentMessage.Title");
                    inform.setText("Raid.FailedToFindOpponentMessage.Text");
                    session.addTask(inform);
                }
                if (done != null)
                {
                    done(started);
                }
            });
        }
    }
}
