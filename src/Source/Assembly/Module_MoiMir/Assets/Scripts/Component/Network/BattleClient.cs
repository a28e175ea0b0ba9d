/*
 * Receives the battle server's notifications and passes most of them to the current session's
 * arena, either to its networkHelper or as queued commands on its bl object. It also holds the
 * RBattleInstance connector, which answers pings and takes the friend list. The connector is
 * disposed when a battle finishes, fails to start or is replaced. Starting a battle first decides
 * whether the opening cinematics are skipped, then queues a scene-load task followed by an
 * arena-init task on the session.
 */
using System.Collections.Generic;
using Battle;
using BattleClientProtocol;
using Common.Logger;
using ZENRAVIA.Server.Battle;
using Logic;
using Protocol;
using SharedTypes;
using UnityEngine;
using Network.Core.RClasses;

namespace ZENRAVIAClient.UnityClient
{
    public class BattleClient : IBattleClient
    {
        /// <summary>
        /// Current connection to the battle instance; null until setBattleConnector is called.
        /// </summary>
        private RBattleInstance _battleConnector = null;
        public RBattleInstance battleConnector
        {
            get { return _battleConnector; }
        }
        public void setBattleConnector(RBattleInstance bc)
        {
            // Disposes the previous connector only when a different one replaces it. Setting the
            // first connector, or the same instance again, disposes nothing.
            if (_battleConnector != null && _battleConnector != bc)
            {
                _battleConnector.Dispose();
            }
            _battleConnector = bc;
        }

        static readonly Logger _log = Logger.get(typeof(BattleClient));


        private static Logger _logger { get { return _log; } }

 

        public void onGetBattleInitData(BattleInitDataAnswer answer)
        {
            // A null answer or any error code is logged and stops here, so no scene load or arena
            // init is queued.
            if (answer == null)
            {
                _log.Error("BattleClient.onGetBattleInitData(): ansewr == null");
                return;
            }
            if (answer.errorCode != BattleInitDataAnswer.ErrorCode.Ok)
            {
                _log.Error("BattleClient.onGetBattleInitData(): ansewr.errorCode == {0}, tmpCode: {1}",
                    answer.errorCode, answer.tmpCode2Str());
                return;
            }

            initBattle(answer.initData, answer.isRestoredBattle);
        }

        public void initBattle(InitBattleData initBattleData, bool isRestoredBattle)
        {
            // Если бой возобновляется, то скипаем кинематограф
            if (isRestoredBattle)
            {
                // A restored battle always skips the cinematics and leaves the friend list alone.
                // The scene is recorded as visited unless this is the first tutorial battle.
                Arena.skipStartupCinematics = true;
                if (!initBattleData.isTutorial1Battle)
                {
                    bool dummy;
                    int dummyCnt;
                    VisitedScenes.onVisitedScene(initBattleData.arenaSceneName, out dummy, out dummyCnt);
                }
            }
            else
            {
                List<ulong> pvpFriendList = null;
                if (!initBattleData.isTutorial1Battle && !initBattleData.isTutorial2Battle)
                {
                    bool visitedScene;
                    int visitedCnt;
                    VisitedScenes.onVisitedScene(initBattleData.arenaSceneName, out visitedScene, out visitedCnt);

                    // Skips when this arena was visited before or the camera-fly option is off.
                    // For example, a first visit with the option on plays the cinematics.
                    Arena.skipStartupCinematics = visitedScene || !GameSettings.GetBoolOption(GameSettings.Options.CAMERA_FLY);
                    // Only ordinary battles fetch the friend list. Tutorial battles keep it null,
                    // and that null is still passed to a valid connector.
                    pvpFriendList = GameCore.getSession().getListFriendsToBattle();
                    
                }
                else
                {
                    Arena.skipStartupCinematics = false;
                }

                if (RBattleInstance.isValid(battleConnector))
                {
                    battleConnector.setFriendListIds(pvpFriendList);
                }
            }

            // Scene loading is queued before arena initialisation, and InitArenaTask receives this
            // client.
            LoadSceneTask task0 = new LoadSceneTask(initBattleData.arenaSceneName, SceneMode.Battle, 0, initBattleData.isTutorial1Battle, initBattleData.arenaGridName);
            GameCore.getSession().addTask(task0);

            InitArenaTask task1 = new InitArenaTask(this, initBattleData);
            GameCore.getSession().addTask(task1);
        }

        public void newRound(int roundNum)
        {
            // Round changes, results, stack parameter changes and battle mode start go to the
            // arena's networkHelper, so the session must already hold an arena.
            GameCore.getSession().arena.networkHelper.newRound(roundNum);
        }

        public void battleFinish(BattleResult battleResult)
        {
            GameCore.getSession().arena.networkHelper.battleFinish(battleResult);
            // The connector is disposed right after the result is handed over, so it must be set
            // by then.
            _battleConnector.Dispose();
        }

