using Battle1;
using BattleLogic1;
using Units;
using Protocol;

/// <summary>
/// The player of this client in the battle (Arena.currPlayer): his army owner, his side and the opponent's id.
/// Arena.initArena fills it from the battle model with the id of the session's player.
/// </summary>
public class CurrentPlayer
{
    private static readonly Common.Logger.Logger _log = Common.Logger.Logger.get(typeof(CurrentPlayer));

    /// <summary>The army owner of this client's player (null when he is not in the battle, e.g. a spectator).</summary>
    public ArmyOwnerPlayer player { get; private set; }

    public ObjectId objectId { get; private set; }

    /// <summary>The owner of the army on the other side (a player, or a mob); invalidId when there is none.</summary>
    public ObjectId opponentObjectId { get; private set; }

    public SideType side { get; private set; }

    public CurrentPlayer()
    {
        objectId = ObjectId.invalidId;
        opponentObjectId = ObjectId.invalidId;
        side = SideType.AGGRESSOR;
    }

    /// <summary>The player stands on the aggressor's (left) side.</summary>
    public bool isAggressor
    {
        get { return side == SideType.AGGRESSOR; }
    }

    /// <summary>Finds this client's player and his opponent among the owners of the arena's battle.</summary>
    public void setData(Arena theArena)
    {
        player = null;
        objectId = ObjectId.invalidId;
        opponentObjectId = ObjectId.invalidId;

        if (theArena == null || theArena.bl == null)
        {
            _log.Error("CurrentPlayer.setData(): no battle");
            return;
        }

        ObjectId myId = GameCore.getSession().playerId;
        player = theArena.bl.armyOwnerContainer.getPlayer(myId);
        if (player == null)
        {
            _log.Error("CurrentPlayer.setData(): the player {0} is not in the battle", myId);
            return;
        }
        objectId = player.objectId;
        side = player.startSide;

        ObjectId opponent = ObjectId.invalidId;
        theArena.bl.armyOwnerContainer.enumAll(owner =>
        {
            if ((owner.isPlayer || owner.isMob) && owner.startSide != side && opponent == ObjectId.invalidId)
            {
                opponent = owner.objectId;
            }
        });
        opponentObjectId = opponent;
    }

    /// <summary>A stack's owner is this player (or the stack plays on his side).</summary>
    public bool isMine(UnitStackBase theStack)
    {
        return theStack != null && player != null && theStack.owner == objectId;
    }
}
