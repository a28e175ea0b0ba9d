/*
 * Represents the owner of the pawn creatures, built either from a protocol PawnOwner or directly
 * from an id, side and pawn list. Both constructors replace a null pawn list with an empty one,
 * and army can only be set here, so callers can iterate it without a null check. getLevel, getName
 * and getAvatar return the stored properties.
 */
using System.Collections.Generic;
using Battle1;
using BattleClientProtocol;
using Protocol;

namespace BattleLogic1
{
    // The owner of pawns: creatures that stand on the arena from its start (towers, guards of a castle...).
    public class ArmyOwnerPawn : ArmyOwnerBase
    {
        public List<PawnInfo>   army        { get; private set; }
        public string           avatar      { get; private set; }
        public string           name        { get; private set; }
        public uint             level       { get; private set; }
        public uint             leadership  { get; private set; }

        public ArmyOwnerPawn(BattleLogic bl, PawnOwner data)
            : base(bl, data.objectId, data.side)
        {
            army = data.army ?? new List<PawnInfo>();
            avatar = data.pawnAvatar;
            name = data.pawnName;
            level = data.pawnLevel;
            leadership = data.leadership;
        }

        /// <summary>
        /// Used when no protocol description exists: name and avatar become empty strings,
        /// leadership is 1, and level keeps its default of 0.
        /// </summary>
        public ArmyOwnerPawn(BattleLogic bl, ObjectId objectId, SideType side, List<PawnInfo> army)
            : base(bl, objectId, side)
        {
            this.army = army ?? new List<PawnInfo>();
            avatar = string.Empty;
            name = string.Empty;
            leadership = 1;
        }

        public override bool isPawn { get { return true; } }

        public override uint getLevel()
        {
            return level;
        }

        public override string getName()
        {
            return name;
        }

        public override string getAvatar()
        {
            return avatar;
        }
    }
}