        public void changedParams(ChangedStackParams prms)
        {
            GameCore.getSession().arena.networkHelper.changedParams(prms);
        }

        public void setHotSpellCount(uint itemId, uint count)
        {
            GameCore.getSession().arena.networkHelper.setHotSpellCount(itemId, count);
        }

        public void battleNotStarted()
        {
            Debug.LogWarning("Get - battleNotStarted()");
            // Closes the waiting form and shows the cancellation before releasing the connector,
            // if there is one.
            Gui.WaitingLoadBattleForm.Close();
            ArenaHelper.showBattleCanceled();
            if (_battleConnector != null)
            {
                _battleConnector.Dispose();
            }
        }

        public void setUnitNewRpgParams(DeltaUnitRpgParams data)
        {
            GameCore.getSession().arena.networkHelper.setUnitNewRpgParams(data);
        }

        public void setScrollsUsageInfo(List<SpellbookDescription.ScrollUsageInfo> list)
        {
            GameCore.getSession().arena.networkHelper.setScrollsUsageInfo(list);
        }

        public void setSpellCooldown(CooldownsData spellCooldown)
        {
        }

        public void pingRequest()
        {
            // Answers the server's ping through the connector, which must be set.
            // requestAutoBattlePing checks for null; this method does not.
            _battleConnector.pingAnswer();
        }

        public void setWorldSnapshot(WorldSnapshot worldSnapshot)
        {
            GameCore.getSession().arena.bl.setWorldSnapshot(worldSnapshot);
        }

        public void startBattleMode(DeltaWorld delta, float ping)
        {
            GameCore.getSession().arena.networkHelper.startBattleMode(delta, ping);
        }

        public void actionMove(ActionMove actionMove)
        {
            // Server actions are queued as commands on the arena's bl rather than applied here.
            GameCore.getSession().arena.bl.addCmdActionMove(actionMove);
        }

        public void synchroStartBattleTime(float time, float ping)
        {
            GameCore.getSession().arena.bl.synchroStartBattleTime(time, ping);
        }

        public void nextStep(DeltaWorld delta)
        {
            GameCore.getSession().arena.bl.nextStep(delta);
        }

        public void actionMovedAttack(ActionMovedAttack action)
        {
            GameCore.getSession().arena.bl.addCmdActionMovedAttack(action);
        }

        public void actionNotmovedAttack(ActionNotmovedAttack action)
        {
            GameCore.getSession().arena.bl.addCmdActionNotmovedAttack(action);
        }

        public void actionUseSpell(ActionUseSpell action)
        {
            GameCore.getSession().arena.bl.addCmdActionUseSpell(action);
        }

        public void actionUseFriendSpell(ActionUseFriendSpell action)
        {
            GameCore.getSession().arena.bl.addCmdActionUseFriendSpell(action);
        }

        public void recoveryBattle(DeltaWorld delta, float ping, float commonBtlTime)
        {
            GameCore.getSession().arena.networkHelper.recoveryBattle(delta, ping, commonBtlTime);
        }

        public void notifyPostponementStep(uint unitId)
        {
            GameCore.getSession().arena.bl.addCmdActionPostponementTurn(unitId);
        }

        public void onEndTurnTime()
        {
            GameCore.getSession().arena.bl.addCmdOnEndTurnTime();
        }

        public void resetTutorialMode(TurnInfo turnInfo)
        {
            GameCore.getSession().arena.bl.addCmdResetTutorialMode(turnInfo);
        }

        public void setNewPredictionMode(bool newValue)
        {
            GameCore.getSession().arena.bl.addCmdSetNewPredictionMode(newValue);
        }

        public void onEndAnimation()
        {
            GameCore.getSession().arena.bl.addCmdOnEndAnimation();
        }

        public void skipTurn(uint stackId)
        {
            GameCore.getSession().arena.bl.addCmdSkipTurn(stackId);
        }

        public void setAutoBattleState(ObjectId playerObjectId, bool state)
        {
            var arena = GameCore.getSession().arena;

            // Compares the id with the local player's object id. A match updates the player's own
            // auto-battle state, with false as the second argument; any other id goes to the
            // opponent handler.
            if (playerObjectId == arena.currPlayer.objectId)
                arena.arenaForm.changeCurrPlayerAutoBattleState(state, false);
            else
                arena.arenaForm.onChangeOpponentAutoBattleState(state);
        }

        public void deadForRPvpPenalty(List<uint> ids)
        {
            GameCore.getSession().arena.bl.addCmdDeadForRPvpPenalty(ids);
        }

        public void requestAutoBattlePing()
        {
            // Answered only when a connector is set; otherwise the request is ignored.
            if (_battleConnector != null) _battleConnector.autoBattlePingAnswer();
        }
    }
}
