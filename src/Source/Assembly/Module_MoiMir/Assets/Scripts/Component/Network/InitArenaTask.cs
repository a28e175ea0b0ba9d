using UnityEngine;

using BattleClientProtocol;
using ZENRAVIAClient.UnityClient;

namespace Logic
{
    /// <summary>
    /// Sets the battle up on the arena once its scene is loaded (queued by BattleClient.initBattle after the
    /// LoadSceneTask of the arena scene): waits until the scene's Arena object has started, gives it the battle's
    /// data (Arena.initArena), lets the selected unit follow the battle's turns and the units' models their stacks'
    /// cells, makes it the session's arena (the session stops waiting for a battle) and tells the server that this
    /// client is ready.
    /// A battle that can't be set up is left (the server is asked to let the player escape from it).
    /// </summary>
    public class InitArenaTask : CommonTask
    {
        private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(InitArenaTask));

        private readonly BattleClient _battleClient;
        private readonly InitBattleData _initData;

        public InitArenaTask(BattleClient theBattleClient, InitBattleData theInitData)
        {
            _battleClient = theBattleClient;
            _initData = theInitData;
        }

        public override bool canHandle()
        {
            if (!base.canHandle())
            {
                return false;
            }
            LogicSession session = GameCore.getSession();
            if (session.sceneMode != SceneMode.Battle || session.hasExecutingTask(LogicTask.BLOCK_LOAD_SCENE))
            {
                return false;
            }
            Arena arena = _findArena();
            return arena != null && arena.isInit;
        }

        public override bool handleTask()
        {
            if (base.handleTask())
            {
                return true;
            }

            Arena arena = _findArena();
            if (_initData == null)
            {
                _log.Error("InitArenaTask: no battle data");
                return true;
            }

            if (!arena.initArena(_initData))
            {
                _log.Error("InitArenaTask: the arena can't take the battle {0}", _initData.battleId);
                arena.networkHelper.sendRequestEscapeFromBattle();
                return true;
            }

            arena.selectedUnit.bindBattle(arena.bl);
            arena.bl.onChanged += theBattle => arena.units.stackUnits.ForEach(theUnit => theUnit.syncPosition());
            GameCore.getSession().setArena(arena);
            GameCore.getSession().setWaitingForStartBattle(LogicSession.WaitBattleState.NO_WAITING);
            if (_battleClient != null && ZENRAVIA.Server.Battle.RBattleInstance.isValid(_battleClient.battleConnector))
            {
                _battleClient.battleConnector.clienReadyBattle();
            }
            else
            {
                arena.networkHelper.sendClientReady();
            }
            return true;
        }

        private static Arena _findArena()
        {
            return Object.FindObjectOfType(typeof(Arena)) as Arena;
        }
    }
}
