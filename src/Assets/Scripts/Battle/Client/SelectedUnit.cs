using UnityEngine;

using Battle;
using BattleLogic1;
using Protocol;
using Units;

/// <summary>
/// The unit whose turn it is (Arena.selectedUnit): its stack, its cell, how far it can go, whether this client
/// may give it orders now (canInteraction), and the selection mark (Arena.cellSelectPrefab) under it.
/// </summary>
public class SelectedUnit
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(SelectedUnit));

    private readonly Arena _arena;
    private GameObject _selectMark;
    private BattleLogic _bl;
    private uint _turnStackId;
    private uint _turnNum = uint.MaxValue;
    private int _turnRound = -1;

    public SelectedUnit(Arena theArena)
    {
        _arena = theArena;
    }

    /// <summary>The stack whose turn it is (null between turns).</summary>
    public UnitStack stack { get; private set; }

    /// <summary>This client may give the stack orders now (it is his stack and no action is playing).</summary>
    public bool canInteraction { get; set; }

    /// <summary>The cell the stack stands on.</summary>
    public Cell cell
    {
        get
        {
            if (stack == null || stack.unitStackBase == null || stack.unitStackBase.cell == null)
            {
                return null;
            }
            return stack.unitStackBase.cell.cellClient;
        }
    }

    /// <summary>How many cells the stack can walk this turn.</summary>
    public uint maxDist
    {
        get { return (stack != null && stack.unitStackBase != null) ? stack.unitStackBase.maxDist : 0; }
    }

    /// <summary>Creates the selection mark (hidden) from the arena's prefab.</summary>
    public void init()
    {
        stack = null;
        canInteraction = false;
        if (_selectMark == null && _arena.cellSelectPrefab != null)
        {
            _selectMark = Object.Instantiate(_arena.cellSelectPrefab, Vector3.zero, Quaternion.identity) as GameObject;
            if (_selectMark != null)
            {
                _selectMark.SetActive(false);
            }
        }
    }

    /// <summary>Follows the turns of theBattle: the unit whose turn it is becomes the selected one.</summary>
    public void bindBattle(BattleLogic theBattle)
    {
        if (_bl != null)
        {
            _bl.onChanged -= onBattleChanged;
        }
        _bl = theBattle;
        _turnStackId = 0;
        _turnNum = uint.MaxValue;
        _turnRound = -1;
        if (_bl != null)
        {
            _bl.onChanged += onBattleChanged;
            onBattleChanged(_bl);
        }
    }

    /// <summary>
    /// A new turn (another mover, or the next turn of the same one) selects its stack, commandable when it is
    /// this player's own stack that can act; a finished turn or battle takes the command away.
    /// </summary>
    public void onBattleChanged(BattleLogic theBattle)
    {
        if (theBattle == null || theBattle.roundSystem == null)
        {
            return;
        }
        RoundSystem.Mover mover = theBattle.roundSystem.currMover;
        UnitStackBase moverStack = mover.stack;
        if (moverStack == null || theBattle.finished)
        {
            if (stack != null)
            {
                reset();
            }
            return;
        }

        bool newTurn = moverStack.id != _turnStackId || theBattle.roundSystem.playerTurnNum != _turnNum
            || theBattle.roundSystem.number != _turnRound;
        if (newTurn)
        {
            _turnStackId = moverStack.id;
            _turnNum = theBattle.roundSystem.playerTurnNum;
            _turnRound = theBattle.roundSystem.number;
            bool mine = moverStack.canStep && !mover.endStep && _arena.currPlayer != null
                && moverStack.owner == _arena.currPlayer.objectId && moverStack.controllerId == ObjectId.invalidId;
            select(moverStack.unitModel, mine);
        }
        else if (mover.endStep && canInteraction)
        {
            canInteraction = false;
        }
    }

    /// <summary>
    /// Gives the turn to theStack; canInteraction when this client commands it (the form shows its abilities, the
    /// hot spells may be cast).
    /// </summary>
    public void select(UnitStack theStack, bool theCanInteraction)
    {
        stack = theStack;
        canInteraction = theStack != null && theCanInteraction;
        updateMark();
        _arena.abilityProcessor.resetActiveAbility();
        // the friends' spells may be chosen in this player's turn only
        _arena.friendSpellManager.update(canInteraction, _arena.currPlayer.player, _arena.currPlayer.opponentObjectId);
        if (_arena.arenaForm != null)
        {
            _arena.arenaForm.setAbilities(canInteraction ? stack.unitStackBase.unitBase.abilities.FindAll(a => a.isActive) : null, null);
            if (_arena.arenaForm.hotScrollPanel != null)
            {
                _arena.arenaForm.hotScrollPanel.setEnabled(canInteraction);
            }
        }
    }

    /// <summary>No unit has the turn.</summary>
    public void reset()
    {
        stack = null;
        canInteraction = false;
        updateMark();
    }

    /// <summary>Puts the selection mark under the stack's cell (hides it when there is no stack).</summary>
    public void updateMark()
    {
        if (_selectMark == null)
        {
            return;
        }
        Cell current = cell;
        if (current == null || stack.isDead)
        {
            _selectMark.SetActive(false);
            return;
        }
        _selectMark.transform.position = current.transform.position;
        _selectMark.SetActive(true);
    }
}
