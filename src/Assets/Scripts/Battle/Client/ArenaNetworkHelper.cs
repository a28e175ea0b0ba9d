using System.Collections.Generic;
using UnityEngine;

using BattleClientProtocol;
using Network.Client;
using SharedTypes;
using ZENRAVIA.Server.Battle;

/// <summary>
/// The arena's side of the battle server connection (Arena.networkHelper): the player's requests that are no
/// battle actions (abort the waiting, escape, auto battle, prediction mode, end of a frozen step time, ready),
/// sent through the battle's RBattleInstance; and what the server tells the arena through BattleClient (start or
/// restore of the battle, new round, end of the battle, changed parameters of stacks, hot scrolls).
/// </summary>
public class ArenaNetworkHelper
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(ArenaNetworkHelper));

    private readonly Arena _arena;
    private readonly Dictionary<uint, uint> _scrollsUsed = new Dictionary<uint, uint>();

    public ArenaNetworkHelper(Arena theArena)
    {
        _arena = theArena;
    }

    /// <summary>The connection to the battle on the server (null, logged, when there is none).</summary>
    private RBattleInstance _connector
    {
        get
        {
            ZENRAVIAClient.UnityClient.NetworkClient client = GameCore.getNetworkClient();
            RBattleInstance connector = (client != null && client.battleClient != null) ? client.battleClient.battleConnector : null;
            if (!RBattleInstance.isValid(connector))
            {
                _log.Error("ArenaNetworkHelper: no connection to the battle");
                return null;
            }
            return connector;
        }
    }

    /* requests ******************************************************************************************/

    /// <summary>This client has the arena ready (InitArenaTask): the server may start the battle.</summary>
    public void sendClientReady()
    {
        RBattleInstance connector = _connector;
        if (connector != null)
        {
            connector.clienReadyBattle();
        }
    }

    /// <summary>The player stops waiting for the battle to start (WaitingLoadBattleForm).</summary>
    public void sendWaitingAbortRequest()
    {
        RBattleInstance connector = _connector;
        if (connector != null)
        {
            connector.abortedWaitStartBtlRequest();
        }
    }

    public void sendRequestEscapeFromBattle()
    {
        RBattleInstance connector = _connector;
        if (connector != null)
        {
            connector.escapeFromBattleRequest();
        }
    }

    /// <summary>The tutorial ends a step whose time was frozen.</summary>
    public void sendAbortFreezStepTimeRequest()
    {
        RBattleInstance connector = _connector;
        if (connector != null)
        {
            connector.abortFreezStepTimeRequest();
        }
    }

    public void sendChangePredictionModeRequest(bool theOn)
    {
        RBattleInstance connector = _connector;
        if (connector != null)
        {
            connector.changePredictionModeRequest(theOn);
        }
    }

    /// <summary>Switches the auto battle; theCallback gets the state the server set and the call's status.</summary>
    public void sendRequestChangeAutoBattle(bool theNewState, RBattleInstance.autoBattleSwithRequestCallbackFunc theCallback)
    {
        RBattleInstance connector = _connector;
        if (connector != null)
        {
            connector.autoBattleSwithRequest(theNewState, theCallback);
        }
        else if (theCallback != null)
        {
            theCallback(!theNewState, -1);
        }
    }

    /// <summary>
    /// The console command "netlags": "netlags off", "netlags on [lag ms] [jitter ms]" switches the simulated
    /// lag of the connection (both ways).
    /// </summary>
    public void parseNetlagCmd(string[] theCmds)
    {
        if (theCmds == null || theCmds.Length < 3)
        {
            _log.Info("netlags: use 'netlags on [lag ms] [jitter ms]' or 'netlags off'");
            return;
        }
        ClientNetwork network = ClientNetwork.the;
        if (network == null || network.getPhotonPeer() == null)
        {
            _log.Error("netlags: no connection");
            return;
        }
        ExitGames.Client.Photon.NetworkSimulationSettings settings = network.getPhotonPeer().NetworkSimulationSettings;
        if (theCmds[2].Equals("off"))
        {
            settings.IsSimulationEnabled = false;
            _log.Info("netlags: off");
            return;
        }
        if (!theCmds[2].Equals("on"))
        {
            _log.Error("netlags: unknown argument '{0}'", theCmds[2]);
            return;
        }
        int lag;
        int jitter;
        if (theCmds.Length > 3 && int.TryParse(theCmds[3], out lag))
        {
            settings.IncomingLag = lag;
            settings.OutgoingLag = lag;
        }
        if (theCmds.Length > 4 && int.TryParse(theCmds[4], out jitter))
        {
            settings.IncomingJitter = jitter;
            settings.OutgoingJitter = jitter;
        }
        settings.IsSimulationEnabled = true;
        _log.Info("netlags: on, lag {0}/{1} ms, jitter {2}/{3} ms", settings.IncomingLag, settings.OutgoingLag, settings.IncomingJitter, settings.OutgoingJitter);
    }

    /* from the server *********************************************************************************/

    /// <summary>Every client is ready: the battle starts from delta (its state and first turn).</summary>
    public void startBattleMode(DeltaWorld theDelta, float thePing)
    {
        Gui.WaitingLoadBattleForm.Close();
        if (_arena.bl == null)
        {
            _log.Error("ArenaNetworkHelper.startBattleMode(): the arena has no battle");
            return;
        }
        _arena.bl.nextStep(theDelta);
        _startCamera();
    }

    /// <summary>A battle in progress is restored (after a reconnection): its state, turn and time.</summary>
    public void recoveryBattle(DeltaWorld theDelta, float thePing, float theCommonBattleTime)
    {
        Gui.WaitingLoadBattleForm.Close();
        if (_arena.bl == null)
        {
            _log.Error("ArenaNetworkHelper.recoveryBattle(): the arena has no battle");
            return;
        }
        _arena.bl.synchroStartBattleTime(theCommonBattleTime, thePing);
        _arena.bl.nextStep(theDelta);
        _startCamera();
    }

    public void newRound(int theRoundNum)
    {
        if (_arena.arenaForm == null)
        {
            return;
        }
        _arena.arenaForm.OnNewRound(theRoundNum);
        if (_arena.arenaForm.hotScrollPanel != null)
        {
            _arena.arenaForm.hotScrollPanel.setBattleRound(theRoundNum);
        }
    }

    /// <summary>The battle is over: no more orders, the result is shown after the winners' victory.</summary>
    public void battleFinish(BattleResult theResult)
    {
        if (_arena.bl != null)
        {
            _arena.bl.setFinished();
        }
        _arena.selectedUnit.reset();
        _arena.maxCastRangeViewer.hide();
        _arena.StartCoroutine(_arena.waitAndShowBtlRes(theResult));
    }

    public void changedParams(ChangedStackParams theParams)
    {
        if (theParams == null)
        {
            return;
        }
        _arena.changedParamsParser.parse(theParams);
    }

    /// <summary>The player has theCount scrolls theItemId left for this battle.</summary>
    public void setHotSpellCount(uint theItemId, uint theCount)
    {
        if (_arena.arenaForm != null && _arena.arenaForm.hotScrollPanel != null)
        {
            _arena.arenaForm.hotScrollPanel.overrideScrollsCount(theItemId, theCount);
            _arena.arenaForm.hotScrollPanel.populateHotScrolls();
        }
    }

    /// <summary>New values of a stack's RPG parameters.</summary>
    public void setUnitNewRpgParams(DeltaUnitRpgParams theData)
    {
        if (theData == null || _arena.bl == null)
        {
            return;
        }
        Units.UnitStackBase stack = _arena.bl.stackContainer.getStackById(theData.stackId);
        if (stack == null)
        {
            _log.Error("ArenaNetworkHelper.setUnitNewRpgParams(): unknown stack {0}", theData.stackId);
            return;
        }
        foreach (RpgParamValue prm in theData.prms)
        {
            stack.unitBase.setBaseParam(prm.param, prm.value);
        }
        if (_arena.arenaForm != null)
        {
            _arena.arenaForm.UpdateUnitInfo(theData.stackId);
        }
    }

    /// <summary>How many scrolls of each kind the player has used in this battle.</summary>
    public void setScrollsUsageInfo(List<SpellbookDescription.ScrollUsageInfo> theList)
    {
        _scrollsUsed.Clear();
        if (theList != null)
        {
            foreach (SpellbookDescription.ScrollUsageInfo info in theList)
            {
                _scrollsUsed[info.itemId] = info.usedCount;
            }
        }
        if (_arena.arenaForm != null && _arena.arenaForm.hotScrollPanel != null)
        {
            _arena.arenaForm.hotScrollPanel.populateHotScrolls();
        }
    }

    /// <summary>How many scrolls theItemId the player has used in this battle.</summary>
    public uint getScrollUsedCount(uint theItemId)
    {
        uint count;
        return _scrollsUsed.TryGetValue(theItemId, out count) ? count : 0;
    }

    /// <summary>The camera flight of the battle start (unless skipped), then the player may move the camera.</summary>
    private void _startCamera()
    {
        if (_arena.arenaCamera == null)
        {
            return;
        }
        CameraCinematics cinematics = _arena.arenaCamera.GetComponent<CameraCinematics>();
        if (cinematics != null && cinematics.isInited && !cinematics.isStarted && !cinematics.isCompleted)
        {
            if (_arena.bl.isTutorialBattle)
            {
                // the tutorial starts the flight itself (TutorialManager)
                return;
            }
            cinematics.start();
        }
    }
}
